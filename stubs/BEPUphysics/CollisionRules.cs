// Stand-in for BEPUphysics 0.x: CollisionGroup, CollisionRule and CollisionRules (headless; written from the game's calls).
using System.Collections.Generic;
using BEPUphysics.Entities;

namespace BEPUphysics
{
    /// <summary>A group of bodies (kept as a handle only).</summary>
    public class CollisionGroup
    {
    }

    /// <summary>How a pair of bodies is treated (stored, not applied by the stand-in).</summary>
    public enum CollisionRule
    {
        /// <summary>The default: detect and respond.</summary>
        Normal,
        /// <summary>Detect contacts but do not respond to them.</summary>
        NoSolver,
        /// <summary>Skip the pair in the broad phase.</summary>
        NoBroadPhase,
        /// <summary>Never make a pair.</summary>
        NoPair
    }

    /// <summary>The collision rules of one body.</summary>
    public class CollisionRules
    {
        /// <summary>Rules for pairs with particular bodies.</summary>
        public Dictionary<Entity, CollisionRule> specificEntities = new Dictionary<Entity, CollisionRule>();
        /// <summary>The body's own rule.</summary>
        public CollisionRule personal;
    }
}
