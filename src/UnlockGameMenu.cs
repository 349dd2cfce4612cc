/*
 * Shows a purchase screen with an Unlock Game entry, which opens the marketplace, and a Back
 * entry. While the menu is active, each update checks whether trial mode has ended. The first time
 * it has, the entries are replaced by Resume Game and Back, and unless the current level reports
 * LeveLoaded 3, the menu also moves to the main menu. The static menuReset flag limits that swap
 * to once across all instances. Resume Game prepares a local game on the Base level for the
 * selecting player and moves to loading. Back returns to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    public class UnlockGameMenu : Menu
    {
        #region Fields

        /// <summary>
        /// Set by MakeActive and cleared on unload, Resume and Back; Update checks trial status
        /// only while it is true.
        /// </summary>
        bool isActive;
        static MenuEntry unlockGameMenuEntry = new MenuEntry(Resources.UnlockGame);
        #endregion

        /// <summary>
        /// Shared by all instances, so the swap to Resume Game runs only once.
        /// </summary>
        static bool menuReset = false;

        ContentManager content;
        Texture2D purchaseScreenTexture;

        #region Initialization

        public UnlockGameMenu(Microsoft.Xna.Framework.Game game, string menuTitle) :
                base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Create our menu entries.
            MenuEntry unlockGameMenuEntry = new MenuEntry(Resources.UnlockGame);

            MenuEntry backMenuEntry = new MenuEntry(Resources.Back);

            // Hook up menu event handlers.
            unlockGameMenuEntry.Selected += UnlockGame;

            backMenuEntry.Selected += BackToMain;

            // Add entries to the menu.
            MenuEntries.Add(unlockGameMenuEntry);

            MenuEntries.Add(backMenuEntry);
        }

        public void ResetMenuEntries()
        {
            // Clearing first replaces Unlock Game and Back with Resume Game and Back; the list
            // still holds two entries, and index 0 now resumes.
            MenuEntries.Clear();

            MenuEntry resumeMenuEntry = new MenuEntry(Resources.ResumeGame);

            MenuEntry backMenuEntry = new MenuEntry(Resources.Back);

            // Hook up menu event handlers.
            resumeMenuEntry.Selected += ResumeGame;

            backMenuEntry.Selected += BackToMain;

            // Add entries to the menu.
            MenuEntries.Add(resumeMenuEntry);

            MenuEntries.Add(backMenuEntry);
        }
        #endregion

        public override void LoadContent()
        {
            base.LoadContent();

            // The content manager is created on the first load and reused on later loads.
            if (content == null)
                content = new ContentManager(game.Services, "Content");

            purchaseScreenTexture = content.Load<Texture2D>("textures\\purchasescreen");
        }

        public override void UnloadContent()
        {
            // Unloading also clears isActive, so Update stops checking trial status until
            // MakeActive runs again.
            content.Unload();
            isActive = false;
        }

        public override void MakeActive()
        {
            base.MakeActive();
            isActive = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (isActive)
            {
                // Purchase detected while the current level reports LeveLoaded 3: the entries are
                // swapped but this menu stays open.
                if (GameplayScreen.currentLevel != null
                    && GameplayScreen.currentLevel.LeveLoaded == 3
                    && !Guide.IsTrialMode && !menuReset)
                {
                    menuReset = true;

                    ResetMenuEntries();
                }

                // Any other purchase detected: the entries are swapped and the main menu is shown.
                // The branch above sets menuReset, so at most one of the two branches runs.
                if (!Guide.IsTrialMode && !menuReset)
                {
                    menuReset = true;

                    ResetMenuEntries();

                    MenuMgr.MenuMoveTo(Menus.MainMenu);
                }

                // While active, vibration is cleared on all four gamepads every update.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    GamePad.SetVibration(i, 0, 0);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = game.GraphicsDevice.Viewport;
            Vector2 position = new Vector2(viewport.TitleSafeArea.Left,
            viewport.TitleSafeArea.Top);

            Vector2 size = new Vector2(viewport.TitleSafeArea.Width,
                viewport.TitleSafeArea.Height);

            Color textColor = new Color(255, 255, 255, TransitionAlpha);

            spriteBatch.Begin();

            // The texture covers the title-safe area plus 10 pixels on every side: a 1152x648 safe
            // area at (64, 36) gives the rectangle (54, 26, 1172, 668).
            Rectangle rect = new Rectangle((int)position.X - 10, (int)position.Y - 10, (int)size.X + 20, (int)size.Y + 20);

            spriteBatch.Draw(purchaseScreenTexture, rect, new Color(255, 255, 255, 255));

            spriteBatch.End();

            // Entries are laid out in a row, starting 38% across and 52% down from textPosition.
            // Each following entry sits 27.5% of the safe width further right; a 1152-wide safe
            // area gives about 438 pixels in and 317 pixels apart.
            Vector2 menuBottomPosition = textPosition;
            menuBottomPosition.X += size.X * 0.38f;
            menuBottomPosition.Y += size.Y * 0.52f;

            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // The squared transition position shifts the row left by 256 times itself while
            // transitioning on, and right by 512 times itself otherwise.
            if (AccMenuState == MenuState.TransitionOn)
                menuBottomPosition.X -= transitionOffset * 256;
            else
                menuBottomPosition.X += transitionOffset * 512;

            spriteBatch.Begin();

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntry menuEntry = MenuEntries[i];

                bool isSelected = IsActive && (i == SelectedEntry);

                menuEntry.Draw(this, menuBottomPosition, textScale, isSelected, gameTime);

                // Move to the next line
                menuBottomPosition.X += size.X * 0.275f;
            }

            spriteBatch.End();
        }
        #region Handle Input

        private void UnlockGame(object sender, PlayerIndexEventArgs e)
        {
            Guide.ShowMarketplace(e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the Resume Game menu entry is selected.
        /// </summary>
        private void ResumeGame(object sender, PlayerIndexEventArgs e)
        {
            isActive = false;

            // Prepares a local start. The level is set to Base, and the selecting pad's player
            // slot, indexed by its PlayerIndex, is marked connected, local and ready. The start
            // wave name is also cleared.
            EngineGame.NetSession.SessionType = NetworkSessionType.Local;
            GameplayScreen.LevelName = "Base";
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = true;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = true;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = true;
            LevelObject.startWaveName = "";

            // The loading menu is told not to play its song before the move to it.
            LoadingMenu.playLoadingSong = false;
            MenuMgr.MenuMoveTo(Menus.Loading);
        }

        /// <summary>
        /// Event handler for when the Back menu entry is selected.
        /// </summary>
        private void BackToMain(object sender, PlayerIndexEventArgs e)
        {
            isActive = false;

            // In trial mode, Back also sets ExitLevel before returning to the main menu.
            if (Guide.IsTrialMode)
                GameplayScreen.ExitLevel = true;

            MenuMgr.MenuMoveTo(Menus.MainMenu);
        }

        #endregion

    }
}
