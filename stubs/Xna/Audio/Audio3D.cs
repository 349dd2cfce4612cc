// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Audio.AudioListener and AudioEmitter (headless; the
// values are stored only; written from the game's calls).
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>Where a 3D sound is heard from.</summary>
    public class AudioListener
    {
        /// <summary>The listener's position.</summary>
        public Vector3 Position { get; set; }

        /// <summary>The direction the listener faces.</summary>
        public Vector3 Forward { get; set; }

        /// <summary>The listener's up direction.</summary>
        public Vector3 Up { get; set; }

        /// <summary>The listener's velocity.</summary>
        public Vector3 Velocity { get; set; }
    }

    /// <summary>Where a 3D sound comes from.</summary>
    public class AudioEmitter
    {
        /// <summary>The emitter's position.</summary>
        public Vector3 Position { get; set; }

        /// <summary>The direction the emitter faces.</summary>
        public Vector3 Forward { get; set; }

        /// <summary>The emitter's up direction.</summary>
        public Vector3 Up { get; set; }

        /// <summary>The emitter's velocity.</summary>
        public Vector3 Velocity { get; set; }
    }
}
