/*
 * Loads, classifies and draws static scene props and trigger boxes from level WorldObject entries.
 * The first CreatObject call fills the shared static tables: prop textures, one model per prop
 * type with its bone transforms, a MeshTag per mesh holding texture pass, render type and LOD
 * flag, and an optimized copy of each model that drawing reads its buffers from. Every call then
 * sets the instance's transforms, texture indices and bounding sphere and registers it with
 * PhysicsWorldXBox. Update picks visibility and LOD from the squared distance the last Draw
 * stored, and Draw runs between BeginRenderPass and EndRenderPass for the same pass.
 */
namespace Engine
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;

    public class XBoxPropObject
    {
        public List<TriangleGroup> physicsMesh = new List<TriangleGroup>();
        private const bool EnableDecals = true;
        /// <summary>
        /// Optimized copies of propModel at the same indices; every draw path reads mesh buffers,
        /// transforms and tags from here.
        /// </summary>
        public static OptimizedModel[] propModelXBox;
        private static VertexDeclaration vertexDeclaration;
        private static VertexDeclaration vertexDeclarationShadow;
        private static VertexDeclaration vertexDeclarationShadowCutout;
        public static Model[] propModel;
        public static Matrix[][] propTransforms;
        public static Texture2D[] propTexDiff;
        public static Texture2D[] propTexNorm;
        private static Model triggerModel;
        private static Matrix[] triggerTransforms;
        /// <summary>
        /// Slot in the per-type model arrays: the object's type minus Barrel, so it is negative for
        /// any type declared before Barrel.
        /// </summary>
        private int propType;
        /// <summary>
        /// Texture base names. A name's position is also its index into propTexDiff and
        /// propTexNorm, and SetMeshTexturePass tries them in this order.
        /// </summary>
        public static string[] propTextureNames = new string[] { "barrel", "blockout", "concrete", "metaldark", "door", "metalchip", "trainextras", "wood", "plants", "fence", "table" };
        /// <summary>
        /// Indices into propTexDiff and propTexNorm for this instance's first and second texture,
        /// set by SetMeshTexturePass.
        /// </summary>
        private int textureIndex1;
        private int textureIndex2;
        /// <summary>
        /// hasLOD is set when the model has any mesh tagged isLOD; renderLOD, chosen in Update,
        /// makes Draw use only the LOD meshes instead of only the non-LOD ones.
        /// </summary>
        private bool hasLOD;
        private bool renderLOD;
        /// <summary>
        /// Squared distance to the viewer, written by Draw and read by the next Update. It starts
        /// at 1000000, which is neither above the hide limit nor above the LOD limit, so a new
        /// object renders at full detail until first drawn.
        /// </summary>
        public float disSqr;
        private bool renderProp;
        /// <summary>
        /// Mesh-name markers checked in this order by SetMeshRenderType; each position is cast to a
        /// MeshRenderType value, so this order must match that enum.
        /// </summary>
        private static string[] renderTypes = new string[] { "norenderable", "physics", "normal", "cutout", "foilage", "decal", "_bb_", "phys" };
        public static bool propInitialized = false;
        /// <summary>
        /// Last prop texture index bound to each slot, shared by all instances so consecutive props
        /// using the same texture skip rebinding; -1 forces the first bind.
        /// </summary>
        private static int currentTextureIndex1 = -1;
        private static int currentTextureIndex2 = -1;
        public static XBoxPropObject[] ObjectList = new XBoxPropObject[300];
        /// <summary>
        /// Next Id handed out by CreatObject; it only counts up.
        /// </summary>
        public static int idCounter = 0;
        public WorldObject.ObjectType ObjType;
        public PhysicsObjectType PhysicsType;
        public Matrix transform;
        public AABB aabb;
        /// <summary>
        /// Inverse of transform, computed once at creation; rotateTransform is transform with its
        /// translation cleared.
        /// </summary>
        public Matrix inverseTransform;
        public Matrix rotateTransform;
        public BoundingSphere boundingSphere;
        /// <summary>
        /// Scratch values shared by every instance and overwritten for each mesh drawn, so their
        /// contents mean something only within one draw call.
        /// </summary>
        private static MeshTag tmpTag = null;
        private static OptimizedMesh tmpMesh = null;
        private static Matrix tmpWorldMat = Matrix.Identity;
        private static Matrix tmpShadowMat = Matrix.Identity;
        public static int numObjectsList = 0;
        public object tag = null;
        /// <summary>
        /// Creation order number taken from idCounter; Callback passes it to UnlockItem to identify
        /// the trigger.
        /// </summary>
        public int Id;
        private static EffectPass tmpPass;
        private static MeshTag tmpMeshTagShadow;

        public int GetPropType()
        {
            // Every trigger type reports 22, one past the last prop model index;
            // propTransforms[22] holds the trigger box transforms.
            if (this.ObjType >= WorldObject.ObjectType.TriggerOn && this.ObjType <= WorldObject.ObjectType.TriggerUnlockHealth)
            {
                return 22;
            }
            return this.propType;
        }

        /// <summary>
        /// Assigns the next Id, builds the shared tables on the first call, then copies type and
        /// transform data from the WorldObject and registers the object for physics. Types from
        /// Barrel on are props. For earlier types propType is negative, and the trigger branch
        /// gives them only a bounding sphere and Static physics.
        /// </summary>
        public void CreatObject(WorldObject e)
        {
            this.Id = idCounter;
            idCounter++;
            if (!propInitialized)
            {
                ModelUtilities utilities = new ModelUtilities();
                XBoxPropObject.numObjectsList = 0;
                // Decal textures are set on the material effect once and serve all props.
                Texture2D decalsDiffuse = EngineGame.m_Content.Load<Texture2D>(@"textures\decals");
                Texture2D decalsNormal = EngineGame.m_Content.Load<Texture2D>(@"textures\decals_norm");
                EngineGame.MaterialParams.decalsDiffuse.SetValue(decalsDiffuse);
                EngineGame.MaterialParams.decalsNormal.SetValue(decalsNormal);
                // Textures are indexed like propTextureNames, so NumPropTextures must not exceed
                // that array's eleven entries.
                propTexDiff = new Texture2D[PropObject.NumPropTextures];
                propTexNorm = new Texture2D[PropObject.NumPropTextures];
                // The initializing instance's texture indices start at 0; the load loop overwrites
                // them for each model, and they are recomputed for its own type after
                // initialization.
                this.propType = 0;
                this.textureIndex1 = 0;
                this.textureIndex2 = 0;
                // 22 model slots; the load loop below fills one per type from Barrel up to, but
                // not including, NumPropObjects (21), and the last stays empty.
                int numModels = 22;
                propModelXBox = new OptimizedModel[numModels];
                // Three vertex layouts: the lit layout for colour and decal drawing, and separate
                // layouts for solid and cutout shadow drawing.
                vertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VertexFormatLight.VertexElements);
                vertexDeclarationShadow = new VertexDeclaration(EngineGame.GetDevice(), VertexFormatShadow.VertexElements);
                vertexDeclarationShadowCutout = new VertexDeclaration(EngineGame.GetDevice(), VertexFormatShadowCutout.VertexElements);
                propModel = new Model[numModels];
                // One extra slot so the trigger box transforms can sit at index numModels.
                propTransforms = new Matrix[numModels + 1][];
                for (int j = 0; j < PropObject.NumPropTextures; j++)
                {
                    propTexDiff[j] = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\" + propTextureNames[j]);
                    propTexNorm[j] = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\" + propTextureNames[j] + "_norm");
                }
                int index = 0;
                // The slot index counts up from 0 in step with type from Barrel, so slot n holds
                // the model for type Barrel + n, the same mapping propType uses.
                WorldObject.ObjectType type = WorldObject.ObjectType.Barrel;
                while (type < WorldObject.ObjectType.NumPropObjects)
                {
                    propModel[index] = EngineGame.m_LevelAsset.Load<Model>(@"models\props\" + WorldObject.ObjectTypeNames[(int) type]);
                    propTransforms[index] = new Matrix[propModel[index].Bones.Count];
                    propModel[index].CopyAbsoluteBoneTransformsTo(propTransforms[index]);
                    foreach (ModelMesh mesh in propModel[index].Meshes)
                    {
                        // Tags must exist before SetMeshTexturePass, which skips meshes with a
                        // null Tag, and the texture pass must be set before SetMeshRenderType
                        // reads it to default a mesh to Normal.
                        mesh.Tag = new MeshTag();
                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            part.Effect = EngineGame.MaterialEffect;
                        }
                    }
                    this.SetMeshTexturePass(propModel[index]);
                    foreach (ModelMesh mesh in propModel[index].Meshes)
                    {
                        // Meshes PhysicsWorld treats as physics geometry get the Physics type
                        // whatever their name, and no draw path selects that type.
                        if (!PhysicsWorld.IsPhysicsElement(mesh))
                        {
                            this.SetMeshRenderType(mesh);
                        }
                        else
                        {
                            ((MeshTag) mesh.Tag).renderType = MeshRenderType.Physics;
                        }
                    }
                    // The optimized copy is built only after every mesh has its texture pass and
                    // render type.
                    propModelXBox[index] = utilities.OptimizeModel(propModel[index], true);
                    index++;
                    type++;
                }
                // The editor box serves as the trigger model; its meshes get render types from
                // their names but no texture pass.
                triggerModel = EngineGame.m_LevelAsset.Load<Model>(@"editor\box");
                propTransforms[numModels] = new Matrix[triggerModel.Bones.Count];
                triggerModel.CopyAbsoluteBoneTransformsTo(propTransforms[numModels]);
                foreach (ModelMesh mesh in triggerModel.Meshes)
                {
                    mesh.Tag = new MeshTag();
                    if (!PhysicsWorld.IsPhysicsElement(mesh))
                    {
                        this.SetMeshRenderType(mesh);
                    }
                    else
                    {
                        ((MeshTag) mesh.Tag).renderType = MeshRenderType.Physics;
                    }
                }
                propInitialized = true;
            }
            // From here the code runs for every object; PhysicsTypeList is indexed by the raw type
            // value.
            this.PhysicsType = WorldObject.PhysicsTypeList[(int) e.Type];
            // Subtracting Barrel turns the type into a model slot: Barrel itself gives 0, the next
            // type 1, and any type declared before Barrel a negative value.
            this.propType = e.Type - WorldObject.ObjectType.Barrel;
            this.ObjType = e.Type;
            this.transform = e.transform;
            this.inverseTransform = Matrix.Invert(this.transform);
            this.rotateTransform = this.transform;
            this.rotateTransform.Translation = Vector3.Zero;
            this.disSqr = 1000000f;
            this.hasLOD = false;
            this.renderLOD = false;
            if (this.propType >= 0)
            {
                // Run again on this instance's own model so textureIndex1 and textureIndex2 belong
                // to it, since initialization left them from the last model loaded; the mesh tags
                // it rewrites come out the same each time.
                this.SetMeshTexturePass(propModel[this.propType]);
                this.boundingSphere = new BoundingSphere();
                this.boundingSphere.Radius = e.bsRadius;
                this.boundingSphere.Center = e.bsCenter;
                // hasLOD turns true as soon as one mesh tagged isLOD is found.
                foreach (ModelMesh mesh in propModel[this.propType].Meshes)
                {
                    if ((mesh.Tag != null) && ((MeshTag) mesh.Tag).isLOD)
                    {
                        this.hasLOD = true;
                        break;
                    }
                }
                PhysicsWorldXBox.AddObjectToWorld(this);
            }
            else if ((this.ObjType >= WorldObject.ObjectType.TriggerUnlockM4) || (this.ObjType <= WorldObject.ObjectType.TriggerUnlockHealth))
            {
                this.boundingSphere = new BoundingSphere();
                this.boundingSphere.Radius = e.bsRadius;
                this.boundingSphere.Center = e.bsCenter;
                // Trigger boxes are registered as Static physics objects whatever PhysicsTypeList
                // gave.
                this.PhysicsType = PhysicsObjectType.Static;
                PhysicsWorldXBox.AddObjectToWorld(this);
            }
        }

        public void AddToPhysicsWorld(XBoxPropObject e)
        {
        }

        /// <summary>
        /// Returns true for e of any type from Barrel on. For unlock triggers with a player, the
        /// type maps to an UnlockTypes value, and a weapon trigger that matches the player's
        /// current secondary weapon leaves NumUnlockTypes. UnloackMachanic.UnlockType then decides,
        /// given the current wave, and only on success does the player get the item under the
        /// trigger's Id; triggers always return false. Example: TriggerUnlockAK47 while the
        /// secondary is an M4 yields AK47; while it is an AK47 it yields NumUnlockTypes.
        /// </summary>
        public bool Callback(XBoxPropObject e, player playerRef)
        {
            if (e.ObjType >= WorldObject.ObjectType.Barrel)
            {
                return true;
            }
            if (((playerRef != null) && (e.ObjType >= WorldObject.ObjectType.TriggerUnlockM4)) && (e.ObjType <= WorldObject.ObjectType.TriggerUnlockHealth))
            {
                UnlockTypes unlockType = UnlockTypes.NumUnlockTypes;
                if ((e.ObjType == WorldObject.ObjectType.TriggerUnlockM4) && (playerRef.fpsWeapon.secondaryWeapon != (int)WeaponTypes.M4))
                {
                    unlockType = UnlockTypes.M4;
                }
                else if ((e.ObjType == WorldObject.ObjectType.TriggerUnlockAK47) && (playerRef.fpsWeapon.secondaryWeapon != (int)WeaponTypes.AK47))
                {
                    unlockType = UnlockTypes.AK47;
                }
                else if ((e.ObjType == WorldObject.ObjectType.TriggerUnlockMAC10) && (playerRef.fpsWeapon.secondaryWeapon != (int)WeaponTypes.Mac10))
                {
                    unlockType = UnlockTypes.Mac10;
                }
                else if ((e.ObjType == WorldObject.ObjectType.TriggerUnlockShotGun) && (playerRef.fpsWeapon.secondaryWeapon != (int)WeaponTypes.ShotGun))
                {
                    unlockType = UnlockTypes.ShotGun;
                }
                else if (e.ObjType == WorldObject.ObjectType.TriggerUnlockAmmo)
                {
                    unlockType = UnlockTypes.Ammo;
                }
                else if (e.ObjType == WorldObject.ObjectType.TriggerUnlockHealth)
                {
                    unlockType = UnlockTypes.Health;
                }
                if (UnloackMachanic.UnlockType(unlockType, e, WaveMachanic.CurrentWave))
                {
                    playerRef.UnlockItem(unlockType, e.Id);
                }
                return false;
            }
            return false;
        }

        public void Update(GameTime gameTime, bool editable)
        {
            if (this.PhysicsType == PhysicsObjectType.Dynamic)
            {
                this.UpdateTransform();
            }
            // Only these listed types are hidden by distance: past a squared distance of 3240000,
            // which is 1800 units, they stop rendering unless UnloackMachanic.IsDrawUnlockMode()
            // is true. Every other type always renders.
            if ((((this.ObjType == WorldObject.ObjectType.Barrel) || (this.ObjType == WorldObject.ObjectType.Cactus)) || ((this.ObjType == WorldObject.ObjectType.Crate) || (this.ObjType == WorldObject.ObjectType.Door))) || ((((this.ObjType == WorldObject.ObjectType.Fence) || (this.ObjType == WorldObject.ObjectType.SignA)) || ((this.ObjType == WorldObject.ObjectType.SignB) || (this.ObjType == WorldObject.ObjectType.SignC))) || (this.ObjType == WorldObject.ObjectType.Table)))
            {
                if ((this.disSqr > 3240000f) && !UnloackMachanic.IsDrawUnlockMode())
                {
                    this.renderProp = false;
                }
                else
                {
                    this.renderProp = true;
                }
            }
            else
            {
                this.renderProp = true;
            }
            // LOD models switch to their LOD meshes past a squared distance of 1000000, which is
            // 1000 units, with the same IsDrawUnlockMode override; disSqr is the value the last
            // Draw call stored.
            if (this.hasLOD)
            {
                if ((this.disSqr > 1000000f) && !UnloackMachanic.IsDrawUnlockMode())
                {
                    this.renderLOD = true;
                }
                else
                {
                    this.renderLOD = false;
                }
            }
        }

        /// <summary>
        /// Sets culling and technique for a pass and begins the material effect; each Draw call
        /// then begins and ends the technique's own passes, and EndRenderPass ends the effect. The
        /// shadow passes cull clockwise faces, the opposite winding from the Normal and Decal
        /// passes.
        /// </summary>
        public static void BeginRenderPass(RenderPass pass)
        {
            switch (pass)
            {
                case RenderPass.Shadow:
                    EngineGame.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;
                    EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_ShadowMapProps;
                    EngineGame.MaterialEffect.Begin();
                    return;

                case RenderPass.Shadow2:
                    EngineGame.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;
                    EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_ShadowMapProps2;
                    EngineGame.MaterialEffect.Begin();
                    return;
                case RenderPass.Normal:
                    EngineGame.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_PropTwoTextures;
                    EngineGame.MaterialEffect.Begin();
                    return;
            }
            if (pass == RenderPass.Decal)
            {
                EngineGame.GetDevice().RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_DecalsMaterial;
                EngineGame.MaterialEffect.Begin();
            }
        }

        public static void EndRenderPass(RenderPass pass)
        {
            EngineGame.MaterialEffect.End();
        }

        /// <summary>
        /// Draws only visible props from Barrel up to NumPropObjects, excluding GrassPatch and
        /// Bush, so trigger boxes never reach the drawing code. The pass given must match the
        /// technique that BeginRenderPass started.
        /// </summary>
        public void Draw(player playerRef, int qIndex, bool editable, RenderPass pass)
        {
            // disSqr is stored even when nothing is drawn, so Update can bring a hidden prop back
            // once the viewer comes near.
            this.disSqr = (this.transform.Translation - playerRef.qBuffer[qIndex].pos).LengthSquared();
            if (this.renderProp && (((this.ObjType != WorldObject.ObjectType.GrassPatch) && (this.ObjType != WorldObject.ObjectType.Bush)) && ((this.ObjType >= WorldObject.ObjectType.Barrel) && (this.ObjType < WorldObject.ObjectType.NumPropObjects))))
            {
                int passIndex;
                int pass2Index;
                // Shadow drawing binds no textures here; RenderShadowEffectPasses binds them only
                // for cutout meshes, and the technique's pass index chooses which meshes draw.
                if ((pass == RenderPass.Shadow) || (pass == RenderPass.Shadow2))
                {
                    if (pass == RenderPass.Shadow)
                    {
                        passIndex = 0;
                        while (passIndex < EngineGame.MaterialParams.T_ShadowMapProps.Passes.Count)
                        {
                            tmpPass = EngineGame.MaterialParams.T_ShadowMapProps.Passes[passIndex];
                            tmpPass.Begin();
                            this.RenderShadowEffectPasses(passIndex);
                            tmpPass.End();
                            passIndex++;
                        }
                        return;
                    }
                    if (pass == RenderPass.Shadow2)
                    {
                        pass2Index = 0;
                        while (pass2Index < EngineGame.MaterialParams.T_ShadowMapProps2.Passes.Count)
                        {
                            tmpPass = EngineGame.MaterialParams.T_ShadowMapProps2.Passes[pass2Index];
                            tmpPass.Begin();
                            this.RenderShadowEffectPasses(pass2Index);
                            tmpPass.End();
                            pass2Index++;
                        }
                    }
                    return;
                }
                // Texture bindings carry over between objects through the static cache, so a run
                // of props sharing textures rebinds nothing.
                if (currentTextureIndex1 != this.textureIndex1)
                {
                    currentTextureIndex1 = this.textureIndex1;
                    EngineGame.MaterialParams.propDiffuse1.SetValue(propTexDiff[this.textureIndex1]);
                    EngineGame.MaterialParams.propNormal1.SetValue(propTexNorm[this.textureIndex1]);
                }
                if ((this.textureIndex2 >= 0) && (currentTextureIndex2 != this.textureIndex2))
                {
                    currentTextureIndex2 = this.textureIndex2;
                    EngineGame.MaterialParams.propDiffuse2.SetValue(propTexDiff[this.textureIndex2]);
                    EngineGame.MaterialParams.propNormal2.SetValue(propTexNorm[this.textureIndex2]);
                }
                int index;
                int meshIndex;
                // Each technique pass draws one class of mesh: pass 0 Normal meshes on texture 1,
                // pass 1 Normal on texture 2, pass 2 Cutout on texture 1, pass 3 Cutout on texture
                // 2. Other render types, such as Foilage or Physics, are never drawn here.
                if (pass == RenderPass.Normal)
                {
                    passIndex = 0;
                    while (passIndex < EngineGame.MaterialParams.T_PropTwoTextures.Passes.Count)
                    {
                        tmpPass = EngineGame.MaterialParams.T_PropTwoTextures.Passes[passIndex];
                        tmpPass.Begin();
                        index = 0;
                        while (index < propModelXBox[this.propType].mesh.Count)
                        {
                            tmpMesh = propModelXBox[this.propType].mesh[index];
                            tmpTag = (MeshTag) tmpMesh.Tag;
                            bool render = false;
                            // When renderLOD is set only LOD meshes draw, otherwise only non-LOD
                            // ones, so a model never shows both versions at once.
                            if ((!this.renderLOD && !tmpTag.isLOD) || (this.renderLOD && tmpTag.isLOD))
                            {
                                if ((tmpTag.renderType == MeshRenderType.Normal) && (((passIndex == 0) && (tmpTag.texturePass == MeshTexturePass.TexturePass1)) || ((passIndex == 1) && (tmpTag.texturePass == MeshTexturePass.TexturePass2))))
                                {
                                    render = true;
                                }
                                else if ((tmpTag.renderType == MeshRenderType.Cutout) && (((passIndex == 2) && (tmpTag.texturePass == MeshTexturePass.TexturePass1)) || ((passIndex == 3) && (tmpTag.texturePass == MeshTexturePass.TexturePass2))))
                                {
                                    render = true;
                                }
                                if (render)
                                {
                                    // The world matrix applies the mesh's own transform first,
                                    // then the object's transform.
                                    Matrix.Multiply(ref tmpMesh.transform, ref this.transform, out tmpWorldMat);
                                    EngineGame.MaterialParams.matWorld.SetValue(tmpWorldMat);
                                    EngineGame.GetDevice().Indices = tmpMesh.indiceBuffer;
                                    EngineGame.GetDevice().VertexDeclaration = vertexDeclaration;
                                    EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.verticeBuff, 0, VertexFormatLight.SizeInBytes);
                                    EngineGame.MaterialEffect.CommitChanges();
                                    // Indices form a triangle list, so numIndice / 3 is the
                                    // triangle count; for example 36 indices draw 12 triangles.
                                    EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, tmpMesh.numVertice, 0, tmpMesh.numIndice / 3);
                                }
                            }
                            index++;
                        }
                        tmpPass.End();
                        passIndex++;
                    }
                }
                if (pass == RenderPass.Decal)
                {
                    index = 0;
                    while (index < EngineGame.MaterialParams.T_DecalsMaterial.Passes.Count)
                    {
                        tmpPass = EngineGame.MaterialParams.T_DecalsMaterial.Passes[index];
                        tmpPass.Begin();
                        for (meshIndex = 0; meshIndex < propModelXBox[this.propType].mesh.Count; meshIndex++)
                        {
                            tmpMesh = propModelXBox[this.propType].mesh[meshIndex];
                            // Decal meshes draw only in the technique's first pass; any later
                            // passes begin and end with nothing drawn.
                            if ((index == 0) && (((MeshTag) tmpMesh.Tag).renderType == MeshRenderType.Decal))
                            {
                                Matrix.Multiply(ref tmpMesh.transform, ref this.transform, out tmpWorldMat);
                                EngineGame.MaterialParams.matWorld.SetValue(tmpWorldMat);
                                EngineGame.GetDevice().Indices = tmpMesh.indiceBuffer;
                                EngineGame.GetDevice().VertexDeclaration = vertexDeclaration;
                                EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.verticeBuff, 0, VertexFormatLight.SizeInBytes);
                                EngineGame.MaterialEffect.CommitChanges();
                                EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, tmpMesh.numVertice, 0, tmpMesh.numIndice / 3);
                            }
                        }
                        tmpPass.End();
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Draws shadow geometry for one technique pass using only meshes tagged isLOD, so a
        /// model's low-detail version casts its shadow and a model without LOD meshes casts none
        /// here. Pass 0 takes Normal meshes on either texture, pass 1 Cutout meshes on texture 1
        /// and pass 2 Cutout meshes on texture 2. Each branch sets its own culling and vertex
        /// layout before the shared drawing step.
        /// </summary>
        private void RenderShadowEffectPasses(int curPass)
        {
            for (int i = 0; i < propModelXBox[this.propType].mesh.Count; i++)
            {
                bool render = false;
                tmpMesh = propModelXBox[this.propType].mesh[i];
                tmpMeshTagShadow = (MeshTag) tmpMesh.Tag;
                if (tmpMeshTagShadow.isLOD)
                {
                    if ((curPass == 0) && (tmpMeshTagShadow.renderType == MeshRenderType.Normal))
                    {
                        render = true;
                        EngineGame.GetDevice().RenderState.CullMode = CullMode.CullClockwiseFace;
                        EngineGame.GetDevice().VertexDeclaration = vertexDeclarationShadow;
                    }
                    else if (((curPass == 1) && (tmpMeshTagShadow.renderType == MeshRenderType.Cutout)) && (tmpMeshTagShadow.texturePass == MeshTexturePass.TexturePass1))
                    {
                        render = true;
                        // Cutout shadows render both faces and bind the diffuse texture, since the
                        // alpha cutout needs the texture's alpha; the normal map is bound with it,
                        // as the colour pass skips both once the index is marked.
                        EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
                        EngineGame.GetDevice().VertexDeclaration = vertexDeclarationShadowCutout;
                        if (currentTextureIndex1 != this.textureIndex1)
                        {
                            currentTextureIndex1 = this.textureIndex1;
                            EngineGame.MaterialParams.propDiffuse1.SetValue(propTexDiff[this.textureIndex1]);
                            EngineGame.MaterialParams.propNormal1.SetValue(propTexNorm[this.textureIndex1]);
                        }
                    }
                    else if (((curPass == 2) && (tmpMeshTagShadow.renderType == MeshRenderType.Cutout)) && (tmpMeshTagShadow.texturePass == MeshTexturePass.TexturePass2))
                    {
                        render = true;
                        EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
                        EngineGame.GetDevice().VertexDeclaration = vertexDeclarationShadowCutout;
                        if (currentTextureIndex2 != this.textureIndex2)
                        {
                            currentTextureIndex2 = this.textureIndex2;
                            EngineGame.MaterialParams.propDiffuse2.SetValue(propTexDiff[this.textureIndex2]);
                            EngineGame.MaterialParams.propNormal2.SetValue(propTexNorm[this.textureIndex2]);
                        }
                    }
                    if (render)
                    {
                        Matrix.Multiply(ref tmpMesh.transform, ref this.transform, out tmpShadowMat);
                        EngineGame.MaterialParams.matWorld.SetValue(tmpShadowMat);
                        EngineGame.GetDevice().Indices = tmpMesh.indiceBuffer;
                        EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.verticeBuff, 0, VertexFormatLight.SizeInBytes);
                        EngineGame.MaterialEffect.CommitChanges();
                        EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, tmpMesh.numVertice, 0, tmpMesh.numIndice / 3);
                    }
                }
            }
        }

        public Model GetModel()
        {
            // A negative propType marks a trigger, which uses the shared editor box model.
            if (this.propType < 0)
            {
                return triggerModel;
            }
            return propModel[this.propType];
        }

        /// <summary>
        /// Assigns each tagged mesh of md to texture 1 or 2 from the texture names in its mesh
        /// name, and records this instance's two texture indices. The first name found across the
        /// meshes becomes texture 1 and the next different one texture 2; any mesh containing a
        /// chosen name joins that pass. Example: barrel_a, wood_b, plants_c give textureIndex1 0
        /// with TexturePass1, textureIndex2 7 with TexturePass2, and plants_c, matching neither,
        /// keeps its earlier pass. If fewer than two names are found, an unset index keeps its
        /// previous value.
        /// </summary>
        public void SetMeshTexturePass(Model md)
        {
            string textureName1 = "";
            string textureName2 = "";
            foreach (ModelMesh mesh in md.Meshes)
            {
                if (mesh.Tag != null)
                {
                    int i;
                    // Names are tried in propTextureNames order, and the loop moves on to later
                    // names only while a match fits neither chosen texture.
                    for (i = 0; i < PropObject.NumPropTextures; i++)
                    {
                        if (mesh.Name.Contains(propTextureNames[i]))
                        {
                            if (textureName1 == "")
                            {
                                this.textureIndex1 = i;
                                textureName1 = propTextureNames[i];
                                ((MeshTag) mesh.Tag).texturePass = MeshTexturePass.TexturePass1;
                                break;
                            }
                            if (mesh.Name.Contains(textureName1))
                            {
                                ((MeshTag) mesh.Tag).texturePass = MeshTexturePass.TexturePass1;
                                break;
                            }
                            if (textureName2 == "")
                            {
                                this.textureIndex2 = i;
                                textureName2 = propTextureNames[i];
                                ((MeshTag) mesh.Tag).texturePass = MeshTexturePass.TexturePass2;
                                break;
                            }
                            if (mesh.Name.Contains(textureName2))
                            {
                                ((MeshTag) mesh.Tag).texturePass = MeshTexturePass.TexturePass2;
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void UpdateTransform()
        {
        }

        /// <summary>
        /// Sets a mesh's render type and LOD flag from its name. The type defaults to
        /// NonRenderable, or to Normal when a texture pass is set; then the first renderTypes
        /// marker found in the name replaces it with the value at that marker's position.
        /// </summary>
        public void SetMeshRenderType(ModelMesh m)
        {
            ((MeshTag) m.Tag).renderType = MeshRenderType.NonRenderable;
            if ((((MeshTag) m.Tag).texturePass == MeshTexturePass.TexturePass1) || (((MeshTag) m.Tag).texturePass == MeshTexturePass.TexturePass2))
            {
                ((MeshTag) m.Tag).renderType = MeshRenderType.Normal;
            }
            MeshRenderType renderType = MeshRenderType.NonRenderable;
            // Earlier markers win: a name holding both normal and decal takes the position of
            // normal, and phys is reached only by names without physics.
            while ((int) renderType < renderTypes.Length)
            {
                if (m.Name.Contains(renderTypes[(int) renderType]))
                {
                    ((MeshTag) m.Tag).renderType = renderType;
                    break;
                }
                renderType++;
            }
            // _bb_ is forced to Cutout whatever its position maps to. Example: wood_bb_lod matches
            // no earlier marker, hits _bb_, ends as Cutout and, since it contains lod, gets isLOD.
            if (m.Name.Contains("_bb_"))
            {
                ((MeshTag) m.Tag).renderType = MeshRenderType.Cutout;
            }
            // Contains compares case-sensitively, so a name with LOD in capitals is not flagged as
            // a LOD mesh.
            if (m.Name.Contains("lod"))
            {
                ((MeshTag) m.Tag).isLOD = true;
            }
            else
            {
                ((MeshTag) m.Tag).isLOD = false;
            }
        }
    }
}
