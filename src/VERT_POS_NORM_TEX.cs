/*
 * Describes one vertex layout whose VertexElements offsets (0, 12, 24) follow the field order pos,
 * norm, uv, giving 32 bytes per vertex.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// A position, a normal and a texture coordinate: the physics debug meshes.
    /// </summary>
    public struct VERT_POS_NORM_TEX
    {
        public Vector3 pos;

        public Vector3 norm;

        public Vector2 uv;

        /// <summary>
        /// If the fields above are reordered or resized, these offsets must change with them, or
        /// the shader reads the wrong bytes.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
    }
}
