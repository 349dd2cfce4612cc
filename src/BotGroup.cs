/*
 * Runs a fixed pool of bot enemies that are reused instead of created and destroyed. Add fills the
 * pool and gives each bot a random skin, Spawn revives an inactive or long-dead member at a spawn
 * object, and Update moves every live bot each frame. Update measures the bot's distance to the
 * player, applies attack damage or growls, and steers the bot by waypoint, separation and
 * alignment. Draw then renders the pool's skinned meshes for the shadow and main passes, using the
 * distances from Update to choose the detail level. Scratch values, textures, the contact list and
 * the wave-attack cue are static, so every BotGroup shares them. Initialize must run before
 * Update, because the sound methods use the cue it creates.
 */
using System;
using System.Collections;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;

using SkinnedModel;


namespace Engine
{
    public class BotGroup
    {
        /// <summary>
        /// Update clears this list and then adds every live bot within 80 units of its target.
        /// Because the list is static, it holds only the contacts of the group updated last.
        /// </summary>
        public static ArrayList BotContactList = new ArrayList();

        /// <summary>
        /// Created when the class is first used, so the graphics device has to exist by then. Draw
        /// reuses it for every shadow draw.
        /// </summary>
        static VertexDeclaration tmpVertexDeclShadow = new VertexDeclaration(EngineGame.GetDevice(), VertexSkinnedShadow.VertexElements);

        /// <summary>
        /// Setting this pushes the target to every member already in the group. Bots added later
        /// keep their own target until the property is assigned again.
        /// </summary>
        public Vector3 GroupTargetPosition
        {
            get { return groupTargetPos; }
            set
            {
                groupTargetPos = value;
                foreach (IBotGroup bot in iBotGroupList)
                {
                    bot.TargetPosition = groupTargetPos;
                }
            }
        }
        private Vector3 groupTargetPos = Vector3.Zero;

        public const int ROUT_BUFFER_SIZE = 64;
        public const int MAXBOT_IN_GROUP = 20;
        /// <summary>
        /// Both radii are stored squared (40² = 1600, 220² = 48400), so they compare directly with
        /// LengthSquared results and no square root is needed.
        /// </summary>
        public const float FLOCKING_RADIUS = 40.0f * 40.0f;
        public const float WAYPOINT_RADIUS = 220.0f * 220.0f;

        /// <summary>
        /// Static, so the first Add on any group loads both skins, and every later group reuses
        /// them.
        /// </summary>
        private static bool IsInitialized = false;
        private int groupMaxSize;
        private ArrayList iBotGroupList;

        /// <summary>
        /// A global growl cooldown shared by all groups. A bot growls only when this timer and its
        /// own groawlTimer have both run out, which keeps bots from growling all at once.
        /// </summary>
        static float growlTimer = 2.0f;

        private static Texture2D botTex1;
        private static Texture2D botTex2;


        /// <summary>
        /// Because of the `as` cast, a non-Bot entry comes back as null, and an index past the end
        /// throws.
        /// </summary>
        public Bot GetBot(int index)
        {
            return (iBotGroupList[index] as Bot);
        }
        /// <summary>
        /// Every member must be a Bot, since the direct casts below would throw otherwise. Each bot
        /// gets one of the two skins with even odds, because Next(0, 100) &lt; 50 is true for 50 of
        /// the 100 values.
        /// </summary>
        public void Add(IBotGroup bg)
        {
            if (!IsInitialized)
            {
                IsInitialized = true;
                botTex1 = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\mutants\\mt_cowboyred");
                botTex2 = EngineGame.m_LevelAsset.Load<Texture2D>("textures\\mutants\\mt_cowboy");
            }

            if (EngineGame.randNum.Next(0, 100) < 50)
            {
                ((Bot)bg).diffuseTexture = botTex1;
            }
            else
            {
                ((Bot)bg).diffuseTexture = botTex2;
            }

            iBotGroupList.Add(bg);
        }
        /// <summary>
        /// One shared cue and volume for the wave-attack loop. waveAttackVolume stays within 0 to 1
        /// and is multiplied by the in-game music volume before it reaches the category.
        /// </summary>
        static Cue waveAttackSound = null;
        static AudioCategory waveAttackCategory;
        static float waveAttackTimer = 0.0f;
        public static float waveAttackVolume = 0.0f;

