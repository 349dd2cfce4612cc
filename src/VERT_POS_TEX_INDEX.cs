using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// A position, an index and a texture coordinate: the reticle and gamer-tag quads, where the
    /// index picks which entry of the shader's reticlePosition array moves the vertex.
    /// </summary>
    public struct VERT_POS_TEX_INDEX
    {
        public Vector3 pos;

        /// <summary>A whole number, stored as a float for the shader's second texture coordinate.</summary>
        public float index;

        public Vector2 uv;

        public VERT_POS_TEX_INDEX(Vector3 pos, float index, Vector2 uv)
        {
            this.pos = pos;
            this.index = index;
            this.uv = uv;
        }

        /// <summary>Size of the vertex, in bytes.</summary>
        public static int SizeInBytes { get { return 6 * 4; } }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
            new VertexElement(0, 16, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
