using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// Turns a prop model into an OptimizedModel: one mesh per model mesh, with the vertices
    /// repacked into the 44-byte VertexFormatLight layout the prop shader reads and its own
    /// 16-bit index and vertex buffers.
    /// </summary>
    public class ModelUtilities
    {
        /// <summary>
        /// Builds the optimized copy of model. Each mesh keeps its MeshTag (set beforehand), its
        /// absolute bone transform and its bounding sphere in mesh space. With renderableOnly,
        /// meshes the prop draw never draws (physics, non-renderable, foliage) are left out.
        /// Vertices are read in the 56-byte VertexFormat layout.
        /// </summary>
        public OptimizedModel OptimizeModel(Model model, bool renderableOnly)
        {
            OptimizedModel result = new OptimizedModel();
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                MeshTag tag = mesh.Tag as MeshTag;
                if (renderableOnly && tag != null &&
                    tag.renderType != MeshRenderType.Normal &&
                    tag.renderType != MeshRenderType.Cutout &&
                    tag.renderType != MeshRenderType.Decal)
                {
                    continue;
                }

                // The parts share the mesh's buffers: each part's indices count from its
                // BaseVertex, so the vertices read must reach the furthest part's end.
                int numVertices = 0;
                int numIndices = 0;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    numVertices = Math.Max(numVertices, part.BaseVertex + part.NumVertices);
                    numIndices += part.PrimitiveCount * 3;
                }

                VertexFormat[] source = new VertexFormat[numVertices];
                mesh.VertexBuffer.GetData(source);
                short[] sourceIndices = new short[mesh.IndexBuffer.SizeInBytes / sizeof(short)];
                mesh.IndexBuffer.GetData(sourceIndices);

                OptimizedMesh optimized = new OptimizedMesh();
                optimized.tag = mesh.Tag;
                optimized.transform = transforms[mesh.ParentBone.Index];
                optimized.numVertice = numVertices;
                optimized.numIndice = numIndices;

                // u and v ride in the w of the normal and the tangent.
                optimized.bufVertices = new VertexFormatLight[numVertices];
                for (int i = 0; i < numVertices; i++)
                {
                    optimized.bufVertices[i].pos = source[i].pos;
                    optimized.bufVertices[i].norm_texu = new Vector4(source[i].norm, source[i].uv.X);
                    optimized.bufVertices[i].tan_texv = new Vector4(source[i].tan, source[i].uv.Y);
                }

                // One triangle list of all parts, each index shifted by its part's BaseVertex.
                optimized.bufIndices = new short[numIndices];
                int next = 0;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    for (int i = 0; i < part.PrimitiveCount * 3; i++)
                        optimized.bufIndices[next++] = (short)(sourceIndices[part.StartIndex + i] + part.BaseVertex);
                }

                optimized.indiceBuffer = new IndexBuffer(EngineGame.GetDevice(), numIndices * sizeof(short),
                                                         BufferUsage.None, IndexElementSize.SixteenBits);
                optimized.indiceBuffer.SetData(optimized.bufIndices);
                optimized.verticeBuff = new VertexBuffer(EngineGame.GetDevice(), numVertices * VertexFormatLight.SizeInBytes,
                                                         BufferUsage.None);
                optimized.verticeBuff.SetData(optimized.bufVertices);

                math.ComputeBoundingShere(ref source, numVertices, ref optimized.boundingSphere);

                result.mesh.Add(optimized);
            }
            return result;
        }
    }
}
