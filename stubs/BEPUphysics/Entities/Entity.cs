// Stand-in for BEPUphysics 0.x: BEPUphysics.Entities.Entity (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace BEPUphysics.Entities
{
    /// <summary>A rigid body: dynamic with a mass, static without one.</summary>
    public abstract class Entity
    {
        internal Vector3 m_Center;
        internal Matrix m_Orientation = Matrix.Identity;
        internal readonly float m_Mass;

        /// <summary>Velocity of the centre.</summary>
        public Vector3 linearVelocity;
        /// <summary>Stored; the stand-in never puts bodies to sleep.</summary>
        public bool isAlwaysActive;
        /// <summary>Stored.</summary>
        public float allowedPenetration;
        /// <summary>Stored; the stand-in does not rotate bodies.</summary>
        public Matrix localInertiaTensorInverse;
        /// <summary>Whether the space's gravity acts on the body.</summary>
        public bool isAffectedByGravity = true;
        /// <summary>Stored.</summary>
        public float dynamicFriction;
        /// <summary>The body's collision rules (stored).</summary>
        public readonly CollisionRules collisionRules = new CollisionRules();

        /// <summary>Creates a body at a centre; a mass of 0 makes it static.</summary>
        protected Entity(Vector3 center, float mass)
        {
            m_Center = center;
            m_Mass = mass;
        }

        /// <summary>Position of the centre.</summary>
        public Vector3 centerPosition
        {
            get { return m_Center; }
        }

        /// <summary>Rotation only.</summary>
        public Matrix orientationMatrix
        {
            get { return m_Orientation; }
        }

        /// <summary>Rotation plus the centre as translation; setting it drops any scale.</summary>
        public Matrix worldTransform
        {
            get
            {
                Matrix m = m_Orientation;
                m.Translation = m_Center;
                return m;
            }
            set
            {
                m_Center = value.Translation;
                value.Translation = Vector3.Zero;
                Unscale(ref value.M11, ref value.M12, ref value.M13);
                Unscale(ref value.M21, ref value.M22, ref value.M23);
                Unscale(ref value.M31, ref value.M32, ref value.M33);
                m_Orientation = value;
            }
        }

        /// <summary>Moves the centre, keeping the orientation.</summary>
        public void teleportTo(Vector3 position)
        {
            m_Center = position;
        }

        /// <summary>Moves the centre, keeping the orientation.</summary>
        public void teleportTo(ref Vector3 position)
        {
            m_Center = position;
        }

        /// <summary>Half the body's height in world space (to rest it on the ground).</summary>
        internal abstract float HalfHeight();

        private static void Unscale(ref float x, ref float y, ref float z)
        {
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            if (length > 0f)
            {
                x /= length;
                y /= length;
                z /= length;
            }
        }
    }
}
