/*
 * Checks that progress is written to disk and read back. Saves go to the storage container's Path,
 * which the test asserts lies under GameHost.Home, so a second process launched on the same home
 * reads the same files. One test ends a wave to save an unlock. The other enters high-score
 * initials and then relaunches the game to find them in the table.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>Saves: the unlocks of a wave end and the high-score table, read again at the next start.</summary>
    public class SaveTests
    {
        [Fact]
        public void WaveEndOpensUnlockDoorAndSavesUnlock()
        {
            GameHost.Start();
            // The save file must sit under the test home, and it is deleted first so that finding
            // it later proves a new save was written.
            string file = Path.Combine(EngineGame.m_Container.Path, "unlocks.xml");
            Assert.StartsWith(GameHost.Home, file);
            File.Delete(file);
            GameHost.NewGame();
            Bot bot = GameHost.LiveBot();
            // This bot is made the last of the first wave, and dies.
            GameHost.SetField(typeof(WaveMachanic), "currentWaveState", WaveStates.Done);
            GameHost.SetField(typeof(WaveMachanic), "numBotsAlive", 1);
            // The test sets the bot's ragdoll flag instead of shooting it.
            bot.setBotRagdoll = true;

            Assert.True(GameHost.WaitFor(() => UnloackMachanic.IsUnlocked(UnlockTypes.Mac10)), "Mac10 still locked");
            // The door's closed position is taken from the unlock camera's matrix. The door counts
            // as open once its transform has moved away from that position.
            XBoxPropObject door = UnloackMachanic.unlockCamera.renderObj;
            Vector3 closed = UnloackMachanic.unlockCamera.renderObjMatrix.Translation;
            Assert.True(GameHost.WaitFor(() => !door.transform.Translation.Equals(closed)), "the door did not open");
            // The unlock is saved as a "Mac10_true" record in unlocks.xml.
            Assert.True(GameHost.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("Mac10_true")), "unlock not saved");
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void HighScoreInitialsAreSavedAndShownAtNextStart()
        {
            GameHost.Start();
            string file = Path.Combine(EngineGame.m_Container.Path, "highscores.xml");
            GameHost.NewGame();
            // Quitting with a score of 4321 brings up the high-score table showing that score.
            GameHost.Player.score = 4321;
            GameHost.Press("Start");
            GameHost.Choose("Quit Match");
            GameHost.Choose("Yes");
            Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.HighScore).AccMenuState == MenuState.Active &&
                GameHost.Screen.Contains("4321")), GameHost.Screen);
            // Up turns the letter, right moves to the next one: BCA.
            GameHost.Press("DPadUp");
            // Starting from AAA, the first letter moves up once to B, the second moves up twice to
            // C and the third stays A.
            GameHost.Press("DPadRight");
            GameHost.Press("DPadUp");
            GameHost.Press("DPadUp");
            GameHost.Press("A");
            Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active), GameHost.Screen);
            // The table keeps the initials, not the blinking cursor.
            Assert.Contains("BCA", EngineGame.highScoreTag);
            // The initials are written into highscores.xml as a plain string element.
            Assert.True(GameHost.WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("<string>BCA</string>")), "initials not saved");

            // A fresh process on the same home reads the saved table back. Three DPadDown presses
            // move from New Game to High Scores, where BCA and 4321 must both appear.
            Process game = GameHost.Launch(GameHost.Home);
            try
            {
                List<string> lines = GameHost.Output(game);
                Assert.True(GameHost.Printed(lines, "New Game #FFFF00"));
                // The menu takes input once it has faded in.
                Thread.Sleep(1000);
                for (int i = 0; i < 3; i++)
                    GameHost.Press(game, "DPadDown");
                Assert.True(GameHost.Printed(lines, "High Scores #FFFF00", 5000));
                GameHost.Press(game, "A");
                Assert.True(GameHost.Printed(lines, "BCA", 10000), string.Join("\n", lines));
                Assert.True(GameHost.Printed(lines, "4321", 1000));
            }
            finally
            {
                // This process is never told to exit, so it is always killed.
                game.Kill();
                game.Dispose();
            }
        }
    }
}
