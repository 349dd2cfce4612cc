/*
 * Runs a static wave cycle driven by per-wave parameters loaded from content: each entry gives a
 * start delay, a total bot quota, a cap on living bots and which spawner types may be used.
 * StartCurrentWave moves the state to Start, Update turns Start into Running once the unlock
 * camera finishes, AddBot moves it to Done when the quota is met, and KillBot ends the wave when
 * the last living bot dies. Reset gathers spawn points by type from the world groups,
 * SetSpawnPoints activates them per wave, and EndCurrentWave marks them Done. UpdatePlayerDead
 * runs inside every Update and shares its timers with DrawPlayerDead, which fades the screen
 * during death and respawn. Initialize must run before Reset, which reads the first list entry.
 */
using Engine;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework;

namespace Engine
{
    public class WaveMachanic
    {
        private const bool CreateWaveListXML = false;

        /// <summary>
        /// Starts at 8 but is replaced by the loaded list's count, so it always matches WavesList
        /// after Initialize.
        /// </summary>
        static int NumWaves = 8;
        static List<WaveParameters> WavesList = new List<WaveParameters> ();

        static bool allWavesDone = false;
        public static int CurrentWave { get { return currentWave; } set { currentWave = value; } }
        public static bool AllWavesDone { get { return allWavesDone; } set { allWavesDone = value; } }

        static WaveStates currentWaveState = WaveStates.Ready;

        /// <summary>
        /// numBotsThisWave counts bots spawned so far this wave against the wave's quota, while
        /// maxSpawnedBots caps how many may be alive at the same time.
        /// </summary>
        static int numBotsThisWave = 0;
        static int maxSpawnedBots = 0;

        static int currentWave = 0;
        static int numBotsAlive = 0;
        /// <summary>
        /// Seconds of delay left after a wave goes Running; bots cannot spawn and wave time does
        /// not grow until it reaches zero.
        /// </summary>
        static float startTimer = 0.0f;
        static float timeInCurrentWave = 0.0f;

        static List<SpawnPointObject> spawnCowboyPoints = new List<SpawnPointObject> ();
        static List<SpawnPointObject> spawnTankPoints = new List<SpawnPointObject> ();
        static List<SpawnPointObject> spawnJumperPoints = new List<SpawnPointObject> ();
        static List<SpawnPointObject> spawnFlyerPoints = new List<SpawnPointObject> ();

        static Cue waveEndSound;
        static Cue deathSound;

        /// <summary>
        /// True only on frames where UpdatePlayerDead is inside the death countdown, because that
        /// branch returns before the line that clears it.
        /// </summary>
        public static bool InPlayerDeath = false;
        static bool playerDead = false;
        /// <summary>
        /// Wave index saved at respawn; StartCurrentWave restores it when forceStartWave is set.
        /// </summary>
        static int waveSave = 0;
        static bool spawnPlayer = false;
        static bool forceStartWave = false;
        /// <summary>
        /// Seconds since the player's health hit zero, counted up to 3.5.
        /// </summary>
        static float respawnTimer = 0.0f;
        /// <summary>
        /// Advances at half speed, so each one-unit band lasts two real seconds: 0 to 1 is full
        /// black with text, 1 to 2 fades back in, and anything at or above 2 draws nothing.
        /// </summary>
        static float fadeInTimer = 3.0f;

        public static void Initialize()
        {
            LoadWaveMechanicList();
        }

        public static void ResetPlayerDeath()
        {
            respawnTimer = 0;
        }
        
