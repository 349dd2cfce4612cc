/*
 * Describes one vertex layout whose fields and VertexElements table must agree in order and byte
 * offset. Position sits at byte 0, normal at 12, the packed colour at 24, and the two texture
 * pairs at 28 and 36. Together they make the 44 bytes that SizeInBytes reports.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// A position, a normal, a colour and two texture coordinates: the water plane.
    /// </summary>
    public struct VERT_POS_NORM_COLOR_TEX2
    {
        public Vector3 Position;

        public Vector3 Normal;

        /// <summary>
        /// A packed four-byte colour, so it counts as one of the eleven four-byte units in
        /// SizeInBytes (3 + 3 + 1 + 2 + 2).
        /// </summary>
        public Color Color;

        public Vector2 TextureCoordinate0;

        public Vector2 TextureCoordinate1;

        /// <summary>
        /// Builds the two texture pairs from four loose floats, for example (u0, v0) and (u1, v1).
        /// </summary>
        public VERT_POS_NORM_COLOR_TEX2(Vector3 position, Vector3 normal, Color color, float u0, float v0, float u1, float v1)
        {
            Position = position;
            Normal = normal;
            Color = color;
            TextureCoordinate0 = new Vector2(u0, v0);
            TextureCoordinate1 = new Vector2(u1, v1);
        }

        /// <summary>Size of the vertex, in bytes.</summary>
        public static int SizeInBytes { get { return 11 * 4; } }

        /// <summary>
        /// The second texture pair uses usage index 1, so the shader reads it as its own input.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 28, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, 36, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
        };
    }
}