        public BotGroup()
        {
            iBotGroupList = new ArrayList();
        }
        /// <summary>
        /// The cue is started and then paused at once, so PlayAttackSound can resume it later
        /// instead of starting it again. The category begins at whatever waveAttackVolume currently
        /// holds.
        /// </summary>
        public void Initialize()
        {
            waveAttackCategory = EngineGame.m_SoundEngine.GetCategory("WaveAttack");
            waveAttackCategory.SetVolume(waveAttackVolume);
            waveAttackSound = EngineGame.m_SoundBank.GetCue("waveattack1");
            waveAttackSound.Play();
            waveAttackSound.Pause();
        }

        /// <summary>
        /// Resumes only if the cue is paused and the controlling player still has health, and
        /// resets the fade timer at that point. The volume then rises by 0.5 per second, so from
        /// silence it reaches 1 in two seconds; at 60 fps each frame adds about 0.0083.
        /// </summary>
        public static void PlayAttackSound(float eTime)
        {
            if (waveAttackSound.IsPaused &&
                EngineGame.m_Players[(int)EngineGame.controllingPlayer].health > 0.0f)
            {
                waveAttackTimer = 0.0f;
                waveAttackSound.Resume();
            }
            waveAttackVolume += (eTime * 0.5f);
            if (waveAttackVolume < 1.0f)
            {
                waveAttackCategory.SetVolume(waveAttackVolume * EngineGame.inGameMusicVolume);
            }
            else
            {
                waveAttackVolume = 1.0f;
            }
        }


        /// <summary>
        /// Pauses straight away rather than fading, and zeroes the volume and timer, so the next
        /// PlayAttackSound ramps up from silence.
        /// </summary>
        public static void StopAttackSound()
        {
            if (!waveAttackSound.IsPaused)
            {
                waveAttackTimer = 0.0f;
                waveAttackVolume = 0.0f;
                waveAttackSound.Pause();
            }
        }
        /// <summary>
        /// The timer builds up over successive fade calls while the cue plays, and the volume
        /// starts to drop only after 4 seconds. It then falls by 0.08 per second, so a full-volume
        /// cue needs 12.5 more seconds to reach 0, at which point it is paused.
        /// </summary>
        public static void FadeAttackSound(float eTime)
        {
            if (!waveAttackSound.IsPaused)
            {
                waveAttackTimer += eTime;
                if (waveAttackTimer > 4.0f)
                {
                    waveAttackVolume -= (eTime * 0.08f);
                    if (waveAttackVolume <= 0.0f)
                    {
                        waveAttackVolume = 0.0f;
                        waveAttackSound.Pause();
                    }
                    else
                    {
                        waveAttackCategory.SetVolume(waveAttackVolume * EngineGame.inGameMusicVolume);
                    }
                }
            }
        }
        /// <summary>
        /// Kills, deactivates and hides every member, so the next Spawn calls pick them up through
        /// the inactive branch.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < iBotGroupList.Count; i++)
            {
                curBot = (iBotGroupList[i] as Bot);
                curBot.Health = 0;
                curBot.Active = false;
                curBot.render = false;
            }
        }
        /// <summary>
        /// Static scratch objects used by Update, Draw and Spawn in place of locals. Since they are
        /// static, all groups share them.
        /// </summary>
        static Bot curBot = null;
        static Bot otherBot = null;
        static Bot tmpBot = null;
        static Bot tmpBotDraw = null;
        static Bot tmpCurBot = null;
        static Bot tmpSave = null;
        static EffectPass tmpPass;
        static ModelMesh tmpMesh;
        static SkinningData tmpSkin;
        static Matrix[] tmpMat = new Matrix[17];
        static Matrix[] tmpOutSkin = new Matrix[17];
        static Vector3 tmpCohre = Vector3.Zero;
        static Vector3 tmpAvoid = Vector3.Zero;
        static Vector3 tmpAlign = Vector3.Zero;
        static Vector3 tmpSeper = Vector3.Zero;
        static Vector3 tmpDestn = Vector3.Zero;
        static Vector3 tmpVecTo = Vector3.Zero;
        static Vector3 tmpPostn = Vector3.Zero;
        static Vector3 tmpDircn = Vector3.Zero;
        static Vector3 tmpPlrPos = Vector3.Zero;


