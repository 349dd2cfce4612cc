// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.BoundingFrustum and ContainmentType (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>How one volume holds another.</summary>
    public enum ContainmentType { Disjoint, Contains, Intersects }

    /// <summary>The view volume of a view * projection matrix (clip x, y in -1..1, z in 0..1).</summary>
    public class BoundingFrustum
    {
        private Matrix matrix;
        // Six planes (normal in X, Y, Z; offset in W), unit normals pointing inwards.
        private readonly Vector4[] planes = new Vector4[6];

        /// <summary>Builds the frustum of viewProjection.</summary>
        public BoundingFrustum(Matrix value)
        {
            Matrix = value;
        }

        /// <summary>The view * projection matrix; setting it rebuilds the planes.</summary>
        public Matrix Matrix
        {
            get { return matrix; }
            set
            {
                matrix = value;
                Matrix m = value;
                // With clip = (v, 1) * m, column k of m gives clip component k; each inside test is a plane.
                Vector4 c1 = new Vector4(m.M11, m.M21, m.M31, m.M41);
                Vector4 c2 = new Vector4(m.M12, m.M22, m.M32, m.M42);
                Vector4 c3 = new Vector4(m.M13, m.M23, m.M33, m.M43);
                Vector4 c4 = new Vector4(m.M14, m.M24, m.M34, m.M44);
                SetPlane(0, c4.X + c1.X, c4.Y + c1.Y, c4.Z + c1.Z, c4.W + c1.W);
                SetPlane(1, c4.X - c1.X, c4.Y - c1.Y, c4.Z - c1.Z, c4.W - c1.W);
                SetPlane(2, c4.X + c2.X, c4.Y + c2.Y, c4.Z + c2.Z, c4.W + c2.W);
                SetPlane(3, c4.X - c2.X, c4.Y - c2.Y, c4.Z - c2.Z, c4.W - c2.W);
                SetPlane(4, c3.X, c3.Y, c3.Z, c3.W);
                SetPlane(5, c4.X - c3.X, c4.Y - c3.Y, c4.Z - c3.Z, c4.W - c3.W);
            }
        }

        private void SetPlane(int i, float x, float y, float z, float w)
        {
            float inv = 1f / (float)Math.Sqrt(x * x + y * y + z * z);
            planes[i] = new Vector4(x * inv, y * inv, z * inv, w * inv);
        }

        private float Distance(int i, ref Vector3 p)
        {
            return planes[i].X * p.X + planes[i].Y * p.Y + planes[i].Z * p.Z + planes[i].W;
        }

        /// <summary>True if the sphere touches or overlaps the frustum.</summary>
        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            result = true;
            for (int i = 0; i < 6; i++)
            {
                if (Distance(i, ref sphere.Center) < -sphere.Radius)
                {
                    result = false;
                    return;
                }
            }
        }

        /// <summary>Contains if the point is inside or on the frustum, else Disjoint.</summary>
        public void Contains(ref Vector3 point, out ContainmentType result)
        {
            result = ContainmentType.Contains;
            for (int i = 0; i < 6; i++)
            {
                if (Distance(i, ref point) < 0f)
                {
                    result = ContainmentType.Disjoint;
                    return;
                }
            }
        }
    }
}
