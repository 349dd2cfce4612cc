// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Ray (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>A ray; distances along it are in units of Direction's length.</summary>
    public struct Ray
    {
        /// <summary>Start point.</summary>
        public Vector3 Position;
        /// <summary>Direction (not necessarily unit).</summary>
        public Vector3 Direction;
    }
}
