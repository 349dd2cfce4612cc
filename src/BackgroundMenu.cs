/*
 * Fills the screen behind the other menus with one background texture that fades in and out with
 * the menu's half-second transitions and never responds to input. LoadContent must run before
 * Draw, since Draw uses the texture it loads.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class BackgroundMenu : Menu
    {
        #region Fields

        Texture2D backgroundTexture;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public BackgroundMenu(Game game, string menuTitle)
            :base(game, menuTitle)
        {            
            // Both transitions last half a second, and the TransitionAlpha that Draw reads ramps
            // over these spans.
            this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
            this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }


        /// <summary>
        /// Responsible for loading the background texture.
        /// </summary>
        public override void LoadContent()
        {
            //Load Content is declared virtual, therefore we need to call the base method to
            //ensure all is properly configured.
            base.LoadContent();

            backgroundTexture = content.Load<Texture2D>("textures\\ui_mainmenu");
        }
        #endregion

        public override void UnloadContent()
        {
            // ContentManager.Unload releases every asset this manager loaded, not just the
            // background texture.
            content.Unload();
        }

        #region Methods

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = game.GraphicsDevice.Viewport;
            // Grows the title-safe area by 10 pixels on each side, so a safe area of (64, 36,
            // 1152, 648) becomes (54, 26, 1172, 668).
            Rectangle fullscreen = new Rectangle(
                viewport.TitleSafeArea.X - 10,
                viewport.TitleSafeArea.Y - 10,
                viewport.TitleSafeArea.Width + 20,
                viewport.TitleSafeArea.Height + 20);

            // Eye candy!
            byte fade = TransitionAlpha;

            // With blending off the texture is drawn opaque, so the fade comes from darkening the
            // tint toward black rather than from transparency.
            spriteBatch.Begin(SpriteBlendMode.None);

            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));

            spriteBatch.End();
        }

        #endregion

        /// <summary>
        /// Left empty on purpose, because MenuMgr hands input to every active menu, including this
        /// one.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {            
        }
    }
}
