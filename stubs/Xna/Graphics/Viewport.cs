// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Viewport (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The area of the target drawn to.</summary>
    public struct Viewport
    {
        /// <summary>Left edge in pixels.</summary>
        public int X { get; set; }

        /// <summary>Top edge in pixels.</summary>
        public int Y { get; set; }

        /// <summary>Width in pixels.</summary>
        public int Width { get; set; }

        /// <summary>Height in pixels.</summary>
        public int Height { get; set; }

        /// <summary>Nearest depth.</summary>
        public float MinDepth { get; set; }

        /// <summary>Farthest depth.</summary>
        public float MaxDepth { get; set; }

        /// <summary>Width over height (0 when the height is 0).</summary>
        public float AspectRatio { get { return Height == 0 ? 0 : (float)Width / Height; } }

        /// <summary>The inner 80% a television is sure to show, as on the Xbox 360.</summary>
        public Rectangle TitleSafeArea
        {
            get { return new Rectangle(X + Width / 10, Y + Height / 10, Width - Width / 10 * 2, Height - Height / 10 * 2); }
        }
    }
}
