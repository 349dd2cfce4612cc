// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Quaternion (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>A rotation quaternion (X, Y, Z vector part, W scalar part).</summary>
    public struct Quaternion
    {
        /// <summary>Components.</summary>
        public float X, Y, Z, W;

        /// <summary>Builds a quaternion from a vector part and a scalar part.</summary>
        public Quaternion(Vector3 vectorPart, float scalarPart)
        {
            X = vectorPart.X;
            Y = vectorPart.Y;
            Z = vectorPart.Z;
            W = scalarPart;
        }

        /// <summary>No rotation.</summary>
        public static Quaternion Identity { get { return new Quaternion(Vector3.Zero, 1f); } }

        /// <summary>Makes this quaternion unit length.</summary>
        public void Normalize()
        {
            float inv = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            X *= inv;
            Y *= inv;
            Z *= inv;
            W *= inv;
        }

        /// <summary>A rotation by angle about a unit axis (right-handed).</summary>
        public static void CreateFromAxisAngle(ref Vector3 axis, float angle, out Quaternion result)
        {
            float s = (float)Math.Sin(angle * 0.5f);
            result = new Quaternion(axis * s, (float)Math.Cos(angle * 0.5f));
        }

        /// <summary>The Hamilton product a b (rotating by it applies b, then a).</summary>
        public static Quaternion Multiply(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                new Vector3(
                    a.W * b.X + b.W * a.X + a.Y * b.Z - a.Z * b.Y,
                    a.W * b.Y + b.W * a.Y + a.Z * b.X - a.X * b.Z,
                    a.W * b.Z + b.W * a.Z + a.X * b.Y - a.Y * b.X),
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);
        }

        /// <summary>The Hamilton product a b; result may alias an input.</summary>
        public static void Multiply(ref Quaternion a, ref Quaternion b, out Quaternion result)
        {
            result = Multiply(a, b);
        }

        /// <summary>Every component times s.</summary>
        public static Quaternion Multiply(Quaternion q, float s)
        {
            return new Quaternion(new Vector3(q.X * s, q.Y * s, q.Z * s), q.W * s);
        }

        /// <summary>Component-wise sum.</summary>
        public static Quaternion operator +(Quaternion a, Quaternion b)
        {
            return new Quaternion(new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z), a.W + b.W);
        }
    }
}
