// Stand-in for XNA Game Studio 3.1: the Microsoft.Xna.Framework.Graphics enums (headless; only the values the game names).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Which triangle winding is culled.</summary>
    public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }

    /// <summary>How vertices form primitives.</summary>
    public enum PrimitiveType { LineList, TriangleList, TriangleStrip }

    /// <summary>Texel and back buffer formats.</summary>
    public enum SurfaceFormat { Color, Bgr32, Single, HalfVector2 }

    /// <summary>What happens to a render target's contents when it is set.</summary>
    public enum RenderTargetUsage { PreserveContents }

    /// <summary>Depth buffer formats.</summary>
    public enum DepthFormat { Depth24Stencil8, Depth24Stencil8Single }

    /// <summary>Buffer usage hints.</summary>
    public enum BufferUsage { None }

    /// <summary>Size of one index.</summary>
    public enum IndexElementSize { SixteenBits }

    /// <summary>Buffers that Clear clears.</summary>
    [Flags]
    public enum ClearOptions { Target = 1, DepthBuffer = 2 }

    /// <summary>Sprite blending (3.1).</summary>
    public enum SpriteBlendMode { None }

    /// <summary>Sprite mirroring.</summary>
    public enum SpriteEffects { None }

    /// <summary>Texture usage hints (3.1).</summary>
    public enum TextureUsage { None }

    /// <summary>SetData options.</summary>
    public enum SetDataOptions { None }

    /// <summary>Shader models (3.1).</summary>
    public enum ShaderProfile { PS_3_0, VS_3_0 }

    /// <summary>Multisampling types (3.1).</summary>
    public enum MultiSampleType { None, TwoSamples, FourSamples }

    /// <summary>Device types (3.1).</summary>
    public enum DeviceType { Hardware }

    /// <summary>Format query usages (3.1).</summary>
    public enum QueryUsages { None }

    /// <summary>Resource types (3.1).</summary>
    public enum ResourceType { RenderTarget }

    /// <summary>Swap effects (3.1).</summary>
    public enum SwapEffect { Discard }

    /// <summary>Formats of a vertex element.</summary>
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color, Byte4 }

    /// <summary>Tessellation methods of a vertex element (3.1).</summary>
    public enum VertexElementMethod { Default }

    /// <summary>Meanings of a vertex element.</summary>
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, Binormal, Tangent, BlendIndices, BlendWeight }
}
