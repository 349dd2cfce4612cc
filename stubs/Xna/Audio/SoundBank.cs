// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio.SoundBank and WaveBank (XACT; headless, no
// sound; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// A bank of cues. Its file is not read, so it has a cue for any name.
    /// </summary>
    public class SoundBank : IDisposable
    {
        private readonly AudioEngine m_Engine;

        /// <summary>Creates the bank on an engine from a sound bank file (not read).</summary>
        public SoundBank(AudioEngine audioEngine, string filename)
        {
            m_Engine = audioEngine;
        }

        /// <summary>Gets a new, prepared cue of the given name.</summary>
        public Cue GetCue(string name)
        {
            return new Cue(m_Engine, name);
        }

        /// <summary>Releases the bank.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A bank of waves; holds nothing here.
    /// </summary>
    public class WaveBank : IDisposable
    {
        /// <summary>Creates the bank on an engine from a wave bank file (not read).</summary>
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        /// <summary>Releases the bank.</summary>
        public void Dispose()
        {
        }
    }
}
