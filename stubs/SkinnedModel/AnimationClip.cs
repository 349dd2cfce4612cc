// Stand-in for the XNA Skinned Model sample: SkinnedModel.AnimationClip (headless; written from the game's calls).
using System;
using System.Collections.Generic;

namespace SkinnedModel
{
    /// <summary>An animation: keyframes sorted by time.</summary>
    public class AnimationClip
    {
        /// <summary>Makes a clip.</summary>
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        /// <summary>Length of the clip.</summary>
        public TimeSpan Duration { get; private set; }
        /// <summary>The keyframes, sorted by time.</summary>
        public List<Keyframe> Keyframes { get; private set; }
    }
}
