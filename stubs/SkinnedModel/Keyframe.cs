// Stand-in for the XNA Skinned Model sample: SkinnedModel.Keyframe (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>The transform of one bone from a point in time of a clip.</summary>
    public class Keyframe
    {
        /// <summary>Makes a keyframe.</summary>
        public Keyframe(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        /// <summary>Index of the bone.</summary>
        public int Bone { get; private set; }
        /// <summary>Time from the start of the clip.</summary>
        public TimeSpan Time { get; private set; }
        /// <summary>Bone transform relative to its parent.</summary>
        public Matrix Transform { get; private set; }
    }
}
