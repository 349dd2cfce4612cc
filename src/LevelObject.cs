/*
 * Base for level content. It holds a type code (undefined, renderable, physics), an owner,
 * editor-selection state and a load-progress code. Its virtual update, draw, wave and bot hooks
 * are empty here, for subclasses to fill in. Static members are shared by all level objects: the
 * start wave, a mutant bot group, and one ambient sound cue. PlayAmbientSound and StopAmbientSound
 * toggle that cue, and a flag keeps at most one cue running through these calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Engine
{
    /**
     * Generic level object.
     */
    public class LevelObject
    {
        /// <summary>
        /// These statics are shared by every level object, not held per instance.
        /// </summary>
        public static int startWave = 0;
        public static string startWaveName = "";

        public static BotGroup mutantGroup;

        public const int TYPE_UNDEFINED = 0;
        public const int TYPE_RENDERABLE = 1;
        public const int TYPE_PHYSICS = 2;

        /// <summary>
        /// Load-progress codes held in levelLoaded, which starts at READY. LoadLevel moves it to
        /// LOADING.
        /// </summary>
        public const int READY = 0;
        public const int LOADING = 1;
        public const int LOADED = 2;
        public const int LOADED_READY = 3;

        int type = TYPE_UNDEFINED;

        LevelObject owner = null;
        bool isEditorMode = false;

        public WorldObject currentCreateObject = null;
        public WorldObject.GroupList currentGroupSelect = new WorldObject.GroupList();

        int levelLoaded = READY;

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool IsRenderable
        {
            // Only TYPE_RENDERABLE counts as renderable, so physics-only objects report false.
            get { return (type == TYPE_RENDERABLE); }
        }

        public LevelObject Owner 
        { 
            get { return owner; }
            set { owner = value; }
        }

        public bool IsEditorMode
        {
            get { return isEditorMode; }
            set { isEditorMode = value; }
        }

        public WorldObject CurrentCreateObject
        { 
            get { return currentCreateObject; }
            set { currentCreateObject = value; }
        }

        public WorldObject.GroupList CurrentGroupSelect
        {
            get { return currentGroupSelect; }
            set { currentGroupSelect = value; }
        }

        public int LeveLoaded
        {
            get { return levelLoaded; }
            set {levelLoaded = value; }
        }

        public int currentBotCount;

        static bool ambientSoundPlaying = false;
        static Cue ambientSound;

        public int numSpawnedThisWave;
       
        protected bool inWave;

        /// <summary>
        /// Difficulty starts at 0.25 for every level unless a subclass changes it.
        /// </summary>
        protected float deficultyLevel = 0.25f;
        protected int numPlayers;
        protected int numWaves;
        protected int currentWave;
        protected int numWavesPerSteps;
        protected int maxBotSpawnThisWave;
        protected int numBotThisWave;

        public LevelObject()
        {

        }

        public LevelObject(int levelType)
        {
            type = levelType;
        }

        public virtual void LoadLevel()
        {
            // Overrides that skip base leave LeveLoaded and the WorldObject and PropObject
            // initialized flags unchanged.
            LeveLoaded = LOADING;
            WorldObject.Initialized = false;
            PropObject.propInitialized = false;
        }

        public virtual void Update(GameTime gameTime)
        {
            
        }

        public virtual void UpdatePlayer(GameTime gameTime, player playerRef, int qIndex)
        {

        }

        public virtual void Update(GameTime gameTime, int qIndex)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime, player playerRef, int qIndex, RenderPass pass)
        {
            // Non-renderable objects return at once. The base draws nothing either way.
            if(!IsRenderable)
            {
                return;
            }
        }

        //for future use
        public virtual bool Callback(WorldObject e)
        {
            return false;
        }

        public virtual void SpawnBot(WorldObject e)
        {
        }

        public virtual void KillBot()
        {

        }

        public virtual void GimbalCallback(string name)
        {

        }

        public virtual void SpawnWave()
        {
        }

        public virtual void EndWave(int waveNum)
        {
        }

        public static void PlayAmbientSound(string soundName)
        {
            // A second call while a cue plays is ignored, even with a different sound name, until
            // StopAmbientSound runs.
            if (ambientSoundPlaying) return;

            ambientSoundPlaying = true;

            ambientSound = EngineGame.m_SoundBank.GetCue(soundName);
            ambientSound.Play();
        }

        public static void StopAmbientSound()
        {
            // Does nothing if no cue was started, so calling it twice is harmless.
            if (ambientSoundPlaying == false) return;

            ambientSoundPlaying = false;

            // Stops the cue at once rather than letting it play out.
            ambientSound.Stop(AudioStopOptions.Immediate);
        }

    }
}
