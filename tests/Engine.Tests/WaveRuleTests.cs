using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The wave state machine (WaveMachanic) on the level's wave list, driven with whole frames of
    /// about a second while the game sits at the main menu, as the level drives it in play:
    /// Update each frame, AddBot for each spawn, KillBot for each death.
    /// </summary>
    public class WaveRuleTests
    {
        [Fact]
        public void AWaveSpawnsAfterItsDelayWithinItsCapsAndEndsWithItsLastKill()
        {
            Waves(p =>
            {
                // Wave 6 of WaveMechanicList: 16 bots, 8 at once, after 3 s.
                Begin(5);
                Assert.False(WaveMachanic.CanSpawnBot);
                Tick(3);
                Assert.False(WaveMachanic.CanSpawnBot);
                Tick(1);
                Assert.True(WaveMachanic.CanSpawnBot);

                Add(8);
                Assert.False(WaveMachanic.CanSpawnBot);
                Assert.False(WaveMachanic.KillBot());
                Assert.True(WaveMachanic.CanSpawnBot);

                Add(7);
                Assert.Equal(WaveStates.Running, State);
                Add(1);
                Assert.Equal(WaveStates.Done, State);
                Assert.False(WaveMachanic.CanSpawnBot);

                for (int alive = 15; alive > 1; alive--)
                    Assert.False(WaveMachanic.KillBot());
                Assert.Equal(5, WaveMachanic.CurrentWave);
                Assert.True(WaveMachanic.KillBot());
                Assert.Equal(6, WaveMachanic.CurrentWave);
                Assert.False(WaveMachanic.AllWavesDone);
            });
        }

        [Fact]
        public void OnceEveryWaveIsDoneTheLastWaveRepeats()
        {
            Waves(p =>
            {
                Begin(7);
                Add(20);
                for (int alive = 20; alive > 1; alive--)
                    Assert.False(WaveMachanic.KillBot());
                Assert.True(WaveMachanic.KillBot());
                Assert.Equal(8, WaveMachanic.CurrentWave);
                Assert.True(WaveMachanic.AllWavesDone);

                // The next start steps back to the last wave and runs it again, quota and all.
                WaveMachanic.StartCurrentWave();
                Tick(1);
                Assert.Equal(7, WaveMachanic.CurrentWave);
                Assert.Equal(WaveStates.Start, State);
                Tick(5);
                Assert.True(WaveMachanic.CanSpawnBot);
                Add(19);
                Assert.Equal(WaveStates.Running, State);
                Add(1);
                Assert.Equal(WaveStates.Done, State);
            });
        }

        [Fact]
        public void AStartLeavesARunningWaveAloneButARespawnReplaysTheWaveOfTheDeath()
        {
            Waves(p =>
            {
                Begin(2);
                Tick(4);
                Assert.True(WaveMachanic.CanSpawnBot);
                // Another start (a trigger walked through) would restart the 3 s delay.
                WaveMachanic.StartCurrentWave();
                Tick(1);
                Assert.Equal(WaveStates.Running, State);
                Assert.True(WaveMachanic.CanSpawnBot);

                // Death: 3.5 s with no spawns, a life lost, 2 s of fade, then the respawn.
                p.health = 0;
                Tick(1);
                Assert.True(WaveMachanic.InPlayerDeath);
                Assert.False(WaveMachanic.CanSpawnBot);
                Tick(3);
                Assert.Equal(2, p.numOfLives);
                Assert.True(GameHost.WaitFor(() => { Tick(1); return p.health == 100; }, 20000));
                Assert.False(WaveMachanic.InPlayerDeath);

                // The level resets the waves to the first and starts again: the wave of the death
                // comes back.
                WaveMachanic.Reset();
                WaveMachanic.StartCurrentWave();
                Assert.Equal(2, WaveMachanic.CurrentWave);
                Tick(1);
                Assert.Equal(WaveStates.Running, State);
            });
        }

        [Fact]
        public void TheNextWaveActivatesEachSpawnPointOnce()
        {
            Waves(p =>
            {
                Begin(5);
                List<WorldObject> active = new List<WorldObject>(WorldObject.ActiveWorldObjectList);
                Add(16);
                for (int alive = 16; alive > 1; alive--)
                    Assert.False(WaveMachanic.KillBot());
                Assert.True(WaveMachanic.KillBot());

                // Wave 7 spawns from the same points as wave 6.
                Begin(6);
                Assert.Equal(active, WorldObject.ActiveWorldObjectList);
            });
        }

        static WaveStates State
        {
            get { return (WaveStates)GameHost.Field(typeof(WaveMachanic), "currentWaveState"); }
        }

        /// <summary>Frames of 999 ms.</summary>
        static void Tick(int frames)
        {
            TimeSpan frame = TimeSpan.FromMilliseconds(999);
            for (int i = 0; i < frames; i++)
                WaveMachanic.Update(new GameTime(TimeSpan.Zero, frame, TimeSpan.Zero, frame), 0);
        }

        static void Add(int bots)
        {
            for (int i = 0; i < bots; i++)
                WaveMachanic.AddBot();
        }

        /// <summary>Starts the wave (0-based) and runs it, as SpawnWave and the next frame do.</summary>
        static void Begin(int wave)
        {
            WaveMachanic.CurrentWave = wave;
            WaveMachanic.StartCurrentWave();
            Assert.Equal(WaveStates.Start, State);
            Tick(1);
            Assert.Equal(WaveStates.Running, State);
        }

        /// <summary>
        /// Runs the body on the loaded level's waves with a live player of three lives, then puts
        /// back what the waves touch (the player, the active spawn points, the wave-end message).
        /// </summary>
        static void Waves(Action<player> body)
        {
            RuleLevel.Loaded();
            player p = EngineGame.m_Players[(int)EngineGame.controllingPlayer];
            float health = p.health;
            int lives = p.numOfLives;
            bool fpsMode = input.gotoFPSMode;
            int overWaves = YuchaWastelandLevel.overWaveCount;
            UnlockCameraParameters.UnlockCameraState camera = UnloackMachanic.unlockCamera.state;
            List<WorldObject> active = new List<WorldObject>(WorldObject.ActiveWorldObjectList);
            try
            {
                p.health = 100;
                p.numOfLives = 3;
                UnloackMachanic.unlockCamera.state = UnlockCameraParameters.UnlockCameraState.InActive;
                WaveMachanic.ResetPlayerDeath();
                WaveMachanic.Reset();
                // Takes up a forced start a respawn may have left.
                WaveMachanic.StartCurrentWave();
                body(p);
            }
            finally
            {
                WaveMachanic.Reset();
                p.health = health;
                p.numOfLives = lives;
                input.gotoFPSMode = fpsMode;
                YuchaWastelandLevel.overWaveCount = overWaves;
                UnloackMachanic.unlockCamera.state = camera;
                WorldObject.ActiveWorldObjectList.Clear();
                WorldObject.ActiveWorldObjectList.AddRange(active);
                TimeSpan later = TimeSpan.FromSeconds(10);
                Menu.UpdateDisplayMessages(new GameTime(TimeSpan.Zero, later, TimeSpan.Zero, later));
            }
        }
    }
}
