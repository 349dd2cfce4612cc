// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio.AudioEngine and AudioCategory (XACT; headless,
// no sound; written from the game's calls).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// The XACT engine. Plays nothing: a played cue has no length, so Update stops every cue that is playing.
    /// </summary>
    public class AudioEngine : IDisposable
    {
        // Cues played on this engine and not yet stopped; paused ones wait here until resumed.
        private readonly List<Cue> m_Cues = new List<Cue>();
        // Category volumes live here, so every copy of an AudioCategory struct sees the same value.
        private readonly Dictionary<string, float> m_Volumes = new Dictionary<string, float>();

        /// <summary>Creates the engine from an XACT settings file (the file is not read).</summary>
        public AudioEngine(string settingsFile)
        {
        }

        /// <summary>Advances the engine: every playing cue reaches its end.</summary>
        public void Update()
        {
            lock (m_Cues)
            {
                for (int i = m_Cues.Count - 1; i >= 0; i--)
                {
                    if (m_Cues[i].EndIfPlaying())
                    {
                        m_Cues.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>Gets the category of the given name (any name; volume 1 until set).</summary>
        public AudioCategory GetCategory(string name)
        {
            return new AudioCategory(this, name);
        }

        /// <summary>Releases the engine.</summary>
        public void Dispose()
        {
            lock (m_Cues)
            {
                m_Cues.Clear();
            }
        }

        internal void Register(Cue cue)
        {
            lock (m_Cues)
            {
                if (!m_Cues.Contains(cue))
                {
                    m_Cues.Add(cue);
                }
            }
        }

        internal float this[string category]
        {
            get { lock (m_Volumes) { float v; return m_Volumes.TryGetValue(category, out v) ? v : 1.0f; } }
            set { lock (m_Volumes) { m_Volumes[category] = value; } }
        }
    }

    /// <summary>
    /// A named group of cues (a struct, as in XNA); its volume is kept by its engine.
    /// </summary>
    public struct AudioCategory
    {
        private readonly AudioEngine m_Engine;
        private readonly string m_Name;

        internal AudioCategory(AudioEngine engine, string name)
        {
            m_Engine = engine;
            m_Name = name;
        }

        /// <summary>The category's name.</summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// The stored volume. Not in XNA: lets a test read what SetVolume stored.
        /// </summary>
        public float Volume
        {
            get { return m_Engine[m_Name]; }
        }

        /// <summary>Stores the volume of every cue in the category.</summary>
        public void SetVolume(float volume)
        {
            m_Engine[m_Name] = volume;
        }
    }
}
