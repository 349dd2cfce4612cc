/*
 * Shows a fullscreen background texture that fades with the menu's transition and adds no entries
 * or input of its own. LoadContent must run before Draw so the texture exists. Draw opens and
 * closes its own sprite batch, so it may be called outside any other Begin/End pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class CreateFindMenu : Menu
    {
        Texture2D backgroundTexture;

        public CreateFindMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            backgroundTexture = content.Load<Texture2D>("background");
        }

        /// <summary>
        /// Unloads everything from the menu's content manager without calling base, so the
        /// background texture can't be drawn again until LoadContent runs.
        /// </summary>
        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

        }

        public override void Draw(GameTime gameTime)
        {
            Microsoft.Xna.Framework.Graphics.Viewport viewport = game.GraphicsDevice.Viewport;
            Rectangle fullscreen = new Rectangle(0, 0, viewport.Width, viewport.Height);
            byte fade = TransitionAlpha;

            // With SpriteBlendMode.None the texture overwrites whatever was drawn before it. The
            // fade therefore comes only from the grey tint, which turns the image black as
            // TransitionAlpha falls to 0.
            spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.None);
            spriteBatch.Draw(backgroundTexture, fullscreen, new Color(fade, fade, fade));
            spriteBatch.End();
        }

    }
}
