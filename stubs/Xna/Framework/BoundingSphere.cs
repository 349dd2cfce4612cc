// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.BoundingSphere (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>A sphere.</summary>
    public struct BoundingSphere
    {
        /// <summary>Centre.</summary>
        public Vector3 Center;
        /// <summary>Radius.</summary>
        public float Radius;

        /// <summary>Builds a sphere.</summary>
        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        /// <summary>This sphere moved by m; the radius grows by m's largest axis scale.</summary>
        public BoundingSphere Transform(Matrix m)
        {
            float sx = m.M11 * m.M11 + m.M12 * m.M12 + m.M13 * m.M13;
            float sy = m.M21 * m.M21 + m.M22 * m.M22 + m.M23 * m.M23;
            float sz = m.M31 * m.M31 + m.M32 * m.M32 + m.M33 * m.M33;
            return new BoundingSphere(Vector3.Transform(Center, m), Radius * (float)Math.Sqrt(Math.Max(sx, Math.Max(sy, sz))));
        }

        /// <summary>Distance along the ray to where it enters the sphere (0 if it starts inside), or null.</summary>
        public float? Intersects(Ray ray)
        {
            Vector3 oc = ray.Position - Center;
            float c = oc.LengthSquared() - Radius * Radius;
            if (c <= 0f)
            {
                return 0f;
            }
            float a = ray.Direction.LengthSquared(), b = Vector3.Dot(oc, ray.Direction);
            float disc = b * b - a * c;
            if (b >= 0f || disc < 0f || a == 0f)
            {
                return null;
            }
            return (-b - (float)Math.Sqrt(disc)) / a;
        }

        /// <summary>The smallest sphere holding both.</summary>
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            Vector3 d = additional.Center - original.Center;
            float dist = d.Length();
            if (dist + additional.Radius <= original.Radius)
            {
                return original;
            }
            if (dist + original.Radius <= additional.Radius)
            {
                return additional;
            }
            float r = (dist + original.Radius + additional.Radius) * 0.5f;
            return new BoundingSphere(original.Center + d * ((r - original.Radius) / dist), r);
        }

        /// <summary>The smallest sphere holding both; result may alias an input.</summary>
        public static void CreateMerged(ref BoundingSphere original, ref BoundingSphere additional, out BoundingSphere result)
        {
            result = CreateMerged(original, additional);
        }
    }
}
