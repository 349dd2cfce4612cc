using System;
using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// A skinned vertex as the mutant's hit-box meshes (models\ai\mt_cowboy_phys) store it: the
    /// physics code reads their vertex buffers straight into this struct, so its 52 bytes must
    /// be the meshes' vertex stride, with the position first.
    /// </summary>
    public struct VertexSkinnedFormat
    {
        public Vector3 pos;

        public Vector3 norm;

        public Vector2 uv;

        /// <summary>Four bone indices of one byte each.</summary>
        public UInt32 boneIndices;

        public Vector4 boneWeights;
    }
}
