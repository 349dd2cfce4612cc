// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Vector4 (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>A 4D vector; fields so callers can pass them by ref.</summary>
    public struct Vector4
    {
        /// <summary>Components.</summary>
        public float X, Y, Z, W;

        /// <summary>Builds a vector from its components.</summary>
        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        /// <summary>Builds a vector from X, Y, Z of xyz and w.</summary>
        public Vector4(Vector3 xyz, float w) : this(xyz.X, xyz.Y, xyz.Z, w)
        {
        }

        /// <summary>(0, 0, 0, 0).</summary>
        public static Vector4 Zero { get { return new Vector4(); } }
    }
}
