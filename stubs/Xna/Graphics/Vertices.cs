// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.VertexDeclaration, VertexElement and
// VertexPositionColor (headless; written from the game's calls). Without shaders a layout needs no checking.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A vertex layout (3.1 form).</summary>
    public class VertexDeclaration
    {
        /// <summary>A layout made of these elements.</summary>
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    /// <summary>One element of a vertex layout (3.1 form).</summary>
    public struct VertexElement
    {
        /// <summary>An element of that stream, byte offset, format, method, usage and usage index.</summary>
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
        }
    }

    /// <summary>A vertex with a position and a colour.</summary>
    public struct VertexPositionColor
    {
        /// <summary>Position.</summary>
        public Vector3 Position;

        /// <summary>Colour.</summary>
        public Color Color;

        /// <summary>The layout: position at 0, colour at 12.</summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }
}
