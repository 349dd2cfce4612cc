// Stand-in for the XNA Skinned Model sample: SkinnedModel.SkinningData (headless; written from the game's calls).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>A skinned model's skeleton and clips (the model's Tag).</summary>
    public class SkinningData
    {
        /// <summary>Makes the data.</summary>
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<Matrix> inverseBindPose, List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        /// <summary>Clips by name.</summary>
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }
        /// <summary>Each bone's transform relative to its parent at rest.</summary>
        public List<Matrix> BindPose { get; private set; }
        /// <summary>Each bone's inverse rest world transform.</summary>
        public List<Matrix> InverseBindPose { get; private set; }
        /// <summary>Each bone's parent index (-1 for the root); parents come before children.</summary>
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
