// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Model, ModelBone, ModelMesh, ModelMeshPart and
// their collections, in the 3.1 layout (buffers on the mesh) (headless; written from the game's calls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>A model: bones (parents before children) and meshes.</summary>
    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        /// <summary>The bones, by index or name.</summary>
        public ModelBoneCollection Bones { get; private set; }

        /// <summary>The meshes, by index or name.</summary>
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>The root bone (the first).</summary>
        public ModelBone Root { get { return Bones.Count > 0 ? Bones[0] : null; } }

        /// <summary>User data; the skinning data of a skinned model.</summary>
        public object Tag { get; set; }

        /// <summary>Writes each bone's transform relative to the model: its own times its parent's.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }

    /// <summary>A bone: a transform relative to its parent.</summary>
    public sealed class ModelBone
    {
        internal ModelBone(string name, int index, ModelBone parent, Matrix transform)
        {
            Name = name;
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        /// <summary>The bone's name.</summary>
        public string Name { get; private set; }

        /// <summary>Its index in Model.Bones.</summary>
        public int Index { get; private set; }

        /// <summary>Its parent, null for the root.</summary>
        public ModelBone Parent { get; private set; }

        /// <summary>Transform relative to the parent.</summary>
        public Matrix Transform { get; set; }
    }

    /// <summary>A mesh: shared vertex and index buffers (3.1) drawn by its parts.</summary>
    public sealed class ModelMesh
    {
        private readonly List<Effect> m_Effects = new List<Effect>();

        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere, VertexBuffer vertexBuffer,
            IndexBuffer indexBuffer, IList<ModelMeshPart> parts)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            MeshParts = new ModelMeshPartCollection(parts);
            Effects = new ModelEffectCollection(m_Effects);
            foreach (ModelMeshPart part in parts)
            {
                part.m_Mesh = this;
            }
            UpdateEffects();
        }

        /// <summary>The mesh's name.</summary>
        public string Name { get; private set; }

        /// <summary>The bone the mesh hangs from.</summary>
        public ModelBone ParentBone { get; private set; }

        /// <summary>Sphere around the mesh, in the bone's space.</summary>
        public BoundingSphere BoundingSphere { get; private set; }

        /// <summary>The vertices of all parts (3.1).</summary>
        public VertexBuffer VertexBuffer { get; private set; }

        /// <summary>The indices of all parts (3.1).</summary>
        public IndexBuffer IndexBuffer { get; private set; }

        /// <summary>The parts.</summary>
        public ModelMeshPartCollection MeshParts { get; private set; }

        /// <summary>The distinct effects of the parts.</summary>
        public ModelEffectCollection Effects { get; private set; }

        /// <summary>User data.</summary>
        public object Tag { get; set; }

        /// <summary>Draws the parts with their effects (no pixels).</summary>
        public void Draw()
        {
        }

        /// <summary>Rebuilds Effects after a part's effect changed.</summary>
        internal void UpdateEffects()
        {
            m_Effects.Clear();
            foreach (ModelMeshPart part in MeshParts)
            {
                if (part.Effect != null && !m_Effects.Contains(part.Effect))
                {
                    m_Effects.Add(part.Effect);
                }
            }
        }
    }

    /// <summary>A part of a mesh: a range of its buffers drawn with one effect.</summary>
    public sealed class ModelMeshPart
    {
        private Effect m_Effect;
        internal ModelMesh m_Mesh;

        internal ModelMeshPart(int baseVertex, int numVertices, int startIndex, int primitiveCount, int vertexStride,
            VertexDeclaration vertexDeclaration, Effect effect)
        {
            BaseVertex = baseVertex;
            NumVertices = numVertices;
            StartIndex = startIndex;
            PrimitiveCount = primitiveCount;
            VertexStride = vertexStride;
            VertexDeclaration = vertexDeclaration;
            m_Effect = effect;
        }

        /// <summary>Offset added to each index (3.1).</summary>
        public int BaseVertex { get; private set; }

        /// <summary>Number of vertices used.</summary>
        public int NumVertices { get; private set; }

        /// <summary>First index.</summary>
        public int StartIndex { get; private set; }

        /// <summary>Number of triangles.</summary>
        public int PrimitiveCount { get; private set; }

        /// <summary>Byte offset of the part's vertices in the stream (3.1).</summary>
        public int StreamOffset { get { return 0; } }

        /// <summary>Bytes per vertex (3.1).</summary>
        public int VertexStride { get; private set; }

        /// <summary>The vertex layout (3.1).</summary>
        public VertexDeclaration VertexDeclaration { get; private set; }

        /// <summary>The effect the part is drawn with.</summary>
        public Effect Effect
        {
            get { return m_Effect; }
            set
            {
                m_Effect = value;
                if (m_Mesh != null)
                {
                    m_Mesh.UpdateEffects();
                }
            }
        }
    }

    /// <summary>The bones of a model.</summary>
    public sealed class ModelBoneCollection : NamedCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list, item => item.Name)
        {
        }

        /// <summary>The bone of that name; throws when there is none.</summary>
        public ModelBone this[string boneName]
        {
            get
            {
                return Find(boneName) ?? throw new KeyNotFoundException(boneName);
            }
        }
    }

    /// <summary>The meshes of a model.</summary>
    public sealed class ModelMeshCollection : NamedCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list, item => item.Name)
        {
        }

        /// <summary>The mesh of that name; throws when there is none.</summary>
        public ModelMesh this[string meshName]
        {
            get
            {
                return Find(meshName) ?? throw new KeyNotFoundException(meshName);
            }
        }
    }

    /// <summary>The parts of a mesh.</summary>
    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list)
        {
        }
    }

    /// <summary>The effects of a mesh.</summary>
    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list) : base(list)
        {
        }
    }
}
