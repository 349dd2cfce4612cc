using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// A mutant as its group, the waypoint router and the physics world see it (Bot implements
    /// it).
    /// </summary>
    public interface IBotGroup
    {
        /// <summary>Where the mutant stands.</summary>
        Vector3 Position { get; set; }

        /// <summary>Where the mutant is going in the end.</summary>
        Vector3 TargetPosition { get; set; }

        /// <summary>The next waypoint on the way to the target.</summary>
        Vector3 WaypointPosition { get; set; }

        /// <summary>A hit on a bone: damage, and a push of the animation along axis.</summary>
        void AddHit(ref Vector3 axis, float force, PhysicsBoneMap bone, int damage);
    }
}
