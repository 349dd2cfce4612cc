using System;

namespace Engine
{
    /// <summary>
    /// Event arguments for the animation.
    /// </summary>
    public class AnimationEventArgs : EventArgs
    {
        /// <summary>
        /// True when this event marks a switch to a new animation.
        /// </summary>
        public bool StartedNewAnimation;
        public Anim CurrentAnimation;
        public AnimType CurrentAnimationType;
    }
}
