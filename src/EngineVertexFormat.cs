/*
 * Declares the vertex layouts used with XNA vertex buffers. Each struct pairs sequential fields
 * with a SizeInBytes stride and a VertexElements array that gives the stream-0 offset, format and
 * semantic usage of each attribute for a vertex declaration. Offsets follow field order and size
 * (Vector2 = 8 bytes, Vector3 = 12, Vector4 = 16, UInt32 = 4), so reordering a field means
 * updating the offsets and the stride together. In several layouts the stride is larger than the
 * declared elements, and the stride alone decides how far each vertex steps through a buffer.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Full lit vertex: position, one UV set and a normal/binormal/tangent frame, 12 + 8 + 12 + 12 + 12
/// = 56 bytes with no gaps. WorldObject.SetBoundingSphere reads mesh vertex buffers into arrays of
/// this struct and uses only pos.
/// </summary>
public struct VertexFormat
{

    public Vector3 pos;

    public Vector2 uv;

    public Vector3 norm;

    public Vector3 binorm;

    public Vector3 tan;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 56; } }

    /// <summary>
    /// The offsets trace the fields: pos 0–11, uv 12–19, norm 20–31, binorm 32–43, tan 44–55,
    /// ending exactly at the 56-byte stride.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        new VertexElement(0, 20, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0),
        new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
    };

};

/// <summary>
/// Compact lit vertex of 3 + 4 + 4 = 11 floats. VertexFormatShadowCutout reads the floats at byte
/// 24 and byte 40 of a 44-byte vertex as texture coordinates, and those are the w components of
/// norm_texu and tan_texv in this layout.
/// </summary>
public struct VertexFormatLight
{
    public Vector3 pos;

    public Vector4 norm_texu;

    public Vector4 tan_texv;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 11 * 4; } }

    /// <summary>
    /// Normal starts at 12, directly after pos, and Tangent at 12 + 16 = 28, directly after it, so
    /// there is no padding anywhere in the 44 bytes.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        new VertexElement(0, 28, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Tangent, 0)
    };

};

/// <summary>
/// Position-only declaration over a 44-byte stride, the same stride as VertexFormatLight. Only the
/// first 12 bytes of each vertex are read, and the rest of each stride is skipped.
/// </summary>
public struct VertexFormatShadow
{
    public Vector3 pos;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 44; } }

    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0)
    };

};

/// <summary>
/// Reads position plus two single floats from a 44-byte vertex: offset 24 is 12 + 12, the w of a
/// Vector4 at 12, and offset 40 is 28 + 12, the w of a Vector4 at 28, as in the VertexFormatLight
/// layout. The struct itself holds only pos, so it is 12 bytes while the stride is 44.
/// </summary>
public struct VertexFormatShadowCutout
{
    public Vector3 pos;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return (11 * 4); } }

    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 24, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        new VertexElement(0, 40, VertexElementFormat.Single, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
    };

};

/// <summary>
/// Position plus one UV: 5 floats = 20 bytes, with uv directly after pos at offset 12.
/// </summary>
public struct VertexFormatFoilage
{
    public Vector3 pos;

    public Vector2 uv;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 5 * 4; } }

    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
    };

};


/// <summary>
/// Same 56-byte size as VertexFormat but a different field order, with norm before uv0 and tan
/// before binorm. A buffer of one cannot be read as the other: VertexFormat's uv slot at byte 12
/// would hold norm.x and norm.y here.
/// </summary>
public struct VertexFormatIntermediate
{

    public Vector3 pos;

    public Vector3 norm;

    public Vector2 uv0;

    public Vector3 tan;

    public Vector3 binorm;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 56; } }

    /// <summary>
    /// Offsets: pos 0, norm 12, uv0 24, tan 32, binorm 44; 44 + 12 = 56 matches the stride.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        new VertexElement(0, 32, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
        new VertexElement(0, 44, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0),
    };
};

/// <summary>
/// Adds uv1 and uv2 to the intermediate layout: 12 + 12 + 8 + 8 + 8 + 12 + 12 = 72 bytes.
/// </summary>
public struct VertexFormatIntermediateProp
{

    public Vector3 pos;

    public Vector3 norm;

    public Vector2 uv0;

    public Vector2 uv1;

    public Vector2 uv2;

    public Vector3 tan;

    public Vector3 binorm;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 72; } }

    /// <summary>
    /// No element covers uv1 and uv2 at bytes 32–47, so the declaration exposes one texture
    /// coordinate and jumps from uv0 at 24 to Tangent at 48 and Binormal at 60.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        new VertexElement(0, 48, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
        new VertexElement(0, 60, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Binormal, 0)
    };
};

/// <summary>
/// Skinned counterpart of VertexFormatLight: the same first 44 bytes followed by bone data, 12 + 16
/// + 16 + 4 + 16 = 64 bytes.
/// </summary>
public struct VertexSkinnedLight
{
    public Vector3 pos;

    public Vector4 norm_texu;

    public Vector4 tan_texv;

    /// <summary>
    /// Four bone indices packed one per byte, matching the Byte4 BlendIndices element at offset 44.
    /// </summary>
    public UInt32 boneIndices;

    /// <summary>
    /// One weight per packed bone index, at offset 48 right after the 4-byte indices.
    /// </summary>
    public Vector4 boneWeights;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 16 * 4; } }

    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        new VertexElement(0, 28, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.Tangent, 0),
        new VertexElement(0, 44, VertexElementFormat.Byte4, VertexElementMethod.Default, VertexElementUsage.BlendIndices, 0),
        new VertexElement(0, 48, VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.BlendWeight, 0),
    };
};

/// <summary>
/// Skinned position-only layout without normal or tangent data: 12 + 4 + 16 = 32 bytes.
/// </summary>
public struct VertexSkinnedShadow
{
    public Vector3 pos;

    public UInt32 blendIndices;

    public Vector4 blendWeight;

    /// <summary>Size of the vertex, in bytes.</summary>
    public static int SizeInBytes { get { return 8 * 4; } }

    /// <summary>
    /// Offsets 0, 12 and 16 follow the packed fields with no gaps, and 16 + 16 reaches the 32-byte
    /// stride.
    /// </summary>
    public static readonly VertexElement[] VertexElements =
    {
        new VertexElement(0, 0,    VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
        new VertexElement(0, 12,   VertexElementFormat.Byte4, VertexElementMethod.Default, VertexElementUsage.BlendIndices, 0),
        new VertexElement(0, 16,   VertexElementFormat.Vector4, VertexElementMethod.Default, VertexElementUsage.BlendWeight, 0),
    };
};
