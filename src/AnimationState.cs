namespace Engine
{
    /// <summary>
    /// Container for properties of an animation.
    /// </summary>
    public struct AnimationState
    {
        public string name;
        public uint flags;
        public float moveSpeed; // Speed the character moves during this animation
        public float blendTime;
        public SkinnedModel.AnimationClip clip;
        public AnimType aType;
        public Anim aTag;
        /// <param name="n">Name of the animation</param>
        /// <param name="f">Int of the flagged enumeration.</param>
        /// <param name="s">Speed the character moves while playing this animation</param>
        /// <param name="bt">Blend time</param>
        /// <param name="ac">Animation Clip</param>
        /// <param name="at">Animation type</param>
        public AnimationState(string n, uint f, float s, float bt, SkinnedModel.AnimationClip ac, AnimType at)
        {
            this.name = n;
            this.flags = f;
            moveSpeed = s;
            this.blendTime = bt;
            this.clip = ac;
            this.aType = at;
            // Set to the count member until a specific animation tag is assigned.
            this.aTag = Anim.NumOfAnimations;
        }
    }
}
