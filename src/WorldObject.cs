/*
 * Base class for placed world objects, plus a static registry that tracks them. CreatObject loads
 * shared editor assets once and then files the object into a GroupList keyed by its GroupId inside
 * WorldObjectGroupList. The Grouping methods search, move and delete objects through that list by
 * linear scan. ObjectTypeNames and PhysicsTypeList are indexed in parallel with ObjectType, and
 * SetMeshRenderType picks a render type by searching mesh names for keywords. The base Update,
 * Draw and AddToPhysicsWorld do nothing and Callback returns false, leaving behaviour to
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BEPUphysics;
using BEPUphysics.Entities;


namespace Engine
{
    [XmlRootAttribute]
    public class WorldObject : TransformObject
    {
        // basic types
        public bool displayShow = true;
        public float editTimer = 0.0f;
        /// <summary>
        /// A group is an Id with its members. AddToGroupList creates a group on first use, and
        /// DeleteObject drops it when its last member is removed.
        /// </summary>
        [Serializable]
        public class GroupList
        {
            public int Id;
            public List<WorldObject> objs = new List<WorldObject>(); // world object group
        }

        /// <summary>
        /// Lifecycle used by trigger-driven objects; SpawnPointObject only moves forward through
        /// these states, from Ready to Active to Done.
        /// </summary>
        public enum ObjectState
        {
            Ready = 0,
            Active = 1,
            Done = 2
        };

        /// <summary>
        /// Values before NumEditorObjects (15) are editor markers, and values between it and
        /// NumPropObjects (37) are props. Each value's ordinal indexes ObjectTypeNames and
        /// PhysicsTypeList, so a new value must be inserted at the same position in all three.
        /// </summary>
        public enum ObjectType
        {
            TriggerOn = 0,
            TriggerOff = 1,
            TriggerUnlockM4,
            TriggerUnlockAK47,
            TriggerUnlockSW50,
            TriggerUnlockMAC10,
            TriggerUnlockShotGun,
            TriggerUnlockAmmo,
            TriggerUnlockHealth,

            SpawnCowboy,
            SpawnTank,
            SpawnJumper,
            SpawnFlyer,
            SpawnPlayer,
            Waypoint,

            NumEditorObjects,

            // props
            Barrel,
            Crate,
            Door,
            HealthDepo,
            TraincarTank,
            TraincarBox,
            TraincarFlat,
            Tower,
            WaterTower,
            Bunker,
            Bush,
            Cactus,
            GrassPatch,
            Fence,
            Table,
            CommTower,
            SignA,
            SignB,
            SignC,
            CactusDistant,
            PhysicsProp,

            NumPropObjects,

            NumObjectTypes

        };

        /// <summary>
        /// Thirty-eight lower-case names in enum order, from TriggerOn (0) to NumPropObjects (37).
        /// For example, ObjectTypeNames[(int)ObjectType.Crate] is "crate", and NumObjectTypes (38)
        /// equals the array length with no name of its own.
        /// </summary>
        public static string[] ObjectTypeNames = new string[]
        {
             "triggeron", "triggeroff",
             "triggerunlockm4", "triggerunlockak47", "triggerunlocksw50",
             "triggerunlockmac10","triggerunlockshotgun","triggerunlockammo",
             "triggerunlockhealth",
             "spawncowboy", "spawntank",
             "spawnjumper", "spawnflyer",
             "spawnplayer", "waypoint",
             "numEditorObjects",
             "barrel", "crate", "door",
             "healthdepo","traincartank",
             "traincarbox","traincarflat","tower",
             "watertower","bunker","bush",
             "cactus","grasspatch","fence","table",
             "commtower", "signa","signb","signc","cactusdistant","physicsprop",
             "numPropObjects"};

        /// <summary>
        /// Thirty-eight entries matching the enum ordinals: indices 0–15 are Undefined, the props
        /// from 16 to 36 are Static except Door at 18, which is Dynamic, and NumPropObjects at 37
        /// is Undefined.
        /// </summary>
        public static PhysicsObjectType[] PhysicsTypeList = new PhysicsObjectType[]
        {
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined, PhysicsObjectType.Undefined,
             PhysicsObjectType.Undefined,
             PhysicsObjectType.Static, PhysicsObjectType.Static,
             PhysicsObjectType.Dynamic, PhysicsObjectType.Static, PhysicsObjectType.Static, PhysicsObjectType.Static,
             PhysicsObjectType.Static, PhysicsObjectType.Static, PhysicsObjectType.Static,
             PhysicsObjectType.Static, PhysicsObjectType.Static, PhysicsObjectType.Static,
             PhysicsObjectType.Static, PhysicsObjectType.Static,PhysicsObjectType.Static,PhysicsObjectType.Static,
             PhysicsObjectType.Static, PhysicsObjectType.Static,PhysicsObjectType.Static,PhysicsObjectType.Static,
             PhysicsObjectType.Static,
             PhysicsObjectType.Undefined
        };

        /// <summary>
        /// Static, so the one-time asset load in CreatObject runs once for all subclasses together.
        /// </summary>
        public static bool Initialized = false;

        public static Texture2D[] createTex = new Texture2D[15];

        /// <summary>
        /// Shared registry of every group; the Grouping helpers scan it linearly, so lookups take
        /// time proportional to the number of registered objects.
        /// </summary>
        public static List<GroupList> WorldObjectGroupList = new List<GroupList>();
        /// <summary>
        /// Objects currently in the Active state; SpawnPointObject adds itself on TriggerOn and
        /// removes itself on TriggerOff.
        /// </summary>
        public static List<WorldObject> ActiveWorldObjectList = new List<WorldObject>();

        public int Id;
        public int GroupId;
        public ObjectType Type;
        public ObjectState State;
        public PhysicsObjectType PhysicsType;
        /// <summary>
        /// Starts at 0; SpawnPointObject counts it down in milliseconds and reloads it with 2000
        /// after each spawn.
        /// </summary>
        public int Timer = 0; // time in between events

        // object transformation
        public Vector3 Translation
        {
            get
            {
                return translation;
            }
            set
            {
                translation = value;
            }
        }
        /// <summary>
        /// Reachable both directly and through Translation; setting either one leaves transform
        /// unchanged.
        /// </summary>
        public Vector3 translation = Vector3.Zero;
        public Matrix Transform
        {
            get
            {
                return transform;
            }
            set
            {
                transform = value;
            }
        }
        /// <summary>
        /// After changing this, call UpdateTransform so that inverseTransform and rotateTransform
        /// are derived from the new value.
        /// </summary>
        public Matrix transform = Matrix.Identity;
        public Vector3 rotation = Vector3.Zero;
        public Vector3 scaling = Vector3.Zero;

        public AABB aabb = new AABB();

        public Matrix inverseTransform = Matrix.Identity;
        /// <summary>
        /// Holds transform with its translation cleared, keeping rotation and scale, so it turns
        /// directions without offsetting them.
        /// </summary>
        public Matrix rotateTransform = Matrix.Identity;


        /// <summary>
        /// Filled in world space by SetBoundingSphere together with bsCenter.
        /// </summary>
        public float bsRadius;
        public Vector3 bsCenter;

        public DynamicPhysics dynamics = null;

        public static Texture2D decalTex;
        public static Texture2D decalNormTex;

        /// <summary>
        /// Only drops this object's reference to its DynamicPhysics; nothing else is called.
        /// </summary>
        public void DeleteDynamicPhysics()
        {
            dynamics = null;
        }

        /// <summary>
        /// Box model loaded once in CreatObject and returned by the base GetModel, so
        /// SetBoundingSphere measures this box for any subclass that does not override GetModel.
        /// </summary>
        public static Model createModel;

        
        #region Rendering

        /// <summary>
        /// Keywords indexed by MeshRenderType ordinal in SetMeshRenderType, so their order must
        /// match that enum.
        /// </summary>
        private static string[] renderTypes = new string[]
        {
            "norenderable",
            "physics",
            "normal",
            "cutout",
            "foilage",
            "decal",
            "_bb_",
            "phys"
        };

        public static Matrix[] modelTransforms;

        /// <summary>
        /// The new Id is one more than the largest Id in any group; for example, registered Ids 3
        /// and 7 give 8. Two objects constructed before either is added to a group receive the same
        /// Id.
        /// </summary>
        public WorldObject()
        {
            Id = GetNextObjectId();
        }

        // object creation
        public virtual void SaveObject()
        {
        }


        public virtual void LoadObject()
        {
        }

        /// <summary>
        /// Copies type, state and the transform values. Id, GroupId, Timer, the bounding sphere and
        /// the cached inverse and rotate matrices are not copied, so UpdateTransform is needed
        /// before relying on those matrices.
        /// </summary>
        public virtual void Copy(WorldObject e)
        {
            Type = e.Type;
            State = e.State;

            translation = e.translation;
            rotation = e.rotation;
            scaling = e.scaling;
            transform = e.transform;
        }

        // add object to its group
        public virtual WorldObject CreatObject(WorldObject e)
        {
            // load models and assets
            if (!Initialized)
            {
                // The first call from any subclass loads the decal textures, passes them to the
                // shared material parameters and loads the editor box; later calls skip all of
                // this.
                decalTex = EngineGame.m_Content.Load<Texture2D>("textures\\decals");
                decalNormTex = EngineGame.m_Content.Load<Texture2D>("textures\\decals_norm");
                EngineGame.MaterialParams.decalsDiffuse.SetValue(decalTex);
                EngineGame.MaterialParams.decalsNormal.SetValue(decalNormTex);

                createModel = EngineGame.m_LevelAsset.Load<Model>("editor\\box");

                // Sized to the bone count so that CopyAbsoluteBoneTransformsTo can fill one
                // absolute matrix per bone.
                modelTransforms = new Matrix[createModel.Bones.Count];
                createModel.CopyAbsoluteBoneTransformsTo(modelTransforms);

                Initialized = true;
            }
            // A null argument still triggers the asset load, but it is returned as null without
            // being grouped.
            if (e != null)
            {
                // PhysicsType is reset to Undefined whatever it held before; the object is then
                // filed under its current GroupId.
                e.PhysicsType = PhysicsObjectType.Undefined;
                AddToGroupList(e);
            }
            return e;
        }

        public virtual void AddToPhysicsWorld(WorldObject e)
        {
        }

        public virtual void Update(GameTime gameTime, bool editable)
        {
        }

        public virtual void Draw(player playerRef, int qIndex,bool editable, RenderPass pass)
        {
        }

        /// <summary>
        /// Run this after transform changes: inverseTransform maps world points back into object
        /// space, and rotateTransform keeps only the non-translation part.
        /// </summary>
        public void UpdateTransform()
        {
            inverseTransform = Matrix.Invert(transform);
            rotateTransform = transform;
            rotateTransform.Translation = Vector3.Zero;
        }

        ///
        /// @desc get mesh render type from mesh name. this scheme helps in export.
        /// @params type in mesh naming norm_,mask_,cutout_,foilage_.
        ///
        public void SetMeshRenderType(ModelMesh m)
        {
            // set default type to non-renderable
            ((MeshTag)m.Tag).renderType = MeshRenderType.NonRenderable;

            // TexturePass1 and TexturePass2 meshes default to Normal, but any keyword match below
            // overrides that default.
            if (((MeshTag)m.Tag).texturePass == MeshTexturePass.TexturePass1 || ((MeshTag)m.Tag).texturePass == MeshTexturePass.TexturePass2)
            {
                ((MeshTag)m.Tag).renderType = MeshRenderType.Normal;
            }

            // determine mesh type by keywords
            for (MeshRenderType i = MeshRenderType.NonRenderable; (int)i < renderTypes.Length; ++i)
            {
                // Matching is a case-sensitive substring test in renderTypes order, and the first
                // hit wins. A mesh named "crate_cutout" gets the MeshRenderType whose ordinal is
                // 3, while a name containing "physics" stops at index 1 before "phys" at 7 is
                // tried. Names with no keyword keep the default.
                if (m.Name.Contains(renderTypes[(int)i]))
                {
                    ((MeshTag)m.Tag).renderType = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply its own model; the base returns the shared box.
        /// </summary>
        public virtual Model GetModel()
        {
            return createModel;
        }

        /// <summary>
        /// Casts an immediate ray through PhysicsWorld. origin and direction are passed by ref but
        /// left unchanged, and hitPosition is overwritten with the result's hitPoint on every call,
        /// with no separate hit flag.
        /// </summary>
        public static void PickRay(ref Vector3 origin, ref Vector3 direction, ref Vector3 hitPosition,bool pickTerrainOnly)
        {
            PhysicsWorld.RayCastStruct rayCast;
            rayCast = new PhysicsWorld.RayCastStruct();
            rayCast.origin = origin;
            rayCast.direction = direction;
            
            //Result vars
            CollisionStruct collisionRes = new CollisionStruct();
            PhysicsWorld.GetImediateRayCastResult(rayCast.origin, rayCast.direction, ref collisionRes,pickTerrainOnly);
            hitPosition = collisionRes.hitPoint;
        }

        /// <summary>
        /// Builds a world-space sphere by merging each mesh part's sphere into a running sum.
        /// Vertices are read as VertexFormat, so the mesh buffers must use that 56-byte layout, and
        /// m must hold one matrix per bone, indexed by ParentBone.Index.
        /// </summary>
        public void SetBoundingSphere(WorldObject e, Matrix[] m)
        {
            // add objects using an accumulation method
            // max number of vertices that resides in one mesh part
            int maxVertices;
            VertexFormat[] meshVertices;
            int numVertices;
            Matrix tr;
            BoundingSphere meshBS;

            // Seeding the sum with radius 1 at the object's translation means the result always
            // contains that point and its radius is never below 1.
            BoundingSphere sumBS = new BoundingSphere();
            sumBS.Radius = 1.0f;
            sumBS.Center = e.transform.Translation;

            foreach (ModelMesh meshDataRef in e.GetModel().Meshes)
            {
                foreach (ModelMeshPart mPart in meshDataRef.MeshParts)
                {
                    maxVertices = meshDataRef.MeshParts[0].NumVertices;
                    meshVertices = new VertexFormat[maxVertices];
                    meshDataRef.VertexBuffer.GetData<VertexFormat>(meshVertices);

                    numVertices = meshDataRef.MeshParts[0].NumVertices;

                    for (int j = 0; j < numVertices; ++j)
                    {
                        // transform vertices to model slot coordinates
                        tr = m[meshDataRef.ParentBone.Index] * e.transform;
                        // The bone matrix is applied before the object's world matrix, in XNA
                        // row-vector order, taking each vertex from bone space into world space.
                        meshVertices[j].pos = Vector3.Transform(meshVertices[j].pos, tr);
                    }

                    meshBS = new BoundingSphere();
                    math.ComputeBoundingShere(ref meshVertices, numVertices, ref meshBS);
                    // Passing sumBS as both input and output replaces it with the sphere enclosing
                    // both.
                    BoundingSphere.CreateMerged(ref sumBS, ref meshBS, out sumBS);
                }
            }

            // set bounding sphere for object
            e.bsRadius = sumBS.Radius;
            e.bsCenter = sumBS.Center;
        }


        #endregion

        #region Grouping
        /// <summary>
        /// Adds e to the first group whose Id equals e.GroupId, or else appends a new group.
        /// Membership is not checked, so adding the same object twice lists it twice.
        /// </summary>
        public static void AddToGroupList(WorldObject e)
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                if (g.Id == e.GroupId)
                {
                    g.objs.Add(e);
                    return;
                }
            }
            
            // new group
            GroupList newGroup = new GroupList();
            newGroup.Id = e.GroupId;
            newGroup.objs.Add(e);
            WorldObjectGroupList.Add(newGroup);
        }

        /// <summary>
        /// Expects e.GroupId to already hold the new id: e is removed from oldGroupId and then
        /// filed by its current GroupId. An emptied old group stays in the list, unlike in
        /// DeleteObject.
        /// </summary>
        public static void MoveToNewGroup(WorldObject e, int oldGroupId)
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                if (g.Id == oldGroupId)
                {
                    g.objs.Remove(e);
                    break;
                }
            }
            AddToGroupList(e);
        }

        /// <summary>
        /// Returns the first group with a matching Id, or null if there is none.
        /// </summary>
        public static GroupList GetGroupById(int id)
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                if (g.Id == id)
                {
                    return g;
                }
            }
            return null;
        }

        /// <summary>
        /// Largest group Id plus one; for example, groups 0, 2 and 5 give 6. It returns 1 when
        /// there are no groups or every Id is 0 or below.
        /// </summary>
        public static int GetNextGroupId()
        {
            int id = 0;
            foreach (GroupList g in WorldObjectGroupList)
            {
                if (g.Id > id)
                {
                    id = g.Id;
                }
            }
            return id+1;
        }

        public static int GetNextObjectId()
        {
            int id = 0;
            foreach (GroupList g in WorldObjectGroupList)
            {
                foreach (WorldObject wo in g.objs)
                {
                    if (wo.Id > id)
                    {
                        id = wo.Id;
                    }
                }
            }
            return id + 1;
        }

        /// <summary>
        /// The first match wins when Ids repeat; returns null when nothing matches.
        /// </summary>
        public static WorldObject GetObjectById(int id)
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                foreach (WorldObject wo in g.objs)
                {
                    if (wo.Id == id)
                    {
                        return wo;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches only the group matching e.GroupId, so an object whose GroupId changed without
        /// MoveToNewGroup stays registered. The break right after removing g keeps the foreach from
        /// continuing over the changed list.
        /// </summary>
        public static void DeleteObject(WorldObject e)
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                if (g.Id == e.GroupId)
                {
                    g.objs.Remove(e);
                    if (g.objs.Count == 0)
                    {
                        WorldObjectGroupList.Remove(g);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Empties each group and then the registry itself; ActiveWorldObjectList is left
        /// untouched.
        /// </summary>
        public static void ClearAllWorldObjects()
        {
            foreach (GroupList g in WorldObjectGroupList)
            {
                g.objs.Clear();
            }
            WorldObjectGroupList.Clear();
        }

        /// <summary>
        /// Receives the sending object; the base ignores it, while SpawnPointObject changes its
        /// state according to the sender's Type.
        /// </summary>
        public virtual bool Callback(WorldObject e)
        {
            return false;
        }

        public virtual void AddLink(WorldObject e)
        {
        }

        #endregion

    };
}
