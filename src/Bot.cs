/*
 * Runs one enemy bot. Model assets are loaded once and shared by all bots, while each bot has its
 * own animation players, audio cues and two pose buffers indexed by qIndex. Initialize must run
 * before Update or Draw, because it creates the players and pose buffers they read. Each Update
 * either moves, steers, animates and frustum-culls a living bot, or, once health is zero, copies
 * the ragdoll skeleton from the physics world into the pose. AddHit only lowers health and raises
 * setBotRagdoll on a lethal hit; the next Update makes the switch to physics.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class Bot : IBotGroup
    {
        /// <summary>
        /// Assets that every bot of one model type shares, filled once by the first Initialize and
        /// indexed by botType.
        /// </summary>
        public struct BotModelTypes
        {
            public Model model;
            public Model modelLOD;
            public Matrix[] modelTransform;
            public Texture2D modelDiffTex;
            public Texture2D modelNormTex;
            public Vector3 offset;
            public Anim animIdle;
            public Anim animWalk;
            public Anim animRun;
            public Anim animAttack;
        };

        public const int PT_ASTAR = 0;
        public const int PT_FLOCKING = 1;
        /// <summary>
        /// Sizes every per-type array; with one type, botType must stay 0.
        /// </summary>
        private const int MaxModelTypes = 1;

        /// <summary>
        /// Static, so only the first Initialize of any bot loads assets, and later bots reuse them.
        /// </summary>
        private static bool modelsInitialized = false;
        public static BotModelTypes[] botModels = new BotModelTypes[MaxModelTypes];
        public static OptimizedModel[] optBotModels = new OptimizedModel[MaxModelTypes];

        /// <summary>
        /// Parallel to modelOffset: entry i names the asset files for type i, and each path is
        /// built from it plus a suffix.
        /// </summary>
        private static string[] modelNames = new string[MaxModelTypes] {
            "mt_cowboy"
        };

        /// <summary>
        /// Added to the bot's position when placing the model, lifting it 40 units on Y.
        /// </summary>
        private static Vector3[] modelOffset = new Vector3[MaxModelTypes] {
            new Vector3(0.0f, 40.0f, 0.0f)
        };

        /// <summary>
        /// One animation player per model type for each bot; only the entry at botType is driven.
        /// </summary>
        public Animation[] modelAnim = new Animation[MaxModelTypes];

        private bool active;
        private float timeDead;
        private int spawnPointIndex;
        private int ragdollIndex;
        /// <summary>
        /// Grows by frame time while the bot is alive; SpawnDrawWait is true until it reaches 0.25
        /// seconds.
        /// </summary>
        private float SpawnDrawTimer;
        /// <summary>
        /// Set when the ragdoll starts, so the next dead Update skips reading the physics skeleton
        /// once and then clears the flag.
        /// </summary>
        private bool RagdollFrameWait = false;
        private int health;
        private int numHits;
        private float speed;
        private float waypointTimer;
        private float gravityAccel;
        private Vector3 pos;
        private Vector3 dir;
        private Vector3 targetPos;
        private Vector3 waypointPos;
        public Texture2D diffuseTexture;

        private int botType = 0;

        public static VertexDeclaration vertexDecl;

        /// <summary>
        /// This and the other static tmp fields are scratch shared by every bot, so two bots'
        /// Update or Draw must not run at the same time.
        /// </summary>
        private static Vector3 tmpPos = Vector3.Zero;
        /// <summary>
        /// Sized for 17 bones, like the pose buffers; the loops over InverseBindPose assume the
        /// skeleton has no more.
        /// </summary>
        private static Matrix[] tmpMat = new Matrix[17];
        public float disSqr = 0.0f;
        private static Matrix[] tmpOutSkin = new Matrix[17];
        private static Matrix tmpMatUpdate = Matrix.Identity;
        /// <summary>
        /// Only PT_FLOCKING makes Update pick waypoints; Update itself never changes Direction.
        /// </summary>
        private int pathingType = PT_ASTAR;
        private bool pauseAnimation = false;
        private static EffectPass tmpPass = null;
        private static ModelMesh tmpMesh = null;
        private static SkinnedModel.SkinningData tmpSkin = null;
        private static SkinnedModel.SkinningData tmpSkinDraw = null;
        private static Vector3 tmpVecToDest = Vector3.Zero;
        private SpringMeshObject ragDoll;

        public float groawlTimer = 2.0f;
        public bool render = false;
        public BoundingSphere boundingSphere;
        public bool setBotRagdoll = false;

        public float baseSpeed = 0.0f;
        private Vector3 routeDestination = Vector3.Zero;
        private Vector3 freezePosition = Vector3.Zero;
        public Vector3 vecToPlayer = Vector3.Zero;
        public Vector3 hitVector = Vector3.Zero;
        public Vector3 impalseVector = Vector3.Zero;

        public PhysicsBoneMap hitBone;

        //Added audio cues
        public AudioCue attackA, attackB, attackC, attackD,
            growlA, growlB, growlC, growlD;
        /// <summary>
        /// Every cue created in Initialize plays from this one emitter, which Update moves with the
        /// bot.
        /// </summary>
        private BotAudioEmitter soundEmitter = new BotAudioEmitter();

        public bool Active
        { get { return active; } set { active = value; } }
        public float TimeDead
        { get { return timeDead; } set { timeDead = value; } }
        public int SpawnPoint
        { get { return spawnPointIndex; } set { spawnPointIndex = value; } }
        public int RagdollIndex
        { get { return ragdollIndex; } set { ragdollIndex = value; } }
        public bool SpawnDrawWait
        { get { return (SpawnDrawTimer < 0.25f); } }
        public float SetSpawnDrawTimer
        { set { SpawnDrawTimer = value; } }

        public int Health
        { get { return health; } set { health = value; } }
        public float Speed
        { get { return speed; } set { speed = value; } }
        public float WayPointTimer
        { get { return waypointTimer; } set { waypointTimer = value; } }
        public float GravityAccel
        { get { return gravityAccel; } set { gravityAccel = value; } }

        public Vector3 Position
        { get { return pos; } set { pos = value; } }
        public Vector3 Direction
        { get { return dir; } set { dir = value; } }

        public Vector3 TargetPosition
        { get { return targetPos; } set { targetPos = value; } }
        public Vector3 WaypointPosition
        { get { return waypointPos; } set { waypointPos = value; } }

        public int BotType
        { get { return botType; } set { botType = value; } }

        /// <summary>
        /// Loads shared assets on the first call, then builds this bot's animation players, pose
        /// buffers, physics registration and audio cues. Speed must already be set, because this
        /// triples it, e.g. 100 becomes 300; calling it twice multiplies by nine.
        /// </summary>
        public void Initialize(string modelName, string texName, int pType)
        {
            health = 100;
            pauseAnimation = false;

            pathingType = pType;

            if (!modelsInitialized)
            {
                // Created once with the skinned vertex layout and kept for all bots.
                vertexDecl = new VertexDeclaration(EngineGame.GetDevice(), VertexSkinnedLight.VertexElements);

                for (int i = 0; i < MaxModelTypes; i++)
                {
                    botModels[i].model = EngineGame.m_LevelAsset.Load<Model>("models\\ai\\" + modelNames[i]);
                    botModels[i].modelLOD = EngineGame.m_LevelAsset.Load<Model>("models\\ai\\" + modelNames[i] + "_lod");
                    botModels[i].modelDiffTex = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\mutants\\" + modelNames[i]);
                    botModels[i].modelNormTex = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\mutants\\" + modelNames[i] + "_norm");
                    // Absolute bone transforms are read once here into an array sized to the
                    // model's bone count.
                    botModels[i].modelTransform = new Matrix[botModels[i].model.Bones.Count];
                    botModels[i].model.CopyAbsoluteBoneTransformsTo(botModels[i].modelTransform);
                    // Points every mesh part at the shared engine effect, so all bots draw with
                    // one effect.
                    foreach (ModelMesh m in botModels[i].model.Meshes)
                        foreach (ModelMeshPart mp in m.MeshParts)
                            mp.Effect = EngineGame.m_Effect;

                    botModels[i].offset = modelOffset[i];

                    Animation botAnimationSet = new Animation();

                    botModels[i].animIdle = botAnimationSet.GetAnimation(modelNames[i] + "_idle");
                    botModels[i].animWalk = botAnimationSet.GetAnimation(modelNames[i] + "_walk");
                    botModels[i].animRun = botAnimationSet.GetAnimation(modelNames[i] + "_run");
                    botModels[i].animAttack = botAnimationSet.GetAnimation(modelNames[i] + "_attack");

                    // Binds the skinned material textures; with several types, the last loaded
                    // type's textures would stay bound.
                    EngineGame.MaterialParams.skinnedDiffuse.SetValue(botModels[i].modelDiffTex);
                    EngineGame.MaterialParams.skinnedNormal.SetValue(botModels[i].modelNormTex);
                }

                modelsInitialized = true;
            }

            // Each bot gets its own players so bots animate independently; all start on the run
            // clip.
            for (int i = 0; i < MaxModelTypes; i++)
            {
                modelAnim[i] = new Animation();
                modelAnim[i].Initialize(botModels[i].model);
                modelAnim[i].PlayAnimation(botModels[i].animRun, false);
            }

            // Two pose buffers, one per qIndex, of 17 matrices each; SetFinalPose copies between
            // them.
            animPose[0] = new Matrix[17];
            animPose[1] = new Matrix[17];

            PhysicsWorldXBox.AddPhysicsModel("mt_cowboy");
            PhysicsWorldXBox.AddBotToWorld(this);

            Speed *= 3.0f;

            GravityAccel = 0.0f;
            WayPointTimer = 0.0f;

            // Built from the first type's model, whatever botType is.
            ragDoll = new SpringMeshObject();
            ragDoll.Initialize(botModels[0].model);

            boundingSphere = new BoundingSphere();

            attackA = new AudioCue("mutant_attacka", soundEmitter, true);
            attackB = new AudioCue("mutant_attackb", soundEmitter, true);
            attackC = new AudioCue("growl_a", soundEmitter, true);
            attackD = new AudioCue("growl_b", soundEmitter, true);

            growlA = new AudioCue("mutant_walka", soundEmitter, true);
            growlB = new AudioCue("mutant_walkb", soundEmitter, true);
            growlC = new AudioCue("idle_a", soundEmitter, true);
            growlD = new AudioCue("idle_b", soundEmitter, true);
        }

        /// <summary>
        /// Advances one bot for qIndex, which is 0 or 1 and picks the pose buffer. A living bot
        /// moves, may steer, is animated into animPose[qIndex] and culled; a dead bot takes its
        /// pose from the physics ragdoll. A pending lethal hit becomes a ragdoll after that branch,
        /// so the killing frame still animates once.
        /// </summary>
        public void Update(GameTime gameTime, player playerRef, int qIndex)
        {
            // The whole frame time in seconds, so frames of a second or longer keep their seconds.
            float eTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (health > 0)
            {
                // A NaN coordinate would spread into movement and culling, so the bot is killed at
                // once, hidden and reported to the level.
                if (float.IsNaN(pos.X) || float.IsNaN(pos.Y) || float.IsNaN(pos.Z))
                {
                    health = 0;
                    active = false;
                    render = false;
                    GameplayScreen.currentLevel.KillBot();

                    return;
                }

                SpawnDrawTimer += eTime;

                WayPointTimer += eTime;

                float sLerpSpeed = 0.5f;

                // Target one full step along Direction; the lerps below move only half of it.
                // Example: Speed 300 and 0.016 s give a 4.8-unit step, so the bot moves 2.4 units.
                tmpPos = Position + Direction * (Speed * eTime);

                pos.X = MathHelper.Lerp(pos.X, tmpPos.X, sLerpSpeed);
                pos.Y = MathHelper.Lerp(pos.Y, tmpPos.Y, sLerpSpeed);
                pos.Z = MathHelper.Lerp(pos.Z, tmpPos.Z, sLerpSpeed);

                if (pathingType == PT_FLOCKING)
                    UpdateFlocking();

                // Facing matrix: Direction as forward, world Y as up, and right from their cross
                // product. Direction is used as given, not normalized.
                tmpMatUpdate = Matrix.Identity;
                tmpMatUpdate.Forward = Direction;
                tmpMatUpdate.Right = Vector3.Cross(tmpMatUpdate.Forward, Vector3.UnitY);
                tmpMatUpdate.Up = Vector3.UnitY;
                // The type offset lifts the model, so the animated pose sits above Position.
                tmpMatUpdate.Translation = Position + botModels[botType].offset;
                modelAnim[botType].Update(gameTime, ref tmpMatUpdate, qIndex);
                animPose[qIndex] = modelAnim[botType].GetTransforms(qIndex);

                render = SpawnDrawWait;
                boundingSphere.Center = Position;
                boundingSphere.Radius = 75.0f;
                // render is decided by whether a 75-unit sphere at Position meets the frustum of
                // playerRef.qBuffer[qIndex].
                playerRef.qBuffer[qIndex].frustum.Intersects(ref boundingSphere, out render);

                // The emitter sits at Position scaled by 20, with the facing matrix as its
                // orientation.
                soundEmitter.Translation = Position * 20.0f;
                soundEmitter.Transform = tmpMatUpdate;
            }
            else
            {
                // A dead bot with a ragdoll slot reads the physics skeleton into tmpMat. The pose
                // stays unchanged when the call returns false or during the wait frame.
                if (ragdollIndex >= 0 && !RagdollFrameWait)
                    if (PhysicsWorldXBox.UpdateSkinnedModel(eTime, qIndex, ref tmpMat, ragdollIndex))
                    {
                        tmpSkin = botModels[botType].model.Tag as SkinnedModel.SkinningData;

                        // Each bone's skinning matrix is its inverse bind pose times that bone's
                        // physics world transform.
                        for (int i = 0; i < tmpSkin.InverseBindPose.Count; i++)
                            animPose[qIndex][i] = tmpSkin.InverseBindPose[i] * tmpMat[i];
                    }

                RagdollFrameWait = false;

                // A dead bot is culled around the root bone of its pose, because Position no
                // longer follows the body.
                boundingSphere.Center = animPose[qIndex][0].Translation;
                boundingSphere.Radius = 75.0f;
                playerRef.qBuffer[qIndex].frustum.Intersects(ref boundingSphere, out render);

                TimeDead += eTime;
            }

            // Runs once per lethal hit. Health is forced to 0, the current animated world
            // transforms seed the physics ragdoll, and the level is told of the kill. The wait
            // flag skips reading physics on the next frame.
            if (setBotRagdoll)
            {
                setBotRagdoll = false;
                RagdollFrameWait = true;
                health = 0;
                tmpMat = modelAnim[botType].GetWorldTransform(0);
                PhysicsWorldXBox.SetPhysicsModelTransforms(ref tmpMat, this);
                GameplayScreen.currentLevel.KillBot();
            }

        }

        /// <summary>
        /// Copies the pose for qIndex into the other buffer, so both buffers hold the same 17
        /// matrices.
        /// </summary>
        public void SetFinalPose(int qIndex)
        {
            if (qIndex == 0)
            {
                for (int i = 0; i < 17; i++)
                    animPose[1][i] = animPose[0][i];
            }
            else
            {
                for (int i = 0; i < 17; i++)
                    animPose[0][i] = animPose[1][i];
            }
        }

        /// <summary>
        /// Draws in every pass except Shadow. It sets bone matrices and the type's textures, then
        /// for each effect pass issues one indexed draw per mesh.
        /// </summary>
        public void Draw(int qIndex, RenderPass pass)
        {
            if (pass == RenderPass.Shadow) return;

            EngineGame.EffectParametersStruct ep = EngineGame.m_EffectParams;

            // Paused bots draw from the physics skeleton; the others, dead ones too, draw the pose
            // Update made, from their own ragdoll once dead.
            if (health > 0 && pauseAnimation)
            {
                // Fills tmpMat from the physics model for this qIndex.
                PhysicsWorld.UpdatePhysicsModel(0.3f, qIndex, ref tmpMat);

                tmpSkinDraw = botModels[botType].model.Tag as SkinnedModel.SkinningData;

                for (int i = 0; i < tmpSkinDraw.InverseBindPose.Count; i++)
                    tmpOutSkin[i] = tmpSkinDraw.InverseBindPose[i] * tmpMat[i];

                ep.matBones.SetValue(tmpOutSkin);
            }
            else
                ep.matBones.SetValue(animPose[qIndex]);

            ep.Texture1.SetValue(botModels[botType].modelDiffTex);
            ep.Texture2.SetValue(botModels[botType].modelNormTex);

            for (int i = 0; i < ep.T_Skinned.Passes.Count; ++i)
            {
                tmpPass = ep.T_Skinned.Passes[i];

                tmpPass.Begin();

                for (int j = 0; j < botModels[botType].model.Meshes.Count; j++)
                {
                    tmpMesh = botModels[botType].model.Meshes[j];

                    EngineGame.GetDevice().Indices = tmpMesh.IndexBuffer;
                    // Each mesh draws only MeshParts[0], so each mesh is expected to hold a single
                    // part.
                    EngineGame.GetDevice().VertexDeclaration = tmpMesh.MeshParts[0].VertexDeclaration;

                    EngineGame.GetDevice().Vertices[0].SetSource(
                        tmpMesh.VertexBuffer, 0,
                        tmpMesh.MeshParts[0].VertexStride);

                    EngineGame.GetDevice().DrawIndexedPrimitives(
                    PrimitiveType.TriangleList,
                    tmpMesh.MeshParts[0].BaseVertex, 0, tmpMesh.MeshParts[0].NumVertices,
                    tmpMesh.MeshParts[0].StartIndex, tmpMesh.MeshParts[0].PrimitiveCount);
                }
                tmpPass.End();
            }
        }

        /// <summary>
        /// Scales damage to 80% and truncates it, then takes a share by bone with integer division:
        /// a quarter for torso bones, all of it for the neck, a fifth for any other bone. Example:
        /// 50 damage becomes 40, costing 10 on the spine, 40 on the neck and 8 elsewhere. A lethal
        /// hit only records the bone and flags the ragdoll for the next Update.
        /// </summary>
        public void AddHit(ref Vector3 axis, float force, PhysicsBoneMap bone, int damage)
        {
            numHits++;

            float damageFac = damage;
            damageFac *= 0.8f;
            damage = (int)damageFac;

            switch (bone)
            {
                case PhysicsBoneMap.cog:
                case PhysicsBoneMap.spine_a:
                case PhysicsBoneMap.spine_b:
                    health -= damage / 4;
                    break;

                case PhysicsBoneMap.neck:
                    health -= damage;
                    break;

                default:
                    health -= damage / 5;
                    break;
            }


            if(health <= 0)
            {
                setBotRagdoll = true;
                hitBone = bone;
                return;
            }

            // On a non-lethal neck or upper-spine hit, axis and force are replaced, and because
            // axis is passed by ref the caller sees the new value. The hit bone is then pushed
            // along -X.
            if (bone == PhysicsBoneMap.neck || bone == PhysicsBoneMap.spine_b)
            {
                force = 5.0f;
                axis.X = -1;
                axis.Y = 0;
                axis.Z = 0;

                modelAnim[botType].AddForce(ref axis, force, 0.5f, (int)bone);

                return;
            }

            // A left-arm hit pushes bone 8 up and bone 9 down along Y.
            if (bone == PhysicsBoneMap.arm_left || bone == PhysicsBoneMap.elbow_left || bone == PhysicsBoneMap.hand_left)
            {
                force = 5.0f;
                axis.X = 0;
                axis.Y = 1;
                axis.Z = 0;

                modelAnim[botType].AddForce(ref axis, force, 0.5f, 8);

                axis.Y = -1.0f;
                axis.Z = 0.0f;

                modelAnim[botType].AddForce(ref axis, force, 0.5f, 9);

                return;
            }

            // A right-arm hit mirrors that, pushing bone 8 down and bone 12 up. Other bones, such
            // as cog and spine_a, take damage but get no push.
            if (bone == PhysicsBoneMap.arm_right || bone == PhysicsBoneMap.elbow_right || bone == PhysicsBoneMap.hand_right)
            {
                force = 5.0f;
                axis.X = 0;
                axis.Y = -1;
                axis.Z = 0;

                modelAnim[botType].AddForce(ref axis, force, 0.5f, 8);

                axis.Y = 1.0f;
                axis.Z = 0.0f;

                modelAnim[botType].AddForce(ref axis, force, 0.5f, 12);

                return;
            }
        }

        /// <summary>
        /// Forwards to the player for the current type and returns its result.
        /// </summary>
        public bool PlayAnimation(Anim animClip, bool force)
        {
            return modelAnim[botType].PlayAnimation(animClip, force);
        }

        /// <summary>
        /// Changes only WaypointPosition; Position and Direction are not touched here, and the
        /// squared distance avoids a square root.
        /// </summary>
        private void UpdateFlocking()
        {
            tmpVecToDest.X = WaypointPosition.X - Position.X;
            tmpVecToDest.Y = WaypointPosition.Y - Position.Y;
            tmpVecToDest.Z = WaypointPosition.Z - Position.Z;

            float dis = tmpVecToDest.LengthSquared();

            // WAYPOINT_RADIUS is 220 squared: pick a new waypoint within 220 units, or after 6
            // seconds if the bot seems stuck.
            if (dis < BotGroup.WAYPOINT_RADIUS || WayPointTimer > 6.0f)
            {
                WayPointTimer = 0.0f;

                WaypointPathing.GetNextWaypoint(this);
            }
        }

        private void UpdateAStar(float eTime, SpawnPointStruct[] spawnPoints)
        {
            int routeCount = spawnPoints[spawnPointIndex].routeBufferCount;
            for (int i = 0; i < routeCount; i++)
            {
                Vector3 route = spawnPoints[spawnPointIndex].routeBuffer[i];
            }
        }
        /// <summary>
        /// Pose buffers per qIndex, allocated in Initialize; Update may replace an entry with the
        /// array the animation player returns.
        /// </summary>
        public Matrix[][] animPose = new Matrix[2][];
    }
}
