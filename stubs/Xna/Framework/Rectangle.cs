// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Rectangle (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>An integer rectangle (Y grows downwards).</summary>
    public struct Rectangle
    {
        /// <summary>Top-left corner and size.</summary>
        public int X, Y, Width, Height;

        /// <summary>Builds a rectangle from its top-left corner and size.</summary>
        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>All zero.</summary>
        public static Rectangle Empty { get { return new Rectangle(); } }
        /// <summary>X.</summary>
        public int Left { get { return X; } }
        /// <summary>X + Width.</summary>
        public int Right { get { return X + Width; } }
        /// <summary>Y.</summary>
        public int Top { get { return Y; } }
        /// <summary>Y + Height.</summary>
        public int Bottom { get { return Y + Height; } }
    }
}
