/*
 * Runs a controls screen whose only entry is Back. The constructor wires Back to BackToParent.
 * LoadContent puts a background texture in a static field, and Draw stretches that texture just
 * past the title-safe area, fading it and the Back entry with TransitionAlpha. Which screen Back
 * returns to depends on the static MainIsParent flag.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Engine
{
    public class ControlsMenu: Menu
    {
        ContentManager content;
        static Texture2D backgroundTexture;
        /// <summary>
        /// Static, so every instance shares it; BackToParent reads it to pick the return path.
        /// </summary>
        public static bool MainIsParent = false;

        public ControlsMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            MenuEntry backMenuEntry = new MenuEntry(Resources.Back);
            backMenuEntry.Selected += BackToParent;
            MenuEntries.Add(backMenuEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // The manager is created only on the first load, so later LoadContent calls reuse it
            // and load the texture again through it.
            if (content == null)
                content = new ContentManager(Menu.game.Services, "Content");
            backgroundTexture = content.Load<Texture2D>("textures\\ui_loading");
        }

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
            Viewport viewport = game.GraphicsDevice.Viewport;
            Rectangle titleSaveArea = viewport.TitleSafeArea;

            Vector2 v2Pos = new Vector2(titleSaveArea.Left, viewport.TitleSafeArea.Top);
            Vector2 v2Size = new Vector2(viewport.TitleSafeArea.Width, viewport.TitleSafeArea.Height);

            Color colorBg = new Color(255, 255, 255, TransitionAlpha);

            // Until the texture has loaded, nothing is drawn, not even the Back entry.
            if (backgroundTexture != null)
            {
                spriteBatch.Begin();
                // The background overhangs the safe area by 10 pixels on each side; a safe area at
                // (64,36) sized 1152x648 gives the rectangle (54,26,1172,668).
                Rectangle bgRect = new Rectangle((int)(v2Pos.X) - 10, (int)(v2Pos.Y) - 10, (int)v2Size.X + 20, (int)v2Size.Y + 20);
                spriteBatch.Draw(backgroundTexture, bgRect, new Color(255, 255, 255, TransitionAlpha));
                Vector2 BackButtonPos = v2Pos;
                // The Back entry sits 48 pixels left of the safe area's centre and 86 pixels above
                // its bottom, giving (592,598) in the example above.
                BackButtonPos.X += v2Size.X / 2 - 48;
                BackButtonPos.Y += v2Size.Y - 86;
                // Drawn as always selected, since it is the only entry.
                MenuEntries[0].Draw(this, BackButtonPos, Menu.textScale, true, gameTime);
                spriteBatch.End();
            }
        }

        private void BackToParent(object sender, PlayerIndexEventArgs e)
        {
            if(MainIsParent)
            {
                MenuMgr.MenuMoveTo(Menus.MainMenu);
            }
            else
            {
                // This branch only clears the pause menu's flag and does not move to another menu.
                PauseMenu.inControlsMenu = false;
            }
        }
    }
}
