// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Vector3 (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>A 3D vector (right-handed, row vector: v * M); fields so callers can pass them by ref.</summary>
    public struct Vector3
    {
        /// <summary>Components.</summary>
        public float X, Y, Z;

        /// <summary>Builds a vector from its components.</summary>
        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>(0, 0, 0).</summary>
        public static Vector3 Zero { get { return new Vector3(); } }
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 UnitX { get { return new Vector3(1f, 0f, 0f); } }
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 UnitY { get { return new Vector3(0f, 1f, 0f); } }
        /// <summary>(0, 0, 1).</summary>
        public static Vector3 UnitZ { get { return new Vector3(0f, 0f, 1f); } }
        /// <summary>(0, 1, 0).</summary>
        public static Vector3 Up { get { return new Vector3(0f, 1f, 0f); } }
        /// <summary>(0, -1, 0).</summary>
        public static Vector3 Down { get { return new Vector3(0f, -1f, 0f); } }
        /// <summary>(1, 0, 0).</summary>
        public static Vector3 Right { get { return new Vector3(1f, 0f, 0f); } }
        /// <summary>(-1, 0, 0).</summary>
        public static Vector3 Left { get { return new Vector3(-1f, 0f, 0f); } }

        /// <summary>Length.</summary>
        public float Length()
        {
            return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        /// <summary>Squared length.</summary>
        public float LengthSquared()
        {
            return X * X + Y * Y + Z * Z;
        }

        /// <summary>Makes this vector unit length; a zero vector becomes NaN, as in XNA.</summary>
        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        /// <summary>The unit vector along v.</summary>
        public static Vector3 Normalize(Vector3 v)
        {
            v.Normalize();
            return v;
        }

        /// <summary>Dot product.</summary>
        public static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>Dot product.</summary>
        public static void Dot(ref Vector3 a, ref Vector3 b, out float result)
        {
            result = a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>Cross product a x b (right-handed).</summary>
        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>Cross product a x b (right-handed); result may alias an input.</summary>
        public static void Cross(ref Vector3 a, ref Vector3 b, out Vector3 result)
        {
            result = Cross(a, b);
        }

        /// <summary>Linear blend: amount 0 gives a, 1 gives b.</summary>
        public static Vector3 Lerp(Vector3 a, Vector3 b, float amount)
        {
            return new Vector3(a.X + (b.X - a.X) * amount, a.Y + (b.Y - a.Y) * amount, a.Z + (b.Z - a.Z) * amount);
        }

        /// <summary>The point v * m (w taken as 1, no divide).</summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        /// <summary>The point v * m (w taken as 1, no divide); result may alias v.</summary>
        public static void Transform(ref Vector3 v, ref Matrix m, out Vector3 result)
        {
            result = Transform(v, m);
        }

        /// <summary>Component-wise sum.</summary>
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        /// <summary>Component-wise difference.</summary>
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        /// <summary>Negation.</summary>
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        /// <summary>Scales by s.</summary>
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        /// <summary>Scales by s.</summary>
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        /// <summary>Divides by s.</summary>
        public static Vector3 operator /(Vector3 v, float s) { return new Vector3(v.X / s, v.Y / s, v.Z / s); }
    }
}
