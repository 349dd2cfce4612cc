using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// For the rule tests: they run at the main menu, where the gameplay thread is stopped; those
    /// of the level's classes (waves, unlocks, bots, waypoints) need the level loaded once, which
    /// stays loaded after the match is quit.
    /// </summary>
    static class RuleLevel
    {
        /// <summary>Starts the game if need be and brings it back to the main menu.</summary>
        public static void MainMenu()
        {
            GameHost.Start();
            if (!GameHost.WaitFor(AtMainMenu, 2000))
                Quit();
            Assert.True(GameHost.WaitFor(AtMainMenu), "rule tests run at the main menu: " + GameHost.Screen);
        }

        /// <summary>Starts the game and makes sure the level has been loaded; ends at the main menu.</summary>
        public static void Loaded()
        {
            MainMenu();
            if (GameplayScreen.currentLevel == null || GameplayScreen.currentLevel.LeveLoaded != 3)
            {
                GameHost.NewGame();
                Quit();
            }
            Assert.True(GameHost.WaitFor(AtMainMenu), GameHost.Screen);
        }

        /// <summary>The main menu is up and the gameplay thread has stopped.</summary>
        public static bool AtMainMenu()
        {
            return MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active && !EngineGame.m_UpdateThreadRunning;
        }

        /// <summary>
        /// Quits the match through the pause menu (Quit Match, then Yes) and leaves the high-score
        /// table if it comes up. The pause menu reads the pad on the gameplay thread, which can
        /// miss a short press, so each step presses until the screen shows its result.
        /// </summary>
        static void Quit()
        {
            if (EngineGame.m_UpdateThreadRunning)
            {
                Step("Start", "Resume Game");
                Step("DPadDown", "Quit Match #FFFF00");
                Step("A", "Quit this match?");
                Step("DPadUp", "Yes #FFFF00");
                Step("A", "New Game", "High Scores");
            }
            if (MenuMgr.GetMenu(Menus.HighScore).AccMenuState != MenuState.Hidden)
                Step("A", "New Game");
        }

        static void Step(string button, string shows, string orShows = null)
        {
            System.Func<bool> shown = () => GameHost.Screen.Contains(shows) || (orShows != null && GameHost.Screen.Contains(orShows));
            for (int i = 0; i < 10 && !shown(); i++)
            {
                GameHost.Press(button);
                GameHost.WaitFor(shown, 600);
            }
            Assert.True(shown(), button + " did not bring up " + shows + ": " + GameHost.Screen);
        }
    }
}
