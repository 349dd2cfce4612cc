// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.BoundingBox (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>An axis-aligned box.</summary>
    public struct BoundingBox
    {
        /// <summary>Lowest corner.</summary>
        public Vector3 Min;
        /// <summary>Highest corner.</summary>
        public Vector3 Max;

        /// <summary>Builds a box from its corners.</summary>
        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>Distance along the ray to where it enters the box (0 if it starts inside), or null.</summary>
        public void Intersects(ref Ray ray, out float? result)
        {
            result = null;
            float near = 0f, far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? ray.Position.X : (axis == 1 ? ray.Position.Y : ray.Position.Z);
                float d = axis == 0 ? ray.Direction.X : (axis == 1 ? ray.Direction.Y : ray.Direction.Z);
                float lo = axis == 0 ? Min.X : (axis == 1 ? Min.Y : Min.Z);
                float hi = axis == 0 ? Max.X : (axis == 1 ? Max.Y : Max.Z);
                if (Math.Abs(d) < 1e-12f)
                {
                    // Parallel to this slab: a miss unless the origin lies between its faces.
                    if (o < lo || o > hi)
                    {
                        return;
                    }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return;
                }
            }
            result = near;
        }

        /// <summary>True if the sphere touches or overlaps the box.</summary>
        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            Vector3 c = sphere.Center;
            float dx = Math.Max(Min.X - c.X, Math.Max(0f, c.X - Max.X));
            float dy = Math.Max(Min.Y - c.Y, Math.Max(0f, c.Y - Max.Y));
            float dz = Math.Max(Min.Z - c.Z, Math.Max(0f, c.Z - Max.Z));
            result = dx * dx + dy * dy + dz * dz <= sphere.Radius * sphere.Radius;
        }
    }
}
