/*
 * Drives the running game through GameHost to check the menus. Each test moves the cursor with
 * Highlight, Press or Choose and then polls with WaitFor until the expected menu state or screen
 * text shows up. GameHost.Screen is passed as the failure message, so a failed assertion prints
 * what was on screen. Tests that gray out or disable main-menu entries, or set
 * MenuMgr.forceUnlockMenu, undo those changes in a finally block so the change is reverted even
 * when an assertion fails. The Exit test starts a separate game process and reads the lines it
 * prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace Engine.Tests
{
    /// <summary>The menus: main menu, options, pause menu, the trial's purchase screen and Exit.</summary>
    public class MenuTests
    {
        /// <summary>
        /// Graying out one entry and disabling the next makes a single DPadDown skip both. The
        /// cursor goes from New Game (0) past Options (1) and Controls (2) and lands on High Scores
        /// (3). A single DPadUp then skips both again on the way back.
        /// </summary>
        [Fact]
        public void MainMenuCursorSkipsGrayedAndDisabledEntries()
        {
            GameHost.Start();
            IList<MenuEntry> entries = MenuMgr.GetMenu(Menus.MainMenu).MenuEntries;
            GameHost.Highlight("New Game");
            // Index 1 is Options and index 2 is Controls, as the screen assertions below expect.
            entries[1].IsGrayedOut = true;
            entries[2].IsEnabled = false;
            try
            {
                GameHost.Press("DPadDown");
                Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "High Scores"), GameHost.Screen);
                // A grayed entry is still drawn, with the #808080 colour tag, but a disabled entry
                // is not drawn at all.
                Assert.Contains("Options #808080", GameHost.Screen);
                Assert.DoesNotContain("Controls", GameHost.Screen);
                GameHost.Press("DPadUp");
                Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "New Game"), GameHost.Screen);
            }
            finally
            {
                // The entries are put back here because they belong to the main menu that every
                // later test starts from.
                entries[1].IsGrayedOut = false;
                entries[2].IsEnabled = true;
            }
        }

        /// <summary>
        /// With every entry grayed there is no entry the cursor can move to. The test checks that
        /// the game still advances frames within 2000 ms instead of locking up, and that the cursor
        /// stays on New Game.
        /// </summary>
        [Fact]
        public void CursorStaysWhenNoEntryCanTakeIt()
        {
            GameHost.Start();
            IList<MenuEntry> entries = MenuMgr.GetMenu(Menus.MainMenu).MenuEntries;
            GameHost.Highlight("New Game");
            try
            {
                foreach (MenuEntry entry in entries)
                    entry.IsGrayedOut = true;
                GameHost.Press("DPadDown");
                // This snapshot of real time is compared against later frames to show the game is
                // still running.
                TimeSpan frame = EngineGame.m_CurrentGameTime.TotalRealTime;
                Assert.True(GameHost.WaitFor(() => EngineGame.m_CurrentGameTime.TotalRealTime > frame, 2000), "the game froze");
            }
            finally
            {
                foreach (MenuEntry entry in entries)
                    entry.IsGrayedOut = false;
            }
            // Checked only after the finally block has made the entries selectable again.
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "New Game"), GameHost.Screen);
        }

        [Fact]
        public void OptionsChangeSensitivityInversionAndMusicVolume()
        {
            GameHost.Start();
            GameHost.Choose("Options");
            Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.OptionsMenu).AccMenuState == MenuState.Active), GameHost.Screen);

            // Choosing the sensitivity entry cycles the setting. The entry's label is rebuilt from
            // the new value, so the expected highlight text is read back from
            // input.sensitivitySetting.
            ControllerSensitivity sensitivity = input.sensitivitySetting;
            GameHost.Choose("Sensitivity " + sensitivity);
            Assert.True(GameHost.WaitFor(() => input.sensitivitySetting != sensitivity), GameHost.Screen);
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "Sensitivity " + input.sensitivitySetting), GameHost.Screen);

            bool inverted = EngineGame.GameSettings.GameInvertPitch;
            // The label shows the current state, so the test picks whichever of the two texts is
            // on screen now.
            GameHost.Choose(inverted ? "Look Inverted - Yes" : "Look Inverted - No");
            Assert.True(GameHost.WaitFor(() => EngineGame.GameSettings.GameInvertPitch != inverted), GameHost.Screen);

            GameHost.Highlight("Music Volume");
            float volume = EngineGame.inGameMusicVolume;
            // The volume change is asserted right away, without WaitFor. The label shows the
            // volume as a truncated percentage after two spaces, so a volume of 0.5 reads "Music
            // Volume  50%".
            GameHost.Press("DPadLeft");
            Assert.True(EngineGame.inGameMusicVolume < volume);
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "Music Volume  " + (int)(EngineGame.inGameMusicVolume * 100) + "%"), GameHost.Screen);
            float lowered = EngineGame.inGameMusicVolume;
            GameHost.Press("DPadRight");
            Assert.True(EngineGame.inGameMusicVolume > lowered);

            GameHost.Choose("Back");
            Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active), GameHost.Screen);
        }

        /// <summary>
        /// Walks the pause menu: resume, change an option, open Controls, cancel Quit Match, then
        /// confirm it.
        /// </summary>
        [Fact]
        public void PauseMenuResumesChangesOptionsShowsControlsAndQuitsMatch()
        {
            GameHost.Start();
            GameHost.NewGame();
            GameHost.Press("Start");
            // Start pauses the match and opens the pause menu on Resume Game, so the A press below
            // resumes play.
            Assert.True(GameHost.WaitFor(() => GameHost.Player.m_IsPaused && GameHost.Highlighted == "Resume Game"), GameHost.Screen);
            GameHost.Press("A");
            Assert.True(GameHost.WaitFor(() => !GameHost.Player.m_IsPaused), GameHost.Screen);

            GameHost.Press("Start");
            GameHost.Choose("Options");
            ControllerSensitivity sensitivity = input.sensitivitySetting;
            // Inside the pause menu, Options opens with the sensitivity entry highlighted, so a
            // plain A press changes the setting.
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "Sensitivity " + sensitivity), GameHost.Screen);
            GameHost.Press("A");
            Assert.True(GameHost.WaitFor(() => input.sensitivitySetting != sensitivity), GameHost.Screen);
            GameHost.Choose("Back");
            // Quit Match only appears in the pause menu, so finding it on screen shows that Back
            // returned there.
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Quit Match")), GameHost.Screen);

            GameHost.Choose("Controls");
            Assert.True(GameHost.WaitFor(() => PauseMenu.inControlsMenu && GameHost.Highlighted == "Back"), GameHost.Screen);
            GameHost.Press("A");
            Assert.True(GameHost.WaitFor(() => !PauseMenu.inControlsMenu && GameHost.Screen.Contains("Quit Match")), GameHost.Screen);

            GameHost.Choose("Quit Match");
            // The confirmation opens on No. Pressing A on No returns to the pause menu with Resume
            // Game highlighted.
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "No" && GameHost.Screen.Contains("Yes")), GameHost.Screen);
            GameHost.Press("A");
            Assert.True(GameHost.WaitFor(() => GameHost.Highlighted == "Resume Game"), GameHost.Screen);

            GameHost.Choose("Quit Match");
            GameHost.Choose("Yes");
            // Yes ends the match, so the player is no longer playing and the main menu is active
            // again.
            Assert.True(GameHost.WaitFor(() => !GameHost.Player.m_IsPlaying && MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active), GameHost.Screen);
        }

        [Fact]
        public void TrialPurchaseStaysUnpaidAndForcedUnlockGraysNewGame()
        {
            GameHost.Start();
            IList<MenuEntry> entries = MenuMgr.GetMenu(Menus.MainMenu).MenuEntries;
            try
            {
                // The seventh minute of play, through the manager's own check.
                new MenuMgr().Update(new GameTime(TimeSpan.FromMinutes(7), TimeSpan.Zero, TimeSpan.FromMinutes(7), TimeSpan.Zero));
                // The unlock screen must become active with Unlock Full Game highlighted.
                Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.UnlockGame).AccMenuState == MenuState.Active && GameHost.Highlighted == "Unlock Full Game"), GameHost.Screen);
                // Pressing A on the offer leaves the game in trial mode, and the unlock screen
                // stays active.
                GameHost.Press("A");
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(MenuState.Active, MenuMgr.GetMenu(Menus.UnlockGame).AccMenuState);
                GameHost.Choose("Back");
                // Back on the main menu, New Game is drawn grayed.
                Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active && GameHost.Screen.Contains("New Game #808080")), GameHost.Screen);
                GameHost.Press("A");
                // A on the grayed New Game starts nothing, so the Loading menu stays hidden.
                Assert.Equal(MenuState.Hidden, MenuMgr.GetMenu(Menus.Loading).AccMenuState);
                Assert.True(Guide.IsTrialMode);
            }
            finally
            {
                // Resets the forced-unlock flag and makes New Game selectable again, so the main
                // menu is usable afterwards.
                MenuMgr.forceUnlockMenu = false;
                entries[0].IsGrayedOut = false;
            }
        }

        /// <summary>
        /// Starts a separate game process on GameHost.Home and watches its printed lines, where the
        /// highlighted entry carries the #FFFF00 tag.
        /// </summary>
        [Fact]
        public void ExitEndsTheProgram()
        {
            Process game = GameHost.Launch(GameHost.Home);
            try
            {
                List<string> lines = GameHost.Output(game);
                Assert.True(GameHost.Printed(lines, "New Game #FFFF00"));
                // The menu takes input once it has faded in.
                Thread.Sleep(1000);
                // From New Game, the first entry, DPadUp wraps around to Exit, the last entry.
                GameHost.Press(game, "DPadUp");
                Assert.True(GameHost.Printed(lines, "Exit #FFFF00", 5000));
                GameHost.Press(game, "A");
                // Choosing Exit must end the process within 15 s with exit code 0.
                Assert.True(game.WaitForExit(15000));
                Assert.Equal(0, game.ExitCode);
            }
            finally
            {
                // Kills the process only if it is still running, for example after a failed
                // assertion, and disposes of it in every case.
                if (!game.HasExited)
                    game.Kill();
                game.Dispose();
            }
        }
    }
}