        public static void Reset()
        {
            allWavesDone = false;
            currentWaveState = WaveStates.Ready;
            numBotsAlive = 0;
            currentWave = 0;
            timeInCurrentWave = 0.0f;

            numBotsThisWave = 0;

            // Uses wave 0's living-bot cap, so the list must hold at least one entry.
            maxSpawnedBots = WavesList[currentWave].maxSpawnedBots;

            LevelObject.mutantGroup.Reset();

            //Get new spawn point lists
            spawnCowboyPoints.Clear();
            spawnTankPoints.Clear();
            spawnJumperPoints.Clear();
            spawnFlyerPoints.Clear();

            // The cast assumes every object of a spawn type is a SpawnPointObject; any other
            // object with that type throws.
            foreach (var worldObjs in WorldObject.WorldObjectGroupList)
            {
                foreach (WorldObject obj in worldObjs.objs)
                {
                    if(obj.Type == WorldObject.ObjectType.SpawnCowboy)
                    {
                        spawnCowboyPoints.Add((SpawnPointObject)obj);  
                    }

                    if(obj.Type == WorldObject.ObjectType.SpawnTank)
                    {
                        spawnTankPoints.Add((SpawnPointObject)obj);  
                    }

                    if(obj.Type == WorldObject.ObjectType.SpawnJumper)
                    {
                        spawnJumperPoints.Add((SpawnPointObject)obj);  
                    }

                    if(obj.Type == WorldObject.ObjectType.SpawnFlyer)
                    {
                        spawnFlyerPoints.Add((SpawnPointObject)obj);  
                    }
                }
            }

            // Takes every spawn point out of play, so nothing spawns until SetSpawnPoints adds
            // back the types the wave allows.
            foreach (SpawnPointObject obj in spawnCowboyPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
                WorldObject.ActiveWorldObjectList.Remove(obj);
            }

            foreach (SpawnPointObject obj in spawnTankPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
                WorldObject.ActiveWorldObjectList.Remove(obj);
            }

            foreach (SpawnPointObject obj in spawnJumperPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
                WorldObject.ActiveWorldObjectList.Remove(obj);
            }

            foreach (SpawnPointObject obj in spawnFlyerPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
                WorldObject.ActiveWorldObjectList.Remove(obj);
            }
        }

        public static void Update(GameTime gameTime, int qIndex)
        {
            // The whole real time of the frame, seconds included. A 16 ms frame gives 0.016 s.
            float totalSeconds = (float)gameTime.ElapsedRealTime.TotalSeconds;
            // Death handling runs first on every frame, whatever the wave state, and can force the
            // state back to Ready or Start.
            UpdatePlayerDead(totalSeconds);
            if (currentWaveState == WaveStates.Start)
            {
                // Past the last wave, the index steps back so WavesList[currentWave] stays valid;
                // with 8 waves, 8 becomes 7.
                if (currentWave >= NumWaves)
                {
                    allWavesDone = true;
                    currentWave = currentWave - 1;
                    return;
                }

                // Wave setup waits while UpdateUnlockCamera returns true, then loads this wave's
                // delay and cap and activates its spawners.
                if (!UnloackMachanic.UpdateUnlockCamera(totalSeconds))
                {
                    numBotsAlive = 0;
                    numBotsThisWave = 0;
                    timeInCurrentWave = 0.0f;

                    startTimer = WavesList[currentWave].startTime;
                    maxSpawnedBots = WavesList[currentWave].maxSpawnedBots;

                    SetSpawnPoints();

                    currentWaveState = WaveStates.Running;
                }
            }
            else if(currentWaveState == WaveStates.Running)
            {
                // With a startTime of 2.0 and 0.016 s frames, about 125 frames pass before
                // timeInCurrentWave starts to grow.
                startTimer -= totalSeconds;

                if(startTimer < 0.0f)
                {
                    timeInCurrentWave += totalSeconds;
                }
            }
        }

        public static void Draw(int qIndex)
        {
        }
        
