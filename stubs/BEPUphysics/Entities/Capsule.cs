// Stand-in for BEPUphysics 0.x: BEPUphysics.Entities.Capsule (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>A capsule body along its local Y axis.</summary>
    public class Capsule : Entity
    {
        private readonly float m_Length;
        private readonly float m_Radius;

        /// <summary>A dynamic capsule; length is that of the segment between the end caps.</summary>
        public Capsule(Vector3 center, float length, float radius, float mass)
            : base(center, mass)
        {
            m_Length = length;
            m_Radius = radius;
        }

        internal override float HalfHeight()
        {
            return Math.Abs(m_Orientation.M22) * m_Length * 0.5f + m_Radius;
        }
    }
}
