/*
 * Builds and runs the title-screen menu. The constructor subscribes handlers to the static
 * entries' Selected events and adds them in display order; the unlock entry is added only in trial
 * mode. Each frame, Update removes that entry once the game is no longer a trial, grays out New
 * Game while MenuMgr.forceUnlockMenu is set, and stops gamepad rumble. Draw paints a full-screen
 * background before the base class draws the entry list and title. The handlers set shared state
 * on EngineGame, the player slots and the other menus, then switch menus through MenuMgr.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using System;


namespace Engine
{
    public class MainMenu : Menu
    {

        /// <summary>
        /// These entries are static, so every MainMenu instance shares them, and Update and the
        /// handlers can reach them without an instance.
        /// </summary>
        static MenuEntry newGameMenuEntry = new MenuEntry(Resources.NewGame);
        static MenuEntry optionsMenuEntry = new MenuEntry(Resources.OptionsMenu);
        static MenuEntry controlsMenuEntry = new MenuEntry(Resources.ControlsMenu);
        static MenuEntry highScoreMenuEntry = new MenuEntry(Resources.HighScoreList);
        /// <summary>
        /// Added only in trial mode; Update removes it once the trial ends.
        /// </summary>
        static MenuEntry unlockGameMenuEntry = new MenuEntry(Resources.UnlockGame);

        #region Fields
        /// <summary>
        /// Loaded in LoadContent and also passed to OptionsMenu so that menu can draw the same
        /// backdrop.
        /// </summary>
        Texture2D backgroundTexture;

        #endregion


        #region Initialization

        public MainMenu(Game game, string menuTitle) : base(game, menuTitle)
        {
            // Transition Time of Main Menu
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            // The base UpdateTransition moves the transition by elapsed ms divided by this
            // duration, so a 16.7 ms frame moves it by about 0.033 and the fade takes roughly 30
            // frames.
            TransitionOffTime = TimeSpan.FromSeconds(0.5);


            // Create our menu entries.
            MenuEntry exitMenuEntry = new MenuEntry(Resources.Exit);


            // Add our event Handling
            newGameMenuEntry.Selected += NewGame;
            optionsMenuEntry.Selected += OptionScreenMenu;
            controlsMenuEntry.Selected += ControlsScreenMenu;
            highScoreMenuEntry.Selected += HighScoreMenuSelect;
            unlockGameMenuEntry.Selected += UnlockGame;
            // Selecting Exit quits at once; only OnCancel goes through the confirmation popup.
            exitMenuEntry.Selected += ConfirmExitMessageBoxAccepted;

            // Given the entries, create a menu
            MenuEntries.Add(newGameMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(controlsMenuEntry);
            MenuEntries.Add(highScoreMenuEntry);
            if (Guide.IsTrialMode == true)
                MenuEntries.Add(unlockGameMenuEntry);
            MenuEntries.Add(exitMenuEntry);
        }

        /// <summary>
        /// Once we have started a session, we immediately register
        /// the session input for player one
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ConfirmSessionCreated(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.NetSession.PlayerJoinMatch((int)PlayerIndex.One);
        }

        #endregion

        #region Loading and UnLoading
        public override void LoadContent()
        {
            base.LoadContent();
            // The base constructor normally fills this from EngineGame.m_Content; a new manager is
            // created only if it is still null.
            if (Menu.content == null)
                Menu.content = new ContentManager(Menu.game.Services, "Content");

            backgroundTexture = Menu.content.Load<Texture2D>(@"textures\ui_mainmenu");
        }

        public override void UnloadContent()
        {
            // Menu.content is static and shared, so unloading it releases every asset loaded
            // through it, not just this background.
            Menu.content.Unload();
        }
        #endregion
        #region Update and Draw


        /// <summary>
        /// Respond to user input, changing menu and handling the main update loop
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            #region Trimmsted
            // Reset every frame while this menu updates.
            InputState.disablePause = false;
            // Once the game is bought, the unlock entry is removed. List.Remove simply returns
            // false when the entry is already gone, so repeating this every frame has no further
            // effect.
            if (Guide.IsTrialMode == false)
            {
                // Clearing the flag here keeps the check below from graying New Game out again.
                MenuMgr.forceUnlockMenu = false;
                MenuEntries.Remove(unlockGameMenuEntry);
                newGameMenuEntry.IsGrayedOut = false;
            }
            // A grayed-out entry is skipped by the base HandleInput when the cursor moves.
            if (MenuMgr.forceUnlockMenu == true)
            {
                newGameMenuEntry.IsGrayedOut = true;
            }
            #endregion

            // Casting 0 to 3 covers PlayerIndex.One through Four, so no pad keeps vibrating from
            // gameplay.
            for (int i = 0; i < 4; ++i)
            {
                GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
            }
        }


        /// <summary>
        /// Draws the main menu and all it's components 
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Create some vectors
            Viewport viewport = Menu.game.GraphicsDevice.Viewport;

            Rectangle titleSafeArea = viewport.TitleSafeArea;
            Vector2 position = new Vector2(titleSafeArea.Left, titleSafeArea.Top);
            Vector2 size = new Vector2(titleSafeArea.Width, titleSafeArea.Height);

            spriteBatch.Begin();

            // Extends the background 10 px past each edge of the safe area. For example, a safe
            // area at (64,36) sized 1152x648 gives (54,26) sized 1172x668.
            Rectangle rectangle = new Rectangle((int)position.X - 10, (int)position.Y - 10, (int)size.X + 20, (int)size.Y + 20);
            // Opaque white draws the texture untinted, so unlike the entry frame it does not fade
            // with TransitionAlpha.
            spriteBatch.Draw(backgroundTexture, rectangle, new Color(255, 255, 255, 255));

            spriteBatch.End();

            // Draw the menu structure
            base.Draw(gameTime);

        }

        #region MenuNavigationMethods:
        /// <summary>
        /// Marks this menu as active so it will be focused
        /// </summary>
        public override void MakeActive()
        {
            SelectedEntry = 0;
            AccMenuState = MenuState.TransitionOn;
            // The Background menu is transitioned on together with this one.
            MenuMgr.GetMenu(Menus.Background).AccMenuState = MenuState.TransitionOn;
            // In trial mode, after seven minutes of game time, the cursor starts on Options (index
            // 1) instead of New Game.
            if (Guide.IsTrialMode == true)
                if (EngineGame.m_CurrentGameTime.TotalGameTime.Minutes >= 7)
                    SelectedEntry = 1;
            EngineGame.PlayMenuSong();
        }

        #endregion


        #endregion

        #region Handle Input



        void NewGame(object sender, PlayerIndexEventArgs e)
        {
            // Prepares a fresh single-player local game for the pad that made the selection.
            EngineGame.NetSession.SessionType = NetworkSessionType.Local;
            GameplayScreen.LevelName = "Base";
            WaveMachanic.CurrentWave = 0;
            UnloackMachanic.Reset();
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = true;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = true;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = true;
            EngineGame.m_Players[(int)e.PlayerIndex].numOfLives = 3;
            EngineGame.m_Players[(int)e.PlayerIndex].score = 0;
            // Both weapon slots are set to the primary weapon, so the player starts with only that
            // weapon.
            EngineGame.m_Players[(int)e.PlayerIndex].fpsWeapon.secondaryWeapon = EngineGame.m_Players[(int)e.PlayerIndex].fpsWeapon.primaryWeapon;
            EngineGame.m_Players[(int)e.PlayerIndex].fpsWeapon.curWeapon = EngineGame.m_Players[(int)e.PlayerIndex].fpsWeapon.primaryWeapon;
            player.newLifePoints = 0;
            // The scale is 128 divided by the picture width; for example, a width of 64 gives 2.0.
            GameplayScreen.SetGamerMatrice(128f / EngineGame.gamerPictureWidth);
            LoadingMenu.playLoadingSong = true;

            // The Loading menu takes over from here; the playLoadingSong flag above is set for it.
            MenuMgr.MenuMoveTo(Menus.Loading);
        }

        void LoadSavedGame(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.NetSession.SessionType = NetworkSessionType.Local;
            MenuMgr.MenuMoveTo(Menus.SelectMap);

        }
        void UnlockGame(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.UnlockGame);

        }

        void SplitScreenMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.NetSession.SessionType = NetworkSessionType.Local;
            MenuMgr.MenuMoveTo(Menus.MatchOptions);
        }

        void LiveMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.NetSession.SessionType = NetworkSessionType.PlayerMatch;
            MenuMgr.MenuMoveTo(Menus.CreateOrFind);
        }


        void SystemLinkMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.NetSession.SessionType = NetworkSessionType.SystemLink;

            // The sign-in menu fires ProfileSignedIn once and then clears it. Each selection
            // therefore subscribes again, and ProfileSignedInConfirm runs after a valid profile is
            // found.
            MenuMgr.MenuMoveTo(Menus.ProfileSignIn);
            MenuMgr.GetMenu(Menus.ProfileSignIn).controllingPlayer = e.PlayerIndex;
            ((ProfileSignInMenu)MenuMgr.GetMenu(Menus.ProfileSignIn)).ProfileSignedIn +=
                                                    ProfileSignedInConfirm;
        }

        void ProfileSignedInConfirm(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.CreateOrFind);
        }



        void HighScoreMenuSelect(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.HighScore);
        }

        void OptionScreenMenu(object sender, PlayerIndexEventArgs e)
        {
            OptionsMenu.MainIsParent = true;
            // Hands over the already loaded texture, so OptionsMenu draws the same background
            // without loading it again.
            OptionsMenu.backgroundTexture = backgroundTexture;
            MenuMgr.MenuMoveTo(Menus.OptionsMenu);
            ((OptionsMenu)MenuMgr.GetMenu(Menus.OptionsMenu)).SetSelected();
        }
        void ControlsScreenMenu(object sender, PlayerIndexEventArgs e)
        {
            ControlsMenu.MainIsParent = true;
            MenuMgr.MenuMoveTo(Menus.ControlsMenu);
        }
        /// <summary>
        /// When the user cancels the main menu, ask for confirmation.
        /// </summary>
        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            // When the popup is accepted, the same handler as the Exit entry runs.
            MenuMgr.DisplayPopupBox("Quit Nuclear Wasteland" + Resources.MessageBoxUsage, e.PlayerIndex, ConfirmExitMessageBoxAccepted, 3);
        }


        /// <summary>
        /// Event handler for when the user selects ok on the "are you sure
        ///  you want to exit" message box.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // m_Container is disposed only when present, before the game shuts down.
            if( EngineGame.m_Container != null )
            EngineGame.m_Container.Dispose();
            Menu.game.Exit();
        }

        #endregion
    }

}
