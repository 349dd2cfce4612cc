/*
 * Runs a level's collision and physics from static state: registered world objects, props,
 * players, bots, a queue of deferred rays and a BEPU Space. Initialize must run first, because it
 * creates the ray and pose arrays, the debug vertex declaration and the Space that LoadLevel,
 * SetModelPhysics and Update use. AddObjectToWorld and SetModelPhysics classify model meshes by
 * name and store bounding boxes, triangle meshes and bone matrices in mesh tags; the ray and
 * sphere tests read those tags later. Raycast answers pick rays at once and queues the other ray
 * types. Each Update pushes players and bots out of boxes, applies gravity and the terrain floor,
 * and then resolves the queued rays into callbacks, stickers and particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections;
using System.Threading;


using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysicsDrawer.Models;
namespace Engine
{
    /// <summary>
    /// Every field and method that carries state is static, so all callers share one physics world
    /// per process and creating an instance has no effect.
    /// </summary>
    public class PhysicsWorld
    {
        #region Inits

            /// <summary>
            /// Created by Initialize and null until then; LoadLevel adds the ragdoll and a box to
            /// it, and SetModelPhysics adds one static triangle group per triangle-mesh element.
            /// </summary>
            public static BEPUphysics.Space space;
            public static BEPUphysicsDrawer.Models.ModelDrawer modelDrawer;        
            /// <summary>
            /// A single shared group, passed to the ragdoll in LoadLevel.
            /// </summary>
            public static BEPUphysics.CollisionGroup collisionGroup = new CollisionGroup();

            /// <summary>
            /// The position of each name is the CollisionType value GetElementType returns, because
            /// that method casts its loop index to the enum, so reordering or inserting entries
            /// changes the type of every tagged mesh. The match is a substring test on the mesh
            /// name, and the earlier entry wins.
            /// </summary>
            private static string[] collisionNames = new string[] { 
            "undefined",
            "oobb",
            "sphere",
            "cylinder",
            "mesh",
            "trigger"};
            /// <summary>
            /// As with collisionNames, the index is the MaterialType value returned for a matching
            /// mesh name. Because the test is a substring match, a name such as "pillar_oobb_rock"
            /// yields index 3, and any name containing "crete" yields index 5.
            /// </summary>
            private static string[] materialNames = new string[] { 
            "undefined",
            "metal",
            "wood",
            "rock",
            "brick",
            "crete",
            "clothe",
            "terrian"};

        
            public struct MeshTriangles
            {
                public Vector3[] p;
                public Vector3 n;
                public float offset;
            }

            /// <summary>
            /// One collision element of a prop, built in AddObjectToWorld(ModelProp, ...). As a
            /// struct it is copied into the list and copied again by each foreach in Raycast, so
            /// changing a field on a loop variable does not change the stored element.
            /// </summary>
            public struct PhysicsElement
            {
                /// <summary>
                /// Holds FLAG_ bits; SetPhysicsFlags sets it to FLAG_CLEAR, the only value written
                /// here.
                /// </summary>
                public uint flags;
                public int numPrim;
                public int numVert;
                /// <summary>
                /// Selects which shape field is filled: aabb for OOBB and Trigger, mesh for Mesh;
                /// Sphere and Cylinder fill neither.
                /// </summary>
                public CollisionType elementType;
                public int materialType;
                public string name;
                /// <summary>
                /// The inverse of the mesh's absolute bone transform, while rotateTransform is that
                /// bone transform with its translation zeroed.
                /// </summary>
                public Matrix inverseTransform;
                public Matrix rotateTransform;
                public MeshTriangles[] meshTris;
                public AABB aabb;
                public MeshObject mesh;
            }

        
            /// <summary>
            /// One entry per ModelProp, shared by every placement of that prop: inverseTransforms
            /// and rotations get one matrix per placement, and elements holds each collision mesh
            /// once.
            /// </summary>
            public class PhysicsObject : LevelObject
            {
                public Matrix[] inverseTransforms;
                public Matrix[] rotations;
                public List<PhysicsElement> elements;

                public PhysicsObject()
                {
                }

                /// <summary>
                /// Copies only Owner and Type from the prop; elements and the matrix arrays stay
                /// null until AddObjectToWorld(ModelProp, ...) fills them.
                /// </summary>
                public PhysicsObject(ModelProp mProp)
                {
                    Owner = mProp.Owner;
                    Type = mProp.Type;
                }

                /// <summary>
                /// Returns false for every argument, ignoring e.
                /// </summary>
                public override bool Callback(WorldObject e)
                {
                    return false;
                }
            }

            public class ePhysicsObject
            {
                public WorldObject owner;

                public ePhysicsObject()
                {
                }
            }

            /// <summary>
            /// Pairs two indices and starts both positions at zero; the constructor fills only the
            /// indices.
            /// </summary>
            public struct RigOffsetStruct
            {
                public int bone;
                public int offset;
                public Vector3 bonePos;
                public Vector3 offsetPos;

                public RigOffsetStruct(int b, int o)
                {
                    bone = b;
                    offset = o;
                    bonePos = Vector3.Zero;
                    offsetPos = Vector3.Zero;
                }
            }

            /// <summary>
            /// Raycast and UnloadWorld cast every element to PhysicsObject in their foreach loops,
            /// so only PhysicsObject instances may be added here.
            /// </summary>
            static ArrayList objectList = new ArrayList();
            /// <summary>
            /// The WorldObjects that pick rays, queued rays and the player and bot sphere tests
            /// check. AddObjectToWorld adds to it without checking for duplicates.
            /// </summary>
            static ArrayList ePhysicsObjectList = new ArrayList();
            /// <summary>
            /// Objects with PhysicsType Dynamic; SetModelPhysics adds to it, and
            /// RemoveObjectFromWorld removes one occurrence.
            /// </summary>
            static ArrayList PhysicsDynamicList = new ArrayList();
            static ArrayList editObjectList = new ArrayList();
            static ArrayList GimbalObjectList = new ArrayList();

            static System.Threading.Mutex physicsMutex = new Mutex();
            /// <summary>
            /// Filled by AddPlayerToWorld and cleared by UnloadWorld; Update moves each entry once
            /// per call.
            /// </summary>
            static List<player> playerList = new List<player>();
            static List<Bot> botList = new List<Bot>();
            /// <summary>
            /// Parallel to tmpRayPickPosList: index i in both lists describes the same pick hit, so
            /// the two lists must be added to and cleared together.
            /// </summary>
            static List<WorldObject> tmpRayPickObjList = new List<WorldObject>();
            static List<Vector3> tmpRayPickPosList = new List<Vector3>();
            /// <summary>
            /// Loaded by AddPhysicsModel; its meshes are matched by position with physicsBones in
            /// IntersectRaySkinnedAnimationPose.
            /// </summary>
            static PhysicsModel physicsModel = new PhysicsModel();
            /// <summary>
            /// The nth entry is the pose index for the nth mesh of physicsModel and is also cast to
            /// PhysicsBoneMap for the hit report, so that model may have at most 16 meshes. Every
            /// entry is below 32, the length of each pose array.
            /// </summary>
            static int[] physicsBones = new int[] { 3, 6, 2, 5, 1, 4, 0, 7, 8, 15, 11, 14, 10, 13, 9, 12 };

            /// <summary>
            /// Bit flags for PhysicsElement.flags; bit 0 and bit 1 can be combined with a bitwise
            /// or.
            /// </summary>
            public const uint FLAG_CLEAR = 0;
            public const uint FLAG_NOWALK = (1 << 0);
            public const uint FLAG_INTERSECT_RAY = (1 << 1);

            /// <summary>
            /// A ray request. Raycast resolves type RCT_PICK on the spot; any other type is copied
            /// into a free raycastList slot and resolved by the next Update.
            /// </summary>
            public struct RayCastStruct
            {
                public const int RCT_PICK = 0;
                public const int RCT_BULLET = 1;
                public const int RCT_ROCKET = 21;

                public bool active;
                public int type;
                public float velocity;
                public Vector3 origin;
                public Vector3 direction;
            }

            struct BotPhysicsMesh
            {
                public int numPrims;
                public int numVerts;
                public short[] indexBuff;
                public Vector3[] vertBuff;
                public Matrix transform;
                public string name;

                public short[] iBuff;
                public VERT_POS_NORM_TEX[] vBuff;
            }

            struct BotPhysicsModel
            {
                public int numMesh;
                public BotPhysicsMesh[] phyMesh;
            }

            static Vector3 tmpVecToBot = Vector3.Zero;

            /// <summary>
            /// Shared scratch for hit results, reused by Raycast, GetImediateRayCastResult and
            /// Update instead of allocating per call. Each call overwrites what the previous call
            /// left, so results must be copied out before another call.
            /// </summary>
            static CollisionStruct[] tmpCollision = new CollisionStruct[6];
            /// <summary>
            /// These scratch matrices are reused for many purposes; in the queued-ray code
            /// tmpMatInvrseObject holds a local-to-world matrix, not an inverse.
            /// </summary>
            static Matrix tmpMatInvrseObject = Matrix.Identity;
            static Matrix tmpMatInvrseObjectNoTrans = Matrix.Identity;
            static Matrix tmpMatRotateObject = Matrix.Identity;
            static Matrix tmpMatInvrseElement = Matrix.Identity;
            static Matrix tmpMatInvrseElementNoTrans = Matrix.Identity;
            static Matrix tmpMatRotateElement = Matrix.Identity;

            const int maxRaycast = 16;   //how many raycasts are allowed per frame
            const int maxSkinnedAnims = 32;   //how many skinned animation poses are allowed per frame
            /// <summary>
            /// Equals the length of tmpCollision; queued rays stop gathering hits at this many, and
            /// player and bot pushes stop after this many contacts.
            /// </summary>
            const int MaxCollisionContacts = 6;
            /// <summary>
            /// Fixed pool of maxRaycast slots; a slot is busy while active is true and is freed by
            /// Update after it has been processed.
            /// </summary>
            static RayCastStruct[] raycastList;
            /// <summary>
            /// A skinned pose registered for ray testing. Update clears active on every slot by the
            /// end of each call, so a pose takes part for at most one frame.
            /// </summary>
            public struct SkinnedAnimationPose
            {
                public bool active;
                public IBotGroup owner;
                public Matrix[] pose;
            }
            /// <summary>
            /// Created by Initialize with maxSkinnedAnims slots, each holding a pose array of
            /// maxSkinnedAnims matrices.
            /// </summary>
            static SkinnedAnimationPose[] skinnedAnimList;
            public const float PLAYER_RADIUS = 6400f;
            public const int NumRigOffsets = 14;
            /// <summary>
            /// NumRigOffsets matches the 14 entries of this table; each entry is built with zero
            /// positions.
            /// </summary>
            public static RigOffsetStruct[] rigOffsets = new RigOffsetStruct[] {  new RigOffsetStruct(2, 0 ),
                                                                        new RigOffsetStruct(3, 1 ),
                                                                        new RigOffsetStruct(4, 2 ),
                                                                        new RigOffsetStruct(5, 3 ),
                                                                        new RigOffsetStruct(6, 4 ),
                                                                        new RigOffsetStruct(6, 5 ), 
                                                                        new RigOffsetStruct(7, 6 ),
                                                                        new RigOffsetStruct(7, 9 ),
                                                                        new RigOffsetStruct(7, 14 ), 
                                                                        new RigOffsetStruct(7, 15 ),  
                                                                        new RigOffsetStruct(12, 10 ),
                                                                        new RigOffsetStruct(13, 11 ),
                                                                        new RigOffsetStruct(14, 12 ),  
                                                                        new RigOffsetStruct(15, 13 ) };

            /// <summary>
            /// Created by LoadLevel. UpdatePhysicsModel checks it for null, but
            /// SetPhysicsModelTransforms does not, so LoadLevel must run before that call.
            /// </summary>
            public static Ragdoll ragdoll;

            /// <summary>
            /// The absolute bone transforms of the model loaded by AddPhysicsModel.
            /// </summary>
            static Matrix[] physicsModelTrans;

            /// <summary>
            /// Built in Initialize from the graphics device and used by DrawPhysicsModel, so
            /// Initialize must run before any debug draw.
            /// </summary>
            static VertexDeclaration m_DebugVertexDeclaration;

            static BotPhysicsModel physicsModelMesh;

        #endregion

        #region
        //    SUB              :   Clear physics world
        public static void ClearPhysicsWorld()
        {
            // Clears only the world object lists. objectList, the player and bot lists and the
            // bodies already in the Space are kept; UnloadWorld clears props and players.
            ePhysicsObjectList.Clear();
            PhysicsDynamicList.Clear();
            editObjectList.Clear();
        }

        //    SUB              :   Is physics element?
        public static bool IsPhysicsElement(ModelMesh m)
        {
            // The loop counter is the enum itself, cast to int for the index, and String.Contains
            // is an ordinal, case-sensitive test. Any entry counts, including "undefined" at index
            // 0.
            for (CollisionType c = 0; (int)c < collisionNames.Length; c++)
            {
                if (m.Name.Contains(collisionNames[(int)c]))
                {
                    return true;
                }
            }
            return false;
        }

        //    SUB              :   Gets the element type
        public static CollisionType GetElementType(ModelMesh m)
        {
            // Returns the first entry found in array order, so a name containing both "oobb" and
            // "mesh" gives OOBB. A name with no entry gives 0, the same value as a match on
            // "undefined".
            for (CollisionType c = 0; (int)c < collisionNames.Length; c++)
            {
                if (m.Name.Contains(collisionNames[(int)c]))
                {
                    return c;
                }
            }
            return 0;
        }

        //    SUB              :   Get the material type
        public static MaterialType GetMaterialType(ModelMesh m)
        {
            // Same search as GetElementType over materialNames; for example, "crate_oobb_wood"
            // first matches "wood" at index 2. No match returns 0.
            for (MaterialType a = 0; (int)a < materialNames.Length; a++)
            {
                if (m.Name.Contains(materialNames[(int)a]))
                {
                    return a;
                }
            }
            return 0;
        }

        //    SUB              :   Set raycast flag
        public static void SetPhysicsFlags(ref PhysicsElement e)
        {
            // Resets every flag bit; it is the only place where flags are set for prop elements.
            e.flags = FLAG_CLEAR;
        }

        //    SUB              :   Setup raycast    (Single call)
        public static void GetImediateRayCastResult(Vector3 pos, Vector3 dir,
                ref CollisionStruct e, bool heightMapOnly)
        {
            // Builds a pick ray so that Raycast handles it at once instead of queueing it.
            RayCastStruct r = new RayCastStruct();
            r.type = RayCastStruct.RCT_PICK;
            r.origin = pos;
            r.direction = dir;
            r.active = false;
            r.velocity = 0;

            // e is written only on a hit, so on a miss the caller's struct keeps whatever it held
            // before; the fields are copied from the shared tmpRayCollision.
            if (Raycast(ref r, heightMapOnly))
            {
                e.depth = tmpRayCollision.depth;
                e.hitPoint = tmpRayCollision.hitPoint;
                e.lineParameter = tmpRayCollision.lineParameter;
                e.materialType = tmpRayCollision.materialType;
                e.normal = tmpRayCollision.normal;
            }
        }
        static Ray tmpRay;
        static BoundingSphere tmpSphere;

        static CollisionStruct tmpRayCollision;
        /// <summary>
        /// A pick ray marks "no hit" with lineParameter 32768. It returns true only when the
        /// terrain or a prop element gives a nearer value; hits on world objects go to the level
        /// callback but do not change the result. A non-pick ray takes the first free slot of
        /// raycastList and returns false. When all maxRaycast slots are busy, the request is
        /// dropped without notice.
        /// </summary>
        public static bool Raycast(ref RayCastStruct e, bool heightMapOnly)
        {
            // Both pick lists are per-call scratch; clearing them together keeps their indices
            // aligned.
            tmpRayPickObjList.Clear();
            tmpRayPickPosList.Clear();

            int i, j;
            #region Pick 
            if (e.type == RayCastStruct.RCT_PICK)
            {
                #region Setup and Test HeightMap
                // 32768 is the sentinel for no hit; a hit is accepted only when it is nearer, that
                // is, when its lineParameter is smaller.
                tmpRayCollision.lineParameter = 32768.0f;
                tmpRay.Position = e.origin;
                tmpRay.Direction = e.direction;
                // The terrain counts as hit when Intersect returns a positive value, and only at a
                // ray parameter below 16000, so terrain beyond that never becomes the pick result.
                if (heightmap.Intersect(ref tmpRay, ref tmpCollision[0]) > 0f)
                {
                    if (tmpCollision[0].lineParameter < 16000)
                    {
                        tmpRayCollision.normal = tmpCollision[0].normal;
                        tmpRayCollision.hitPoint = tmpCollision[0].hitPoint;
                        tmpRayCollision.lineParameter = tmpCollision[0].lineParameter;
                    }
                }

                // Answers from the terrain alone; world objects and props are not tested and no
                // callback is raised.
                if (heightMapOnly)
                {
                    if (tmpRayCollision.lineParameter < 32768)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                #endregion
                #region Check and do world collision object check

                Matrix[] boneTransforms;

                // The bone array is allocated again for every object on each pick, sized from that
                // object's model.
                foreach (WorldObject o in ePhysicsObjectList)
                {
                    boneTransforms = new Matrix[o.GetModel().Bones.Count];
                    o.GetModel().CopyAbsoluteBoneTransformsTo(boneTransforms);
                    foreach (ModelMesh m in o.GetModel().Meshes)
                    {
                        // XNA transforms row vectors, so v * A * B applies A first: the point goes
                        // from world space to object space through o.inverseTransform, then to the
                        // mesh's local space through the inverted bone.
                        tmpMatInvrseElement = o.inverseTransform * Matrix.Invert(boneTransforms[m.ParentBone.Index]);
                        tmpMatRotateElement = boneTransforms[m.ParentBone.Index];
                        tmpMatRotateElement.Translation = Vector3.Zero;
                        // The matrix used below is the bone transform times the object transform,
                        // translation included, so a local hit point comes back in world space.
                        tmpMatRotateElement = boneTransforms[m.ParentBone.Index] * o.transform;
                        // Direction vectors must not be offset by translation, so this copy of the
                        // inverse has its translation zeroed.
                        tmpMatInvrseElementNoTrans = tmpMatInvrseElement;
                        tmpMatInvrseElementNoTrans.Translation = Vector3.Zero;

                        // Every mesh of a model that has passed through SetModelPhysics has a
                        // MeshTag, so the cast is expected to succeed for objects in this list.
                        MeshTag itag = m.Tag as MeshTag;
                        // Only OOBB and Mesh elements are tested; a mesh whose tag has any other
                        // type adds no hit.
                        if (itag.type == CollisionType.OOBB)
                        {
                            Vector3.Transform(ref e.origin, ref tmpMatInvrseElement, out tmpRay.Position);
                            Vector3.Transform(ref e.direction, ref tmpMatInvrseElementNoTrans, out tmpRay.Direction);
                            if (itag.aabb.CollisionRay(ref tmpRay, ref tmpCollision[0]))
                            {
                                Vector3.Transform(ref tmpCollision[0].hitPoint, ref tmpMatRotateElement, out tmpCollision[0].hitPoint);
                                // World object hits only feed the nearest-object choice below;
                                // they do not update tmpRayCollision, so they do not change what
                                // Raycast returns.
                                tmpRayPickObjList.Add(o);
                                tmpRayPickPosList.Add(tmpCollision[0].hitPoint);
                            }

                        }
                        if (itag.type == CollisionType.Mesh)
                        {
                            Vector3.Transform(ref e.origin, ref tmpMatInvrseElement, out tmpRay.Position);
                            Vector3.Transform(ref e.direction, ref tmpMatInvrseElementNoTrans, out tmpRay.Direction);
                            if (itag.mesh.CollisionRay(ref tmpRay, ref tmpCollision[0]))
                            {
                                Vector3.Transform(ref tmpCollision[0].hitPoint, ref tmpMatRotateElement, out tmpCollision[0].hitPoint);
                                tmpRayPickObjList.Add(o);
                                tmpRayPickPosList.Add(tmpCollision[0].hitPoint);
                            }
                        }
                    }
                }

                // Chooses the nearest shown hit by straight-line distance from the ray origin. For
                // example, with hits 10 and 25 units away and both shown, index 0 wins; a hidden
                // object is skipped even if it is nearer. With no shown hit, no callback is
                // raised.
                int best = -1;
                float minDis = float.MaxValue;
                for (i = 0; i < tmpRayPickObjList.Count; i++)
                {
                    if (tmpRayPickObjList[i].displayShow)
                    {
                        float dis = (e.origin - tmpRayPickPosList[i]).Length();
                        if (dis < minDis)
                        {
                            minDis = dis;
                            best = i;
                        }
                    }
                }
                if (best >= 0)
                {
                    GameplayScreen.currentLevel.Callback(tmpRayPickObjList[best]);
                }
                #endregion
                #region Check and do object and its elements collision check

                // Props are tested once per placement; each placement has its own inverse and
                // rotation at the same index.
                foreach (PhysicsObject o in objectList)
                {
                    // Each prop may be placed many times; inverseTransforms and rotations hold the
                    // inverse and the rotation of every instance, in the same order.
                    for (j = 0; j < o.inverseTransforms.Length; j++)
                    {
                        tmpMatInvrseObject = o.inverseTransforms[j];
                        // The direction inverse drops translation for the same reason as the
                        // element matrices above.
                        tmpMatInvrseObjectNoTrans = tmpMatInvrseObject;
                        tmpMatInvrseObjectNoTrans.Translation = Vector3.Zero;
                        tmpMatRotateObject = o.rotations[j];

                        foreach (PhysicsElement element in o.elements)
                        {
                            // Only triangle-mesh elements of props are ray tested; their vertices
                            // were already moved into model space when the prop was added, so the
                            // placement inverse is the only transform needed.
                            if (element.elementType == CollisionType.Mesh)
                            {
                                Vector3.Transform(ref e.origin, ref tmpMatInvrseObject, out tmpRay.Position);
                                Vector3.Transform(ref e.direction, ref tmpMatInvrseObjectNoTrans, out tmpRay.Direction);
                                MeshObject mesh = element.mesh;
                                // A prop hit replaces the current best only when its ray parameter
                                // is smaller than that of the terrain or an earlier prop, so the
                                // result is the nearest of all of them.
                                if (mesh.CollisionRay(ref tmpRay,
                                    ref tmpCollision[0]) 
                                    && tmpCollision[0].lineParameter < tmpRayCollision.lineParameter)
                                {
                                    tmpRayCollision.normal = tmpCollision[0].normal;
                                    // The world hit point is rebuilt from the world ray and the
                                    // parameter found in local space.
                                    tmpRayCollision.hitPoint = e.origin + (e.direction * tmpCollision[0].lineParameter);
                                    tmpRayCollision.lineParameter = tmpCollision[0].lineParameter;
                                }
                            }
                        }
                    }
                }
                // True when the terrain or any prop set a parameter below the sentinel.
                if (tmpRayCollision.lineParameter < 32768)
                {
                    return true;
                }
                #endregion

            }
            else
            #endregion
            {
                // Takes the first inactive slot; the copy becomes active and is processed and
                // freed by the next Update.
                for (i = 0; i < maxRaycast; i++)
                {
                    if (!raycastList[i].active)
                    {
                        raycastList[i].type = e.type;
                        raycastList[i].origin = e.origin;
                        raycastList[i].direction = e.direction;
                        raycastList[i].velocity = e.velocity;
                        raycastList[i].active = true;
                        break;
                    }
                }
            }
            // Reached by queued rays and by pick rays that hit nothing below the sentinel.
            return false;
        }

        //    SUB              :   Constructor
        //    INTENT           :   This class is currantly not used, has all static methods
        public PhysicsWorld()
        {
        }

        //    SUB              :   Physics system initialization
        public static void Initialize()
        {
            #region Set up some class members

            //Set up some class staic members           
            raycastList = new RayCastStruct[maxRaycast];
            // All ray slots start free.
            for (int i = 0; i < maxRaycast; i++)
            {
                raycastList[i].active = false;
            }
            skinnedAnimList = new SkinnedAnimationPose[maxSkinnedAnims];
            for (int i = 0; i < maxSkinnedAnims; i++)
            {
                skinnedAnimList[i].active = false;
                // Each pose buffer has maxSkinnedAnims (32) matrices, which covers every index in
                // physicsBones.
                skinnedAnimList[i].pose = new Matrix[maxSkinnedAnims];
            }
            // Requires the graphics device to exist already; DrawPhysicsModel uses this
            // declaration.
            m_DebugVertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VERT_POS_NORM_TEX.VertexElements);
            #endregion

            #region Setup Physics

            // Gravity is 9.81 downward on Y. With internal time stepping, BEPU advances in fixed
            // steps of 0.03, scaled by timeScale 8.
            space = new Space();
            space.simulationSettings.motionUpdate.gravity = new Vector3(0, -9.81f, 0);
            space.simulationSettings.timeStep.timeScale = 8;
            space.simulationSettings.timeStep.timeStepDuration = 0.03f;
            space.simulationSettings.timeStep.useInternalTimeStepping = true;
            // SetProcessorAffinity is the XNA Xbox 360 thread call; this task pins the BEPU thread
            // that runs it to hardware thread 5.
            space.threadManager.add(new BEPUphysics.ThreadManager.ThreadTask(delegate(object information)
            {
                System.Threading.Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
            }), null);
            space.useMultithreadedUpdate = true;

            #endregion
        }

        //    SUB              :   Setup level physics
        //    INTENT           :   Set the level objects into the physics world
        public static void LoadLevel()
        {
            // Places the ragdoll at a fixed world position in the shared collision group and adds
            // a fixed 4000 by 10 by 4000 box under it; both need the Space from Initialize.
            ragdoll = new Ragdoll(space, Matrix.CreateTranslation(new Vector3(16668, -10, 16768)), false, collisionGroup);

            Box box = new Box(new Vector3(16600, -70, 16600), 4000, 10, 4000);
            // Zero allowed penetration tells the solver to allow no overlap with this box.
            box.allowedPenetration = 0;
            space.add(box);
        }
        #endregion

        #region Game_Update and Draw
        //    SUB              :   
        //    INTENT           :   Update the physics world for one frame
        public static void Update(GameTime gameTime)
        {
            // eTime is the elapsed time in milliseconds scaled by 0.01; at 60 frames per second,
            // 16.67 ms gives 0.1667.
            float eTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds * .01f;

            #region Player Physics

            // Each player is resolved on its own: contacts against world object boxes, then
            // gravity, then the terrain floor. Players do not collide with each other or with bots
            // here.
            foreach (player p in playerList)
            {
                int numHits = 0;
                bool onGround = false;
                Vector3 np = p.m_NewPos;
                np.Y -= 12;

                foreach (WorldObject o in ePhysicsObjectList)
                {
                    // Only objects in the default state block movement.
                    if (o.State == default(WorldObject.ObjectState))
                    {
                        foreach (ModelMesh m in o.GetModel().Meshes)
                        {
                            if (m.Tag != null)
                            {
                                MeshTag tag = m.Tag as MeshTag;
                                // Only hidden physics OOBB meshes push players; triangle-mesh
                                // elements do not.
                                if (tag.renderType == MeshRenderType.Physics && tag.type == CollisionType.OOBB)
                                {
                                    // Moves the sphere centre into the box's local space; the
                                    // rotation-only matrix goes to CollisionSphere along with it.
                                    tmpMatInvrseElement = o.inverseTransform * tag.inverseTransform;
                                    tmpMatRotateElement = tag.transform * o.rotateTransform;
                                    tmpMatRotateElement.Translation = Vector3.Zero;
                                    Vector3.Transform(ref np, ref tmpMatInvrseElement, out tmpSphere.Center);
                                    // The player's contact sphere has radius 24.
                                    tmpSphere.Radius = 24;

                                    if (tag.aabb.CollisionSphere(ref tmpSphere, ref tmpCollision[0], ref tmpMatRotateElement))
                                    {
                                        // A contact moves the player only when the object's
                                        // Callback returns true for itself, so objects that answer
                                        // false can be walked through.
                                        if (o.Callback(o))
                                        {
                                            numHits++;
                                            tmpCollision[0].normal.Normalize();
                                            // A normal counts as ground when its dot product with
                                            // up is above 0.8, that is, within about 36.9 degrees
                                            // of vertical. For example, (0.5, 0.866, 0) gives
                                            // 0.866, so it counts as ground and is replaced by
                                            // straight up, which keeps the player from sliding
                                            // sideways on slopes.
                                            if ((Vector3.Dot(tmpCollision[0].normal, Vector3.UnitY) > .8f))
                                            {
                                                onGround = true;
                                                tmpCollision[0].normal = Vector3.UnitY;
                                            }
                                            // Pushes the point out along the normal by the
                                            // penetration depth; for example, depth 3 with an up
                                            // normal raises Y by 3.
                                            np.X += tmpCollision[0].normal.X * tmpCollision[0].depth;
                                            np.Y += tmpCollision[0].normal.Y * tmpCollision[0].depth;
                                            np.Z += tmpCollision[0].normal.Z * tmpCollision[0].depth;
                                        }
                                    }
                                }
                            }
                            if (numHits >= MaxCollisionContacts)
                            {
                                break;
                            }
                        }
                    }
                    if (numHits >= MaxCollisionContacts)
                    {
                        break;
                    }
                }

                // Gravity accumulates while airborne: each frame adds 32 * eTime * 0.05, so 0.2667
                // at 60 frames per second. In fly mode nothing is added and the current value is
                // kept.
                if (!onGround && !p.flyMode)
                {
                    p.m_GravityAccel += 32 * (eTime * .05f);
                }
                else if (onGround)
                {
                    // Standing on a floor box ends the fall.
                    p.m_GravityAccel = 0;
                }
                Vector3 terrianNormal = Vector3.Zero;
                // The floor lies 26 above the terrain for the lowered point, so after the 12 is
                // added back, m_NewPos.Y is at least terrain height plus 38 when not flying.
                float terrianHeight = heightmap.GetHeight(ref np, out terrianNormal) + 26;
                // The accumulated fall is subtracted every frame; it is zero once the player is on
                // a box or was held on the terrain in the previous frame.
                np.Y -= p.m_GravityAccel;

                // Fly mode skips the terrain floor, so a flying player can go below the terrain.
                if (!p.flyMode && np.Y < terrianHeight)
                {
                    p.m_GravityAccel = 0;
                    np.Y = terrianHeight;
                }
                np.Y += 12;

                p.m_NewPos = np;
                // Both positions get the resolved point, so the next frame starts from where this
                // one ended.
                p.m_Pos = p.m_NewPos;
            }
            #endregion
            #region Bot Physics

            // Same scheme as for players with bot values; inactive bots are not moved.
            foreach (Bot bot in botList)
            {
                if (bot.Active)
                {
                    int numHits = 0;
                    bool onGround = false;
                    Vector3 np = bot.Position;
                    np.Y+=18;

                    foreach (WorldObject o in ePhysicsObjectList)
                    {
                        if (o.State == default(WorldObject.ObjectState))
                        {
                            foreach (ModelMesh m in o.GetModel().Meshes)
                            {
                                if (m.Tag != null)
                                {
                                    MeshTag tag = m.Tag as MeshTag;
                                    if (tag.renderType == MeshRenderType.Physics && tag.type == CollisionType.OOBB)
                                    {
                                        tmpMatInvrseElement = o.inverseTransform * tag.inverseTransform;
                                        tmpMatRotateElement = tag.transform * o.rotateTransform;
                                        tmpMatRotateElement.Translation = Vector3.Zero;
                                        Vector3.Transform(ref np, ref tmpMatInvrseElement, out tmpSphere.Center);
                                        // The bot's sphere has radius 18, and unlike the player
                                        // path there is no Callback gate, so every physics box
                                        // pushes bots.
                                        tmpSphere.Radius = 18;

                                        if (tag.aabb.CollisionSphere(ref tmpSphere, ref tmpCollision[0], ref tmpMatRotateElement))
                                        {
                                            numHits++;
                                            tmpCollision[0].normal.Normalize();
                                            if ((Vector3.Dot(tmpCollision[0].normal, Vector3.UnitY) > .8f))
                                            {
                                                onGround = true;
                                                tmpCollision[0].normal = Vector3.UnitY;
                                            }
                                            np.X += tmpCollision[0].normal.X * tmpCollision[0].depth;
                                            np.Y += tmpCollision[0].normal.Y * tmpCollision[0].depth;
                                            np.Z += tmpCollision[0].normal.Z * tmpCollision[0].depth;
                                        }
                                        
                                    }
                                }
                                if (numHits >= MaxCollisionContacts)
                                {
                                    break;
                                }
                            }
                        }
                        if (numHits >= MaxCollisionContacts)
                        {
                            break;
                        }
                    }
                    // Bots fall only when not on a box, adding 32 * eTime * 0.01 per frame, which
                    // is 0.0533 at 60 frames per second, one fifth of the player rate.
                    if (!onGround)
                    {
                        bot.GravityAccel += 32 * (eTime * .01f);
                        np.Y -= bot.GravityAccel;
                    }
                    else
                    {
                        bot.GravityAccel = 0;
                    }
                    Vector3 terrianNormal = Vector3.Zero;
                    float terrianHeight = heightmap.GetHeight(ref np, out terrianNormal) + 18;

                    // The terrain clamp raises the bot but leaves GravityAccel as it is.
                    if (np.Y < terrianHeight)
                    {
                        np.Y = terrianHeight;
                    }
                    np.Y -= 18;
                    bot.Position = np;
                }
            }
            #endregion

            #region RAY Collisions

            // Each queued ray gathers at most MaxCollisionContacts hits in tmpCollision, then the
            // nearest one is chosen by depth.
            for (int ray = 0; ray < maxRaycast; ray++)
            {
                if (raycastList[ray].active)
                {
                    int iCollide = 0;
                    tmpRayCollision.lineParameter = 32768.0f;
                    tmpRay.Position = raycastList[ray].origin;
                    tmpRay.Direction = raycastList[ray].direction;
                    // A terrain hit takes slot 0, with material Terrian and a depth equal to its
                    // ray parameter, provided the parameter is below 16000.
                    if (heightmap.Intersect(ref tmpRay, ref tmpCollision[iCollide]) > 0f)
                    {
                        if (tmpCollision[iCollide].lineParameter < 16000)
                        {
                            tmpRayCollision.normal = tmpCollision[iCollide].normal;
                            tmpRayCollision.hitPoint = tmpCollision[iCollide].hitPoint;
                            tmpRayCollision.lineParameter = tmpCollision[iCollide].lineParameter;
                            tmpCollision[iCollide].materialType = MaterialType.Terrian;
                            // Terrain depth is the ray parameter, and object depths below are
                            // world distances; the two compare fairly only when the queued
                            // direction has unit length.
                            tmpCollision[iCollide].depth = tmpCollision[iCollide].lineParameter;
                            iCollide++;
                        }
                    }

                    foreach (WorldObject o in ePhysicsObjectList)
                    {
                        // Only objects whose Type is from 16 to 36 inclusive are tested, so
                        // objects of types 0 to 6 from AddObjectToWorld take part in pick rays and
                        // sphere pushes but not in queued rays.
                        if ((int)o.Type > 15 &&
                            (int)o.Type < 37)
                        {
                            foreach (ModelMesh m in o.GetModel().Meshes)
                            {
                                MeshTag itag = m.Tag as MeshTag;
                                if (itag.type == CollisionType.OOBB)
                                {
                                    // OOBB elements without a material are skipped for queued
                                    // rays.
                                    if (itag.materialType != MaterialType.Undefined)
                                    {
                                        tmpMatInvrseElement = o.inverseTransform * itag.inverseTransform;
                                        tmpMatRotateElement = itag.transform * o.rotateTransform;
                                        tmpMatRotateElement.Translation = Vector3.Zero;
                                        tmpMatInvrseElementNoTrans = tmpMatInvrseElement;
                                        tmpMatInvrseElementNoTrans.Translation = Vector3.Zero;
                                        Vector3.Transform(ref raycastList[ray].origin, ref tmpMatInvrseElement, out tmpRay.Position);
                                        Vector3.Transform(ref raycastList[ray].direction, ref tmpMatInvrseElementNoTrans, out tmpRay.Direction);
                                        if (itag.aabb.CollisionRay(ref tmpRay, ref tmpCollision[iCollide]))
                                        {
                                            // Brings the local hit point to world space through
                                            // the mesh transform times the object transform, and
                                            // rotates the normal with the rotation-only matrix.
                                            tmpMatInvrseObject = itag.transform * o.transform;
                                            Vector3.Transform(ref tmpCollision[iCollide].hitPoint, ref tmpMatInvrseObject,
                                                out tmpCollision[iCollide].hitPoint);
                                            Vector3.Transform(ref tmpCollision[iCollide].normal, ref tmpMatRotateElement,
                                                out tmpCollision[iCollide].normal);

                                            tmpCollision[iCollide].materialType = itag.materialType;
                                            tmpCollision[iCollide].collisionObject = itag;
                                            tmpCollision[iCollide].physicsObject = o;
                                            tmpCollision[iCollide].depth = (tmpCollision[iCollide].hitPoint -
                                                raycastList[ray].origin).Length();

                                            // A hit on a dynamic object adds a force of 100 along
                                            // the ray direction. The offset becomes a unit vector
                                            // toward the hit, blended with the previous offset;
                                            // for example, a translation at the origin, a hit at
                                            // (3, 0, 4) and a zero prior offset give (0.6, 0,
                                            // 0.8).
                                            if (o.PhysicsType == PhysicsObjectType.Dynamic)
                                            {
                                                o.dynamics.kForce += 100f * raycastList[ray].direction;
                                                o.dynamics.kForceOffset += tmpCollision[iCollide].hitPoint - o.translation;
                                                o.dynamics.kForceOffset = Vector3.Normalize(o.dynamics.kForceOffset);
                                            }

                                            iCollide++;
                                            if (iCollide >= MaxCollisionContacts)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Triangle-mesh elements are tested whatever their material. The
                                // hit point is rebuilt from the local ray and its parameter before
                                // it is moved to world space.
                                if (itag.type == CollisionType.Mesh)
                                {
                                    tmpMatInvrseElement = o.inverseTransform * itag.inverseTransform;
                                    tmpMatRotateElement = itag.transform * o.rotateTransform;
                                    tmpMatRotateElement.Translation = Vector3.Zero;
                                    tmpMatInvrseElementNoTrans = tmpMatInvrseElement;
                                    tmpMatInvrseElementNoTrans.Translation = Vector3.Zero;
                                    Vector3.Transform(ref raycastList[ray].origin, ref tmpMatInvrseElement, out tmpRay.Position);
                                    Vector3.Transform(ref raycastList[ray].direction, ref tmpMatInvrseElementNoTrans, out tmpRay.Direction);
                                    if (itag.mesh.CollisionRay(ref tmpRay, ref tmpCollision[iCollide]))
                                    {
                                        tmpMatInvrseObject = itag.transform * o.transform;

                                        tmpCollision[iCollide].hitPoint = tmpRay.Position + (tmpRay.Direction * tmpCollision[iCollide].lineParameter);
                                        Vector3.Transform(ref tmpCollision[iCollide].hitPoint, ref tmpMatInvrseObject,
                                            out tmpCollision[iCollide].hitPoint);
                                        Vector3.Transform(ref tmpCollision[iCollide].normal, ref tmpMatRotateElement,
                                            out tmpCollision[iCollide].normal);

                                        tmpCollision[iCollide].materialType = itag.materialType;
                                        tmpCollision[iCollide].collisionObject = itag;
                                        tmpCollision[iCollide].physicsObject = o;
                                        tmpCollision[iCollide].depth = (tmpCollision[iCollide].hitPoint -
                                            raycastList[ray].origin).Length();

                                        iCollide++;
                                        if (iCollide >= MaxCollisionContacts)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            if (iCollide >= MaxCollisionContacts)
                            {
                                break;
                            }
                        }
                    }

                    // Each active pose is tested against this ray and then deactivated, so a pose
                    // meets only the first active queued ray of the frame.
                    for (int sIndex = 0; sIndex < maxSkinnedAnims; sIndex++)
                    {
                        if (skinnedAnimList[sIndex].active)
                        {
                            IntersectRaySkinnedAnimationPose(ref raycastList[ray], sIndex);
                            skinnedAnimList[sIndex].active = false;
                        }
                    }

                    // Frees the slot, so a queued ray lives for one Update.
                    raycastList[ray].active = false;

                    // Picks the smallest depth; for example, depths 40 (terrain), 12 and 30 choose
                    // index 1.
                    if (iCollide > 0)
                    {
                        int best = 0;
                        float minDis = 10000000f;
                        for (int hit = 0; hit < iCollide; hit++)
                        {
                            if (tmpCollision[hit].depth < minDis)
                            {
                                minDis = tmpCollision[hit].depth;
                                best = hit;
                            }
                        }

                        // Terrain hits produce no callback, sticker or particles.
                        if (tmpCollision[best].materialType != MaterialType.Terrian)
                        {

                            GameplayScreen.currentLevel.Callback(tmpCollision[best].physicsObject);

                            StickersClass.StickerQueue_Struct mStick = new StickersClass.StickerQueue_Struct();
                            mStick.position = tmpCollision[best].hitPoint;
                            mStick.normal = tmpCollision[best].normal;
                            // Every non-terrain hit gets a sticker of scale 5 at the hit point,
                            // facing along the normal.
                            mStick.scale = 5;
                            EngineGame.Stickers.Spawn(ref mStick);

                            // Only concrete and metal produce particles; other materials get just
                            // the sticker.
                            if (tmpCollision[best].materialType == MaterialType.Concrete)
                            {
                                particles.SpawnBulletHitRock(ref tmpCollision[best].hitPoint, ref tmpCollision[best].normal);
                            }
                            else if (tmpCollision[best].materialType == MaterialType.Metal)
                            {
                                particles.SpawnBulletHitMetal(ref tmpCollision[best].hitPoint, ref tmpCollision[best].normal);
                            }
                        }
                    }
                }
            }

            // Clears every pose even when no ray was queued, so AddSkinnedAnimPose-style
            // registrations last a single frame.
            for (int sIndex = 0; sIndex < maxSkinnedAnims; sIndex++)
            {
                skinnedAnimList[sIndex].active = false;
            }

            #endregion


        }

        public static void Draw(player playerRef, int qIndex)
        {
        }
        #endregion

        #region Load and Unload
        //    SUB              :   Unload Physics world
        public static void UnloadWorld()
        {
            // Clears players, each prop's element list and then the prop list. World objects, bots
            // and bodies already in the Space are kept.
            playerList.Clear();
            foreach (PhysicsObject o in objectList)
            {
                o.elements.Clear();
            }
            objectList.Clear();
        }

        //    SUB              :   Add bot to world
        //    INTENT           :   This is called to add bots that are in a GamePlayScreen to collsion physics world.  They must be active.
        public static void AddBotToWorld(Bot b)
        {
            // No duplicate check: a bot added twice is moved twice per Update.
            botList.Add(b);
        }

        //    SUB              :   Add players to world
        //    INTENT           :   This is used to add a player in any GamePlayScreen that needs collision physics world
        public static void AddPlayerToWorld(player p)
        {
            // No duplicate check: a player added twice is resolved twice per Update.
            playerList.Add(p);
        }



        //    SUB              :   Add physics models
        //    INTENT           :   Set up bot physics models.
        //                         Ragdoll physics models will draw over the model sent to gpu by this method.
        public static void AddPhysicsModel(string name)
        {
            // Loads "<name>_phys" from the models\ai content folder; the content manager throws if
            // that asset is missing.
            physicsModel.model = (EngineGame.m_Content.Load<Model>("models\\ai\\" + name + "_phys"));
            physicsModelTrans = new Matrix[physicsModel.model.Bones.Count];
            physicsModel.model.CopyAbsoluteBoneTransformsTo(physicsModelTrans);

            foreach (ModelMesh modelMesh in physicsModel.model.Meshes)
            {
                foreach (ModelMeshPart meshPart in modelMesh.MeshParts)
                {
                    // Gives every part the shared effect so DrawPhysicsModel can select its
                    // technique on it.
                    meshPart.Effect = EngineGame.m_Effect;
                }
            }
            // Replaces the mesh tags with ragdoll tags and creates the ragdoll parts from them.
            SetRagdollPhysics(physicsModel);
        }

        //    SUB              :   Set the bind pose
        public static void SetPhysicsModelTransforms(ref Matrix[] m)
        {
            // Sets the ragdoll's bone pose from m.
            ragdoll.SetBonePose(ref m, null);
        }

        //    SUB              :   Physics model update
        public static void UpdatePhysicsModel(float eTime, int qIndex, ref Matrix[] m)
        {
            // Skips the update until LoadLevel has created the ragdoll.
            if (ragdoll != null)
            {
                ragdoll.Update(ref m);
            }

        }

        //    SUB              :   Debug draw for hull collisions
        public static void DrawPhysicsModel(Matrix[] m)
        {
            // Culling is turned off so the debug hulls show from both sides. Each part is drawn
            // with its dynamics transform times m[part], so m needs at least numParts entries,
            // viewed through the controlling player's first view.
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_PhysicsObject;
            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
            EngineGame.GetDevice().VertexDeclaration = m_DebugVertexDeclaration;

            foreach (EffectPass pass in EngineGame.m_Effect.CurrentTechnique.Passes)
            {
                for (int part = 0; part < physicsModel.numParts; part++)
                {
                    ModelMesh mesh = physicsModel.model.Meshes[part];
                    Matrix tWorld = physicsModel.ragdollParts[part].dynamics.physicsObject.transform * m[part];

                    EngineGame.m_EffectParams.matWorld.SetValue(tWorld);
                    EngineGame.m_EffectParams.matViewProj.SetValue(EngineGame.m_Players[(int)EngineGame.controllingPlayer].qBuffer[0].view *
                        EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Projection);
                    mesh.Draw();
                }
            }
        }
        #endregion

        #region Add and Remove World Objects
        //    SUB              :   Remove LevelObject from physics world
        //    INTENT           :   Stops a LevelObject from being checked for collision in the physics world
        public static void RemoveObjectFromWorld(WorldObject e)
        {
            // ArrayList.Remove deletes only the first match and does nothing when e is absent.
            ePhysicsObjectList.Remove(e);
            PhysicsDynamicList.Remove(e);
        }

        static List<BEPUphysics.Entities.Box> test = new List<BEPUphysics.Entities.Box>();

        //    SUB              :   Add Level object to world
        //    INTENT           :   Only physics objects and flame/torch props are added to the physics world
        public static void AddObjectToWorld(WorldObject e)
        {

            // Adds objects whose Type is above 15 or from 0 to 6; for example, 3 and 20 are added
            // and 10 is not.
            if ((int)e.Type > 15 ||
                ((int)e.Type >= 0 && (int)e.Type <= 6))
            {
                // Runs on every call, so adding the same object twice sets up its tags again, adds
                // its triangle groups to the Space again and puts it in ePhysicsObjectList twice.
                SetModelPhysics(e.GetModel(), e);
                ePhysicsObjectList.Add(e);
                if (e.PhysicsType == PhysicsObjectType.Dynamic && !PhysicsDynamicList.Contains(e))
                {
                    PhysicsDynamicList.Add(e);
                }
            }
        }

        //    SUB              :   Set the parts of a world object model im physics world
        //    INTENT           :   This is for transform, position and rotation
        public static void SetModelPhysics(Model m, WorldObject e)
        {

            #region Setup Physcs parts of the object and complile world offsets

            // Absolute bone transforms give each mesh's placement within the model.
            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m.Meshes)
            {
                // Every mesh gets a tag, so the later MeshTag casts do not see null; non-physics
                // meshes keep the default tag values.
                if (mesh.Tag == null)
                {
                    mesh.Tag = new MeshTag();
                }
                // Physics meshes are hidden from rendering and tagged with their type, material
                // and bone transform, plus its inverse for moving world points into the mesh.
                if (IsPhysicsElement(mesh))
                {
                    (mesh.Tag as MeshTag).render = false;
                    (mesh.Tag as MeshTag).renderType = MeshRenderType.Physics;
                    (mesh.Tag as MeshTag).type = GetElementType(mesh);
                    (mesh.Tag as MeshTag).materialType = GetMaterialType(mesh);
                    (mesh.Tag as MeshTag).transform = transforms[mesh.ParentBone.Index];
                    (mesh.Tag as MeshTag).inverseTransform = Matrix.Invert(transforms[mesh.ParentBone.Index]);

                    // Reads only the first mesh part as a triangle list with 16-bit indices, taken
                    // from the start of the shared buffers; the part must begin at offset zero in
                    // both buffers.
                    int numPrim = mesh.MeshParts[0].PrimitiveCount;
                    int numVert = mesh.MeshParts[0].NumVertices;
                    short[] indexBuff = new short[numPrim * 3];
                    // VertexFormat must have the same layout and size as the vertex buffer for
                    // GetData to fill it correctly.
                    VertexFormat[] vertBuff = new VertexFormat[numVert];

                    mesh.IndexBuffer.GetData(indexBuff);
                    mesh.VertexBuffer.GetData(vertBuff);

                    if ((mesh.Tag as MeshTag).type == CollisionType.OOBB)
                    {
                        (mesh.Tag as MeshTag).aabb.SetFromMesh(ref vertBuff, numVert);
                    }
                    else if ((mesh.Tag as MeshTag).type == CollisionType.Mesh)
                    {
                        (mesh.Tag as MeshTag).mesh.SetFromMesh(ref vertBuff, ref indexBuff, numVert, numPrim);

                        // The BEPU copy uses vertices already moved by the bone transform, each
                        // built with the same two fixed values; the object transform is applied
                        // through worldMatrix below.
                        BEPUphysics.StaticTriangleGroup.StaticTriangleGroupVertex[] staticvert = new BEPUphysics.StaticTriangleGroup.StaticTriangleGroupVertex[numVert];
                        for (int cv = 0; cv < numVert; cv++)
                        {
                            staticvert[cv] = new BEPUphysics.StaticTriangleGroup.StaticTriangleGroupVertex(
                                Vector3.Transform(vertBuff[cv].pos, transforms[mesh.ParentBone.Index]),
                                .5f, .01f);
                        }

                        // Widens the 16-bit indices to the int indices TriangleMesh takes.
                        int[] staticIndex = new int[numPrim * 3];
                        for (int cv = 0; cv < numPrim * 3; cv++)
                        {
                            staticIndex[cv] = indexBuff[cv];
                        }

                        BEPUphysics.DataStructures.TriangleMesh staticMesh = new BEPUphysics.DataStructures.TriangleMesh(staticvert, staticIndex);
                        BEPUphysics.StaticTriangleGroup staticPart = new BEPUphysics.StaticTriangleGroup(staticMesh);
                        // The group is not stored anywhere else here, so it keeps the object
                        // transform from the moment it was added.
                        staticPart.worldMatrix = e.transform;
                        staticPart.allowedPenetration = .01f;
                        space.add(staticPart);

                    }
                }
            }
            #endregion
            // Dynamic objects get their physics here and are added to the dynamic list, once;
            // AddObjectToWorld does not add them again.
            if (e.PhysicsType == PhysicsObjectType.Dynamic)
            {
                // A dynamic object gets a new DynamicPhysics on each call to this method.
                e.dynamics = new DynamicPhysics(e.GetModel());
                PhysicsDynamicList.Add(e);
            }

        }

        //    SUB              :   Set the FBX mesh Tags with reagdol parts settings
        public static void SetRagdollPhysics(PhysicsModel physModel)
        {
            #region Setup Physcs parts of the object and complile world offsets

            // Every mesh of the ragdoll model becomes one part: an OOBB of cloth material, boxed
            // from its skinned vertices.
            physModel.numParts = physModel.model.Meshes.Count;
            

            physModel.ragdollParts = new RogdollParts[physModel.numParts];
            Matrix[] transforms = new Matrix[physModel.model.Bones.Count];
            physModel.model.CopyAbsoluteBoneTransformsTo(transforms);
            int part = 0;
            foreach (ModelMesh mesh in physModel.model.Meshes)
            {
                MeshTag tag = new MeshTag();
                tag.name = mesh.Name;
                tag.materialType = MaterialType.Clothe;
                tag.type = CollisionType.OOBB;
                tag.transform = transforms[mesh.ParentBone.Index];
                tag.inverseTransform = Matrix.Invert(transforms[mesh.ParentBone.Index]);

                // As in SetModelPhysics, only the first mesh part is read, from the start of the
                // buffers.
                int numPrim = mesh.MeshParts[0].PrimitiveCount;
                int numVert = mesh.MeshParts[0].NumVertices;
                short[] indexBuff = new short[numPrim * 3];

                // The skinned vertex format must match this model's vertex buffer layout.
                VertexSkinnedFormat[] vertBuff = new VertexSkinnedFormat[numVert];

                mesh.IndexBuffer.GetData(indexBuff);
                mesh.VertexBuffer.GetData(vertBuff);

                tag.aabb.SetFromMesh(ref vertBuff, numVert);
                physModel.ragdollParts[part] = new RogdollParts();
                physModel.ragdollParts[part].transform = new Matrix();
                physModel.ragdollParts[part].worldTransform = new Matrix();
                // Each part's dynamics is built from the tag of its own mesh.
                physModel.ragdollParts[part].dynamics = new DynamicPhysics(tag);
                part++;
                // Replaces any earlier tag on the mesh, which IntersectRaySkinnedAnimationPose
                // then reads.
                mesh.Tag = tag;
            }
            #endregion
        }

        //    SUB              :   LevelObjects added to physics world
        public static void AddObjectToWorld(ModelProp mProp, ref Matrix[] t)
        {

            #region Setup Physcs parts of the object and complile world offsets

            // t holds one world matrix per placement of the prop; all placements share the element
            // list built below.
            Model m = mProp.GetModel;
            PhysicsObject pObject = new PhysicsObject(mProp);
            pObject.elements = new List<PhysicsElement>();

            Matrix[] transforms = new Matrix[m.Bones.Count];
            m.CopyAbsoluteBoneTransformsTo(transforms);
            int numPhysicsMeshes = 0;
            foreach (ModelMesh mesh in m.Meshes)
            {
                if (IsPhysicsElement(mesh))
                {
                    // pObject.Type becomes 2 when one physics mesh is found, while mProp.Type
                    // becomes 2 only when every mesh is a physics mesh. Each physics mesh's tag
                    // points back to pObject.
                    pObject.Type = 2;
                    mesh.Tag = pObject;

                    PhysicsElement tElement = new PhysicsElement();
                    tElement.elementType = GetElementType(mesh);
                    SetPhysicsFlags(ref tElement);

                    tElement.name = mesh.Name;
                    tElement.inverseTransform = Matrix.Invert(transforms[mesh.ParentBone.Index]);
                    tElement.rotateTransform = transforms[mesh.ParentBone.Index];
                    tElement.rotateTransform.Translation = Vector3.Zero;
                    // mT is the mesh's bone transform, used to move triangle-mesh vertices into
                    // model space.
                    Matrix mT = transforms[mesh.ParentBone.Index];
                    int numPrim = mesh.MeshParts[0].PrimitiveCount;
                    int numVert = mesh.MeshParts[0].NumVertices;
                    short[] indexBuff = new short[numPrim * 3];

                    VertexFormat[] vertBuff = new VertexFormat[numVert];

                    mesh.IndexBuffer.GetData(indexBuff);
                    mesh.VertexBuffer.GetData(vertBuff);

                    if (tElement.elementType == CollisionType.OOBB)
                    {
                        tElement.aabb.SetFromMesh(ref vertBuff, numVert);
                    }
                    else if (tElement.elementType == CollisionType.Sphere)
                    {

                    }
                    else if (tElement.elementType == CollisionType.Cylinder)
                    {

                    }
                    else if (tElement.elementType == CollisionType.Mesh)
                    {
                        // Moving vertices into model space here lets Raycast test a placement with
                        // a single inverse; for example, a bone translated by (0, 10, 0) moves a
                        // vertex at the origin to (0, 10, 0).
                        for (int cv = 0; cv < numVert; cv++)
                        {
                            vertBuff[cv].pos = Vector3.Transform(vertBuff[cv].pos, mT);
                        }
                        tElement.mesh.SetFromMesh(ref vertBuff, ref indexBuff, numVert, numPrim);
                    }
                    else if (tElement.elementType == CollisionType.Trigger)
                    {
                        // Trigger elements store a box like OOBB elements, but Raycast tests only
                        // Mesh elements of props.
                        tElement.aabb.SetFromMesh(ref vertBuff, numVert);
                    }
                    pObject.elements.Add(tElement);
                    numPhysicsMeshes++;
                }
            }
            if (numPhysicsMeshes == m.Meshes.Count)
            {
                mProp.Type = 2;
            }
            #endregion
            // Props without physics meshes are not registered.
            if (pObject.elements.Count > 0)
            {
                pObject.inverseTransforms = new Matrix[t.Length];
                pObject.rotations = new Matrix[t.Length];
                for (int i = 0; i < t.Length; i++)
                {
                    // Each placement stores the inverse for points and a rotation-only copy, with
                    // translation zeroed, for directions.
                    pObject.inverseTransforms[i] = Matrix.Invert(t[i]);
                    pObject.rotations[i] = t[i];
                    pObject.rotations[i].Translation = Vector3.Zero;
                }
                objectList.Add(pObject);
            }
        }
        #endregion

        public static void AddSkinnedAnimPose(IBotGroup e, Matrix[] m)
        {
        }

        /// <summary>
        /// Tests a ray against the ragdoll model's boxes under pose index. The nth mesh is placed
        /// by pose[physicsBones[n]]; the ray is moved into that bone's space. The first mesh that
        /// is hit, in mesh order rather than by distance, is reported to the pose owner with
        /// direction UnitX, distance 0, its bone and the fixed value 100. Requires physicsModel
        /// loaded and tagged by SetRagdollPhysics, and an owner on the pose.
        /// </summary>
        public static void IntersectRaySkinnedAnimationPose(ref RayCastStruct e, int index)
        {
            #region Setup
            Ray r = new Ray();
            CollisionStruct tmpCollision = new CollisionStruct();
            int mIndex = 0;
            #endregion
            #region Run through models      Gets the best collision and tell owner
            Matrix invBonePose;
            MeshTag tag;
            foreach (ModelMesh mesh in physicsModel.model.Meshes)
            {
                // Inverting the pose matrix moves the world ray into the bone's space.
                invBonePose = Matrix.Invert(skinnedAnimList[index].pose[physicsBones[mIndex]]);
               
                r.Position = Vector3.Transform(e.origin, invBonePose);
                // The translation is zeroed only after the origin has been moved, so the direction
                // is rotated but not offset.
                invBonePose.Translation = Vector3.Zero;
                r.Direction = Vector3.Transform(e.direction, invBonePose);


                tag = mesh.Tag as MeshTag;
                if (tag.aabb.CollisionRay(ref r, ref tmpCollision))
                {
                    float distance = 0;
                    Vector3 gunDirection = Vector3.UnitX;
                    PhysicsBoneMap pBoneHit = (PhysicsBoneMap)physicsBones[mIndex];

                    skinnedAnimList[index].owner.AddHit(
                        ref gunDirection,
                        distance,
                        pBoneHit,
                        100);
                    // Stops at the first hit, so at most one hit is reported per pose and ray.
                    break;
                }
                mIndex++;
            }
            #endregion
        }
    }
}
