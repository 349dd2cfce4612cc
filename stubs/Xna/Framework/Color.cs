// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Color (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>An RGBA colour, a byte per channel (in this namespace as in 3.1).</summary>
    public struct Color
    {
        /// <summary>Channels.</summary>
        public byte R, G, B, A;

        /// <summary>Builds an opaque colour.</summary>
        public Color(byte r, byte g, byte b) : this(r, g, b, (byte)255)
        {
        }

        /// <summary>Builds a colour.</summary>
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        /// <summary>Builds an opaque colour from 0..1 channels.</summary>
        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        /// <summary>Builds a colour from 0..1 channels (clamped).</summary>
        public Color(float r, float g, float b, float a) : this(ToByte(r), ToByte(g), ToByte(b), ToByte(a))
        {
        }

        /// <summary>Builds an opaque colour from 0..1 channels in X, Y, Z.</summary>
        public Color(Vector3 rgb) : this(rgb.X, rgb.Y, rgb.Z, 1f)
        {
        }

        /// <summary>Builds a colour from 0..1 channels in X, Y, Z, W.</summary>
        public Color(Vector4 rgba) : this(rgba.X, rgba.Y, rgba.Z, rgba.W)
        {
        }

        private static byte ToByte(float v)
        {
            return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
        }

        /// <summary>0, 0, 0.</summary>
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        /// <summary>255, 255, 255.</summary>
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        /// <summary>255, 0, 0.</summary>
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        /// <summary>128, 0, 128.</summary>
        public static Color Purple { get { return new Color(128, 0, 128, 255); } }
        /// <summary>211, 211, 211.</summary>
        public static Color LightGray { get { return new Color(211, 211, 211, 255); } }
        /// <summary>245, 245, 245.</summary>
        public static Color WhiteSmoke { get { return new Color(245, 245, 245, 255); } }
        /// <summary>100, 149, 237.</summary>
        public static Color CornflowerBlue { get { return new Color(100, 149, 237, 255); } }
    }
}