        /// <summary>
        /// Members are processed in list order. Each live bot first gets its distance to the
        /// player, then its own Update, and, if it survives that, attack or growl handling followed
        /// by flocking and steering. disSqr stored here is what Draw later uses to choose between
        /// the full mesh and the LOD mesh.
        /// </summary>
        public void Update(GameTime gameTime, player playerRef, int qIndex)
        {
            float len = 0.0f;

            float dotProd = 0.0f;

            // The whole elapsed time in seconds, so frames of a second or more keep their seconds.
            float eTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Decremented once for each group updated per frame, so with several groups the shared
            // cooldown runs out faster.
            growlTimer -= eTime;

            BotContactList.Clear();
            int numBots = 0;
            int attackingBots = 0;

            for (int i = 0; i < iBotGroupList.Count; i++)
            {


                curBot = (iBotGroupList[i] as Bot);
                if (curBot.Active)
                {

                    // The distance is measured from the root bone translation of the bot's first
                    // pose, not from Position.
                    tmpPostn = curBot.animPose[0][0].Translation;
                    tmpPlrPos = EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Pos;
                    curBot.vecToPlayer.X = tmpPlrPos.X - tmpPostn.X;
                    curBot.vecToPlayer.Y = tmpPlrPos.Y - tmpPostn.Y;
                    curBot.vecToPlayer.Z = tmpPlrPos.Z - tmpPostn.Z;
                    curBot.disSqr = curBot.vecToPlayer.LengthSquared();


                    // The bot's own Update can bring its health to zero. Only bots still alive
                    // after it are counted and steered.
                    curBot.Update(gameTime, playerRef, qIndex);
                    if (curBot.Health > 0)
                    {
                        numBots++;
                        curBot.groawlTimer -= eTime;
                        int count = 0;

                        tmpAvoid.X = 0.0f; tmpAvoid.Y = 0.0f; tmpAvoid.Z = 0.0f;
                        tmpAlign.X = 0.0f; tmpAlign.Y = 0.0f; tmpAlign.Z = 0.0f;
                        tmpSeper.X = 0.0f; tmpSeper.Y = 0.0f; tmpSeper.Z = 0.0f;


                        tmpPostn = curBot.Position;
                        tmpDircn = curBot.Direction;

                        tmpAvoid.X = curBot.WaypointPosition.X - tmpPostn.X;
                        tmpAvoid.Y = curBot.WaypointPosition.Y - tmpPostn.Y;
                        tmpAvoid.Z = curBot.WaypointPosition.Z - tmpPostn.Z;
                        len = tmpAvoid.LengthSquared();

                        // This target offset is the vector that the 80-unit contact test below
                        // measures.
                        tmpAvoid.X = curBot.TargetPosition.X - tmpPostn.X;
                        tmpAvoid.Y = curBot.TargetPosition.Y - tmpPostn.Y;
                        tmpAvoid.Z = curBot.TargetPosition.Z - tmpPostn.Z;
                        len = tmpAvoid.LengthSquared();

                        // Counts bots within 600 units of the player (squared, 360000). More than
                        // four of them start the wave-attack sound after the loop.
                        if (curBot.disSqr < 600.0f * 600.0f)
                        {
                            attackingBots++;
                        }

                        {
                            // Steering always heads for the current waypoint, while the contact
                            // test uses the target.
                            tmpDestn = curBot.WaypointPosition;
                        }


                        len = tmpAvoid.LengthSquared();

                        // Within 80 units of the target the bot stops and attacks. Damage and an
                        // attack sound follow only when PlayAnimation returns true, but the bot
                        // joins BotContactList either way.
                        if (len < 80.0f * 80.0f)
                        {
                            curBot.Speed = 0.0f;
                            if (curBot.PlayAnimation(Bot.botModels[curBot.BotType].animAttack, false))
                            {
                                // Uses the player's buffered position at qIndex, not the
                                // controlling player's m_Pos used above.
                                float botDis = (playerRef.qBuffer[qIndex].pos - curBot.Position).LengthSquared();
                                if (botDis < 80.0f * 80.0f)
                                {
                                    // disVal runs from 1 at zero distance down to 0.75 at the
                                    // 80-unit edge. For example, at wave 16 and distance 0 the
                                    // damage is (int)(1 × (8 + 1)) = 9; at wave 0 on the edge it
                                    // is (int)(0.75 × 8) = 6. The health meter rises by a quarter
                                    // of disVal and stops at 1.
                                    float disVal = 1.0f - (botDis * 0.25f) / (80.0f * 80.0f);
                                    playerRef.health -= (int)((disVal * (8.0f + (WaveMachanic.CurrentWave / 16.0f))));
                                    playerRef.healthMeter += disVal * 0.25f;
                                    if (playerRef.healthMeter > 1.0f)
                                    {
                                        playerRef.healthMeter = 1.0f;
                                    }
                                }
                                // Each of the four attack sounds covers 20 of the 100 values, so
                                // rolls from 80 to 99 play nothing.
                                int randA = EngineGame.randNum.Next(0, 100);
                                if (randA < 20)
                                {
                                    curBot.attackA.Play();
                                }
                                else if (randA < 40)
                                {
                                    curBot.attackB.Play();
                                }
                                else if (randA < 60)
                                {
                                    curBot.attackC.Play();
                                }
                                else if (randA < 80)
                                {
                                    curBot.attackD.Play();
                                }
                            }

                            BotContactList.Add(curBot);
                        }
                        else
                        {
                            // Out of contact range the bot returns to the base speed that Spawn
                            // gave it.
                            curBot.Speed = curBot.baseSpeed;
                            if (growlTimer < 0.0f && curBot.groawlTimer < 0.0f)
                            {
                                // The shared cooldown is reset to 1–2 s. The bot's own value set
                                // here is replaced below by 2–4 s.
                                growlTimer = curBot.groawlTimer = (float)EngineGame.randNum.NextDouble() * 1.0f + 1.0f;
                                int randA = EngineGame.randNum.Next(0, 100);
                                // Each growl covers 8 of the 100 values, so 68% of the chances to
                                // growl stay silent.
                                if (randA < 8)
                                {
                                    curBot.growlA.Play();
                                }
                                else if (randA < 16)
                                {
                                    curBot.growlB.Play();
                                }
                                else if (randA < 24)
                                {
                                    curBot.growlC.Play();
                                }
                                else if (randA < 32)
                                {
                                    curBot.growlD.Play();
                                }
                                curBot.groawlTimer = (float)EngineGame.randNum.NextDouble() * 2.0f + 2.0f;
                            }
                        }



                        // Separation and alignment: each other live, active bot within 40 units
                        // and in front on the XZ plane pushes this bot's position away, scaled by
                        // 1 − d²/r². For a neighbour 20 units ahead, d² = 400 gives 0.75, so the
                        // bot moves 15 units back. tmpPostn shifts inside the loop, so later
                        // neighbours are measured from the already-moved position.
                        for (int j = 0; j < iBotGroupList.Count; j++)
                        {
                            otherBot = (iBotGroupList[j] as Bot);
                            if (otherBot != curBot && otherBot.Active && otherBot.Health > 0)
                            {
                                tmpVecTo.X = otherBot.Position.X - tmpPostn.X;
                                tmpVecTo.Y = otherBot.Position.Y - tmpPostn.Y;
                                tmpVecTo.Z = otherBot.Position.Z - tmpPostn.Z;
                                len = tmpVecTo.LengthSquared();
                                dotProd = curBot.Direction.X * tmpVecTo.X + curBot.Direction.Z * tmpVecTo.Z;
                                if (len < FLOCKING_RADIUS && dotProd > 0.0f)
                                {
                                    count++;

                                    len = 1.0f - (len / FLOCKING_RADIUS);
                                    tmpPostn.X -= tmpVecTo.X * len;
                                    tmpPostn.Z -= tmpVecTo.Z * len;

                                    tmpAlign += otherBot.Direction;
                                }
                            }
                        }


                        // The separated position is applied before the heading is computed, so the
                        // new direction points from where the bot now stands.
                        curBot.Position = tmpPostn;


                        // The desired heading is flat: Y is zeroed, so waypoint height never tilts
                        // the direction.
                        tmpAvoid.X = tmpDestn.X - tmpPostn.X;
                        tmpAvoid.Z = tmpDestn.Z - tmpPostn.Z;
                        tmpAvoid.Y = 0.0f;


                        // When there are neighbours, their average direction is added to the
                        // waypoint heading, pulling the bot toward the flock's course.
                        if (count > 0)
                        {
                            tmpAlign = tmpAlign / count;
                            tmpAvoid += tmpAlign;
                        }

                        tmpAvoid.Normalize();
                        // Turns part of the way toward the desired heading each frame. At 16 ms
                        // the factor is 0.12, and it reaches 1 at about 133 ms.
                        tmpAvoid = math.Vec3Lerp(curBot.Direction, tmpAvoid, gameTime.ElapsedGameTime.Milliseconds * 0.0075f);
                        tmpAvoid.Normalize();

                        curBot.Direction = tmpAvoid;
                    }
                }
            }
            // The choice is made once per frame after the loop. A dead player silences the wave
            // sound at once, more than four nearby bots ramp it up, and otherwise it fades.
            if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].health <= 0.0f)
            {
                StopAttackSound();
            }
            else if (attackingBots > 4)
            {
                PlayAttackSound(eTime);
            }
            else
            {
                FadeAttackSound(eTime);
            }
            // Reports this group's live count to the current level. The last group updated sets
            // the value.
            GameplayScreen.currentLevel.currentBotCount = numBots;
        }

        /// <summary>
        /// Each member is drawn with the mesh of its own type; index 0 supplies the mesh bound
        /// first, so the group must not be empty.
        /// </summary>
        public void Draw(int qIndex, RenderPass pass)
        {
            // Bots draw nothing in the decal pass.
            if (pass == RenderPass.Decal)
            {
                return;
            }
            if (pass == RenderPass.Shadow || pass == RenderPass.Shadow2)
            {
                // Only RenderPass.Shadow draws bot shadows; Shadow2 returns without drawing.
                if (pass == RenderPass.Shadow2)
                {
                    return;
                }

                tmpBotDraw = (Bot)iBotGroupList[0];
                // Every shadow uses the low-detail mesh, drawn with the shared skinned shadow
                // declaration and clockwise culling.
                tmpMesh = Bot.botModels[tmpBotDraw.BotType].modelLOD.Meshes[0];

                
                EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
                EngineGame.GetDevice().Indices = tmpMesh.IndexBuffer;

                EngineGame.GetDevice().VertexDeclaration = tmpVertexDeclShadow;
                EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.VertexBuffer, 0, tmpMesh.MeshParts[0].VertexStride);
                EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_SkinnedShadow;
                
                // The effect is begun before its pass and ended after it, the reverse order being
                // used at the end.
                EngineGame.MaterialEffect.Begin();

                if (pass == RenderPass.Shadow)
                {
                    tmpPass = EngineGame.MaterialParams.T_SkinnedShadow.Passes[0];
                }
                else
                {
                    tmpPass = EngineGame.MaterialParams.T_SkinnedShadow.Passes[1];
                }
                tmpPass.Begin();

                for (int i = 0; i < iBotGroupList.Count; i++)
                {
                    tmpBotDraw = (iBotGroupList[i] as Bot);
                    if (tmpBotDraw.render)
                    {
                        GameplayScreen.botHits++;
                        tmpMesh = Bot.botModels[tmpBotDraw.BotType].modelLOD.Meshes[0];
                        EngineGame.GetDevice().Indices = tmpMesh.IndexBuffer;
                        EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.VertexBuffer, 0, tmpMesh.MeshParts[0].VertexStride);
                        // The bones change inside an active pass, so CommitChanges has to push
                        // them before each draw call.
                        EngineGame.MaterialParams.matBones.SetValue(tmpBotDraw.animPose[qIndex]);
                        EngineGame.MaterialEffect.CommitChanges();
                        EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, tmpMesh.MeshParts[0].BaseVertex, 0, tmpMesh.MeshParts[0].NumVertices, tmpMesh.MeshParts[0].StartIndex, tmpMesh.MeshParts[0].PrimitiveCount);
                    }
                }

                tmpPass.End();
                EngineGame.MaterialEffect.End();
                return;
            }
            else
            {
                tmpBotDraw = (Bot)iBotGroupList[0];

                EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_Skinned;
                EngineGame.MaterialEffect.Begin();
                // The main pass makes two sweeps over the pool. Sweep 0 draws the full mesh for
                // bots within 300 units (disSqr ≤ 90000), and sweep 1 draws the LOD mesh for those
                // farther away. A bot at 250 units (62500) is drawn only in sweep 0.
                for (int q = 0; q < 2; q++)
                {
                    if (q == 0)
                    {
                        tmpMesh = Bot.botModels[tmpBotDraw.BotType].model.Meshes[0];
                    }
                    else
                    {
                        tmpMesh = Bot.botModels[tmpBotDraw.BotType].modelLOD.Meshes[0];
                    }
                    // Culling is counter-clockwise here, the opposite of the shadow setting.
                    EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
                    EngineGame.GetDevice().Indices = tmpMesh.IndexBuffer;
                    EngineGame.GetDevice().VertexDeclaration = tmpMesh.MeshParts[0].VertexDeclaration;
                    EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.VertexBuffer, 0, tmpMesh.MeshParts[0].VertexStride);

                    // Each pass of the technique walks the whole pool, and the sweep's distance
                    // test selects which bots it draws.
                    for (int j = 0; j < EngineGame.MaterialParams.T_Skinned.Passes.Count; j++)
                    {
                        tmpPass = EngineGame.MaterialParams.T_Skinned.Passes[j];
                        tmpPass.Begin();


                        for (int i = 0; i < iBotGroupList.Count; i++)
                        {
                            tmpBotDraw = (iBotGroupList[i] as Bot);

                            if (tmpBotDraw.render)
                            {
                                if ((q == 0 && tmpBotDraw.disSqr <= (300.0f * 300.0f)) ||
                                    (q == 1 && tmpBotDraw.disSqr > (300.0f * 300.0f)))
                                {
                                    GameplayScreen.botHits++;
                                    tmpMesh = q == 0 ? Bot.botModels[tmpBotDraw.BotType].model.Meshes[0] : Bot.botModels[tmpBotDraw.BotType].modelLOD.Meshes[0];
                                    EngineGame.GetDevice().Indices = tmpMesh.IndexBuffer;
                                    EngineGame.GetDevice().VertexDeclaration = tmpMesh.MeshParts[0].VertexDeclaration;
                                    EngineGame.GetDevice().Vertices[0].SetSource(tmpMesh.VertexBuffer, 0, tmpMesh.MeshParts[0].VertexStride);

                                    EngineGame.MaterialParams.matBones.SetValue(tmpBotDraw.animPose[qIndex]);
                                    // The skin is set per bot, because Add can give bots in the
                                    // same group different textures.
                                    EngineGame.MaterialParams.skinnedDiffuse.SetValue(tmpBotDraw.diffuseTexture);

                                    EngineGame.MaterialEffect.CommitChanges();
                                    
                                    EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, tmpMesh.MeshParts[0].BaseVertex, 0, tmpMesh.MeshParts[0].NumVertices, tmpMesh.MeshParts[0].StartIndex, tmpMesh.MeshParts[0].PrimitiveCount);
                                }
                            }
                        }


                        tmpPass.End();
                    }
                }
                EngineGame.MaterialEffect.End();
            }
        }


        /// <summary>
        /// Returns true after reviving one member. The first inactive member is preferred;
        /// otherwise the dead member with the largest TimeDead is reused. It returns false when no
        /// member qualifies, and dead bots whose TimeDead is still 0 never qualify because the
        /// comparison is strict.
        /// </summary>
        public bool Spawn(WorldObject e)
        {
            tmpSave = null;
            float time = 0.0f;
            for (int i = 0; i < iBotGroupList.Count; i++)
            {
                tmpCurBot = (iBotGroupList[i] as Bot);

                if (!tmpCurBot.Active)
                {
                    tmpCurBot.Active = true;
                    tmpCurBot.TimeDead = 0.0f;
                    tmpCurBot.Health = 100;
                    tmpCurBot.SetSpawnDrawTimer = 0.0f;
                    tmpCurBot.WayPointTimer = 0.0f;
                    tmpCurBot.GravityAccel = 0.0f;

                    tmpCurBot.SpawnPoint = 0;

                    tmpCurBot.Position = e.translation;
                    tmpCurBot.WaypointPosition = e.translation;

                    // A roll below MAXBOT_IN_GROUP (20 of the 100 values) makes a fast bot. At
                    // wave 5 with overWaveCount 0 the base speed is 285, otherwise 195.
                    if (EngineGame.randNum.Next(0, 100) < MAXBOT_IN_GROUP)
                    {
                        tmpCurBot.baseSpeed = 280 + WaveMachanic.CurrentWave + YuchaWastelandLevel.overWaveCount;
                    }
                    else
                    {
                        tmpCurBot.baseSpeed = 190 + WaveMachanic.CurrentWave + YuchaWastelandLevel.overWaveCount;
                    }
                    // Cowboy and Jumper spawns give type 0, and Tank and Flyer spawns give type 1.
                    // Any other spawn type keeps the bot's previous type.
                    if (e.Type == WorldObject.ObjectType.SpawnCowboy)
                    {
                        tmpCurBot.BotType = 0;
                    }
                    else if (e.Type == WorldObject.ObjectType.SpawnTank)
                    {
                        tmpCurBot.BotType = 1;
                    }
                    else if (e.Type == WorldObject.ObjectType.SpawnJumper)
                    {
                        tmpCurBot.BotType = 0;
                    }
                    else if (e.Type == WorldObject.ObjectType.SpawnFlyer)
                    {
                        tmpCurBot.BotType = 1;
                    }
                    return true;
                }
                else
                {
                    if (tmpCurBot.Health <= 0 && tmpCurBot.TimeDead > time)
                    {
                        time = tmpCurBot.TimeDead;
                        tmpSave = tmpCurBot;
                    }
                }
            }
            // A recycled dead bot keeps the baseSpeed it already had, because only the inactive
            // branch sets speed.
            if (tmpSave != null)
            {
                tmpSave.Active = true;
                tmpSave.Health = 100;
                tmpSave.TimeDead = 0.0f;
                tmpSave.WayPointTimer = 0.0f;
                tmpSave.SetSpawnDrawTimer = 0.0f;
                tmpSave.GravityAccel = 0.0f;

                tmpSave.SpawnPoint = 0;

                tmpSave.Position = e.translation;
                tmpSave.WaypointPosition = e.translation;
                if (e.Type == WorldObject.ObjectType.SpawnCowboy)
                {
                    tmpSave.BotType = 0;
                }
                else if (e.Type == WorldObject.ObjectType.SpawnTank)
                {
                    tmpSave.BotType = 1;
                }
                else if (e.Type == WorldObject.ObjectType.SpawnJumper)
                {
                    tmpSave.BotType = 0;
                }
                else if (e.Type == WorldObject.ObjectType.SpawnFlyer)
                {
                    tmpSave.BotType = 1;
                }
                return true;
            }


            return false;
        }
    }
}
