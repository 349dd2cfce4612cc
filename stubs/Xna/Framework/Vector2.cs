// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Vector2 (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>A 2D vector; fields so callers can pass them by ref.</summary>
    public struct Vector2
    {
        /// <summary>Components.</summary>
        public float X, Y;

        /// <summary>Builds a vector from its components.</summary>
        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        /// <summary>(0, 0).</summary>
        public static Vector2 Zero { get { return new Vector2(); } }

        /// <summary>Component-wise sum.</summary>
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        /// <summary>Component-wise difference.</summary>
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        /// <summary>Scales by s.</summary>
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        /// <summary>Divides by s.</summary>
        public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }
    }
}
