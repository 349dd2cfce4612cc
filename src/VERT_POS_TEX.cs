using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// A position and one texture coordinate: the full-screen quads of the post effects.
    /// </summary>
    public struct VERT_POS_TEX
    {
        public Vector3 pos;

        public Vector2 uv;

        public VERT_POS_TEX(Vector3 pos, float u, float v)
        {
            this.pos = pos;
            this.uv = new Vector2(u, v);
        }

        /// <summary>Size of the vertex, in bytes.</summary>
        public static int SizeInBytes { get { return 5 * 4; } }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
