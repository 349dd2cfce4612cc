// Stand-in for BEPUphysics 0.x: BEPUphysics.Entities.Box (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>A box body.</summary>
    public class Box : Entity
    {
        private readonly Vector3 m_Half;

        /// <summary>A static box.</summary>
        public Box(Vector3 center, float width, float height, float length)
            : this(center, width, height, length, 0f)
        {
        }

        /// <summary>A dynamic box.</summary>
        public Box(Vector3 center, float width, float height, float length, float mass)
            : base(center, mass)
        {
            m_Half = new Vector3(width, height, length) * 0.5f;
        }

        /// <summary>Half sizes of the box's world-aligned bounds.</summary>
        internal Vector3 HalfExtents()
        {
            Matrix r = m_Orientation;
            return new Vector3(
                Math.Abs(r.M11) * m_Half.X + Math.Abs(r.M21) * m_Half.Y + Math.Abs(r.M31) * m_Half.Z,
                Math.Abs(r.M12) * m_Half.X + Math.Abs(r.M22) * m_Half.Y + Math.Abs(r.M32) * m_Half.Z,
                Math.Abs(r.M13) * m_Half.X + Math.Abs(r.M23) * m_Half.Y + Math.Abs(r.M33) * m_Half.Z);
        }

        internal override float HalfHeight()
        {
            return HalfExtents().Y;
        }
    }
}
