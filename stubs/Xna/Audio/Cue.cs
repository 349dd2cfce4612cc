// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio.Cue and AudioStopOptions (XACT; headless, no
// sound; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>How a cue stops.</summary>
    public enum AudioStopOptions
    {
        /// <summary>As the sound designer set it.</summary>
        AsAuthored,
        /// <summary>At once.</summary>
        Immediate
    }

    /// <summary>
    /// One play of a sound. It has no length: once played it stops at its engine's next Update, unless paused.
    /// </summary>
    public class Cue : IDisposable
    {
        private enum State { Prepared, Playing, Paused, Stopped }

        private readonly AudioEngine m_Engine;
        private readonly string m_Name;
        // Written by the game's threads and by AudioEngine.Update, so reads and writes take the lock.
        private State m_State = State.Prepared;

        internal Cue(AudioEngine engine, string name)
        {
            m_Engine = engine;
            m_Name = name;
        }

        /// <summary>The cue's name in its sound bank.</summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>Whether the cue is paused.</summary>
        public bool IsPaused
        {
            get { lock (this) { return m_State == State.Paused; } }
        }

        /// <summary>Whether the cue has stopped (played to its end, stopped or disposed).</summary>
        public bool IsStopped
        {
            get { lock (this) { return m_State == State.Stopped; } }
        }

        /// <summary>Plays the cue; it ends at the engine's next Update.</summary>
        public void Play()
        {
            lock (this)
            {
                m_State = State.Playing;
            }
            m_Engine.Register(this);
        }

        /// <summary>
        /// Not in XNA: the emitter position of the last Apply3D, null before one; lets a test read what was applied.
        /// </summary>
        public Vector3? Position3D { get; private set; }

        /// <summary>Places the cue's sound as the listener hears it from the emitter (the emitter's position is stored).</summary>
        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
            Position3D = emitter.Position;
        }

        /// <summary>Pauses a playing cue.</summary>
        public void Pause()
        {
            lock (this)
            {
                if (m_State == State.Playing)
                {
                    m_State = State.Paused;
                }
            }
        }

        /// <summary>Resumes a paused cue.</summary>
        public void Resume()
        {
            lock (this)
            {
                if (m_State == State.Paused)
                {
                    m_State = State.Playing;
                }
            }
        }

        /// <summary>Stops the cue.</summary>
        public void Stop(AudioStopOptions options)
        {
            lock (this)
            {
                m_State = State.Stopped;
            }
        }

        /// <summary>Releases the cue; it counts as stopped.</summary>
        public void Dispose()
        {
            Stop(AudioStopOptions.Immediate);
        }

        /// <summary>
        /// Ends the cue if it is playing. Returns true when the engine no longer needs to hold it.
        /// </summary>
        internal bool EndIfPlaying()
        {
            lock (this)
            {
                if (m_State == State.Playing)
                {
                    m_State = State.Stopped;
                }
                return m_State != State.Paused;
            }
        }
    }
}
