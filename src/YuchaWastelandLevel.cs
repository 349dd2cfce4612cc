/*
 * Runs a wave-based level. LoadLevel creates the bots, turns the level content into prop objects,
 * sorts those props into a 4x4 grid of boxes, builds the spawn and waypoint objects and starts the
 * wave and unlock systems. On the first Update after a load, the player is placed at the spawn
 * marker and the waves restart. Later frames tick waves, props, world objects and bots.
 * UpdatePlayer culls props against the view frustum and two light frustums into per-player lists,
 * and Draw renders those lists pass by pass. EndWave shows a message and arms a timer, and when it
 * runs out Update starts the next wave.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;
using System.Collections.Generic;
using System.Threading;
#endregion

namespace Engine
{  
     public class YuchaWastelandLevel : LevelObject
     {
        const int numTriggers = 1;

        /// <summary>
        /// Holds the last pass Draw saw, across all players, so that BeginRenderPass runs only when
        /// the pass changes.
        /// </summary>
        private static RenderPass currentRenderPass = RenderPass.Undefined;
        private static int gridDimX = 4;
        private static int gridDimZ = 4;
        /// <summary>
        /// Sixteen cells, filled column by column in LoadLevel, so a cell's index is column * 4 +
        /// row.
        /// </summary>
        private static ObjectGridCls[] objectGrid = new ObjectGridCls[gridDimX * gridDimZ];      
        /// <summary>
        /// Scratch output for the frustum tests in UpdatePlayer.
        /// </summary>
        private static bool frustumResult = false;

        private static float tmpSqrDis0 = 0.0f;
        private static float tmpSqrDis1 = 0.0f;

        private static Vector3 tmpPlayerPos = Vector3.Zero;
        private static Vector3 tmpLightPos = Vector3.Zero;
        
        private static XBoxPropObject swapObj = new XBoxPropObject();
        

        ModelProp cliff00;
        ModelProp triggers00;
        Foilage tmpFoilage;

        private static XBoxPropObject curPropObj = null;
        /// <summary>
        /// Scratch output of the frustum containment test in SpawnBot.
        /// </summary>
        private static ContainmentType containTypeSpawn = ContainmentType.Contains;


        /// <summary>
        /// Used as the on-screen duration of the wave-complete message.
        /// </summary>
        private static float endWaveTextTimer = -1.0f;
        /// <summary>
        /// A negative value means idle. EndWave sets it to 4, and Update counts it down and starts
        /// the next wave once it drops below zero.
        /// </summary>
        private static float endWaveUnlockTimer = -1.0f;
        /// <summary>
        /// Counts the waves ended after all waves are done, and drops back to zero otherwise.
        /// </summary>
        public static int overWaveCount = 0;

        public override void LoadLevel()
        {
            // LOADED_READY means already loaded, so only play is reset; Update sets it once loading
            // finishes and FPS setup is done.
            if (LeveLoaded == LOADED_READY)
            {                
                // With this flag set, the next Update puts the player back at the spawn marker and
                // restarts the waves.
                input.gotoFPSMode = true;

                mutantGroup.Reset();
                return;
            }

            base.LoadLevel();

            IsEditorMode = false;
            mutantGroup = new BotGroup();            
            mutantGroup.Initialize();

            // All MAXBOT_IN_GROUP bots are created here up front, inactive.
            for (int i = 0; i < BotGroup.MAXBOT_IN_GROUP; i++)
            {
                Bot mutant = new Bot();
                mutant.Active = false;
                mutant.Speed = 45.0f;
                mutant.Position = Vector3.Zero; 
                mutant.Direction = Vector3.UnitZ;
                // Vector3 is a struct, so this stores the player's position at load time, not a
                // live link to it.
                mutant.TargetPosition = EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Pos;
                mutant.Initialize("mutant01", "mutants\\mutant00", Bot.PT_FLOCKING);
                mutantGroup.Add(mutant);
            }

            // This is a starting placement only. The first Update after loading moves the player
            // to the spawn marker.
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_NewPos = new Vector3(19291.0f, 3000.0f, 16944.0f);
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Pos = EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_NewPos;


            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Dir = new Vector3(1.0f, -1.0f, 0.0f);
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Dir.Normalize();
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].flyMode = false;

            // The active and group lists are emptied before the new level's group list loads from
            // "level\\" plus the level name.
            WorldObject.ActiveWorldObjectList.Clear();
            WorldObject.WorldObjectGroupList.Clear();
            List<WorldObject.GroupList> tmpGroup = EngineGame.m_Content.Load<List<WorldObject.GroupList>>("level\\" + GameplayScreen.LevelName);

            PhysicsWorld.ClearPhysicsWorld();
           
            tmpFoilage = new Foilage();
            tmpFoilage.Loadfoilage();

            WorldObject.ClearAllWorldObjects();

            int newObjIndex = 0;
            for (int i = 0; i < tmpGroup.Count; i++)
            {
                for (int j = 0; j < tmpGroup[i].objs.Count; j++)
                {
                    WorldObject tmpObj = tmpGroup[i].objs[j];
                    
                    // Grass, bushes, waypoints and spawn markers do not become props. Spawn
                    // markers and waypoints are built by the loop after the grid.
                    if (
                    (tmpObj.Type != WorldObject.ObjectType.GrassPatch)
                    && (tmpObj.Type != WorldObject.ObjectType.Bush)
                    && (tmpObj.Type != WorldObject.ObjectType.Waypoint)

                    && (tmpObj.Type != WorldObject.ObjectType.SpawnCowboy)
                    && (tmpObj.Type != WorldObject.ObjectType.SpawnFlyer)
                    && (tmpObj.Type != WorldObject.ObjectType.SpawnJumper)
                    && (tmpObj.Type != WorldObject.ObjectType.SpawnPlayer)
                    && (tmpObj.Type != WorldObject.ObjectType.SpawnTank)

                    )
                    {
                        // The flag is set before CreatObject so it is already in place when the
                        // prop is built.
                        if (tmpObj.Type == WorldObject.ObjectType.Table)
                        {
                            tmpObj.displayShow = true;
                        }
                        XBoxPropObject newProp = new XBoxPropObject();
                        newProp.CreatObject(tmpObj);
                        // ObjectList must have room for every kept object, because nothing here
                        // checks the index.
                        XBoxPropObject.ObjectList[newObjIndex++] = newProp;
                    }
                }
            }

            // The loops below, and those in UpdatePlayer and Update, read only the slots below
            // this count.
            XBoxPropObject.numObjectsList = newObjIndex;

            // Because max starts at 0 and min at 100000, maxPt never drops below zero and minPt
            // never rises above 100000 on any axis.
            Vector3 minPt = new Vector3(100000.0f, 100000.0f, 100000.0f);
            Vector3 maxPt = new Vector3(0.0f, 0.0f, 0.0f);

            XBoxPropObject prop = null;
            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                prop = XBoxPropObject.ObjectList[i];

                // Props without a model are left out of the bounds and the grid.
                if (prop.GetModel() == null)
                {
                    continue;
                }

                // Only object types from Barrel to PhysicsProp count for the bounds and the grid.
                if ((prop.ObjType < WorldObject.ObjectType.Barrel) || (prop.ObjType > WorldObject.ObjectType.PhysicsProp))
                    continue;

                if (minPt.X > prop.transform.Translation.X)
                {
                    minPt.X = prop.transform.Translation.X;
                }

                if (minPt.Y > prop.transform.Translation.Y)
                {
                    minPt.Y = prop.transform.Translation.Y;
                }

                if (minPt.Z > prop.transform.Translation.Z)
                {
                    minPt.Z = prop.transform.Translation.Z;
                }

                if (maxPt.X < prop.transform.Translation.X)
                {
                    maxPt.X = prop.transform.Translation.X;
                }

                if (maxPt.Y < prop.transform.Translation.Y)
                {
                    maxPt.Y = prop.transform.Translation.Y;
                }

                if (maxPt.Z < prop.transform.Translation.Z)
                {
                    maxPt.Z = prop.transform.Translation.Z;
                }
            }

            // Adds a margin of 1000 units on every side.
            minPt -= new Vector3(1000.0f, 1000.0f, 1000.0f);
            maxPt += new Vector3(1000.0f, 1000.0f, 1000.0f);

            Vector3 objectSize = maxPt - minPt;

            // The padded extent is split into four steps per axis. For props with X from 2000 to
            // 10000, the padded range is 1000 to 11000, the step is 2500, and the columns start at
            // 1001, 3501, 6001 and 8501.
            float objectStepSizeX = objectSize.X / gridDimX;
            float objectStepSizeZ = objectSize.Z / gridDimZ;
            BoundingSphere propSphere;
            int tmpObjIndex = 0;
            for (float x = minPt.X + 1; x < maxPt.X; x += objectStepSizeX)
            {
                for (float z = minPt.Z + 1; z < maxPt.Z; z += objectStepSizeZ)
                {
                    objectGrid[tmpObjIndex] = new ObjectGridCls();

                    // The +1 in the loop start and the -1 here cancel, so each cell begins exactly
                    // at its step boundary. The height runs from -100 to 1000 regardless of the
                    // props.
                    objectGrid[tmpObjIndex].bBox.Min.X = x - 1.0f;
                    objectGrid[tmpObjIndex].bBox.Min.Y = -100.0f;
                    objectGrid[tmpObjIndex].bBox.Min.Z = z - 1.0f;

                    objectGrid[tmpObjIndex].bBox.Max.X = x + objectStepSizeX;
                    objectGrid[tmpObjIndex].bBox.Max.Y = 1000.0f;
                    objectGrid[tmpObjIndex].bBox.Max.Z = z + objectStepSizeZ;

                    bool inCell = false; 
                    
                    for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
                    {
                        prop = XBoxPropObject.ObjectList[i];

                        if (prop.GetModel() == null)
                        {
                            continue;
                        }

                        if ((prop.ObjType < WorldObject.ObjectType.Barrel) || (prop.ObjType > WorldObject.ObjectType.PhysicsProp))
                            continue;

                        // Each prop counts as a sphere of radius 100 around its translation, so a
                        // prop near a border is added to every cell that sphere touches.
                        propSphere.Radius = 100.0f;
                        propSphere.Center = prop.transform.Translation;
                        objectGrid[tmpObjIndex].bBox.Intersects(ref propSphere, out inCell);
                        
                        if (inCell)
                        {
                            objectGrid[tmpObjIndex].props.Add(prop);
                        }
                    }
                    tmpObjIndex++;
                }
            }
            // Create the spawn markers, the player start and the waypoints
            foreach (WorldObject.GroupList group in tmpGroup)
            {
                foreach (WorldObject o in group.objs)
                {
                    // Objects typed from SpawnCowboy up to, but not including, NumEditorObjects
                    // build themselves here.
                    if ((o.Type >= WorldObject.ObjectType.SpawnCowboy) && (o.Type < WorldObject.ObjectType.NumEditorObjects))
                    {
                        o.CreatObject(o);
                    }
                }
            }

            // Blocks the calling thread for one second here, and again after the physics load.
            Thread.Sleep(1000);

            // Runs after the loop above has created the waypoint objects.
            WaypointPathing.SetWaypointList(false);
            WaveMachanic.Initialize();
            UnloackMachanic.Initialize(LevelObject.startWaveName);

            input.gotoFPSMode = true;
            PhysicsWorldXBox.LoadLevel();

            Thread.Sleep(1000);

            // LOADED lets Update and UpdatePlayer run; READY and LOADING make them return at once.
            LeveLoaded = LOADED;
        }

        public override void UpdatePlayer(GameTime gameTime, player playerRef, int qIndex)
        {
            if ((LeveLoaded == READY) || (LeveLoaded == LOADING))
            {
                return;
            }

             // Culling uses the player's position from the buffer slot qIndex.
             tmpPlayerPos = playerRef.qBuffer[qIndex].pos;
             int numViews = 0;
             int numShadows = 0;
             int numShadows2 = 0;

            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                curPropObj = XBoxPropObject.ObjectList[i];

                // The squared distance to the player is stored on every prop, whether or not it is
                // visible.
                curPropObj.disSqr = (curPropObj.transform.Translation - tmpPlayerPos).LengthSquared();

                // Each prop is tested against all three frustums independently, so one prop can
                // appear in all three lists. Each list must have room for numObjectsList entries.
                playerRef.qBuffer[qIndex].frustum.Intersects(ref curPropObj.boundingSphere, out frustumResult);
                if (frustumResult)
                {
                    playerRef.qBuffer[qIndex].ViewFrustumList[numViews] = curPropObj;
                    numViews++;
                }

                playerRef.qBuffer[qIndex].lightFrustum.Intersects(ref curPropObj.boundingSphere, out frustumResult);
                if (frustumResult)
                {
                    playerRef.qBuffer[qIndex].LightFrustumList[numShadows] = curPropObj;
                    numShadows++;
                }

                playerRef.qBuffer[qIndex].lightFrustum2.Intersects(ref curPropObj.boundingSphere, out frustumResult);
                if (frustumResult)
                {
                    playerRef.qBuffer[qIndex].LightFrustumList2[numShadows2] = curPropObj;
                    numShadows2++;
                }
            }            
            // The lists are refilled from index 0 on each call. Draw reads only up to these
            // counts, so older entries past them are never drawn.
            playerRef.qBuffer[qIndex].numViewList = numViews;
            playerRef.qBuffer[qIndex].numShadowList = numShadows;
            playerRef.qBuffer[qIndex].numShadowList2 = numShadows2;

            tmpFoilage.Update(gameTime, playerRef, qIndex);

        }

        public override void Update(GameTime gameTime, int qIndex)
        {
            if ((LeveLoaded == READY) || (LeveLoaded == LOADING))
            {
                return;
            }

            // The whole frame time in seconds, so a frame longer than one second keeps its length.
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            EngineGame.ShowCursor = false;

            base.Update(gameTime);

            // This block runs once after each load or restart, because the flag is cleared at the
            // end of it.
            if (input.gotoFPSMode)
            {
                IsEditorMode = false;
                EngineGame.m_Players[(int)EngineGame.controllingPlayer].tmpDeathOffset = 0.0f;
                EngineGame.m_Players[(int)EngineGame.controllingPlayer].health = 100.0f;
                EngineGame.m_Players[(int)EngineGame.controllingPlayer].flyMode = false;
                WaveMachanic.Reset();
                // Assume only 1 spawn point at first.
                for (int i = 0; i < WorldObject.WorldObjectGroupList.Count; i++)
                {
                    WorldObject.GroupList tmpGroup = WorldObject.WorldObjectGroupList[i];
                    for (int j = 0; j < tmpGroup.objs.Count; j++)
                    {
                        WorldObject tmpObj = tmpGroup.objs[j];
                        if (tmpObj.Type == WorldObject.ObjectType.SpawnPlayer)
                        {
                            // With several SpawnPlayer markers, each one repeats this reset and
                            // starts a wave, and the last marker in list order sets the final
                            // position.
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].fpsWeapon.NextWeapon(true, WeaponTypes.SW50);

                            // The player stands 64 units above the marker, while the collision
                            // body starts 512 above it.
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_NewPos = tmpObj.translation + new Vector3(0.0f, 64.0f, 0.0f);
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Pos = tmpObj.translation + new Vector3(0.0f, 64.0f, 0.0f);
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Dir = tmpObj.transform.Forward;
                            // The starting yaw is the angle between the marker's forward vector
                            // and the X axis, in degrees.
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Angles.X = MathHelper.ToDegrees(math.AngleBetweenVectors(tmpObj.transform.Forward, Vector3.UnitX));
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_Angles.Y = 0.0f;

                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].fpsWeapon.RefillAmmo();
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].ipJump = false;
                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].ipJumpTimer = 100.0f;

                            EngineGame.m_Players[(int)EngineGame.controllingPlayer].FPSCollision.worldTransform = Matrix.CreateTranslation(tmpObj.translation + new Vector3(0.0f, 512.0f, 0.0f));
                            
                            WaveMachanic.ResetPlayerDeath();
                            // With no start wave name, the wave chosen by WaveMachanic.Reset is
                            // kept.
                            if (LevelObject.startWaveName != "")
                            {
                                WaveMachanic.CurrentWave = UnloackMachanic.GetUnlockedWave(LevelObject.startWaveName);

                            }
                            SpawnWave();
                        }
                    }
                }

                LevelObject.PlayAmbientSound("ambient_desert");

                input.gotoFPSMode = false;
            }
            else
            {
                // Every frame after the reset frame sets this state again.
                LeveLoaded = LOADED_READY;
            }

            WaveMachanic.Update(gameTime, qIndex);
            // Every prop updates every frame, not only the visible ones.
            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                XBoxPropObject.ObjectList[i].Update(gameTime, false);
            }

            for (int i = 0; i < WorldObject.ActiveWorldObjectList.Count; i++)
            {
                WorldObject.ActiveWorldObjectList[i].Update(gameTime, false);
            }

            // The bots steer toward the player's position from buffer slot qIndex.
            mutantGroup.GroupTargetPosition = EngineGame.m_Players[(int)EngineGame.controllingPlayer].qBuffer[qIndex].pos;
            mutantGroup.Update(gameTime, EngineGame.m_Players[(int)EngineGame.controllingPlayer], qIndex);

            if (endWaveUnlockTimer >= 0.0f)
            {
                // EndWave sets this to 4.0. At about 0.0167 seconds per frame, roughly 240 frames
                // later it drops below zero, StartCurrentWave runs once, and the timer then stays
                // idle until the next EndWave.
                endWaveUnlockTimer -= deltaTime;
                if (endWaveUnlockTimer < 0.0f)
                {
                    WaveMachanic.StartCurrentWave();
                }
            }
        }

        public override void Draw(GameTime gameTime, player playerRef, int qIndex, RenderPass pass)
        {
            bool newPass = false;

            // Nothing is drawn while the spawn reset is still pending.
            if (input.gotoFPSMode)
            {
                return;
            }

            // When the pass matches the previous call, for example for a second player, neither
            // BeginRenderPass nor EndRenderPass runs. Only the call that began a pass ends it.
            if (currentRenderPass != pass)
            {
                newPass = true;
                currentRenderPass = pass;
                XBoxPropObject.BeginRenderPass(pass);
            }

            // Shadow draws the first light list, Shadow2 the second, and every other pass draws
            // the view list.
            if (pass == RenderPass.Shadow)
            {
                for (int i = 0; i < playerRef.qBuffer[qIndex].numShadowList; i++)
                {
                    playerRef.qBuffer[qIndex].LightFrustumList[i].Draw(playerRef, qIndex, false, pass);
                }
            }
            else if (pass == RenderPass.Shadow2)
            {
                for (int i = 0; i < playerRef.qBuffer[qIndex].numShadowList2; i++)
                {
                    playerRef.qBuffer[qIndex].LightFrustumList2[i].Draw(playerRef, qIndex, false, pass);
                }
            }
            else
            {
                for (int i = 0; i < playerRef.qBuffer[qIndex].numViewList; i++)
                {
                    playerRef.qBuffer[qIndex].ViewFrustumList[i].Draw(playerRef, qIndex, false, pass);
                }
            }


            if (newPass)
            {
                XBoxPropObject.EndRenderPass(pass);
            }

            // Bots draw in every pass, after the prop batch has ended.
            mutantGroup.Draw(qIndex, pass);

            // Foliage and the wave display draw only in the Full pass.
            if (pass == RenderPass.Full)
            {
                tmpFoilage.Draw(playerRef, qIndex, false, pass);

                WaveMachanic.Draw(qIndex);
            }
        }

        public override bool Callback(WorldObject e)
        {
            return e.Callback(e);
        }

        public override void SpawnBot(WorldObject e)
        {
            // The spawn is cancelled if any connected player is within 500 units or has the spawn
            // point inside their first buffer's view frustum. A player 300 units away gives 90000
            // < 250000, so the method returns.
            for (int i = 0; i < EngineGame.m_Players.Length; i++)
            {
                if (EngineGame.m_Players[i].m_IsConnected)
                {
                    float tmpSqrDis = (EngineGame.m_Players[i].m_Pos - e.translation).LengthSquared();
                    EngineGame.m_Players[i].qBuffer[0].frustum.Contains(ref e.translation, out containTypeSpawn);

                    if (tmpSqrDis < 500.0f * 500.0f || containTypeSpawn == ContainmentType.Contains)
                    {
                        return;
                    }
                }
            }

            if (WaveMachanic.CanSpawnBot)
            {
                // The wave system counts a bot only when the group actually spawned one.
                if (LevelObject.mutantGroup.Spawn(e))
                {
                    WaveMachanic.AddBot();
                }
            }
        }

        public override void KillBot()
        {
            WaveMachanic.KillBot();
        }

        public override void SpawnWave()
        {
            WaveMachanic.StartCurrentWave();
        }

        public override void EndWave(int waveNum)
        {
            // The message lasts 3.5 seconds and the next wave starts after 4, so the screen is
            // clear for half a second before the wave begins.
            endWaveTextTimer = 3.5f;
            endWaveUnlockTimer = 4.0f;

            String waveEndString = "Wave ";
            Rectangle titleSafeArea = EngineGame.m_DefaultViewport.TitleSafeArea;
            if (WaveMachanic.AllWavesDone)
            {
                overWaveCount++;
                // If CurrentWave stays at 10, successive calls after all waves are done show 10,
                // 11, 12 and so on, as overWaveCount rises by 1, 2, 3.
                waveEndString += (WaveMachanic.CurrentWave + overWaveCount - 1).ToString() + " Complete";
            }
            else
            {
                overWaveCount = 0;
                waveEndString += (WaveMachanic.CurrentWave).ToString() + " Complete";
            }

            Vector2 stringSize = Menu.MeasureString(waveEndString, 1.0f);
            // Centers the text across the title-safe width, at half the safe area's height below
            // its top.
            stringSize.X = titleSafeArea.Left + (titleSafeArea.Width / 2) - (stringSize.X / 2.0f);
            stringSize.Y = titleSafeArea.Top + titleSafeArea.Height/2;
            Menu.DisplayMessage(waveEndString, stringSize, 1.0f, Color.LightGray, endWaveTextTimer, true);
            PhysicsWorldXBox.RemoveRagdolls();
            UnloackMachanic.UnlockWave(waveNum);
        }
    } 
} 
