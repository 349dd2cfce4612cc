/*
 * Runs collision for players and bots against level props, answers hitscan and melee queries, and
 * manages a fixed pool of bot ragdolls inside a BEPU Space, all through static state. Initialize
 * builds the Space. Props then pass through AddObjectToWorld, which tags their collision meshes
 * and queues static building triangles. LoadLevel then creates the ragdolls, buckets props into an
 * 8 by 8 grid over the XZ plane and adds the queued triangles as one static group. Each Update
 * pushes players away from nearby bots, pushes player and bot spheres out of the oriented boxes in
 * the one grid cell that holds them, then applies gravity and clamps them to the heightmap.
 * Raycast tests prop collision meshes, then bot body parts in their animation pose, then the
 * terrain, while SetPhysicsModelTransforms and UpdateSkinnedModel hand pool ragdolls to bots in
 * rotation and take them back after a time limit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using BEPUphysics;
using BEPUphysics.Entities;
using BEPUphysics.DataStructures;
using BEPUphysicsDrawer.Models;

namespace Engine
{
    /// <summary>
    /// Every member is static and the instance constructor does nothing, so the class is used
    /// without creating it. Update, Raycast, MaleeTest and the skinned-ray test write into the same
    /// static scratch fields (tmpBot, tmpCollision, tmpNewPos and others), so these calls must not
    /// run at the same time or reenter one another.
    /// </summary>
    public class PhysicsWorldXBox
    {
        #region Variables
        /// <summary>
        /// Pool slot that SetPhysicsModelTransforms hands out next; it advances by one per call and
        /// wraps to 0 after numRagdolls - 1, so the oldest assignment is reclaimed first.
        /// </summary>
        public static int curRagdoll = 0;
        /// <summary>
        /// Length of one fixed simulation step given to the Space in Initialize; 1/30 is about
        /// 0.0333.
        /// </summary>
        public static float BEPUTimeStep = 1.0f / 30.0f;
        /// <summary>
        /// Fixed ragdoll pool of numRagdolls entries, created by LoadRagdolls; a bot's RagdollIndex
        /// indexes into it, with -1 meaning the bot has none.
        /// </summary>
        static public Ragdoll[] ragdoll = new Ragdoll[numRagdolls];
        /// <summary>
        /// Entries start null; LoadRagdolls passes entry i to the constructor of ragdoll i.
        /// </summary>
        static public CollisionGroup[] collisionGroup = new CollisionGroup[numRagdolls];
        /// <summary>
        /// World-space triangles of static towers, health depots and bunkers, appended by
        /// SetModelPhysics and merged into one static mesh at the end of LoadLevel. Each instance
        /// keeps its own zero-based indices, which LoadLevel rebases during the merge.
        /// </summary>
        static public List<TriangleInstance> triangleInstanceList = new List<TriangleInstance>();
        
        

        /// <summary>
        /// Size of the ragdoll pool; also the wrap point of curRagdoll and the bound of every
        /// ragdoll loop.
        /// </summary>
        public const int numRagdolls = 6;

        /// <summary>
        /// Created in Initialize; LoadRagdolls and LoadLevel add their entities to it, so
        /// Initialize must come first.
        /// </summary>
        public static Space space;

        /// <summary>
        /// Bot hit model loaded by AddPhysicsModel; mesh i is one body part, posed by bone
        /// physicsBones[i] in DrawPhysicsModel and in the skinned ray test.
        /// </summary>
        static PhysicsModel physicsModel = new PhysicsModel();

        public struct MeshTriangles
        {
            public Vector3[] p;
            public Vector3 n;
            public float offset;
        }

        /// <summary>
        /// SetPhysicsFlags resets the flags of an element to FLAG_CLEAR.
        /// </summary>
        public struct PhysicsElement
        {
            public uint flags;
            public int numPrim;
            public int numVert;
            public CollisionType elementType;
            public int materialType;
            public string name;
            public Matrix inverseTransform;
            public Matrix rotateTransform;

            // physics 
            public PhysicsWorldXBox.MeshTriangles[] meshTris;
            public AABB aabb;
            public MeshObject mesh;
        }

        /////// collision names ///////
        static readonly string[] collisionNames =  {   "undefined",
                                                       "oobb",          // oriented bounding box
                                                       "sphere",        // sphere
                                                       "cylinder",      // cylinder
                                                       "mesh",
                                                       "trigger",
                                                   };

        /// <summary>
        /// GetElementType and GetMaterialType cast an array index straight to the enum, so each
        /// name array's order must match its enum, and neither enum's Total may exceed its array's
        /// length.
        /// </summary>
        static readonly string[] materialNames = {       "undefined",
                                                         "metal",          // metal
                                                         "wood",        // wood
                                                         "rock",      // rock
                                                         "brick",
                                                         "crete",
                                                         "clothe",
                                                         "terrian",
                                                   };


        // stores the drawn model bind pose transforms
        private static Matrix[] physicsModelTrans;

        /// <summary>
        /// Bit flags for PhysicsElement.flags; FLAG_CLEAR is zero, so assigning it clears every
        /// bit.
        /// </summary>
        public const uint FLAG_CLEAR = (0 << 0);
        public const uint FLAG_NOWALK = (1 << 0);
        public const uint FLAG_INTERSECT_RAY = (1 << 1);

        /// <summary>
        /// Holds 80 squared, so it is compared against squared distances rather than a radius; a
        /// point 70 units away gives 4900, which is inside.
        /// </summary>
        public const float PLAYER_RADIUS = 80.0f * 80.0f; //6400.0f


        // collsion list
        private static List<player> playerList = new List<player>();
        /// <summary>
        /// Bots moved by Update and tested by Raycast and MaleeTest, in the order AddBotToWorld
        /// added them.
        /// </summary>
        private static List<Bot> botList = new List<Bot>();

        // grid8

        static int gridDimX = 8;
        /// <summary>
        /// The grid has gridDimX by gridDimZ cells over the XZ plane; LoadLevel divides the padded
        /// level span by these counts.
        /// </summary>
        static int gridDimZ = 8;

        /// <summary>
        /// Filled by LoadLevel with X as the outer loop and Z as the inner, so the cell at column x
        /// and row z sits at index x * 8 + z. Each cell lists every Static or Dynamic prop with a
        /// model whose bounding sphere overlaps it.
        /// </summary>
        static PhysicsGrid[] physGrid = new PhysicsGrid[gridDimX * gridDimZ];

        // debug drawing of physics level, use the green 3d red box draw
        private static VertexDeclaration m_DebugVertexDeclaration;

        //physics
        private const int MaxCollisionContacts = 4;

        // local stores
        static List<BEPUphysics.Entities.Entity> hitEntities = new List<BEPUphysics.Entities.Entity>();
        /// <summary>
        /// Output lists for the prop rayCast calls in Raycast; they are cleared before every call
        /// so each mesh's results start empty.
        /// </summary>
        static List<Vector3> hitLocations = new List<Vector3>();
        static List<Vector3> hitNormals = new List<Vector3>();
        static List<float> hitTimes = new List<float>();

        // hit
        static SkinnedMeshHit[] tmpSkinnedHit = new SkinnedMeshHit[16];

        /// <summary>
        /// Filled with new objects in Initialize; Raycast passes slot 1 by ref to the skinned ray
        /// test for each bot.
        /// </summary>
        static RaycastCollision[] tmpRaycastHits = new RaycastCollision[16];

        // update
        static Vector3 tmpNewPos = Vector3.Zero;
        static Vector3 tmpNormal = Vector3.Zero;
        static Vector3 tmpVecToBot = Vector3.Zero;
        /// <summary>
        /// Sized MaxCollisionContacts, but Update and Raycast only read and write element 0, which
        /// each contact test overwrites.
        /// </summary>
        static CollisionStruct[] tmpCollision = new CollisionStruct[MaxCollisionContacts];

        static Matrix tmpMatInvrseObject = Matrix.Identity;
        static Matrix tmpMatInvrseObjectNoTrans = Matrix.Identity;
        static Matrix tmpMatRotateObject = Matrix.Identity;
        /// <summary>
        /// Update rebuilds tmpMatInvrseElement and tmpMatRotateElement for every box it tests: the
        /// first takes a world point into the box's local space, the second keeps only the combined
        /// orientation of box and prop.
        /// </summary>
        static Matrix tmpMatInvrseElement = Matrix.Identity;
        static Matrix tmpMatInvrseElementNoTrans = Matrix.Identity;
        static Matrix tmpMatRotateElement = Matrix.Identity;

        /// <summary>
        /// Reset at the start of each Update and raised once per prop tested, for players and bots
        /// together.
        /// </summary>
        public static int numCollisionTest = 0;

        /// <summary>
        /// Per-iteration holders for the Update, Raycast and MaleeTest loops; their values carry no
        /// meaning from one call to the next.
        /// </summary>
        static player tmpPlayer;
        static Bot tmpBot;
        static Bot tmpBotUpdate;
        static XBoxPropObject tmpPhyObj;
        static ModelMesh tmpMesh;
        static MeshTag tmpColObject;

        //hitscan
        static Vector3 tmpHitPos = Vector3.Zero;
        static Vector3 tmpHitNorm = Vector3.Zero;
        static Ray tmpRay;
        static BoundingSphere tmpSphere;

        static int numSkinnedHit = 0;

        static CollisionStruct tmpRayCollision = new CollisionStruct();

        static MaterialType tmpMaterial = MaterialType.Metal;
        static StickersClass.StickerQueue_Struct tmpSticker = new StickersClass.StickerQueue_Struct();

        static Matrix tmpMatSetModel;
        static ModelMesh tmpIntersectMesh;
        static Matrix tmpWorldInverse;
        static Matrix tmpWorld;


        public static ModelDrawer modelDrawer;

        // Weapon fire test
        static Vector3 tmpMaleePos = Vector3.Zero;
        static Bot tmpMaleeBot = null;
        /// <summary>
        /// Reset by MaleeTest on each call; its start of 100000 is above the 85 squared (7225)
        /// acceptance limit, so it serves only as the search start.
        /// </summary>
        static float tmpMaleeDisSqr = 100000f;
        

        /// <summary>
        /// Matches by substring, so any mesh whose name contains one of the collision names counts
        /// as a physics element, including one whose name contains undefined.
        /// </summary>
        static public bool IsPhysicsElement(ModelMesh m)
        {
            for (int i = (int)CollisionType.Undefined; i < (int)CollisionType.Total; ++i)
            {
                if (m.Name.Contains(PhysicsWorldXBox.collisionNames[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first name in array order that the mesh name contains, so earlier entries
        /// win: a name containing both undefined and oobb yields Undefined, and box_oobb_wood
        /// yields the value at index 1. Names matching nothing also give Undefined.
        /// </summary>
        static public CollisionType GetElementType(ModelMesh m)
        {
            for (int i = (int)CollisionType.Undefined; i < (int)CollisionType.Total; ++i)
            {
                if (m.Name.Contains(PhysicsWorldXBox.collisionNames[i]))
                {
                    return (CollisionType)i;
                }
            }
            return CollisionType.Undefined;
        }

        /// <summary>
        /// Same first-substring rule over materialNames: a mesh named wall_oobb_brick yields the
        /// value at index 4, the brick entry, and one naming no material gives Undefined.
        /// </summary>
        static public MaterialType GetMaterialType(ModelMesh m)
        {
            for (int i = (int)MaterialType.Undefined; i < (int)MaterialType.Total; ++i)
            {
                if (m.Name.Contains(PhysicsWorldXBox.materialNames[i]))
                {
                    return (MaterialType)i;
                }
            }
            return MaterialType.Undefined;
        }

        /// <summary>
        /// Only the flags are reset; no other field of the element changes.
        /// </summary>
        static public void SetPhysicsFlags(ref PhysicsWorldXBox.PhysicsElement e)
        {
            e.flags = FLAG_CLEAR;
        }

        // bone index to physics index
        static int[] physicsBones =
        {
            3, 6, 2, 5, 1, 4, 0, 7, 8, 15, 11, 14, 10, 13, 9, 12
        };

        /// <summary>
        /// Uniform scale of 2 that SetBotPhysics puts in front of each body part's bone transform,
        /// so each part's box is doubled in its own local frame before the bone places it.
        /// </summary>
        static Matrix tmpPhysModScale = Matrix.CreateScale(2.0f);

        /// <summary>
        /// The first skinned ray test replaces this reference with the tested bot's animPose[0]
        /// array, so from then on it refers to that bot's pose data rather than this allocation.
        /// </summary>
        private static Matrix[] tmpSkinnedPose = new Matrix[17];

        /// <summary>
        /// Ray in a body part's local space, rebuilt for every mesh in the skinned ray test; tmpCol
        /// receives that part's hit.
        /// </summary>
        private static Ray tmpRayCast = new Ray();
        private static CollisionStruct tmpCol = new CollisionStruct();
        #endregion

        #region Common Function(s)

        public static void ClearPhysicsWorld()
        {
        }

        
        #endregion

        #region Create/Reset Functions
        public PhysicsWorldXBox()
        {
        }
        #endregion

        #region Extern Functions

        /// <summary>
        /// Needs the graphics device to exist, since the debug vertex declaration is created from
        /// it. Must run before LoadLevel, which adds ragdolls, the level box and the merged
        /// triangles to the Space created here.
        /// </summary>
        public static void Initialize()
        {
            // init debug
            m_DebugVertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VERT_POS_NORM_TEX.VertexElements);

            space = new Space();
            
            space.simulationSettings.motionUpdate.gravity = new Vector3(0.0f, -9.81f, 0.0f);

            space.simulationSettings.timeStep.timeScale = 4.0f;
            space.simulationSettings.timeStep.timeStepDuration = BEPUTimeStep;
            space.simulationSettings.timeStep.useInternalTimeStepping = true;

            space.useMultithreadedUpdate = true;

            // pre init stores
            for (int i = 0; i < 16; i++)
            {
                // Fills all 16 slots of both scratch hit arrays so later calls find created
                // objects instead of allocating them.
                tmpSkinnedHit[i] = new SkinnedMeshHit();
            }

            for (int i = 0; i < 16; i++)
            {
                tmpRaycastHits[i] = new RaycastCollision();
            }
        }

        /// <summary>
        /// Must run after Initialize and after the props have gone through AddObjectToWorld: the
        /// grid is built from XBoxPropObject.ObjectList as it stands, and the final step merges
        /// triangleInstanceList as it stands. Props added to either one after this call are missing
        /// from the grid or from the merged mesh.
        /// </summary>
        public static void LoadLevel()
        {
            LoadRagdolls();
         
            //create level box
            Box b = new Box(new Vector3(16600, -70, 16600), 7000f, 10, 7000f);
            // The box is added as a plain entity with the center and size given above; it is not
            // in any grid cell, so Update's sphere tests never see it.
            space.add(b);

            // The bounds start at 100000 for the minimum and 0 for the maximum, and only prop
            // origins (transform.Translation) move them. With no Static or Dynamic prop, minPos
            // stays above maxPos, the split sizes turn negative after padding, the loops below
            // create no cells and physGrid stays all null.
            Vector3 minPos = new Vector3(100000, 100000, 100000);
            Vector3 maxPos = new Vector3(0, 0, 0);

            // find the bounds of all physics objects
            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                XBoxPropObject e = XBoxPropObject.ObjectList[i];

                if (e.GetModel() != null)
                {
                    if (e.PhysicsType == PhysicsObjectType.Static ||
                        e.PhysicsType == PhysicsObjectType.Dynamic)
                    {
                        if (minPos.X > e.transform.Translation.X)
                            minPos.X = e.transform.Translation.X;
                        if (minPos.Y > e.transform.Translation.Y)
                            minPos.Y = e.transform.Translation.Y;
                        if (minPos.Z > e.transform.Translation.Z)
                            minPos.Z = e.transform.Translation.Z;

                        if (maxPos.X < e.transform.Translation.X)
                            maxPos.X = e.transform.Translation.X;
                        if (maxPos.Y < e.transform.Translation.Y)
                            maxPos.Y = e.transform.Translation.Y;
                        if (maxPos.Z < e.transform.Translation.Z)
                            maxPos.Z = e.transform.Translation.Z;
                    }
                }

                
            }

            // Prop extents are not measured, so this 1000-unit padding on every side is the only
            // room around the outermost origins; a position outside the padded box falls in no
            // cell and gets no prop collisions in Update.
            minPos -= new Vector3(1000, 1000, 1000);
            maxPos += new Vector3(1000, 1000, 1000);

            // create grids

            Vector3 levelDim = maxPos - minPos;
            // Cell width along each axis; for example, padded X bounds of 2000 to 18000 give a
            // span of 16000 and cells 2000 wide.
            float gridSplitX = levelDim.X / PhysicsWorldXBox.gridDimX;
            float gridSplitZ = levelDim.Z / PhysicsWorldXBox.gridDimZ;

            // add objects to grids
            int cur = 0;

            // Each loop stops half a cell short of maxPos, so float stepping that leaves xGrid just
            // under maxPos after eight steps starts no ninth row or column past the 64 cells.
            for (float xGrid = minPos.X; xGrid < maxPos.X - gridSplitX * 0.5f; xGrid += gridSplitX)
            {
                for (float zGrid = minPos.Z; zGrid < maxPos.Z - gridSplitZ * 0.5f; zGrid += gridSplitZ)
                {
                    // The Y range is fixed rather than taken from the props, so cells are tall
                    // columns and Update's cell lookup checks only X and Z.
                    physGrid[cur] = new PhysicsGrid();
                    physGrid[cur].min.X = xGrid;
                    physGrid[cur].min.Y = -16000;
                    physGrid[cur].min.Z = zGrid;

                    physGrid[cur].max.X = xGrid + gridSplitX;
                    physGrid[cur].max.Y = 64000;
                    physGrid[cur].max.Z = zGrid + gridSplitZ;

                    physGrid[cur].props = new List<XBoxPropObject>();
                    bool gridIntersects = false;
                    BoundingBox gridBox = new BoundingBox(physGrid[cur].min, physGrid[cur].max);
                    for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
                    {
                        XBoxPropObject e = XBoxPropObject.ObjectList[i];

                        if (e.GetModel() != null)
                        {
                            if (e.PhysicsType == PhysicsObjectType.Static ||
                                e.PhysicsType == PhysicsObjectType.Dynamic)
                            {
                                // Tests the prop's bounding sphere against the cell box, so a prop
                                // straddling a border is listed in every cell it touches.
                                gridBox.Intersects(ref e.boundingSphere, out gridIntersects); 
                                if (gridIntersects)
                                {
                                    physGrid[cur].props.Add(e);
                                }
                            }

                        }


                    }

                    // cur advances once per cell, so after the loops it equals the number of cells
                    // made, at most 64 given the half-cell stop in the loop conditions.
                    cur++;
                    
                }
            }



            // Sums every queued instance so the merged index and vertex arrays are allocated once
            // at full size.
            int numPrim = 0;
            int numVert = 0;
            for (int i = 0; i < triangleInstanceList.Count; i++)
            {
                numPrim += triangleInstanceList[i].numPrim;
                numVert += triangleInstanceList[i].numVert;
            }

            int[] indices = new int[numPrim * 3];
            StaticTriangleGroup.StaticTriangleGroupVertex[] vertices = new StaticTriangleGroup.StaticTriangleGroupVertex[numVert];

            int curInd = 0;
            int curVert = 0;

            for (int i = 0; i < triangleInstanceList.Count; i++)
            {
                TriangleInstance t = triangleInstanceList[i];

                for (int ni = 0; ni < (t.numPrim * 3); ni++)
                {
                    // Indices are copied before this instance's vertices, so curVert still equals
                    // the number of vertices taken from earlier instances and serves as the base:
                    // if the first instance has 24 vertices, the second instance's index 0 becomes
                    // 24.
                    indices[curInd++] = t.indices[ni] + curVert;   
                }           

                for (int nv = 0; nv < t.numVert; nv++)
                {
                    // Each position is already in world space from SetModelPhysics; the other two
                    // arguments match the ones used for prop mesh groups.
                    vertices[curVert++] = new StaticTriangleGroup.StaticTriangleGroupVertex(t.vertices[nv], 0.1f, 0.001f);
                }
            }

            TriangleMesh m = new TriangleMesh(vertices, indices);
            TriangleGroup tmpTri = new TriangleGroup(m, MaterialType.Undefined);
            
            // Identity is enough here because every merged vertex was already multiplied by its
            // prop's world transform when it was queued.
            tmpTri.worldMatrix = Matrix.Identity;
            tmpTri.allowedPenetration = 0.01f;
 
            space.add(tmpTri);
        }

        /// <summary>
        /// Places the numRagdolls ragdolls in a row along Z, then gives every bone a NoPair rule
        /// against every bone of the other ragdolls, so pool ragdolls form no collision pairs with
        /// each other; rules between bones of the same ragdoll are not touched here.
        /// </summary>
        public static void LoadRagdolls()
        {
            for (int i = 0; i < numRagdolls; i++)
            {
                // Ragdoll i starts at Z = 15000 + 150 i, so the six span Z 15000 to 15750 at X
                // 16668 and Y 200.
                ragdoll[i] = new Ragdoll(PhysicsWorldXBox.space,
                                               Matrix.CreateTranslation(new Vector3(16668f, 200f, (15000f + i * 150f))), false, PhysicsWorldXBox.collisionGroup[i]);
            }

            

            for (int i = 0; i < numRagdolls; i++)
            {
                foreach (Entity bone in ragdoll[i].bones)
                {
                    for (int other = 0; other < numRagdolls; other++)
                    {
                        if (i != other)
                        {
                            foreach (Entity otherBone in ragdoll[other].bones)
                            {
                                // The loops visit every ordered pair of different ragdolls, so
                                // each bone pair gets a NoPair rule from both sides; with six
                                // ragdolls, each bone receives rules for the bones of the other
                                // five.
                                bone.collisionRules.specificEntities.Add(otherBone, CollisionRule.NoPair);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds each created ragdoll to the simulation; slots LoadRagdolls has not filled are
        /// skipped.
        /// </summary>
        public static void AddRagdolls()
        {

            for (int i = 0; i < numRagdolls; i++)
            {
                if (ragdoll[i] != null)
                {
                    ragdoll[i].Add();
                }
            }
            
        }

        /// <summary>
        /// Schedules, rather than performs, removal for each created ragdoll; null slots are
        /// skipped.
        /// </summary>
        public static void RemoveRagdolls()
        {

            for (int i = 0; i < numRagdolls; i++)
            {
                if (ragdoll[i] != null)
                {
                    ragdoll[i].ScheduleRemove();
                }
            }
            
        }

        /// <summary>
        /// Runs players first, then active bots, and writes their corrected positions back. Only
        /// the first grid cell containing a body's X and Z is searched, and at most
        /// MaxCollisionContacts contacts are resolved per body.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            numCollisionTest = 0;

            // dt is elapsed milliseconds times 0.01, so a 33 ms frame gives 0.33, and a frame of
            // one second or more counts whole.
            float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.01f;
            // do players and bots seperately

            for (int i = 0; i < playerList.Count; i++)
            {
                // A player starts from the position it asked for this frame, m_NewPos, not from
                // m_Pos.
                tmpPlayer = playerList[i];

                tmpNewPos = tmpPlayer.m_NewPos;

                // Pushes the player away from every bot in BotGroup.BotContactList closer than the
                // square root of 4800 (about 69.3 units), moving only X and Z; each push starts
                // from the position already moved by earlier bots.
                for (int g = 0; g < BotGroup.BotContactList.Count; g++)
                {
                    tmpBotUpdate = BotGroup.BotContactList[g] as Bot;
                    tmpVecToBot.X = tmpNewPos.X - tmpBotUpdate.Position.X;
                    tmpVecToBot.Y = tmpNewPos.Y - tmpBotUpdate.Position.Y;
                    tmpVecToBot.Z = tmpNewPos.Z - tmpBotUpdate.Position.Z;

                    float tmpDis = tmpVecToBot.LengthSquared();
                    if (tmpDis < 4800f)
                    {
                        // The push factor falls linearly with squared distance, from 0.25 at zero
                        // distance to 0 at the limit: a bot 40 units away along X gives 1600, a
                        // factor of (1 - 1600/4800) * 0.25 = 0.1667, and the player moves 6.67
                        // units further along X.
                        tmpDis = (1.0f - tmpDis / 4800f) * 0.25f;
                        tmpNewPos.X += tmpVecToBot.X * tmpDis;
                        tmpNewPos.Z += tmpVecToBot.Z * tmpDis;

                        if (float.IsNaN(tmpNewPos.X) || float.IsNaN(tmpNewPos.Y) || float.IsNaN(tmpNewPos.Z))
                        {
                            throw new System.IO.InvalidDataException("NAN Position");
                        }
                    }
                }

                int numSliding = 0;
                bool onGround = false;

                // The collision sphere is centred 18 units below the requested position; the same
                // 18 is added back after the ground clamp, so the tests and the clamp work on a
                // lowered point.
                tmpNewPos.Y -= 18.0f;

                // Cell bounds are inclusive, so a point exactly on a shared border uses the
                // lower-index cell; null cells, left when LoadLevel made fewer than 64, are
                // skipped.
                for (int objGrid = 0; objGrid < PhysicsWorldXBox.physGrid.Length; objGrid++)
                {
                    if (PhysicsWorldXBox.physGrid[objGrid] != null)
                    {
                        if (tmpNewPos.X >= PhysicsWorldXBox.physGrid[objGrid].min.X &&
                            tmpNewPos.X <= PhysicsWorldXBox.physGrid[objGrid].max.X &&
                            tmpNewPos.Z >= PhysicsWorldXBox.physGrid[objGrid].min.Z &&
                            tmpNewPos.Z <= PhysicsWorldXBox.physGrid[objGrid].max.Z)
                        {
                            for (int objI = 0; objI < PhysicsWorldXBox.physGrid[objGrid].props.Count; objI++)
                            {
                                tmpPhyObj = PhysicsWorldXBox.physGrid[objGrid].props[objI];

                                {
                                    numCollisionTest++;

                                    // Only meshes tagged as physics elements of type OOBB take
                                    // part; other meshes and other collision types are ignored
                                    // here.
                                    for (int m = 0; m < tmpPhyObj.GetModel().Meshes.Count; m++)
                                    {
                                        {
                                            tmpMesh = tmpPhyObj.GetModel().Meshes[m];
                                            if (tmpMesh.Tag != null)
                                            {
                                                tmpColObject = tmpMesh.Tag as MeshTag;

                                                if (tmpColObject.renderType == MeshRenderType.Physics)
                                                {
                                                    if (
                                                        tmpColObject.type == CollisionType.OOBB)
                                                    {
                                                        // With XNA's row vectors the prop's inverse is
                                                        // applied first and the element's inverse second,
                                                        // taking the world point into the box space where
                                                        // the element's aabb lives. The rotation matrix
                                                        // combines the element and prop transforms the other
                                                        // way and drops translation before it is handed to
                                                        // the box test.
                                                        tmpMatInvrseElement = tmpPhyObj.inverseTransform * tmpColObject.inverseTransform;
                                                        tmpMatRotateElement = tmpColObject.transform * tmpPhyObj.rotateTransform;
                                                        tmpMatRotateElement.Translation = Vector3.Zero;

                                                        Vector3.Transform(ref tmpNewPos, ref tmpMatInvrseElement, out tmpSphere.Center);
                                                        tmpSphere.Radius = 19.0f;

                                                        // The && order means the prop's Callback runs only
                                                        // after the sphere really touches the box; a false
                                                        // return drops the contact. The player is passed as
                                                        // the callback's second argument.
                                                        if (tmpColObject.aabb.CollisionSphere(ref tmpSphere,
                                                            ref tmpCollision[0],
                                                            ref tmpMatRotateElement) &&
                                                            tmpPhyObj.Callback(tmpPhyObj,tmpPlayer))
                                                        {
                                                            numSliding++;

                                                            // A zero-length normal becomes NaN when normalized,
                                                            // and the check below then skips the contact,
                                                            // although it has already counted toward numSliding.
                                                            tmpCollision[0].normal.Normalize();


                                                            if (!float.IsNaN(tmpCollision[0].normal.X) && !float.IsNaN(tmpCollision[0].normal.Y) && !float.IsNaN(tmpCollision[0].normal.Z))
                                                            {
                                                                float dotUnit = Vector3.Dot(tmpCollision[0].normal, Vector3.UnitY);
                                                                // A normal within about 45.6 degrees of straight up
                                                                // (cosine above 0.7) counts as ground and is
                                                                // replaced by UnitY, so the push from a walkable
                                                                // slope is purely vertical and does not shift the
                                                                // player sideways.
                                                                if (dotUnit > 0.7f)
                                                                {
                                                                    onGround = true;
                                                                    tmpCollision[0].normal = Vector3.UnitY;
                                                                }
                                                                // Only penetration beyond one unit is removed: a
                                                                // depth of 3.5 moves the point 2.5 along the normal,
                                                                // while a depth of 1 or less moves nothing, so a
                                                                // resting player keeps a small overlap with the box.
                                                                if (tmpCollision[0].depth > 1.0f)
                                                                {
                                                                    tmpCollision[0].depth -= 1.0f;

                                                                    tmpNewPos.X += tmpCollision[0].normal.X * tmpCollision[0].depth;
                                                                    tmpNewPos.Y += tmpCollision[0].normal.Y * tmpCollision[0].depth;
                                                                    tmpNewPos.Z += tmpCollision[0].normal.Z * tmpCollision[0].depth;
                                                                }

                                                                if (float.IsNaN(tmpNewPos.X) || float.IsNaN(tmpNewPos.Y) || float.IsNaN(tmpNewPos.Z))
                                                                {
                                                                    throw new System.IO.InvalidDataException("NAN Position");
                                                                }
                                                                
                                                            }

                                                        }

                                                    }

                                                }
                                            }
                                        }
                                        // These two breaks stop the search once
                                        // MaxCollisionContacts contacts have been counted, first
                                        // across the meshes of this prop and then across props.
                                        if (numSliding >= PhysicsWorldXBox.MaxCollisionContacts)
                                        {
                                            break;
                                        }
                                    }

                                    if (numSliding >= PhysicsWorldXBox.MaxCollisionContacts)
                                    {
                                        break;
                                    }


                                }

                                

                                
                            }

                            // After the first cell whose X and Z range holds the point, no other
                            // cell is searched.
                            break;

                        }
                    }
                    
                }

                // provide gravity

                if (!onGround && !tmpPlayer.flyMode)
                    tmpPlayer.m_GravityAccel += 32.0f * (dt * 0.08f);
                else
                    tmpPlayer.m_GravityAccel = 0f;

                if (float.IsNaN(tmpNewPos.X) || float.IsNaN(tmpNewPos.Y) || float.IsNaN(tmpNewPos.Z))
                {
                    throw new System.IO.InvalidDataException("NAN Position");
                }

                // The floor is the terrain height plus 20 for the lowered point, so once the 18 is
                // added back, m_NewPos cannot sit below terrain plus 38 unless the player is in
                // fly mode.
                float minHeight = heightmap.GetHeight(ref tmpNewPos, out tmpNormal) + 20.0f;



                tmpNewPos.Y -= tmpPlayer.m_GravityAccel;



                if (float.IsNaN(tmpNewPos.X) || float.IsNaN(tmpNewPos.Y) || float.IsNaN(tmpNewPos.Z))
                {
                    throw new System.IO.InvalidDataException("NAN Position");
                }

                // Fly mode skips the floor clamp entirely; landing on the terrain also zeroes the
                // fall speed.
                if (!tmpPlayer.flyMode && tmpNewPos.Y < minHeight)
                {
                    tmpPlayer.m_GravityAccel = 0.0f;
                    tmpNewPos.Y = minHeight;
                }

                if (float.IsNaN(tmpNewPos.X) || float.IsNaN(tmpNewPos.Y) || float.IsNaN(tmpNewPos.Z))
                {
                    throw new System.IO.InvalidDataException("NAN Position");
                }

                tmpNewPos.Y += 18.0f;

                tmpPlayer.m_NewPos = tmpNewPos;
                // m_Pos moves halfway toward the corrected m_NewPos each frame: from Y 100 toward
                // 110 it becomes 105, then 107.5 if the target stays put.
                tmpPlayer.m_Pos = Vector3.Lerp(tmpPlayer.m_Pos, tmpPlayer.m_NewPos, 0.5f);
            }


            // do bots

            for (int i = 0; i < botList.Count; i++)
            {
                tmpBot = botList[i];

                // Inactive bots keep their position untouched.
                if (tmpBot.Active)
                {

                    int numSliding = 0;
                    bool onGround = false;

                    // The bot's sphere is centred 16 above Position with radius 16, so its lowest
                    // point is at Position itself; the 16 is removed again before the position is
                    // written back.
                    tmpNewPos = tmpBot.Position;
                    tmpNewPos.Y += 16f;

                    // Same first-cell search as for players.
                    for (int objGrid = 0; objGrid < PhysicsWorldXBox.physGrid.Length; objGrid++)
                    {
                        if (tmpNewPos.X >= PhysicsWorldXBox.physGrid[objGrid].min.X &&
                            tmpNewPos.X <= PhysicsWorldXBox.physGrid[objGrid].max.X &&
                            tmpNewPos.Z >= PhysicsWorldXBox.physGrid[objGrid].min.Z &&
                            tmpNewPos.Z <= PhysicsWorldXBox.physGrid[objGrid].max.Z)
                        {
                            for (int objI = 0; objI < PhysicsWorldXBox.physGrid[objGrid].props.Count; objI++)
                            {
                                tmpPhyObj = PhysicsWorldXBox.physGrid[objGrid].props[objI];
                            
                                {
                                    numCollisionTest++;

                                    for (int m = 0; m < tmpPhyObj.GetModel().Meshes.Count; m++)
                                    {
                                        {
                                            tmpMesh = tmpPhyObj.GetModel().Meshes[m];
                                            if (tmpMesh.Tag != null)
                                            {
                                                tmpColObject = tmpMesh.Tag as MeshTag;

                                                if (tmpColObject.renderType == MeshRenderType.Physics)
                                                {
                                                    if (
                                                        tmpColObject.type == CollisionType.OOBB)
                                                    {
                                                        tmpMatInvrseElement = tmpPhyObj.inverseTransform * tmpColObject.inverseTransform;
                                                        tmpMatRotateElement = tmpColObject.transform * tmpPhyObj.rotateTransform;
                                                        tmpMatRotateElement.Translation = Vector3.Zero;

                                                        Vector3.Transform(ref tmpNewPos, ref tmpMatInvrseElement, out tmpSphere.Center);
                                                        tmpSphere.Radius = 16.0f;

                                                        // The callback gets null as the second argument for
                                                        // bots, and runs only for contacts that the box test
                                                        // confirmed.
                                                        if (tmpColObject.aabb.CollisionSphere(ref tmpSphere,
                                                            ref tmpCollision[0],
                                                            ref tmpMatRotateElement) &&
                                                            tmpPhyObj.Callback(tmpPhyObj, null))
                                                        {
                                                            numSliding++;

                                                            tmpCollision[0].normal.Normalize();


                                                            if (!float.IsNaN(tmpCollision[0].normal.X) && !float.IsNaN(tmpCollision[0].normal.Y) && !float.IsNaN(tmpCollision[0].normal.Z))
                                                            {
                                                                float dotUnit = Vector3.Dot(tmpCollision[0].normal, Vector3.UnitY);
                                                                // Bots need a closer match than players to count as
                                                                // grounded: cosine above 0.8, about 36.9 degrees
                                                                // from straight up.
                                                                if (dotUnit > 0.8f)
                                                                {
                                                                    onGround = true;
                                                                    tmpCollision[0].normal = Vector3.UnitY;
                                                                }

                                                                // Unlike players, bots are pushed out by the full
                                                                // depth, with no one-unit allowance.
                                                                tmpNewPos.X += tmpCollision[0].normal.X * tmpCollision[0].depth;
                                                                tmpNewPos.Y += tmpCollision[0].normal.Y * tmpCollision[0].depth;
                                                                tmpNewPos.Z += tmpCollision[0].normal.Z * tmpCollision[0].depth;
                                                                
                                                            }

                                                        }

                                                    }


                                                    
                                                }
                                            }
                                        }
                                        if (numSliding >= PhysicsWorldXBox.MaxCollisionContacts)
                                        {
                                            break;
                                        }
                                    }

                                    if (numSliding >= PhysicsWorldXBox.MaxCollisionContacts)
                                    {
                                        break;
                                    }


                                }


                            }

                            break;

                        }

                    }


                    // provide gravity

                    if (!onGround)
                    {
                        // Bot fall speed grows by 32 * dt * 0.0075 per airborne frame, 0.0792 with
                        // dt 0.33, and is applied only while airborne; any ground contact resets
                        // it.
                        tmpBot.GravityAccel += 32.0f * (dt * 0.0075f);
                        tmpNewPos.Y -= tmpBot.GravityAccel;
                    }
                    else
                        tmpBot.GravityAccel = 0f;

                    // The floor for the sphere centre is the terrain height plus 16, which after
                    // the 16 is subtracted keeps the bot's Position at or above the terrain.
                    float minHeight = heightmap.GetHeight(ref tmpNewPos, out tmpNormal) + 16.0f;

                    if (tmpNewPos.Y < minHeight)
                    {
                        tmpNewPos.Y = minHeight;
                    }

                    tmpNewPos.Y -= 16.0f;
                    // Bots take the corrected position at once, without the halfway smoothing that
                    // players get.
                    tmpBot.Position = tmpNewPos;

                }
            }
        }


        public static void Draw(player playerRef, int qIndex)
        {
        }





        #endregion

        #region Intern Function(s)
        /// <summary>
        /// Debug-draws the bot hit model in pose m with culling off, so both faces of each part are
        /// visible. Mesh i is placed by bone physicsBones[i], so numParts may not exceed that
        /// table's 16 entries.
        /// </summary>
        public static void DrawPhysicsModel(Matrix[] m)
        {
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_PhysicsObject;


            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
            EngineGame.GetDevice().VertexDeclaration = m_DebugVertexDeclaration;

            // loop over all the passes of the effect
            foreach (EffectPass pass in EngineGame.m_Effect.CurrentTechnique.Passes)
            {
                for (int i = 0; i < physicsModel.numParts; i++)
                {
                    
                    ModelMesh mesh = physicsModel.model.Meshes[i];
                    // The part transform comes first, then the bone's pose; with the table, mesh 0
                    // follows bone 3 and mesh 8 follows bone 8.
                    Matrix meshTransform = ((MeshTag)mesh.Tag).transform * m[physicsBones[i]];

                    // Set the parameters

                    EngineGame.m_EffectParams.matWorld.SetValue(meshTransform);
                    // The camera is the controlling player's first view times that player's
                    // projection, set again for every mesh.
                    EngineGame.m_EffectParams.matViewProj.SetValue(EngineGame.m_Players[(int)EngineGame.controllingPlayer].qBuffer[0].view *
                        EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Projection);
                    // Draw the geometry and textures.

                    mesh.Draw();
                }
            }


            
        }

        /// <summary>
        /// Clears only the player list; bots, the grid and the ragdolls keep their state.
        /// </summary>
        public static void UnloadWorld()
        {
            PhysicsWorldXBox.playerList.Clear();
        }
        
        /// <summary>
        /// Finds the nearest hit among the collision meshes of the first numInList props, then lets
        /// any active, living bot with a closer skinned hit replace it; only when neither stage hit
        /// anything is the terrain tried. Returns true on any hit, with collisionReturn filled in.
        /// </summary>
        public static bool Raycast(ref Vector3 pos, ref Vector3 dir, RaycastCollision collisionReturn, XBoxPropObject[] objList, int numInList, bool heightMapOnly)
        {
            collisionReturn.haveHit = false;
            collisionReturn.hitOnBot = false;
            collisionReturn.hitBoundingShpere = false;
            collisionReturn.hitDstSqr = float.MaxValue;
            // Defaults are reset before any test, so a miss returns haveHit false with hitDstSqr
            // at float.MaxValue.
            collisionReturn.material = MaterialType.Metal;

            for (int oInd = 0; oInd < numInList; oInd++)
            {
                for (int p = 0, pNum = objList[oInd].physicsMesh.Count; p < pNum; p++)
                {
                    hitEntities.Clear();
                    hitLocations.Clear();
                    hitNormals.Clear();
                    hitTimes.Clear();

                    // Each mesh reports hits up to 2900 along the ray; the smallest hit time over
                    // all meshes is kept, and that mesh's material becomes the result's material.
                    objList[oInd].physicsMesh[p].rayCast(pos, dir, 2900.0f, hitEntities, hitLocations, hitNormals, hitTimes);
                    for (int i = 0; i < hitTimes.Count; i++)
                    {
                        // Until the squaring below, hitDstSqr holds a ray time, not a squared
                        // distance.
                        if (hitTimes[i] < collisionReturn.hitDstSqr)
                        {
                            collisionReturn.haveHit = true;
                            collisionReturn.hitDstSqr = hitTimes[i];
                            collisionReturn.hitPosition = hitLocations[i];
                            collisionReturn.hitNormal = hitNormals[i];
                            collisionReturn.material = objList[oInd].physicsMesh[p].materialType;
                        }
                    }
                }
            }

            if (collisionReturn.haveHit)
            {
                // Squares the nearest hit time so it can be compared with the bots' squared world
                // distances; the two agree only when dir has unit length, in which case a hit at
                // time 50 becomes 2500.
                collisionReturn.hitDstSqr = (collisionReturn.hitDstSqr * collisionReturn.hitDstSqr);
            }

            numSkinnedHit = 0;

            // test bots with ragdolls:
            for (int i = 0; i < botList.Count; i++)
            {
                tmpBot = botList[i];

                if (tmpBot.Active &&
                    tmpBot.Health > 0)
                {

                    // Each bot is tested with the same 2900 limit and writes into the shared
                    // scratch slot; its hit wins only if strictly closer, and then every field is
                    // copied over.
                    PhysicsWorldXBox.IntersectRaySkinnedAnimationPose(ref pos, ref dir,2900.0f,
                        tmpBot, ref tmpRaycastHits[1]);
                    if (tmpRaycastHits[1].haveHit &&
                        tmpRaycastHits[1].hitDstSqr < collisionReturn.hitDstSqr)
                    {
                        collisionReturn.haveHit = tmpRaycastHits[1].haveHit;
                        collisionReturn.hitAxis = tmpRaycastHits[1].hitAxis;
                        collisionReturn.hitBone = tmpRaycastHits[1].hitBone;
                        collisionReturn.hitBot = tmpRaycastHits[1].hitBot;
                        collisionReturn.hitBoundingShpere = tmpRaycastHits[1].hitBoundingShpere;
                        collisionReturn.hitDstSqr = tmpRaycastHits[1].hitDstSqr;
                        collisionReturn.hitForce = tmpRaycastHits[1].hitForce;
                        collisionReturn.hitNormal = tmpRaycastHits[1].hitNormal;
                        collisionReturn.hitOnBot = tmpRaycastHits[1].hitOnBot;
                        collisionReturn.hitPosition = tmpRaycastHits[1].hitPosition;
                        collisionReturn.material = tmpRaycastHits[1].material;
                    }
                }
            }

            // Terrain is tested only when no prop or bot was hit, so a nearer terrain hit cannot
            // replace them.
            if (collisionReturn.haveHit)
            {
                return true;
            }

            tmpRayCollision.lineParameter = 32768;
            tmpRay.Position = pos;
            tmpRay.Direction = dir;
            // A terrain hit counts when the intersect result is positive and its line parameter is
            // under 16000, a longer reach than the 2900 used above. Such a hit sets the position,
            // the normal and the terrain material, but leaves hitDstSqr at float.MaxValue.
            if (heightmap.Intersect(ref tmpRay, ref tmpCollision[0]) > 0.0f)
            {
                if (tmpCollision[0].lineParameter < 16000.0f)
                {
                    
                    collisionReturn.haveHit = true;
                    collisionReturn.hitOnBot = false;
                    collisionReturn.material = MaterialType.Terrian;

                    collisionReturn.hitPosition = tmpCollision[0].hitPoint;
                    collisionReturn.hitNormal = tmpCollision[0].normal;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the active, living bot whose Position is nearest to a probe point 20 units along
        /// dir from pos, and returns it only when that squared distance is under 85 squared (7225);
        /// otherwise returns null. The probe offset scales with dir's length, and on equal
        /// distances the earlier bot in the list is kept.
        /// </summary>
        public static Bot MaleeTest(ref Vector3 pos, ref Vector3 dir)
        {
            tmpMaleeBot = null;
            tmpMaleeDisSqr = 100000f;
            tmpMaleePos = pos + (dir * 20.0f);
            for (int i = 0; i < botList.Count; i++)
            {
                tmpBot = botList[i];

                if (tmpBot.Active &&
                    tmpBot.Health > 0)
                {
                    float dis = (tmpMaleePos - tmpBot.Position).LengthSquared();
                    if (dis < tmpMaleeDisSqr)
                    {
                        tmpMaleeDisSqr = dis;
                        tmpMaleeBot = tmpBot;
                    }

                }
            }

            if (tmpMaleeDisSqr < 85f * 85f)
            {
                return tmpMaleeBot;
            }

            return null;
        }
        #endregion

        #region Physics World Functions
        public static void AddBotToWorld(Bot b)
        {
            botList.Add(b);
        }

        public static void AddPlayerToWorld(player p)
        {
            playerList.Add(p);
        }

        /// <summary>
        /// Only delegates; grid membership comes from LoadLevel scanning ObjectList, not from this
        /// call.
        /// </summary>
        public static void AddObjectToWorld(XBoxPropObject e)
        {
           SetModelPhysics(e);
        }

        /// <summary>
        /// Rebuilds a prop's collision data from its model: meshes whose names mark them as
        /// collision elements are hidden from rendering, typed by name and given their bind
        /// transform. Box elements get a local box, and those of non-dynamic towers, health depots
        /// and bunkers are also queued as world triangles; Mesh elements become a triangle group
        /// stored on the prop for Raycast.
        /// </summary>
        public static void SetModelPhysics(XBoxPropObject e)
        {
            // physicsMesh is cleared, so calling again for a prop does not duplicate its groups,
            // but triangleInstanceList is appended to on every call.
            e.physicsMesh.Clear();

            foreach(ModelMesh m in e.GetModel().Meshes)
            {
                // Make sure every modelMesh has a tag so it's possible to render something
                if (m.Tag == null)
                {
                    m.Tag = new MeshTag();
                }
                if (IsPhysicsElement(m))
                {
                    // Transform of this mesh's parent bone in the prop's model, looked up by prop
                    // type; its inverse later takes prop-space points into the element's space in
                    // Update.
                    tmpMatSetModel = XBoxPropObject.propTransforms[e.GetPropType()][m.ParentBone.Index];
                    ((MeshTag)m.Tag).render = false;
                    ((MeshTag)m.Tag).renderType = MeshRenderType.Physics;
                    ((MeshTag)m.Tag).type = GetElementType(m);
                    ((MeshTag)m.Tag).materialType = GetMaterialType(m);
                    ((MeshTag)m.Tag).transform = tmpMatSetModel;
                    ((MeshTag)m.Tag).inverseTransform = Matrix.Invert(tmpMatSetModel);

                    
                    // Counts come from the first mesh part, and GetData fills each array from the
                    // start of the mesh's buffers, so the collision geometry must be the first
                    // part, at the start of the buffers, with 16-bit indices and a vertex layout
                    // matching VertexFormat.
                    int numPrim = m.MeshParts[0].PrimitiveCount;
                    int numVert = m.MeshParts[0].NumVertices;

                    short[] iArray = new short[numPrim * 3];
                    VertexFormat[] vArray = new VertexFormat[numVert];

                    m.IndexBuffer.GetData<short>(iArray);
                    m.VertexBuffer.GetData<VertexFormat>(vArray);


                    if (((MeshTag)m.Tag).type == CollisionType.OOBB)
                    {
                        // construct the aabb for solid objects
                        ((MeshTag)m.Tag).aabb.SetFromMesh(ref vArray, numVert);

                        // Dynamic props never reach the merged static mesh; of the others, only
                        // towers, health depots and bunkers do.
                        if (e.PhysicsType != PhysicsObjectType.Dynamic &&
                            (e.ObjType == WorldObject.ObjectType.Tower ||
                            e.ObjType == WorldObject.ObjectType.HealthDepo ||
                            e.ObjType == WorldObject.ObjectType.Bunker))
                        {
                            // add all collision objects to the level.
                            TriangleInstance inst = new TriangleInstance();
                            inst.numVert = numVert;
                            inst.numPrim = numPrim;

                            inst.indices = new int[numPrim * 3];
                            inst.vertices = new Vector3[numVert];

                            
                            // With row vectors, a vertex goes through the part's bind transform
                            // and then the prop's world transform, so the queued triangles are in
                            // world space and LoadLevel can place them with an identity matrix.
                            Matrix finalObTrans = tmpMatSetModel * e.transform;

                            for (int i = 0; i < numVert; i++)
                            {
                                inst.vertices[i] = Vector3.Transform(vArray[i].pos, finalObTrans);
                            }

                            for (int i = 0; i < (numPrim * 3); i++)
                            {
                                // Indices widen from short to int and stay relative to this
                                // instance's vertices; LoadLevel adds the offset when merging.
                                inst.indices[i] = iArray[i];
                            }

                            triangleInstanceList.Add(inst);
                            
                        }
                         

                    }
                    else if (((MeshTag)m.Tag).type == CollisionType.Mesh)
                    {
                        ((MeshTag)m.Tag).mesh.SetFromMesh(ref vArray, ref iArray,numVert,numPrim);

                        // physics, separate.
                        // build mesh array
                        StaticTriangleGroup.StaticTriangleGroupVertex[] vertices = new StaticTriangleGroup.StaticTriangleGroupVertex[numVert];
                        
                        for (int i = 0; i < numVert; i++)
                        {
                            // Unlike the queued box triangles, these vertices stay in prop space
                            // with only the bind transform applied; the group's worldMatrix then
                            // carries the prop's world transform.
                            vertices[i] = new StaticTriangleGroup.StaticTriangleGroupVertex(Vector3.Transform(vArray[i].pos,tmpMatSetModel), 0.1f, 0.001f);
                        }

                        int[] indices = new int[numPrim * 3];

                        for (int i = 0; i < (numPrim * 3); i++)
                        {
                            indices[i] = iArray[i];
                        }
                        

                        TriangleMesh triMesh = new TriangleMesh(vertices, indices);
                        // The group keeps the element's material, which Raycast reports for hits
                        // on it; here it goes only into the prop's physicsMesh list, not into the
                        // Space.
                        TriangleGroup tmpTri = new TriangleGroup(triMesh,((MeshTag)m.Tag).materialType);
                        tmpTri.worldMatrix = e.transform;
                        tmpTri.allowedPenetration = 0.01f;
                        e.physicsMesh.Add(tmpTri);
                    }


                }

            }

        }

        #endregion

        #region Skinned Model Functions
        // physics model functions:
        public static void AddPhysicsModel(string name)
        {
            // Loads the bot hit model from the ai models folder, named after the given name with a
            // _phys suffix. It then stores the model's absolute bone transforms and makes every
            // part draw with the engine effect, so DrawPhysicsModel can choose the technique,
            // before the per-part tags are built.
            physicsModel.model = EngineGame.m_Content.Load<Model>("models\\ai\\" + name + "_phys");


            physicsModelTrans = new Matrix[physicsModel.model.Bones.Count];
            physicsModel.model.CopyAbsoluteBoneTransformsTo(physicsModelTrans);

            // setup minimal shader effect
            foreach(ModelMesh m in physicsModel.model.Meshes)
            {
                foreach (ModelMeshPart part in m.MeshParts)
                {
                    part.Effect = EngineGame.m_Effect;
                }
            }

            // create the array
            SetBotPhysics(physicsModel);
        }

        /// <summary>
        /// Replaces every mesh's Tag with a new box tag: material Clothe, type OOBB, a transform of
        /// scale 2 followed by the mesh's absolute bone transform, and a box built from the mesh's
        /// own vertices. ragdollParts is only allocated here, with one empty slot per mesh.
        /// </summary>
        public static void SetBotPhysics(PhysicsModel physModel)
        {
            physModel.numParts = physModel.model.Meshes.Count;

            // create ragdoll bones
            physModel.ragdollParts = new RogdollParts[physModel.numParts];

            Matrix[] modelTransform = new Matrix[physModel.model.Bones.Count];
            physModel.model.CopyAbsoluteBoneTransformsTo(modelTransform);

            int i = 0;

            foreach (ModelMesh mesh in physModel.model.Meshes)
            {
                // build mesh list.
                MeshTag tag = new MeshTag();

                tag.name = mesh.Name;
                tag.materialType = MaterialType.Clothe;
                tag.type = CollisionType.OOBB;
                tag.transform = tmpPhysModScale * modelTransform[mesh.ParentBone.Index];
                // The inverse of the same product, so the stored pair stays consistent: mapping a
                // point by transform and then by inverseTransform returns it unchanged.
                tag.inverseTransform = Matrix.Invert(tmpPhysModScale * modelTransform[mesh.ParentBone.Index]);

                // As for props, only the first mesh part's counts are used and the buffers are
                // read from their start, here with the skinned vertex layout.
                int numPrim = mesh.MeshParts[0].PrimitiveCount;
                int numVert = mesh.MeshParts[0].NumVertices;

                short[] iArray = new short[numPrim * 3];
                VertexSkinnedFormat[] vArray = new VertexSkinnedFormat[numVert];

                mesh.IndexBuffer.GetData<short>(iArray);
                mesh.VertexBuffer.GetData<VertexSkinnedFormat>(vArray);

                // The box is built in the mesh's unscaled local space and the factor of 2 lives
                // only in transform, so a vertex at local (1, 0, 0) ends up where the bone maps
                // (2, 0, 0).
                tag.aabb.SetFromMesh(ref vArray, numVert);
                i++;
                mesh.Tag = tag;
            }
        }

        /// <summary>
        /// Transforms the ray into each body part's local space and returns the first part hit
        /// within maxDis in mesh order, not the nearest. hitDstSqr is the squared world distance
        /// to that hit.
        /// </summary>
        public static bool IntersectRaySkinnedAnimationPose(ref Vector3 origin, ref Vector3 direction,float maxDis, Bot b, ref RaycastCollision hit)
        {
            
            hit.haveHit = false;
            hit.hitOnBot = false;
            hit.hitBoundingShpere = false;
            hit.hitDstSqr = float.MaxValue;


            // Uses the bot's first animation pose and makes tmpSkinnedPose refer to that array.
            tmpSkinnedPose = b.animPose[0];

            for (int i = 0; i < physicsModel.model.Meshes.Count; i++)
            {
                tmpIntersectMesh = physicsModel.model.Meshes[i];

                // mesh-to-skeleton  x skeleton-to-world 
                Matrix.Multiply(ref ((MeshTag)tmpIntersectMesh.Tag).transform,
                    ref tmpSkinnedPose[physicsBones[i]], out tmpWorld);
                // Inverting the part's world matrix lets the box stay in local space: the origin
                // takes the full inverse, while the direction below drops translation, so only
                // rotation and scale act on it.
                Matrix.Invert(ref tmpWorld, out tmpWorldInverse);
                Vector3.Transform(ref origin, ref tmpWorldInverse, out tmpRayCast.Position);

                tmpWorldInverse.Translation = Vector3.Zero;
                // The local direction is not renormalized, and the scale of 2 in the part
                // transform shortens it, so the box's ray parameter is not a world distance; the
                // range check therefore maps the hit point back to world space.
                Vector3.Transform(ref direction, ref tmpWorldInverse, out tmpRayCast.Direction);

                // The mesh's bounding sphere is also in local space, so it is tested against the
                // local ray as a cheap reject before the box test.
                if (tmpIntersectMesh.BoundingSphere.Intersects(tmpRayCast) != null)
                {
                    if (((MeshTag)tmpIntersectMesh.Tag).aabb.CollisionRay(ref tmpRayCast, ref tmpCol) &&
                        (Vector3.Transform(tmpCol.hitPoint, tmpWorld) - origin).LengthSquared() <= maxDis * maxDis)
                    {

                        hit.haveHit = true;
                        hit.hitOnBot = true;
                        Vector3.Transform(ref tmpCol.hitPoint, ref tmpWorld,out hit.hitPosition);
                        hit.hitDstSqr = (hit.hitPosition - origin).LengthSquared();
                        // The axis is always UnitX and the force 0 here; hitBone is the table's
                        // bone for this mesh, cast to PhysicsBoneMap.
                        hit.hitAxis = Vector3.UnitX;
                        hit.hitBone = (PhysicsBoneMap)physicsBones[i];
                        hit.hitForce = 0f;
                        hit.hitBot = b;

                        return true;
                    }
                }
            }

            if (hit.haveHit)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Gives the next pool ragdoll to bot b, seeded from pose m. If that slot still has an
        /// owner, the owner is released first: its RagdollIndex becomes -1, it takes its final pose
        /// and the ragdoll goes inactive. With six slots, the seventh call takes slot 0 back from
        /// the first bot.
        /// </summary>
        public static void SetPhysicsModelTransforms(ref Matrix[] m, Bot b)
        {
            if (ragdoll[curRagdoll].owner != null)
            {
                ragdoll[curRagdoll].owner.RagdollIndex = -1;
                ragdoll[curRagdoll].owner.SetFinalPose(0);
                ragdoll[curRagdoll].GoInActive();
            }

            b.RagdollIndex = curRagdoll;
            ragdoll[curRagdoll].owner = b;
            // life restarts at 0, so UpdateSkinnedModel gives the new owner the full time before
            // release.
            ragdoll[curRagdoll].life = 0;
            ragdoll[curRagdoll].SetBonePose(ref m, b);

            curRagdoll++;

            if (curRagdoll >= PhysicsWorldXBox.numRagdolls)
            {
                curRagdoll = 0;
            }
        }

        /// <summary>
        /// Returns true while ragdoll ragdollIndex has an owner and is still driving pose m, adding
        /// eTime to its life on each call. Once life exceeds 6, the owner is released and given its
        /// final pose for qIndex, and that call returns false, as do calls on unowned slots.
        /// ragdollIndex must be 0 to numRagdolls - 1, so the -1 a released bot carries is not a
        /// valid argument. With eTime 0.033, life first exceeds 6 after 182 calls, so the 183rd
        /// call releases it.
        /// </summary>
        public static bool UpdateSkinnedModel(float eTime, int qIndex, ref Matrix[] m, int ragdollIndex)
        {
            
            if (ragdoll[ragdollIndex] != null && ragdoll[ragdollIndex].owner != null)
            {


                if (ragdoll[ragdollIndex].life > 6f)
                {
                    ragdoll[ragdollIndex].owner.RagdollIndex = -1;
                    ragdoll[ragdollIndex].owner.SetFinalPose(qIndex);
                    ragdoll[ragdollIndex].GoInActive();
                    ragdoll[ragdollIndex].owner = null;
                }
                else
                {
                    ragdoll[ragdollIndex].life += eTime;
                    ragdoll[ragdollIndex].Update(ref m);

                    return true;
                }
            }

            return false;
        }
    }
}
