// Stand-in for BEPUphysics 0.x: BEPUphysics.Entities.Sphere (headless; written from the game's calls).
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>A sphere body.</summary>
    public class Sphere : Entity
    {
        private readonly float m_Radius;

        /// <summary>A static sphere.</summary>
        public Sphere(Vector3 center, float radius)
            : this(center, radius, 0f)
        {
        }

        /// <summary>A dynamic sphere.</summary>
        public Sphere(Vector3 center, float radius, float mass)
            : base(center, mass)
        {
            m_Radius = radius;
        }

        internal override float HalfHeight()
        {
            return m_Radius;
        }
    }
}
