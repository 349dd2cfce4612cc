// Stand-in for BEPUphysics 0.x: BEPUphysics.Toolbox (headless; written from the game's calls).
using Microsoft.Xna.Framework;

namespace BEPUphysics
{
    /// <summary>Shared helpers and constants.</summary>
    public static class Toolbox
    {
        /// <summary>A matrix of zeros (an infinite inertia when used as an inverse inertia tensor).</summary>
        public static readonly Matrix zeroMatrix = new Matrix();
    }
}
