/*
 * Holds the data for one mesh as plain public fields. These are a name, LOD and render flags,
 * render, texture-pass, collision and material categories, a bounding box, the mesh object, a
 * transform with its inverse, and an untyped tag slot for caller data.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.DataStructures;
using BEPUphysics.DataStructures;


namespace Engine
{
	public class MeshTag
	{
        public string name;
        public bool isLOD;
        /// <summary>
        /// Starts true, so a new tag is drawn unless a caller clears it.
        /// </summary>
        public bool render = true;
        public MeshRenderType renderType;
        public MeshTexturePass texturePass;
		public CollisionType type;
        public MaterialType materialType;
        public AABB aabb;
        public MeshObject mesh;
        public Matrix transform;
        public Matrix inverseTransform;
        public object tag;
	}
}
