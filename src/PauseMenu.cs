/*
 * Drives the in-match pause menu, which has six entries: Resume, Options, Controls and Quit Match,
 * then Yes and No for confirming a quit. A quitMatchMenu flag picks which group is drawn and which
 * indices the selection may rest on. Options and Controls are separate menu objects; while one is
 * open, the static flags route Update, Draw and HandleInput to it instead of this menu. Input is
 * read from the menu's own InputState rather than the one passed in, and Draw takes the player
 * whose viewport it renders into.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class PauseMenu : Menu
    {
        public static bool inOptionsMenu = false;
        public static bool inControlsMenu = false;
        /// <summary>
        /// Built once with the menu and reused for each pause, so their state carries over until
        /// MakeActive resets it.
        /// </summary>
        OptionsMenu pauseOptionMenu = new OptionsMenu(EngineGame.GetGame(), "");
        ControlsMenu controlsShowMenu = new ControlsMenu(EngineGame.GetGame(), "");
        /// <summary>
        /// When true, only entries 4 and 5 are drawn and selectable.
        /// </summary>
        bool quitMatchMenu = false;
        // HandleInput runs on the gameplay update thread, out of step with the menu frame.
        InputState pauseInput = new InputState(true);

        static Color titleColor = new Color(220, 220, 220, 255);
        static Color shadowColor = new Color(20, 20, 20, 255);

        public PauseMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);

            // Create our menu entries.
            MenuEntry resumeGameMenuEntry = new MenuEntry(Resources.ResumeGame);
            MenuEntry optionsGameMenuEntry = new MenuEntry(Resources.OptionsMenu);
            MenuEntry controlsGameMenuEntry = new MenuEntry(Resources.ControlsMenu);
            MenuEntry quitGameMenuEntry = new MenuEntry(Resources.QuitMatch);

            // Hook up menu event handlers.
            resumeGameMenuEntry.Selected += resumeMenuEntrySelected;
            optionsGameMenuEntry.Selected += ShowOptionsMenu;
            controlsGameMenuEntry.Selected += ShowControlsMenu;
            quitGameMenuEntry.Selected += OnCancel;

            // Add entries to the menu.
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(optionsGameMenuEntry);
            MenuEntries.Add(controlsGameMenuEntry);
            // Indices matter: Update and Draw treat 0 to 3 as the pause group and 4 to 5 as the
            // confirmation group.
            MenuEntries.Add(quitGameMenuEntry);

            // quit match confirmation
            MenuEntry confirmEntry = new MenuEntry(Resources.Yes);
            MenuEntry cancelEntry = new MenuEntry(Resources.No);
            confirmEntry.Selected += QuitMatchConfirmSelected;
            cancelEntry.Selected += DontQuitMatchSelected;
            MenuEntries.Add(confirmEntry);
            MenuEntries.Add(cancelEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            set { controllingPlayer = value; }
        }

        public override void Update(GameTime gameTime)
        {
            // An open sub-menu takes the whole frame, so the selection fixes and vibration reset
            // below are skipped.
            if (inOptionsMenu)
            {
                pauseOptionMenu.Update(gameTime);
                return;
            }
            if (inControlsMenu)
            {
                controlsShowMenu.Update(gameTime);
                return;
            }

            base.Update(gameTime);

            // The base update may move the selection outside the visible group; this forces it
            // back. In confirm mode 0 becomes 4 (Yes) and 1 to 3 become 5 (No); otherwise 4
            // becomes 0 and 5 becomes 3.
            if (quitMatchMenu)
            {
                if (SelectedEntry == 0)
                    SelectedEntry = 4;
                else if (SelectedEntry <= 3)
                    SelectedEntry = 5;
            }
            else
            {
                if (SelectedEntry == 4)
                    SelectedEntry = 0;
                if (SelectedEntry == 5)
                    SelectedEntry = 3;
            }

            for (int i = 0; i < 4; i++)
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
        }

        public void Draw(GameTime gameTime, player playerRef)
        {
            if (inOptionsMenu)
            {
                pauseOptionMenu.Draw(gameTime);
                return;
            }
            if (inControlsMenu)
            {
                controlsShowMenu.Draw(gameTime);
                return;
            }

            SpriteBatch spriteBatch = Menu.spriteBatch;
            SpriteFont font = Menu.font;

            Vector2 position = Vector2.Zero;

            // Move the entries to provide a screen that is context specific to the local game

            position.X += Menu.titleSafeArea.Left +
                                       Menu.titleSafeArea.Width / 24f;

            position.Y += Menu.titleSafeArea.Height / 5.5f;

            // Entries slide with the same eased offset as other menus: up to 256 pixels left when
            // entering and up to 512 right when leaving.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (AccMenuState == MenuState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            spriteBatch.Begin();

            int entryIndex = 0;
            int entryCount = 4;

            // Draw the menu entries in this screen.
            string heading = menuTitle;

            // A player who is not in the match sees only a waiting heading, with no entries.
            if (!playerRef.m_IsPlaying)
                heading = Resources.WaitingForNextMatch;
            else
            {
                if (quitMatchMenu)
                {
                    heading = Resources.ConfirmQuitMatch;
                    entryIndex = 4;
                    entryCount = 6;
                }

                // Draws entries 0 to 3 normally or 4 to 5 in confirm mode, each below the previous
                // by its own height.
                for (int i = entryIndex; i < entryCount; i++)
                {
                    MenuEntry menuEntry = MenuEntries[i];

                    bool selected = IsActive && (i == SelectedEntry);

                    menuEntry.Draw(this, position, textScale, selected, gameTime);

                    // Move to the next menu entry's position.
                    position.Y += menuEntry.GetHeight(this);
                }
            }

            // Make the entry's transition offset depending on whether it's a local game or a match is playing
            position = Vector2.Zero;
            // The heading is centered on the player's viewport width rather than the title-safe
            // area used for the entries.
            position.X += playerRef.m_Viewport.Width / 2f;
            position.Y += Menu.titleSafeArea.Top +
                                       Menu.titleSafeArea.Height / 16f;

            // Measure the length of the string and display its title centered
            // horizontally in the viewport, with a vertical position depending
            // on the height of any menu entries.
            Vector2 titleOrigin = font.MeasureString(heading) / 2;

            // The heading slides upward by up to 100 pixels as the transition position grows.
            position.Y -= transitionOffset * 100;

            // Then add the header, shifted by the right
            spriteBatch.DrawString(font, heading, position, shadowColor, 0,
                titleOrigin - new Vector2(4, 3), titleScale,
                SpriteEffects.None, 0);

            // Subtracting (4, 3) from the origin draws the shadow above 4 pixels right and 3 down
            // from this text.
            spriteBatch.DrawString(font, heading, position, titleColor, 0,
                titleOrigin, titleScale,
                SpriteEffects.None, 0);

            spriteBatch.End();

            // Return to 3D graphics
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            // Restores depth testing and writing, switches off alpha blending and testing, and
            // sets counter-clockwise culling for the 3D scene drawn next.
            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        public virtual void HandleInput(InputState input, GameTime gameTime)
        {
            // The passed-in state is replaced by this menu's own InputState, refreshed here, and
            // that replacement is also what sub-menus receive.
            pauseInput.Update();
            input = pauseInput;
            if (inOptionsMenu)
            {
                pauseOptionMenu.HandleInput(input, gameTime);
                return;
            }
            if (inControlsMenu)
            {
                controlsShowMenu.HandleInput(input, gameTime);
                return;
            }

            base.HandleInput(input, gameTime);
        }

        public override void MakeActive()
        {
            base.MakeActive();
            // Every pause starts on the main pause entries, with both sub-menus reset.
            quitMatchMenu = false;
            inOptionsMenu = false;
            inControlsMenu = false;
            pauseOptionMenu.MakeActive();
            controlsShowMenu.MakeActive();
        }

        void ShowOptionsMenu(object sender, PlayerIndexEventArgs e)
        {
            // Marks the pause menu as the options menu's parent and clears its shared background
            // texture before opening it.
            OptionsMenu.MainIsParent = false;
            OptionsMenu.backgroundTexture = null;
            pauseOptionMenu.SetSelected();
            inOptionsMenu = true;
        }

        void ShowControlsMenu(object sender, PlayerIndexEventArgs e)
        {
            ControlsMenu.MainIsParent = false;
            inControlsMenu = true;
        }

        /// <summary>
        /// Event handler for when the Resume Menu entry is selected.
        /// </summary>
        void resumeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsPaused = false;
        }

        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            // Update then sees index 2 in confirm mode and moves it to 5, so No starts selected.
            SelectedEntry = 2; // by default, "No" quit match
            quitMatchMenu = true;
        }

        void QuitMatchConfirmSelected(object sender, PlayerIndexEventArgs e)
        {
            // Changes the player at the event's index, while the high score check below reads the
            // controlling player's score.
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsPlaying = false;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = false;
            GameplayScreen.EndGamePlay(); // close this match and try to cancel matchmaking
            MenuMgr.HiddenAll();

            // A positive score opens the high score menu and passes the score through
            // HighScoreMenu.newHighScore, which its next Update places in the table; otherwise the
            // main menu opens.
            if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].score > 0)
            {
                MenuMgr.MakeActive(Menus.HighScore);
                MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn);
                // check if high score
                HighScoreMenu.newHighScore = EngineGame.m_Players[(int)EngineGame.controllingPlayer].score;
            }
            else
                MenuMgr.MenuMoveTo(Menus.MainMenu);

            // The background menu is set to transition on in both cases; the high score path sets
            // it twice.
            MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn); // we will be in the background music menu
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsPaused = false;
        }

        void DontQuitMatchSelected(object sender, PlayerIndexEventArgs e)
        {
            // Leaves confirm mode; index 0 is already in the pause group, so Update keeps Resume
            // selected.
            SelectedEntry = 0; // back to "Resume"
            quitMatchMenu = false;
        }
    }
}
