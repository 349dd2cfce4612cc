/*
 * Props share models, bone transforms and texture maps held in static arrays that the first
 * CreatObject call loads, while each instance keeps its own prop type, two texture indices,
 * transform and bounding sphere. CreatObject fills those caches, tags every mesh with a MeshTag,
 * assigns texture passes, then registers the object with the physics world and the active object
 * list. Draw branches on the render pass: shadow passes bind diffuse maps and draw through
 * RenderShadowEffectPasses, while other passes draw meshes by render type and texture slot, then
 * decal meshes with a second technique. GetModel and Draw index the static arrays, so CreatObject
 * must have run first.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BEPUphysics;

namespace Engine
{
	[Serializable()]
	public class PropObject : WorldObject
	{
		/// <summary>
		/// Each name's position is the texture index used with propTexDiff and propTexNorm, and
		/// SetMeshTexturePass matches mesh names against these in this order, so an earlier name
		/// wins when a mesh name contains several.
		/// </summary>
		public string[] propTextureNames = new string[] { 
			"barrel", //0
			"blockout", //1
			"concrete", //2
			"metaldark", //3
			"door", //4
			"metalchip", //5
			"trainextras", //6
			"wood", //7
			"plants", //8
			"fence", //9
			"table"	//10
		};

		private const bool EnableDecals = false;

		/// <summary>
		/// Must match the length of propTextureNames, since the load loop and SetMeshTexturePass
		/// run up to this count.
		/// </summary>
		public const int NumPropTextures = 11;
		static public bool propInitialized = false;
		static public Model[] propModel;
		/// <summary>
		/// Absolute bone transforms per prop type, indexed by currentPropType then by bone index,
		/// computed once at load and multiplied by the instance transform when drawing.
		/// </summary>
		static public Matrix[][] propTransforms;

		static public Texture2D[] propTexDiff = new Texture2D[NumPropTextures];
		static public Texture2D[] propTexNorm = new Texture2D[NumPropTextures];

		/// <summary>
		/// Offset of Type from ObjectType.Barrel, used as the index into propModel and
		/// propTransforms.
		/// </summary>
		protected int currentPropType;
		protected int textureIndex1;
		/// <summary>
		/// Draw binds the second texture slot only when this is zero or more.
		/// </summary>
		protected int textureIndex2;

		/// <summary>
		/// World-space sphere rebuilt by AddToPhysicsWorld from the model's mesh spheres.
		/// </summary>
		protected BoundingSphere boundingSphere;

		static public Texture2D GetDiffuseTexture(int index)
		{
			return propTexDiff[index];
		}

		static public Texture2D GetNormalTexture(int index)
		{
			return propTexNorm[index];
		}

		public int GetTexture1() { return textureIndex1; }
		public int GetTexture2() { return textureIndex2; }

		public void SetTexture1(int e) { textureIndex1 = e; }
		public void SetTexture2(int e) { textureIndex2 = e; }

		public Texture2D GetTexture1Reference() { return propTexDiff[textureIndex1]; }
		public Texture2D GetTexture2Reference() { return propTexNorm[textureIndex2]; }

		public override void SaveObject()
		{
			base.SaveObject();
		}

		/// <summary>
		/// The cast throws InvalidCastException if e is not a PropObject.
		/// </summary>
		public override void Copy(WorldObject e)
		{
			base.Copy(e);

			this.currentPropType = ((PropObject)e).currentPropType;
			this.textureIndex1 = ((PropObject)e).textureIndex1;
			this.textureIndex2 = ((PropObject)e).textureIndex2;
		}

		/// <summary>
		/// A null argument creates a new prop; otherwise e itself is initialised and returned.
		/// </summary>
		public override WorldObject CreatObject(WorldObject e)
		{
			PropObject obj;

			if (e == null) {
				obj = new PropObject();
			} else {
				obj = (PropObject)e;
			}

			//set all objects basic type and current state
   	        base.CreatObject(obj);

			// The static caches are filled on the first call only, and every later prop reuses
			// them.
			if (propInitialized == false) {

			// One slot per type from Barrel up to NumPropObjects, filled in that order so slot 0
			// holds Barrel.
			int numObjects = 22;
			propModel = new Model[numObjects];
			propTransforms = new Matrix[numObjects][];

			//load props textures once
			for (int i = 0; i < NumPropTextures; ++i) {
				propTexDiff[i] = EngineGame.m_LevelAsset.Load<Texture2D> ("textures\\props\\" + propTextureNames [i]);
				propTexNorm[i] = EngineGame.m_LevelAsset.Load<Texture2D> ("textures\\props\\" + propTextureNames [i] + "_norm");
			}

			int index = 0;
			// load all prop models
			for (ObjectType o = ObjectType.Barrel; o < ObjectType.NumPropObjects; o++) {
				propModel [index] = EngineGame.m_LevelAsset.Load<Model> ("models\\props\\" + ObjectTypeNames [(int)o] );
				// Sized to the bone count because CopyAbsoluteBoneTransformsTo writes one matrix
				// per bone.
				propTransforms [index] = new Matrix[propModel [index].Bones.Count];
				propModel [index].CopyAbsoluteBoneTransformsTo (propTransforms [index]);

				foreach (ModelMesh mesh in propModel[index].Meshes) {
					// Every mesh needs a MeshTag before SetMeshTexturePass and SetMeshRenderType,
					// which both cast mesh.Tag.
					mesh.Tag = new MeshTag ();
					foreach (ModelMeshPart part in mesh.MeshParts) {
						part.Effect = EngineGame.MaterialEffect;
					}
				}

				// Runs before SetMeshRenderType has set render types; it runs again on the
				// instance's model after them.
				SetMeshTexturePass (propModel[index]);

				foreach (ModelMesh mesh in propModel[index].Meshes) {
					SetMeshRenderType (mesh);
				}
				index++;
			}

			propInitialized = true;

			}

			//assign object properties
            obj.PhysicsType = WorldObject.PhysicsTypeList[(int)obj.Type];
			// For a Type three past Barrel this gives 3, selecting propModel[3], the fourth model
			// loaded.
			obj.currentPropType = (int)obj.Type - (int)ObjectType.Barrel;
            obj.State = WorldObject.ObjectState.Ready;

			// SetMeshTexturePass writes the texture indices of the instance it is called on, here
			// this.
			SetMeshTexturePass (obj.GetModel ());

			SetBoundingSphere (obj, propTransforms[obj.currentPropType]);

            //add world object to physics world 
            AddToPhysicsWorld(obj);

			WorldObject.ActiveWorldObjectList.Add(obj);

			return obj;
		}

		/// <summary>
		/// The sphere is built from e's model and transform but stored in this object's field.
		/// </summary>
		public override void AddToPhysicsWorld(WorldObject e)
		{
			PhysicsWorld.AddObjectToWorld(e);

			boundingSphere = new BoundingSphere();

			Matrix[] transforms = new Matrix[e.GetModel().Bones.Count];
			e.GetModel().CopyAbsoluteBoneTransformsTo(transforms);

			foreach (ModelMesh mesh in e.GetModel().Meshes) {
				// Bone transform first, then world transform, following the row-vector order that
				// XNA matrices use.
				Matrix meshTransform = transforms[mesh.ParentBone.Index] * e.transform;
				BoundingSphere transformed = mesh.BoundingSphere.Transform(meshTransform);
				boundingSphere = BoundingSphere.CreateMerged(boundingSphere, transformed);
			}
		}

		public override void Update(GameTime gameTime, bool editable)
		{
			base.Update(gameTime, editable);
			// Only dynamic props call UpdateTransform each frame.
			if (PhysicsType == PhysicsObjectType.Dynamic) {
				UpdateTransform();
			}
		}
		
		public override void Draw(player playerRef, int qIndex, bool editable, RenderPass pass)
		{
			//render out and draw
			if (pass == RenderPass.Shadow || pass == RenderPass.Shadow2) {
				// Shadow passes bind only diffuse maps; Shadow2 sets them and the cull mode but
				// returns without drawing.
				EngineGame.MaterialParams.propDiffuse1.SetValue (propTexDiff [textureIndex1]);
				if (textureIndex2 >= 0) {
                    EngineGame.MaterialParams.propDiffuse2.SetValue(propTexDiff[textureIndex2]);
				}
                EngineGame.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;

				if (pass == RenderPass.Shadow) {
					EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_ShadowMapProps;
					EngineGame.MaterialEffect.Begin ();

					// The pass index decides which meshes RenderShadowEffectPasses draws.
					for (int i = 0; i < EngineGame.MaterialParams.T_ShadowMapProps.Passes.Count; i++) {
						EffectPass f = EngineGame.MaterialParams.T_ShadowMapProps.Passes [i];
						f.Begin ();

						RenderShadowEffectPasses (i);

						f.End ();
					}
					EngineGame.MaterialEffect.End ();
				}
				return;
			}

			EngineGame.MaterialParams.propDiffuse1.SetValue (propTexDiff [textureIndex1]);
			EngineGame.MaterialParams.propNormal1.SetValue (propTexNorm [textureIndex1]);

			if (textureIndex2 >= 0) {
                EngineGame.MaterialParams.propDiffuse2.SetValue(propTexDiff[textureIndex2]);
                EngineGame.MaterialParams.propNormal2.SetValue(propTexNorm[textureIndex2]);
			}

            EngineGame.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			// Pass 0 draws normal meshes on slot 1, pass 1 normal meshes on slot 2, pass 2 cutout
			// and foliage on slot 1, pass 3 cutout and foliage on slot 2.
			EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_PropTwoTextures;
			EngineGame.MaterialEffect.Begin ();

			int curPass = 0;
			foreach (EffectPass f in EngineGame.MaterialParams.T_PropTwoTextures.Passes) {
				f.Begin ();

				foreach (ModelMesh mesh in propModel[currentPropType].Meshes) {
					bool render = false;

					// In editor mode PhysProp meshes are drawn in every pass of the technique.
					if(GameplayScreen.currentLevel.IsEditorMode && ((MeshTag)mesh.Tag).renderType == MeshRenderType.PhysProp)	{
						render = true;
					}

					if (((MeshTag)mesh.Tag).renderType == MeshRenderType.Normal) {
						if ((curPass == 0 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass1)
						    || (curPass == 1 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass2)) {
							render = true;
						}
					}

					if (((MeshTag)mesh.Tag).renderType == MeshRenderType.Cutout) {
						if ((curPass == 2 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass1)
							|| (curPass == 3 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass2)) {						
							render = true;
						}
					}

					if (((MeshTag)mesh.Tag).renderType == MeshRenderType.Foilage) {
						if ((curPass == 2 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass1)
							|| (curPass == 3 && ((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass2)) {	
							render = true;
						}
					}
	
					if (render){
						// Only the first mesh part is drawn, so a mesh's vertex, index and
						// primitive ranges are taken from MeshParts[0].
						Matrix local = propTransforms[currentPropType][mesh.ParentBone.Index] * transform;
						EngineGame.MaterialParams.matWorld.SetValue(local);
						EngineGame.GetDevice().Indices = mesh.IndexBuffer;
						EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
						EngineGame.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, 0, mesh.MeshParts[0].VertexStride);
						// CommitChanges pushes the world matrix set inside an active pass to the
						// device before the draw call.
						EngineGame.MaterialEffect.CommitChanges();
						EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,mesh.MeshParts[0].BaseVertex,0,mesh.MeshParts[0].NumVertices,mesh.MeshParts[0].StartIndex,mesh.MeshParts[0].PrimitiveCount);			
					}
				}

				f.End ();
				curPass++;
			}

			EngineGame.MaterialEffect.End ();

			// Decal meshes are drawn only during pass 0 of the decal technique.
			EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_DecalsMaterial;
			EngineGame.MaterialEffect.Begin ();

			curPass = 0;
			foreach (EffectPass f in EngineGame.MaterialParams.T_DecalsMaterial.Passes) {
				f.Begin ();

				foreach (ModelMesh mesh in propModel[currentPropType].Meshes) {
					if (curPass == 0 && ((MeshTag)mesh.Tag).renderType == MeshRenderType.Decal) {
						Matrix local = propTransforms [currentPropType] [mesh.ParentBone.Index] * transform;
						EngineGame.MaterialParams.matWorld.SetValue (local);
						EngineGame.GetDevice().Indices = mesh.IndexBuffer;
						EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
						EngineGame.GetDevice().Vertices[0].SetSource (mesh.VertexBuffer, 0, mesh.MeshParts [0].VertexStride);
						EngineGame.MaterialEffect.CommitChanges();
						EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,mesh.MeshParts[0].BaseVertex,0,mesh.MeshParts[0].NumVertices,mesh.MeshParts[0].StartIndex,mesh.MeshParts[0].PrimitiveCount);			
					}
				}

				f.End ();
				curPass++;

			}
			EngineGame.MaterialEffect.End ();
		}

		/// <summary>
		/// Pass 0 draws every normal mesh regardless of slot, pass 1 cutout meshes on slot 1, pass
		/// 2 cutout meshes on slot 2, and any higher pass draws nothing; foliage and decal meshes
		/// never cast shadows here.
		/// </summary>
		void RenderShadowEffectPasses(int curPass)
		{
			foreach (ModelMesh mesh in propModel[currentPropType].Meshes) {
				bool render = false;

				if (curPass == 0 && ((MeshTag)mesh.Tag).renderType == MeshRenderType.Normal) {
					render = true;
				}

				if (curPass == 1 && ((MeshTag)mesh.Tag).renderType == MeshRenderType.Cutout && (((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass1)) {
					render = true;
				}

				if (curPass == 2 && ((MeshTag)mesh.Tag).renderType == MeshRenderType.Cutout && (((MeshTag)mesh.Tag).texturePass == MeshTexturePass.TexturePass2)) {
					render = true;
				}

				if (render) {
					Matrix local = propTransforms [currentPropType] [mesh.ParentBone.Index] * transform;
					EngineGame.MaterialParams.matWorld.SetValue (local);
					EngineGame.GetDevice().Indices = mesh.IndexBuffer;
					EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
					EngineGame.GetDevice().Vertices[0].SetSource (mesh.VertexBuffer, 0, mesh.MeshParts [0].VertexStride);
					EngineGame.MaterialEffect.CommitChanges();
					EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList,mesh.MeshParts[0].BaseVertex,0,mesh.MeshParts[0].NumVertices,mesh.MeshParts[0].StartIndex,mesh.MeshParts[0].PrimitiveCount);			
				}						
			}
		}

		/// <summary>
		/// Always accepts the other object.
		/// </summary>
		public override bool Callback(WorldObject e)
        {
            return true;
        }

		/// <summary>
		/// Valid only after the static model cache is loaded.
		/// </summary>
		public override Model GetModel() { return propModel[currentPropType]; }

		/// <summary>
		/// Each non-physics mesh takes the first listed name it contains. The first distinct name
		/// claims slot 1 and the second distinct name claims slot 2. Later meshes join whichever
		/// slot's name they contain, and names matching neither slot are skipped. For example,
		/// meshes named wood_top, metaldark_leg and wood_side give textureIndex1 7, textureIndex2
		/// 3, and passes 1, 2 and 1. A model with one name leaves textureIndex2 at its earlier
		/// value, and unmatched meshes keep their existing tag.
		/// </summary>
		public void SetMeshTexturePass(Model md)
		{
			string textureName1 = "";
			string textureName2 = "";

			foreach (ModelMesh mesh in md.Meshes) {
				if(((MeshTag)mesh.Tag).renderType != MeshRenderType.Physics)
				{
					for(int i = 0; i < NumPropTextures; i++)
					{
						if(mesh.Name.Contains(propTextureNames[i]))
						{
							// The first matching name seen by this call becomes slot 1.
							if(textureName1 == "")
							{
								textureIndex1 = i;
								textureName1 = propTextureNames[i];
								((MeshTag)mesh.Tag).texturePass = MeshTexturePass.TexturePass1;			
								break;
							}
							else if(mesh.Name.Contains(textureName1))
							{
								((MeshTag)mesh.Tag).texturePass = MeshTexturePass.TexturePass1;	
								break;
							}
							else if(textureName2 == "")
							{
								// A third distinct name never gets here once both slots are
								// claimed, so its mesh is left untagged.
								textureIndex2 = i;
								textureName2 = propTextureNames[i];
								((MeshTag)mesh.Tag).texturePass = MeshTexturePass.TexturePass2;		
								break;
							}
                            else if (mesh.Name.Contains(textureName2))
							{
								((MeshTag)mesh.Tag).texturePass = MeshTexturePass.TexturePass2;	
								break;
							}
						}
					}
				}
			}
		}
	}
}	