        public static void UpdatePlayerDead(float eTime)
        {
            // Countdown branch: the player is dead and fewer than 3.5 seconds have passed.
            if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].health <= 0.0f && respawnTimer < 3.5f)
            {
                // respawnTimer is still zero only on the first dead frame, so the cue plays once
                // per death.
                if (respawnTimer <= 0.0f)
                {
                    deathSound = EngineGame.m_SoundBank.GetCue("dead");
                    deathSound.Play();
                }

                respawnTimer += eTime;
                // At 3.5 s the mutants and counters are cleared, a life is lost, and fadeInTimer
                // restarts at 0 for the black screen and fade-in.
                if (respawnTimer >= 3.5f)
                {
                    fadeInTimer = 0.0f;
                    spawnPlayer = true;
                    LevelObject.mutantGroup.Reset();

                    numBotsAlive = 0;
                    numBotsThisWave = 0;
                    timeInCurrentWave = 0.0f;
                    currentWaveState = WaveStates.Ready;

                    EngineGame.m_Players[(int)EngineGame.controllingPlayer].numOfLives -= 1;
                }

                // Forcing Ready on every dead frame keeps any wave from running or spawning during
                // the countdown.
                currentWaveState = WaveStates.Ready;

                InPlayerDeath = true;
                return;
            }
            else if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].health <= 0.0f && fadeInTimer > 1.0f)
            {
                if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].numOfLives <= 0)
                {
                    GameOver();
                }
                else
                {
                    // Respawn restores health and puts the state back to Start at the current
                    // wave, with forceStartWave set so StartCurrentWave returns to that same wave.
                    input.gotoFPSMode = true;

                    spawnPlayer = false;
                    forceStartWave = true;
                    numBotsAlive = 0;
                    numBotsThisWave = 0;
                    timeInCurrentWave = 0.0f;
                    // Clearing respawnTimer lets the next death start a new countdown and play the
                    // sound again.
                    respawnTimer = 0.0f;

                    waveSave = CurrentWave;

                    currentWaveState = WaveStates.Start;

                    EngineGame.m_Players[(int)EngineGame.controllingPlayer].health = 100.0f;

                    fadeInTimer += eTime * 0.5f;
                }
            }
            else
            {
                fadeInTimer += eTime * 0.5f;
            }

            InPlayerDeath = false;
        }

        public static void GameOver()
        {
            // Blocks pause while the high score menu takes over from gameplay.
            InputState.disablePause = true;
            // The next game starts without the fade-in that follows a respawn.
            fadeInTimer = 3.0f;

            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPlaying = false;
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsReady = false;

            GameplayScreen.EndGamePlay();

            MenuMgr.HiddenAll();
            MenuMgr.MakeActive(Menus.HighScore);
            MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn);

            HighScoreMenu.newHighScore = EngineGame.m_Players[(int)EngineGame.controllingPlayer].score;
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPaused = false;
        }
        
        public static void DrawPlayerDead()
        {
            // Pause is allowed by default and blocked again only in the three fade phases below.
            InputState.disablePause = false;

            if (respawnTimer > 2.5f && respawnTimer < 3.5f)
            {
                // Fades to black over the last second of the countdown; at 3.0 s the alpha is (3.0
                // - 2.5) * 255 = 127.
                float alpha = (respawnTimer - 2.5f) * 255;
                MenuMgr.FadeBackBufferToBlack(((int)alpha));

                InputState.disablePause = true;
            }
            else if (fadeInTimer >= 0.0f && fadeInTimer < 1.0f)
            {
                MenuMgr.FadeBackBufferToBlack(255);


                InputState.disablePause = true;
                Viewport viewport = EngineGame.GetGame().GraphicsDevice.Viewport;
                // Starts from the screen centre; subtracting half the measured text size centres
                // the string.
                Vector2 size = new Vector2(viewport.Width / 2, viewport.Height / 2);

                Color txtColour = new Color(255, 255, 255, 255);
                txtColour.R = 240;
                txtColour.G = 240;
                txtColour.B = 240;

                Menu.spriteBatch.Begin();
                // Lives were already taken in UpdatePlayerDead, so zero here means no respawn is
                // coming.
                if(EngineGame.m_Players[(int)EngineGame.controllingPlayer].numOfLives <= 0)
                {
                    size -= Menu.font.MeasureString("Game Over") / 2;
                    Menu.spriteBatch.DrawString(Menu.font, "Game Over", size, txtColour);
                }
                else 
                {
                    size -= Menu.font.MeasureString("Re-Starting Wave...") / 2;
                    Menu.spriteBatch.DrawString(Menu.font, "Re-Starting Wave...", size, txtColour);
                }
                Menu.spriteBatch.End();
            }
            else if (fadeInTimer >= 1.0f && fadeInTimer < 2.0f)
            {
                // Reverses the fade; at 1.5 the black alpha is 255 - 127 = 128, and it reaches 0
                // at 2.0.
                float alpha = (fadeInTimer - 1.0f) * 255;
                MenuMgr.FadeBackBufferToBlack(255 - ((int)alpha));

                InputState.disablePause = true;
            }
        }

        public static void SetPlayerDead()
        {
            playerDead = true;
        }

        public static bool CanSpawnBot
        {
            // A bot may spawn only when the delay has run out, the wave is Running, the living cap
            // is not reached and the wave quota is not used up.
            get  { return (startTimer <= 0.0f && currentWaveState == WaveStates.Running && numBotsAlive < maxSpawnedBots && numBotsThisWave < WavesList[currentWave].numBotsThisWave); }
        }

        public static void AddBot()
        {
            numBotsAlive++;
            numBotsThisWave++;

            // With a quota of 10, the tenth spawn sets Done, which also stops CanSpawnBot from
            // allowing more.
            if(numBotsThisWave >= WavesList[currentWave].numBotsThisWave)
            {
                currentWaveState = WaveStates.Done;
            }
        }

        public static bool KillBot()
        {
            numBotsAlive--;

            // The wave ends only when the quota has been spawned and the last living bot dies;
            // kills before then return false.
            if(numBotsAlive < 1 && currentWaveState == WaveStates.Done)
            {
                EndCurrentWave();
                return true;
            }

            return false;
        }
        
        public static void StartCurrentWave()
        {
            // The respawn path restarts the saved wave even while a wave is Running, which the
            // normal path refuses.
            if(forceStartWave)
            {
                forceStartWave = false;
                CurrentWave = waveSave;
                currentWaveState = WaveStates.Start;
                return;
            }
            if (currentWaveState == WaveStates.Running)
                return;

            // Start is picked up by the next Update, which runs the wave setup.
            currentWaveState = WaveStates.Start;
        }

        static void SetSpawnPoints()
        {
            // Update calls this while the state is still Start, so the guard does not block that
            // call.
            if (currentWaveState == WaveStates.Running)
                return;

            // Each allowed type adds all of its points to the active list, where the points of an
            // earlier wave may still be.
            if (WavesList[currentWave].spawnCowboy)
            {
                foreach (SpawnPointObject obj in spawnCowboyPoints)
                {
                    obj.State = WorldObject.ObjectState.Active;
                    if (!WorldObject.ActiveWorldObjectList.Contains(obj))
                        WorldObject.ActiveWorldObjectList.Add(obj);
                }
            }

            if (WavesList[currentWave].spawnTank)
            {
                foreach (SpawnPointObject obj in spawnTankPoints)
                {
                    obj.State = WorldObject.ObjectState.Active;
                    if (!WorldObject.ActiveWorldObjectList.Contains(obj))
                        WorldObject.ActiveWorldObjectList.Add(obj);
                }
            }

            if (WavesList[currentWave].spawnJumper)
            {
                foreach (SpawnPointObject obj in spawnJumperPoints)
                {
                    obj.State = WorldObject.ObjectState.Active;
                    if (!WorldObject.ActiveWorldObjectList.Contains(obj))
                        WorldObject.ActiveWorldObjectList.Add(obj);
                }
            }

            if (WavesList[currentWave].spawnFlyer)
            {
                foreach (SpawnPointObject obj in spawnFlyerPoints)
                {
                    obj.State = WorldObject.ObjectState.Active;
                    if (!WorldObject.ActiveWorldObjectList.Contains(obj))
                        WorldObject.ActiveWorldObjectList.Add(obj);
                }
            }
        }

        static void EndCurrentWave()
        {
            // Spawn points are marked Done but stay in the active list until Reset removes them.
            foreach (SpawnPointObject obj in spawnCowboyPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
            }

            foreach (SpawnPointObject obj in spawnTankPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
            }

            foreach (SpawnPointObject obj in spawnJumperPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
            }

            foreach (SpawnPointObject obj in spawnFlyerPoints)
            {
                obj.State = WorldObject.ObjectState.Done;
            }

            // The level receives the new index, so after the final wave it equals NumWaves.
            currentWave++;
            if(currentWave >= NumWaves)
            {
                allWavesDone = true;
            }

            GameplayScreen.currentLevel.EndWave(currentWave);

            waveEndSound = EngineGame.m_SoundBank.GetCue("wavecomplete");
            waveEndSound.Play();
        }

        static void InitialXMLCreation()
        {
        }

        static void LoadWaveMechanicList()
        {
            // Loads the wave list through the content pipeline, so the asset must deserialize into
            // a List of WaveParameters.
            WavesList = EngineGame.m_Content.Load<List<WaveParameters>>("level\\WaveMechanicList");
            NumWaves = WavesList.Count;
        }
    }
}
