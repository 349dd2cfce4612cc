using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// Anything with a place in the world, such as a sound emitter (AudioManager reads its
    /// position and orientation). An interface, because its implementers declare these
    /// properties without override.
    /// </summary>
    public interface TransformObject
    {
        /// <summary>The position in the world.</summary>
        Vector3 Translation { get; set; }

        /// <summary>The world transform; its Forward and Up orient a 3-D sound.</summary>
        Matrix Transform { get; set; }
    }
}
