/*
 * Checks gameplay rules on a live match. Each test starts a match with NewGame and acts through
 * pad presses or by writing player, bot and wave fields directly. It then polls until the effect
 * shows. Each test ends with BackToMainMenu so the next one starts from the menus.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>Play: New Game, the sticks and the trigger, bots, score, waves, death and Game Over.</summary>
    public class PlayTests
    {
        /// <summary>
        /// New Game first shows Loading. Within 30 s the level must reach LeveLoaded 3 with the
        /// game menu active, and a fresh match starts with 3 lives.
        /// </summary>
        [Fact]
        public void NewGameGoesThroughLoadingIntoPlay()
        {
            GameHost.Start();
            GameHost.Choose("New Game");
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Loading")), GameHost.Screen);
            Assert.True(GameHost.WaitFor(() => GameplayScreen.currentLevel != null && GameplayScreen.currentLevel.LeveLoaded == 3 &&
                MenuMgr.GetMenu(Menus.Game).AccMenuState == MenuState.Active, 30000), GameHost.Screen);
            Assert.True(GameHost.Player.m_IsPlaying);
            Assert.Equal(3, GameHost.Player.numOfLives);
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void SticksMoveAndLookAndRightTriggerHitsBot()
        {
            GameHost.Start();
            GameHost.NewGame();
            Vector3 start = GameHost.Player.m_Pos;
            // Holding the left stick forward for 500 ms must move the player more than 20 units.
            // The distance is summed over X and Z, so moving 15 in X and 10 in Z gives 25 and
            // passes.
            GameHost.Press("LeftThumb=0,1", 500);
            Assert.True(System.Math.Abs(GameHost.Player.m_Pos.X - start.X) + System.Math.Abs(GameHost.Player.m_Pos.Z - start.Z) > 20);
            float yaw = GameHost.Player.m_Angles.X;
            // Holding the right stick to the right for 300 ms must change the yaw stored in
            // m_Angles.X.
            GameHost.Press("RightThumb=1,0", 300);
            Assert.NotEqual(yaw, GameHost.Player.m_Angles.X);

            Bot bot = GameHost.LiveBot();
            // ShootUntil fires at the bot until the condition holds. Any health below 100 counts
            // as a hit, and the hit must also raise the score.
            Assert.True(GameHost.ShootUntil(bot, () => bot.Health < 100), "the bot was not hit");
            Assert.True(GameHost.Player.score > 0);
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void BotNextToPlayerHurtsIt()
        {
            GameHost.Start();
            GameHost.NewGame();
            Bot bot = GameHost.LiveBot();
            Assert.True(GameHost.WaitFor(() =>
            {
                // The bot is placed 20 units in front of the player on every poll, so it stays
                // next to the player until it deals damage.
                GameHost.PlaceAhead(bot, 20);
                return GameHost.Player.health < 100;
            }), "the bot did not hurt the player");
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void ScorePastSixHundredGivesExtraLife()
        {
            GameHost.Start();
            GameHost.NewGame();
            Bot bot = GameHost.LiveBot();
            // Starting from exactly 600, any points from a hit take the score past 600. The life
            // count then goes from 3 to 4.
            GameHost.Player.score = 600;
            Assert.True(GameHost.ShootUntil(bot, () => GameHost.Player.score > 600), "the bot was not hit");
            Assert.True(GameHost.WaitFor(() => GameHost.Player.numOfLives == 4), "lives: " + GameHost.Player.numOfLives);
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void LastKillEndsWaveAndNextWaveStarts()
        {
            GameHost.Start();
            GameHost.NewGame();
            Bot bot = GameHost.LiveBot();
            // This bot is made the last of the first wave.
            GameHost.SetField(typeof(WaveMachanic), "currentWaveState", WaveStates.Done);
            GameHost.SetField(typeof(WaveMachanic), "numBotsAlive", 1);
            // Once the test has marked this bot as the last one alive, killing it ends the wave.
            Assert.True(GameHost.ShootUntil(bot, () => bot.Health <= 0), "the bot was not killed");
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Wave 1 Complete")), GameHost.Screen);
            // The first wave counts as 0 (see the death test), so the counter is already 1 while
            // "Wave 1 Complete" shows. It still reads 1 once the next wave is Running.
            Assert.Equal(1, WaveMachanic.CurrentWave);
            Assert.True(GameHost.WaitFor(() => (WaveStates)GameHost.Field(typeof(WaveMachanic), "currentWaveState") == WaveStates.Running, 20000));
            Assert.Equal(1, WaveMachanic.CurrentWave);
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void DeathRestartsWaveWithOneLifeLess()
        {
            GameHost.Start();
            GameHost.NewGame();
            // Zeroing health kills the player. The wave restarts with one life fewer (3 to 2),
            // health back at 100 and the wave counter still 0.
            GameHost.Player.health = 0;
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Re-Starting Wave...")), GameHost.Screen);
            Assert.Equal(2, GameHost.Player.numOfLives);
            Assert.True(GameHost.WaitFor(() => GameHost.Player.health == 100 &&
                (WaveStates)GameHost.Field(typeof(WaveMachanic), "currentWaveState") == WaveStates.Running));
            Assert.Equal(0, WaveMachanic.CurrentWave);
            Assert.True(GameHost.Player.m_IsPlaying);
            GameHost.BackToMainMenu();
        }

        [Fact]
        public void LastLifeEndsInGameOverAndHighScoreTable()
        {
            GameHost.Start();
            GameHost.NewGame();
            // With one life left, a death leads to Game Over and then the high-score table, and
            // the player is no longer playing.
            GameHost.Player.numOfLives = 1;
            GameHost.Player.health = 0;
            Assert.True(GameHost.WaitFor(() => GameHost.Screen.Contains("Game Over")), GameHost.Screen);
            Assert.True(GameHost.WaitFor(() => MenuMgr.GetMenu(Menus.HighScore).AccMenuState == MenuState.Active &&
                GameHost.Screen.Contains("High Scores")), GameHost.Screen);
            Assert.False(GameHost.Player.m_IsPlaying);
            GameHost.BackToMainMenu();
        }
    }
}
