/*
 * Loads an XACT audio engine, wave bank and sound bank in Initialize, which must run before any
 * cue is played. Play3DCue reuses a pooled Cue3D record, takes a fresh cue from the sound bank,
 * positions it in 3D when asked, starts it and tracks it as active. Each Update releases stopped
 * cues, re-positions the rest from their moving transforms and then advances the audio engine. One
 * listener and one emitter object are shared and overwritten for every cue.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Engine
{
    public class AudioManager : GameComponent
    {
        private AudioEngine audioEngine;
        private WaveBank waveBank;
        private SoundBank soundBank;
        /// <summary>
        /// Shared by every 3D cue and exposed through Listener, so whoever moves it changes how all
        /// cues are heard on the next Apply3D.
        /// </summary>
        private AudioListener listener = new AudioListener();
        private AudioEmitter emitter = new AudioEmitter();

        private List<Cue3D> activeCues = new List<Cue3D>();
        /// <summary>
        /// Recycled Cue3D records; only the wrapper is reused, because each stopped XNA cue is
        /// disposed and a new one is fetched per play.
        /// </summary>
        private Stack<Cue3D> cuePool = new Stack<Cue3D>();

        public AudioManager(Game game) : base(game)
        {
        }


        public override void Initialize()
        {
            audioEngine = new AudioEngine(@"Content\Audio\sounds.xgs");
            waveBank = new WaveBank(audioEngine, @"Content\Audio\WaveBank.xwb");
            soundBank = new SoundBank(audioEngine, @"Content\Audio\SoundBank.xsb");

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Banks are disposed before the engine they were created from.
                if (disposing)
                {
                    this.soundBank.Dispose();
                    this.waveBank.Dispose();
                    this.audioEngine.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The index only advances when nothing is removed, because RemoveAt shifts the next
            // cue into slot i.
            for (int i = 0; i < activeCues.Count; )
            {
                Cue3D cue3D = activeCues[i];

                if (cue3D.Cue.IsStopped)
                {
                    cue3D.Cue.Dispose();
                    cuePool.Push(cue3D);
                    activeCues.RemoveAt(i);
                }
                else
                {
                    Apply3D(cue3D);

                    i++;
                }
            }
            audioEngine.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// Retrieves a 3D cue instance from the cuePool, updating its emitter and bindings, then 
        /// storing it in the list of still active cues. 
        /// </summary>
        public Cue Play3DCue(string cueName,TransformObject emitter,bool is3D)
        {
            Cue3D cue3D;

            // The pool may be empty on the first plays, so a new record is made then.
            if (cuePool.Count > 0)
                cue3D = cuePool.Pop();
            else
                cue3D = new Cue3D();

            cue3D.Is3D = is3D;
            cue3D.Cue = soundBank.GetCue(cueName);
            cue3D.Emitter = emitter;

            // Positioned before Play so the cue starts at the emitter's place instead of jumping
            // there on the next Update.
            if (is3D)
                Apply3D(cue3D);

            cue3D.Cue.Play();

            activeCues.Add(cue3D);

            return cue3D.Cue;
        }


        /// <summary>
        /// Sets the position, forward, and up vector of our test emitter to match that of the
        /// object we are attaching it as, and applies it to the cue with the listener.
        /// </summary>
        private void Apply3D(Cue3D cue3D)
        {
            // Non-3D cues are skipped here, so Update can call this for every active cue.
            if (cue3D.Is3D)
            {
                emitter.Position = cue3D.Emitter.Translation;
                emitter.Forward = cue3D.Emitter.Transform.Forward;
                emitter.Up = cue3D.Emitter.Transform.Up;
                // Velocity is taken from the transform's forward vector, not from measured
                // movement.
                emitter.Velocity = cue3D.Emitter.Transform.Forward;
                cue3D.Cue.Apply3D(listener, emitter);
            }
        }

        public AudioListener Listener
        {
            get { return listener; }
        }

        private class Cue3D
        {
            public bool Is3D;
            public Cue Cue;
            public TransformObject Emitter;
        }
    }
}
