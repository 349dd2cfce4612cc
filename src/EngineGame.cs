using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    /// <summary>
    /// The game: owns the device, content, effects, sound, players, saves and the menu manager.
    /// Everything the rest of the code reaches is static, since there is only ever one game.
    /// </summary>
    public class EngineGame : Game
    {
        #region Nested types

        /// <summary>
        /// Technique and parameter handles of one effect, bound by field name. The same struct
        /// serves both effects; a name the effect lacks stays null.
        /// </summary>
        public struct EffectParametersStruct
        {
            /// <summary>Techniques of the main effect.</summary>
            public EffectTechnique T_NormalMapping, T_Skinned, T_SkyDome, T_Water, T_PhysicsObject,
                T_DrawWeaponUI, T_NewDraw2DIcon, T_Draw2DIcon, T_Draw2DAlphaTest, T_DrawMap, T_DrawMapMarker,
                T_DrawScore, T_DrawGamerTag, T_PresentBackBuffer, T_HDRDownSample, T_HDRGaussianBlurHorz,
                T_HDRToneMap, T_HDRToneMapNoFog, T_HDRToneMapNoBloom;
            /// <summary>Techniques of the material effect (T_Skinned above is in both).</summary>
            public EffectTechnique T_FPSWeapon, T_SkinnedShadow, T_PropTwoTextures, T_DecalsMaterial,
                T_ShadowMapProps, T_ShadowMapProps2, T_PropFoilage, T_DrawReticle;
            /// <summary>Matrices and the bone palette.</summary>
            public EffectParameter matWorld, matView, matProj, matViewProj, matWorldViewProj, matRotation,
                matTexProj, matTexProj2, matLightViewProj, matLightViewProj2, matBones;
            /// <summary>Textures.</summary>
            public EffectParameter Texture0, Texture1, Texture2, Texture3, TextureShadowMap, TextureShadowMap2,
                EnvMap0, skinnedDiffuse, skinnedNormal, fpsHandsDiffuse, fpsHandsNormal, fpsWeaponDiffuse,
                fpsWeaponNormal, propDiffuse1, propDiffuse2, propNormal1, propNormal2, decalsDiffuse, decalsNormal;
            /// <summary>Lighting, fog and material values.</summary>
            public EffectParameter vecLightPosition, vecLightDirection, vecLightColor, vecAmbientLightColor,
                vecEyePosition, vecViewDirection, vecFogColor, vecWorldOffset, fShininess, fSpecularPower,
                fReflectiveness, uvDisplacement;
            /// <summary>Bloom and tone-map values.</summary>
            public EffectParameter fBloomThresh, fBloomIntensity, fBaseIntensity, fBloomSaturation,
                fBaseSaturation, hGaussianScale, vGaussianScale, fDamage;
            /// <summary>HUD and map values.</summary>
            public EffectParameter vecMapOffset, vecScoreUVOffset, iconAlphaBlend, weaponBulletUVOffset,
                reticlePosition;

            /// <summary>
            /// Binds every field to the technique or parameter of the same name in the effect.
            /// </summary>
            public static EffectParametersStruct Bind(Effect effect)
            {
                // Boxed so the reflection writes land in one copy, which is then unboxed.
                object handles = new EffectParametersStruct();
                foreach (FieldInfo field in typeof(EffectParametersStruct).GetFields())
                {
                    if (field.FieldType == typeof(EffectTechnique))
                        field.SetValue(handles, effect.Techniques[field.Name]);
                    else
                        field.SetValue(handles, effect.Parameters[field.Name]);
                }
                return (EffectParametersStruct)handles;
            }
        }

        /// <summary>
        /// Device, render target and control settings. Fixed for the Xbox 360 at 720p.
        /// </summary>
        public class Settings
        {
            /// <summary>Back buffer size.</summary>
            public int BackBufferSizeX = 1280, BackBufferSizeY = 720;
            /// <summary>Size of the scene render targets.</summary>
            public int RenderTargetSizeX = 1280, RenderTargetSizeY = 720;
            /// <summary>Square sizes of the bloom, reflection and shadow targets.</summary>
            public int BloomTextureSize = 256, ReflectionTextureSize = 512, ShadowTextureSize = 1024;
            /// <summary>Whether the scene goes through the bloom and tone-map passes.</summary>
            public bool EnablePost = true;
            /// <summary>Whether presents wait for the vertical retrace.</summary>
            public bool VerticalSync = true;
            /// <summary>Whether looking up and down is inverted (set by the options).</summary>
            public bool GameInvertPitch = false;
        }

        /// <summary>
        /// One slot of the update/render double buffer: 0 = free to update, 1 = ready to draw.
        /// </summary>
        public struct DataQueueSlot
        {
            /// <summary>0 free, 1 published by the update thread.</summary>
            public int status;
        }

        /// <summary>A save file: its format version first.</summary>
        public class SaveFile
        {
            /// <summary>Save format version; a file of another version is not read.</summary>
            public XMLFileVersion Version = new XMLFileVersion(SaveVersion);
        }

        /// <summary>The high-score save file.</summary>
        public class HighScoreSave : SaveFile
        {
            /// <summary>The ten scores and the ten initials, best first.</summary>
            public string[] Scores, Tags;
        }

        /// <summary>The unlock save file.</summary>
        public class UnlockSave : SaveFile
        {
            /// <summary>One "Name_true" or "Name_false" record per weapon.</summary>
            public string[] Unlocks;
        }

        #endregion

        #region Fields

        const float SaveVersion = 1.3f;
        const string HighScoreFileName = "highscores.xml";
        const string UnlockFileName = "unlocks.xml";
        const int NumWeaponUnlocks = 5;

        static EngineGame game;
        static MenuMgr menuMgr;
        static WaveBank m_WaveBank;
        static Cue menuSong;
        static Cue loadingSong;
        static List<LevelObject> levelSystems = new List<LevelObject>();
        /// <summary>Keeps the save threads from writing the same file at once.</summary>
        static object saveLock = new object();

        /// <summary>The device manager.</summary>
        public static GraphicsDeviceManager m_Graphics;
        /// <summary>Content shared by the whole game, rooted at "Content".</summary>
        public static ContentManager m_Content;
        /// <summary>Content of the level (props, bots), rooted at "Content".</summary>
        public static ContentManager m_LevelAsset;
        /// <summary>The full-screen viewport.</summary>
        public static Viewport m_DefaultViewport;
        /// <summary>Split-screen layouts: [number of players - 1][player slot].</summary>
        public static Viewport[][] m_PlayerViewPorts;
        /// <summary>Whether a cursor is shown; the level turns it off.</summary>
        public static bool ShowCursor = false;
        /// <summary>Device, render target and control settings.</summary>
        public static Settings GameSettings = new Settings();

        /// <summary>The main effect and its handles.</summary>
        public static Effect m_Effect;
        /// <summary>Handles into m_Effect.</summary>
        public static EffectParametersStruct m_EffectParams;
        /// <summary>The material effect (props, weapons, bots).</summary>
        public static Effect MaterialEffect;
        /// <summary>Handles into MaterialEffect.</summary>
        public static EffectParametersStruct MaterialParams;

        /// <summary>The player slots: the four local ones, indexed by PlayerIndex, then the remote ones.</summary>
        public static player[] m_Players;
        /// <summary>The pad that plays.</summary>
        public static PlayerIndex controllingPlayer = PlayerIndex.One;
        /// <summary>Player pad control.</summary>
        public static input Input;
        /// <summary>The random numbers every system shares.</summary>
        public static Random randNum = new Random();
        /// <summary>The network session manager.</summary>
        public static Network NetSession;
        /// <summary>Time of the current frame; never null.</summary>
        public static GameTime m_CurrentGameTime = new GameTime();
        /// <summary>The signed-in profile's picture and its width in pixels.</summary>
        public static Texture2D gamerPicture;
        /// <summary>Width of gamerPicture; 64, the size of a gamer picture, when there is none.</summary>
        public static int gamerPictureWidth = 64;

        /// <summary>Guards the data queue status and indices between the update and draw threads.</summary>
        public static Mutex m_UpdateMutex = new Mutex();
        /// <summary>Guards the physics space while it steps.</summary>
        public static Mutex m_PhysicsMutex = new Mutex();
        /// <summary>Set once the update thread is up.</summary>
        public static bool m_MutexIsSet = false;
        /// <summary>Whether the gameplay update thread runs.</summary>
        public static bool m_UpdateThreadRunning = false;
        /// <summary>The two slots of the update/render double buffer.</summary>
        public static DataQueueSlot[] m_DataQueue = new DataQueueSlot[2];
        /// <summary>Slot the update thread writes next.</summary>
        public static int m_DataQueueUpdate = 0;
        /// <summary>Slot the draw thread reads next.</summary>
        public static int m_DataQueueRender = 0;

        /// <summary>The particle system.</summary>
        public static particles m_Particles;
        /// <summary>Bullet-hole decals.</summary>
        public static StickersClass Stickers;
        /// <summary>The height-map terrain.</summary>
        public static Terrain Terrain;
        /// <summary>Positional sound cues.</summary>
        public static AudioManager audioManager;
        /// <summary>XACT engine and sound bank for music and plain cues.</summary>
        public static AudioEngine m_SoundEngine;
        /// <summary>Sound bank of m_SoundEngine.</summary>
        public static SoundBank m_SoundBank;
        /// <summary>Music volume, 0..1.</summary>
        public static float inGameMusicVolume = 1.0f;

        /// <summary>The open save container, or null without a storage device.</summary>
        public static StorageContainer m_Container;
        /// <summary>Ten scores as zero-padded digit strings, best first.</summary>
        public static string[] highScoreNum = new string[10];
        /// <summary>Ten three-letter initials matching highScoreNum.</summary>
        public static string[] highScoreTag = new string[10];
        /// <summary>Unlock records "Name_true"/"Name_false" in unlock order (M4, AK47, SW50, Mac10, Shotgun).</summary>
        public static string[] unlocksInFile = new string[NumWeaponUnlocks];
        /// <summary>Weapons unlocked by the last wave end.</summary>
        public static string[] currentUnlockNames = new string[NumWeaponUnlocks];
        /// <summary>Count in currentUnlockNames.</summary>
        public static int numUnlockNames = 0;

        #endregion

        #region Initialization

        /// <summary>
        /// Creates the device manager and its settings component before the device exists.
        /// </summary>
        public EngineGame()
        {
            game = this;
            m_Graphics = new GraphicsDeviceManager(this);
            Components.Add(new GfxComponent(this, m_Graphics));

            Content.RootDirectory = "Content";
            m_Content = Content;
            m_LevelAsset = new ContentManager(Services, "Content");

            audioManager = new AudioManager(this);
            Components.Add(audioManager);
        }

        /// <summary>
        /// Loads the shared resources, players and saves, then builds the menus and starts the
        /// menu music. The order matters: menus and players need all that comes before them.
        /// </summary>
        protected override void LoadContent()
        {
            m_DefaultViewport = GraphicsDevice.Viewport;
            m_PlayerViewPorts = BuildPlayerViewPorts(m_DefaultViewport);

            m_Effect = m_Content.Load<Effect>(@"effects\engine");
            m_EffectParams = EffectParametersStruct.Bind(m_Effect);
            MaterialEffect = m_Content.Load<Effect>(@"effects\material");
            MaterialParams = EffectParametersStruct.Bind(MaterialEffect);

            m_SoundEngine = new AudioEngine(@"Content\Audio\sounds.xgs");
            m_WaveBank = new WaveBank(m_SoundEngine, @"Content\Audio\WaveBank.xwb");
            m_SoundBank = new SoundBank(m_SoundEngine, @"Content\Audio\SoundBank.xsb");
            SetInGameMusicVolume(inGameMusicVolume);

            PhysicsWorldXBox.Initialize();
            Weapons.Initialize();
            m_Particles = new particles();
            Stickers = new StickersClass();
            Terrain = new Terrain();
            NetSession = new Network();
            Input = new input();
            Input.Initialize();

            // No profile or no picture leaves the picture null and the width at its default.
            SignedInGamer gamer = Gamer.SignedInGamers[controllingPlayer];
            if (gamer != null)
                gamerPicture = gamer.GetProfile().GamerPicture;
            if (gamerPicture != null)
                gamerPictureWidth = gamerPicture.Width;

            OpenContainer();
            LoadHighScores();
            LoadUnlocks();

            // Each player builds its pause and options menus, so the content above comes first.
            // Slots 0 to 3 are the local players; Network.GamerJoined puts remote gamers after them.
            m_Players = new player[Network.MaxGamers];
            for (int i = 0; i < m_Players.Length; i++)
            {
                m_Players[i] = new player(this, i);
                m_Players[i].LoadContent();
            }

            menuMgr = new MenuMgr(this);
            menuMgr.LoadContent();

            // The main menu's MakeActive starts the song later on, but it is not run at boot.
            PlayMenuSong();
        }

        /// <summary>
        /// Split-screen layouts for one to four players: full, top/bottom, top plus two
        /// bottom quarters, four quarters.
        /// </summary>
        static Viewport[][] BuildPlayerViewPorts(Viewport full)
        {
            int w = full.Width, h = full.Height, hw = w / 2, hh = h / 2;
            return new Viewport[][]
            {
                new Viewport[] { full },
                new Viewport[] { Part(full, 0, 0, w, hh), Part(full, 0, hh, w, hh) },
                new Viewport[] { Part(full, 0, 0, w, hh), Part(full, 0, hh, hw, hh), Part(full, hw, hh, hw, hh) },
                new Viewport[] { Part(full, 0, 0, hw, hh), Part(full, hw, 0, hw, hh), Part(full, 0, hh, hw, hh), Part(full, hw, hh, hw, hh) },
            };
        }

        static Viewport Part(Viewport full, int x, int y, int width, int height)
        {
            Viewport v = full;
            v.X = full.X + x;
            v.Y = full.Y + y;
            v.Width = width;
            v.Height = height;
            return v;
        }

        #endregion

        #region Device and level access

        /// <summary>The running game.</summary>
        public static Game GetGame()
        {
            return game;
        }

        /// <summary>The graphics device.</summary>
        public static GraphicsDevice GetDevice()
        {
            return m_Graphics.GraphicsDevice;
        }

        /// <summary>
        /// Starts loading a level: its terrain, then the level itself on the loader thread. When a
        /// level is already loaded, its own LoadLevel resets play instead.
        /// </summary>
        public static void LoadLevel(string levelName)
        {
            Terrain.LoadTerrain(levelName);

            if (GameplayScreen.currentLevel == null)
                GameplayScreen.LoadLevel();
            else
                GameplayScreen.currentLevel.LoadLevel();
        }

        /// <summary>
        /// Registers a level system whose LoadLevel runs once the level has loaded.
        /// </summary>
        public static void RegisterLevelSystem(LevelObject system)
        {
            // Props register from the loader thread while the main thread may read the list.
            lock (levelSystems)
            {
                if (!levelSystems.Contains(system))
                    levelSystems.Add(system);
            }
        }

        /// <summary>
        /// Runs LoadLevel on every registered level system, after the level has loaded.
        /// </summary>
        public static void LoadSystems()
        {
            lock (levelSystems)
            {
                foreach (LevelObject system in levelSystems)
                    system.LoadLevel();
            }
        }

        #endregion

        #region Music and video

        /// <summary>
        /// Keeps the volume within 0..1, writes it back and applies it to the music category.
        /// </summary>
        public static void SetInGameMusicVolume(float volume)
        {
            inGameMusicVolume = MathHelper.Clamp(volume, 0.0f, 1.0f);
            if (m_SoundEngine != null)
                m_SoundEngine.GetCategory("Music").SetVolume(inGameMusicVolume);
        }

        /// <summary>Starts the menu music unless it is already playing.</summary>
        public static void PlayMenuSong()
        {
            menuSong = PlaySong(menuSong, "menusong");
        }

        /// <summary>Stops the menu music at once.</summary>
        public static void StopMenuSong()
        {
            if (menuSong != null)
                menuSong.Stop(AudioStopOptions.Immediate);
        }

        /// <summary>Starts the loading music unless it is already playing.</summary>
        public static void PlayLoadingSong()
        {
            loadingSong = PlaySong(loadingSong, "loadingsong");
        }

        /// <summary>Ends the loading music with the fade-out authored in its cue.</summary>
        public static void FadeOutLoadingSong()
        {
            if (loadingSong != null)
                loadingSong.Stop(AudioStopOptions.AsAuthored);
        }

        static Cue PlaySong(Cue song, string cueName)
        {
            // A cue plays only once, so a stopped song gets a fresh cue.
            if (song == null || song.IsStopped)
            {
                song = m_SoundBank.GetCue(cueName);
                song.Play();
            }
            return song;
        }

        /// <summary>Whether a video plays; the game ships no video.</summary>
        public static bool IsVideoPlaying()
        {
            return false;
        }

        /// <summary>Draws the current video frame; there is none.</summary>
        public static void DisplayVideo()
        {
        }

        /// <summary>Stops the video; there is none.</summary>
        public static void StopVideo()
        {
        }

        #endregion

        #region Saves

        /// <summary>
        /// Opens the save container on the storage device the player picks. Without a device the
        /// game runs on and nothing is saved.
        /// </summary>
        static void OpenContainer()
        {
            IAsyncResult result = Guide.BeginShowStorageDeviceSelector(null, null);
            StorageDevice device = Guide.EndShowStorageDeviceSelector(result);
            if (device != null)
                m_Container = device.OpenContainer("Engine");
        }

        /// <summary>
        /// Reads the high scores; a missing or foreign file leaves ten empty rows.
        /// </summary>
        static void LoadHighScores()
        {
            for (int i = 0; i < highScoreNum.Length; i++)
            {
                highScoreNum[i] = "0000";
                highScoreTag[i] = "---";
            }

            HighScoreSave save = ReadFile<HighScoreSave>(HighScoreFileName);
            if (save != null && save.Scores != null && save.Tags != null &&
                save.Scores.Length == highScoreNum.Length && save.Tags.Length == highScoreTag.Length &&
                Array.IndexOf(save.Scores, null) < 0 && Array.IndexOf(save.Tags, null) < 0)
            {
                save.Scores.CopyTo(highScoreNum, 0);
                save.Tags.CopyTo(highScoreTag, 0);
            }
        }

        /// <summary>
        /// Reads the unlock records; without a file only the SW50, the starting pistol, is open.
        /// </summary>
        static void LoadUnlocks()
        {
            for (int i = 0; i < NumWeaponUnlocks; i++)
                unlocksInFile[i] = UnloackMachanic.unlockSaveNames[i] + (i == (int)UnlockTypes.SW50 ? "_true" : "_false");

            UnlockSave save = ReadFile<UnlockSave>(UnlockFileName);
            if (save != null && save.Unlocks != null && save.Unlocks.Length == NumWeaponUnlocks)
            {
                for (int i = 0; i < NumWeaponUnlocks; i++)
                {
                    // A record of another weapon or without '_' keeps the default.
                    if (save.Unlocks[i] != null && save.Unlocks[i].StartsWith(UnloackMachanic.unlockSaveNames[i] + "_"))
                        unlocksInFile[i] = save.Unlocks[i];
                }
            }
        }

        /// <summary>Saves the high-score table on a worker thread.</summary>
        public static void ThreadSaveHighScore()
        {
            HighScoreSave save = new HighScoreSave();
            // Copies, since the table menu keeps editing the arrays while the thread writes.
            save.Scores = (string[])highScoreNum.Clone();
            save.Tags = (string[])highScoreTag.Clone();
            StartSave(HighScoreFileName, save);
        }

        /// <summary>
        /// Marks the weapons of the last wave end as unlocked and saves the records on a worker
        /// thread. A weapon once unlocked stays so.
        /// </summary>
        public static void ThreadSaveUnlock()
        {
            for (int i = 0; i < numUnlockNames; i++)
            {
                for (int j = 0; j < NumWeaponUnlocks; j++)
                {
                    if (unlocksInFile[j].StartsWith(currentUnlockNames[i] + "_"))
                        unlocksInFile[j] = currentUnlockNames[i] + "_true";
                }
            }

            UnlockSave save = new UnlockSave();
            save.Unlocks = (string[])unlocksInFile.Clone();
            StartSave(UnlockFileName, save);
        }

        static void StartSave(string fileName, object save)
        {
            StorageContainer container = m_Container;
            if (container == null)
                return;

            // A foreground thread, so a save still running at exit finishes first.
            Thread thread = new Thread(delegate() { WriteFile(container, fileName, save); });
            thread.Start();
        }

        static void WriteFile(StorageContainer container, string fileName, object save)
        {
            lock (saveLock)
            {
                try
                {
                    using (FileStream stream = File.Create(Path.Combine(container.Path, fileName)))
                        new XmlSerializer(save.GetType()).Serialize(stream, save);
                }
                catch (IOException)
                {
                    // A device pulled mid-save loses this save only.
                }
            }
        }

        static T ReadFile<T>(string fileName) where T : SaveFile
        {
            if (m_Container == null)
                return null;

            string path = Path.Combine(m_Container.Path, fileName);
            if (!File.Exists(path))
                return null;

            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    T save = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    return save.Version.xmlVersion == SaveVersion ? save : null;
                }
            }
            catch (InvalidOperationException)
            {
                // A damaged file reads as no file.
                return null;
            }
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Runs one frame of the session, sound and menus.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            m_CurrentGameTime = gameTime;

            NetSession.Update(gameTime);
            // Cues of m_SoundBank advance and stop only through their own engine.
            m_SoundEngine.Update();
            menuMgr.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Clears the back buffer and draws the visible menus, gameplay included.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            menuMgr.Draw(gameTime);

            base.Draw(gameTime);
        }

        #endregion
    }
}
