/*
 * Runs the weapon and reward unlock system from static state shared by all its methods. Initialize
 * must come first: it loads the unlock list from content, binds each entry to a trigger prop and
 * to the nearest door, and loads the button-prompt model. Each frame, UnlockType raises prompt
 * request flags for props near the player. Update then turns those flags into a fade value,
 * projects icon positions, and clears the requests, and Draw renders the icons and prompts.
 * UnlockWave opens the entries for a wave and starts a door camera sequence, which
 * UpdateUnlockCamera advances and DrawUnlockCamera fades.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Engine;

namespace Engine
{
	public class UnloackMachanic
	{
		private const bool CreateUnlockListXML = false;

        public static int[] UnlockPriorities = new int[]{5, 4, 1, 2, 3, 0, 0};
        /// <summary>
        /// Empty until LoadUnlockMechanicList replaces it with the content-loaded list, so every
        /// query made before Initialize finds nothing.
        /// </summary>
        static List<UnlockParameters> UnlockList = new List<UnlockParameters>(); 

        /// <summary>
        /// Icon texture paths under textures\character, indexed by (int)type, so the entry order
        /// must match the UnlockTypes values.
        /// </summary>
        static string[] unlockNames = new string[] { @"fpshands_m4\m4icon", @"fpshands_ak47\ak47icon", @"fpshands_sw50\sw50icon", @"fpshands_mac10\mac10icon", @"fpshands_shotgun\shotgunicon", "ammoicon", "healthicon" };
        /// <summary>
        /// GetUnlockedWave matches against these names by position and uses that position as an
        /// index into UnlockList, so this order must match the loaded list's order.
        /// </summary>
        public static string[] unlockSaveNames = new string[7] { "M4", "AK47", "SW50", "Mac10", "Shotgun", "Ammo", "Health" };
        /// <summary>
        /// Maps (int)UnlockTypes to the trigger prop type that Initialize searches for.
        /// </summary>
        static WorldObject.ObjectType[] unlockTypeMap = new WorldObject.ObjectType[]{WorldObject.ObjectType.TriggerUnlockM4,
                                                                                     WorldObject.ObjectType.TriggerUnlockAK47,
                                                                                     WorldObject.ObjectType.TriggerUnlockSW50,
                                                                                     WorldObject.ObjectType.TriggerUnlockMAC10,
                                                                                     WorldObject.ObjectType.TriggerUnlockShotGun,
                                                                                     WorldObject.ObjectType.TriggerUnlockAmmo,
                                                                                     WorldObject.ObjectType.TriggerUnlockHealth};
        public static float unlockCameraUpdateTimer = 0f;
        /// <summary>
        /// Door-opening cutscene state: UnlockWave sets it up, UpdateUnlockCamera advances it, and
        /// the IsDrawUnlock methods and DrawUnlockCamera read it.
        /// </summary>
        public static UnlockCameraParameters unlockCamera = new UnlockCameraParameters();

        /// <summary>
        /// Prompt alpha, kept between 0 and 1 by Update.
        /// </summary>
        public static float renderFadeTimer = 0.0f;
        /// <summary>
        /// Per-frame request: UnlockType sets it and Update clears it after reading it, so
        /// UnlockType must run again every frame for the prompt to stay up.
        /// </summary>
        public static bool renderMessageButton = false;
        /// <summary>
        /// These three choose which prompt mesh Draw shows. UnlockType sets them, and only Update
        /// clears them, once the fade timer reaches zero, so a prompt can fade out after the player
        /// walks away.
        /// </summary>
        public static bool renderAmmoButton = false; 
        public static bool renderHealthButton = false;
        public static bool renderWeaponButton = false;

        public static Model modelUI = null;
        /// <summary>
        /// Absolute bone transforms of modelUI, filled in Initialize so that Draw can place each
        /// mesh by its parent bone.
        /// </summary>
        public static Matrix[] transformUI = null;
        static Vector3 tmpOffset = Vector3.Zero;
        /// <summary>
        /// One prompt placement per view index; UpdateTransform writes it and Draw reads it, so
        /// qIndex must be 0 or 1.
        /// </summary>
        static Matrix[] UITransform = new Matrix[2];
        static Vector3 tmpIconPos = Vector3.Zero;
        static UnlockParameters tmpParams = null;
        static Vector4 tmpUVOffset = new Vector4(1.0f, 0.9f, 0.0f, 0.0f);
        static Matrix tmpIconTrans = (Matrix.CreateScale(1.0f, 1.0f, 0.0f));
        static UnlockParameters tmpParamsDraw = null;
        static EffectPass tmpPass = null;
        static Matrix tmpMatOrignal;
        static Matrix tmpMatRotate;
        static Vector3 tmpVecTrans;

        /// <summary>
        /// Returns true if any entry of this type is open; it scans the whole list, so one open
        /// entry among duplicates is enough. An empty list gives false.
        /// </summary>
        public static bool IsUnlocked( UnlockTypes uType )
        {
            foreach( UnlockParameters up in UnlockList )
            {
                if(up.type == uType )
                {
                    if( up.locked == false )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds unlockName's position in unlockSaveNames and returns unlockWave from the
        /// UnlockList entry at that same position. An unknown name gives 0. A match at a position
        /// past the end of UnlockList throws.
        /// </summary>
        public static int GetUnlockedWave( string unlockName )
        {
            for( int i = 0; i < 7; i++ )
            {
                if (unlockSaveNames[i] == unlockName)
                    return UnlockList[i].unlockWave;
            }
            return 0;
        }

        /// <summary>
        /// Takes the first entry of type uType that is open, or whose unlock wave has arrived, and
        /// that lies within 300 units of prop e. For that entry it requests the matching prompt,
        /// marks the entry unlocked and returns true. It returns false when no entry qualifies.
        /// </summary>
        public static bool UnlockType( UnlockTypes uType, XBoxPropObject e, int wave)
        {
            foreach (UnlockParameters up in UnlockList)
            {
                // Make sure this item is either unlocked or unlocks this wave.
                if ((up.type == uType && up.locked == false) || (up.type == uType && up.unlockWave <= wave))
                {
                    // Squared lengths avoid a square root. For example, an entry 200 units away
                    // gives 40000, which is under the 90000 limit.
                    float distSquare = (up.pos - e.transform.Translation).LengthSquared();
                    if (distSquare < 300.0f * 300.0f)
                    {
                        // Weapons
                        if (uType < UnlockTypes.Ammo)
                        {
                            if (e.Id == up.Id)
                            {
                                renderWeaponButton = true;
                                renderMessageButton = true;
                            }
                        }
                        // Other Rewards.
                        else
                        {
                            // Rewards prompt only while uses remain this wave. Health also needs
                            // refreshTime above zero, which UseUnlockObject counts down.
                            if (up.curUseThisWave < up.numUsesPerWave)
                            {
                                if (uType == UnlockTypes.Health)
                                {
                                    if (e.Id == up.Id && up.refreshTime > 0.0f)
                                    {
                                        renderHealthButton = true;
                                        renderMessageButton = true;
                                    }
                                }
                                else if (uType == UnlockTypes.Ammo)
                                {
                                    if (e.Id == up.Id)
                                    {
                                        renderAmmoButton = true;
                                        renderMessageButton = true;
                                    }
                                }
                            }
                        }
                        // Reached whenever the prop is in range, even when ids differ or uses ran
                        // out and no prompt was set. From then on, an entry whose wave has arrived
                        // counts as open.
                        up.locked = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Must run after XBoxPropObject.ObjectList is filled and before any other method here.
        /// Besides binding entries, it turns the doors of entries that are already open, sets the
        /// secondary weapon, and loads the prompt model.
        /// </summary>
        public static void Initialize( string startWaveName )
        {
            LoadUnlockMechanicList();

            if (LevelObject.startWaveName != "")
                GetUnlockedWave(startWaveName);

            UnlockTypes weaponReset = UnlockTypes.SW50;

            foreach (UnlockParameters up in UnlockList)
            {
                float     dist = float.MaxValue;
                XBoxPropObject door  = null;
                for (int i = 0; i < XBoxPropObject.ObjectList.Length; i++)
                {
                    XBoxPropObject trigger = XBoxPropObject.ObjectList[i];
                    if (trigger != null)
                    {
                        // A trigger with a non-null tag is already claimed, so two entries of the
                        // same type bind to different props in list order. Writing the tag marks
                        // the claim.
                        if (trigger.tag == null)
                        {
                            if (trigger.ObjType == unlockTypeMap[(int)up.type])
                            {
                                trigger.tag = new UnlockParameters(up.type);

                                up.Id = trigger.Id;

                                up.pos = trigger.transform.Translation;
                                // The icon sits 48 units above its trigger, or 84 for health.
                                up.pos.Y += 48.0f;
                                if (up.type == UnlockTypes.Health)
                                    up.pos.Y += 36.0f;
                                break;
                            }
                        }
                    }
                }  

                // Measures from up.pos, so an entry with no matching trigger searches from
                // whatever position it already held. Comparing squared distances picks the same
                // door as comparing real distances.
                for (int i = 0; i < XBoxPropObject.ObjectList.Length; i++)
                {
                    XBoxPropObject prop = XBoxPropObject.ObjectList[i];
                    if (prop != null)
                    {
                        if (prop.ObjType == WorldObject.ObjectType.Door)
                        {
                            float propDist = (up.pos - prop.transform.Translation).LengthSquared();
                            if (propDist < dist)
                            {
                                dist = propDist;
                                door = prop;
                            }
                        }
                    }
                }   

                // Null when the level has no door. transformSave keeps the closed pose so Reset
                // can restore it.
                up.renderObject = door;

                if (door != null)
                    up.transformSave = door.transform;

                // Open pose: the door rotates 90 degrees about Y around its own origin, then moves
                // by (30,0,30) taken in the rotated frame. A door at (100,0,0) with no rotation
                // ends at (130,0,-30). The inverse, the rotation-only copy and the physics matrix
                // are rebuilt so that rendering and collision agree.
                if (up.locked == false && door != null)
                {
                    Matrix turn = Matrix.CreateFromAxisAngle( Vector3.UnitY, MathHelper.Pi / 2.0f);
                    Vector3 trans = door.transform.Translation;
                    door.transform.Translation = Vector3.Zero;
                    door.transform = turn * door.transform;
                    door.transform.Translation = trans + Vector3.Transform(new Vector3(30.0f, 0.0f, 30.0f), door.transform);
                    door.inverseTransform = Matrix.Invert(door.transform);
                    door.rotateTransform = door.transform;
                    door.rotateTransform.Translation = Vector3.Zero;
                    door.physicsMesh[0].worldMatrix  = door.transform;
                }
            }
            
            // The enum cast makes the secondary weapon index equal to SW50's UnlockTypes value.
            EngineGame.m_Players[(int)EngineGame.controllingPlayer].fpsWeapon.secondaryWeapon = (int)weaponReset;

            modelUI = EngineGame.m_Content.Load<Model>(@"models\ui\ui_holdb");
            transformUI = new Matrix[modelUI.Bones.Count];
            modelUI.CopyAbsoluteBoneTransformsTo(transformUI);
        }

        /// <summary>
        /// Returns every entry to its starting state: uses cleared, refreshTime set to 3, and only
        /// SW50 open. Every other door goes back to the closed pose saved in Initialize, with its
        /// inverse, rotation-only and physics matrices rebuilt to match.
        /// </summary>
        public static void Reset()
        {
            for (int i = 0; i < UnlockList.Count; i++)
            {
                tmpParams = UnlockList[i];

                tmpParams.curUseThisWave = 0;
                tmpParams.refreshTime = 3.0f;

                if (tmpParams.type == UnlockTypes.SW50)
                    tmpParams.locked = false;
                else
                    tmpParams.locked = true;
                if (tmpParams.type != UnlockTypes.SW50 && tmpParams.renderObject != null)
                {
                    ((XBoxPropObject)tmpParams.renderObject).transform = tmpParams.transformSave;
                    ((XBoxPropObject)tmpParams.renderObject).inverseTransform = Matrix.Invert(tmpParams.transformSave);
                    ((XBoxPropObject)tmpParams.renderObject).rotateTransform = tmpParams.transformSave;
                    ((XBoxPropObject)tmpParams.renderObject).rotateTransform.Translation = Vector3.Zero;
                    ((XBoxPropObject)tmpParams.renderObject).physicsMesh[0].worldMatrix = tmpParams.transformSave;
                }
            }
        }

        /// <summary>
        /// Clears only the per-wave counters; lock state and door poses stay as they are.
        /// </summary>
        public static void ResetForWave()
        {
            for (int i = 0; i < UnlockList.Count; i++)
            {
                tmpParams = UnlockList[i];
                tmpParams.curUseThisWave = 0;
                tmpParams.refreshTime = 3.0f;
            }
        }

        /// <summary>
        /// Consumes a use of the entry matching both type and id while uses remain, and returns
        /// true. It returns false when nothing matches or the uses are spent. Health works as a
        /// hold: each call subtracts 0.01 from refreshTime, so about 300 calls drain 3.0, and the
        /// next call counts the use and refills the timer. Every other type counts a use on each
        /// call.
        /// </summary>
        public static bool UseUnlockObject( UnlockTypes uType, int id )
        {
            for( int i = 0; i < UnlockList.Count; i++ )
            {
                tmpParams = UnlockList[i];
                if (tmpParams.type == uType && tmpParams.Id == id)
                {
                    if(tmpParams.curUseThisWave < tmpParams.numUsesPerWave )
                    {
                        if (tmpParams.type == UnlockTypes.Health)
                        {
                            if (tmpParams.refreshTime > 0.0f)
                                tmpParams.refreshTime -= (1.0f / 100.0f);
                            else
                            {
                                tmpParams.curUseThisWave++;
                                tmpParams.refreshTime = 3.0f;
                            }
                        }
                        else
                        {
                            tmpParams.curUseThisWave++;
                            tmpParams.refreshTime = 3.0f;
                        }
                        return true;
                    }
                }
            }

            return false;
        }

        private static void InitialXMLCreation()
        {
        }
        
        /// <summary>
        /// Replaces UnlockList outright. Each entry's (int)type must fall within the seven icon
        /// names.
        /// </summary>
        private static void LoadUnlockMechanicList()
        {
            UnlockList = EngineGame.m_Content.Load<List<UnlockParameters>>(@"level\UnlockMechanicList");
            for (int i = 0; i < UnlockList.Count; i++)
            {
               UnlockList[i].icon = EngineGame.m_Content.Load<Texture2D>(@"textures\character\" + unlockNames[(int)UnlockList[i].type]);
            }
        }

        /// <summary>
        /// Stores view matrix t for view qIndex, then moves the placement 20 units against t.Up, 20
        /// units up in world Y, and 55 units along t.Forward. With t as the identity, the result is
        /// (0,0,-55).
        /// </summary>
        public static void UpdateTransform( ref Matrix t, int qIndex )
        {
            UITransform[qIndex] = t;
            tmpOffset = t.Translation - t.Up * 20.0f;
            tmpOffset.Y += 20.0f;
            tmpOffset += t.Forward * 55.0f;
            UITransform[qIndex].Translation = tmpOffset;
        }

        /// <summary>
        /// For each open entry, it computes the icon's screen position and a distance-based alpha.
        /// It then advances the prompt fade and clears the per-frame request.
        /// </summary>
        public static void Update( GameTime gameTime, player playerRef, int qIndex )
        {
            // The whole frame time in seconds, a frame of a second or more included.
            float eTime = (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.001f;
            // Calculate Screen Position Of Our Icon
            for (int i = 0; i < UnlockList.Count; i++)
            {
                tmpParams = UnlockList[i];
                if (tmpParams.locked == false)
                {
                    // The view-projection product is stored on the entry. Vector3.Transform does
                    // no perspective divide, so Z is the projected depth, which the code below
                    // uses as the divisor.
                    Matrix.Multiply(ref playerRef.qBuffer[qIndex].view, ref playerRef.m_Projection, out tmpParams.transform);
                    
                    Vector3.Transform( ref tmpParams.pos, ref tmpParams.transform, out tmpIconPos );

                    // Set Alpha Blend Based On Distance.
                    float dist = (playerRef.qBuffer[qIndex].pos - tmpParams.pos).Length();
                    // For depth under 6000: beyond 60, X and Y are divided by the depth and Z
                    // becomes the size factor 1 - z/6000, so a depth of 3000 gives 0.5. Between
                    // -120 and 60, X and Y are divided by a fixed 60 and Z is set to 0.99. At 6000
                    // or more, all three are zeroed, which Draw treats as hidden. At -120 or
                    // below, the projected values are kept unchanged.
                    if (tmpIconPos.Z < 6000.0f)
                    {
                        if (tmpIconPos.Z > 60.0f)
                        {
                            tmpIconPos.X = tmpIconPos.X / tmpIconPos.Z;
                            tmpIconPos.Y = tmpIconPos.Y / tmpIconPos.Z;
                            tmpIconPos.Z = 1.0f - (tmpIconPos.Z / 6000.0f);
                        }
                        else if (tmpIconPos.Z > -120.0f)
                        {
                            tmpIconPos.X = tmpIconPos.X / 60.0f;
                            tmpIconPos.Y = tmpIconPos.Y / 60.0f;
                            tmpIconPos.Z = 0.99f;
                        }
                    }
                    else
                    {
                        tmpIconPos.X = 0.0f;
                        tmpIconPos.Y = 0.0f;
                        tmpIconPos.Z = 0.0f;
                    }

                    // Within 800 units the alpha is 0.45. Beyond that it falls linearly, reaching
                    // 0 at 1200 and going negative past it. For example, 1000 gives (200/400)*0.45
                    // = 0.225. Draw skips alphas at or below zero.
                    if (dist > 800.0f)
                    {
                        dist = (1200.0f - dist) / 400.0f;
                        dist *= 0.45f;
                    }
                    else
                        dist = 0.45f;
                    tmpParams.alphaBlend = dist;
                    tmpParams.screenPos = tmpIconPos;
                }
            }

            // With no request, the timer falls at twice the elapsed seconds, so from 1 it empties
            // in 0.5 s, and the three prompt flags drop only once it reaches zero. With a request,
            // it rises by the elapsed seconds and caps at 1.
            if (renderMessageButton == false)
            {
                renderFadeTimer -= eTime * 2.0f;
                if (renderFadeTimer < 0.0f)
                {
                    renderFadeTimer = 0.0f;
                    renderAmmoButton = false;
                    renderHealthButton = false;
                    renderWeaponButton = false;
                }
            }
            else
            {
                renderFadeTimer += eTime;
                if (renderFadeTimer > 1.0f)
                    renderFadeTimer = 1.0f;
            }
            renderMessageButton = false;
        }

        /// <summary>
        /// Draws view qIndex in two layers: the icon quads for open entries, then the prompt mesh.
        /// It relies on Update having set screenPos, alphaBlend and the fade timer.
        /// </summary>
        public static void Draw(int qIndex)
        {
            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;

            // Set up a fullscreen quad vertex decleration
            EngineGame.GetDevice().VertexDeclaration = GameplayScreen.postVertexDeclaration;
            EngineGame.GetDevice().Vertices[0].SetSource(GameplayScreen.postVertexBuff, 0, VERT_POS_TEX.SizeInBytes); // 20 Bytes

            {
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_NewDraw2DIcon;
                EngineGame.m_Effect.Begin();

                for (int i = 0; i < UnlockList.Count; i++)
                {
                    tmpParamsDraw = UnlockList[i];
                    // An icon must be open and have positive alpha, so it vanishes beyond 1200
                    // units, and positive refreshTime. Ammo also hides once its uses are spent.
                    if (tmpParamsDraw.locked == false && tmpParamsDraw.alphaBlend > 0.0f && tmpParamsDraw.refreshTime > 0.0f)
                    {
                        bool reward = true;
                        if (tmpParamsDraw.type == UnlockTypes.Ammo)
                        {
                            if (tmpParamsDraw.curUseThisWave >= tmpParamsDraw.numUsesPerWave)
                                reward = false;
                        }

                        // A screenPos.X of exactly 0 marks an icon that Update placed out of
                        // range, and the size factor in Z must stay below 1.
                        if (reward == true && tmpParamsDraw.screenPos.X != 0.0f && tmpParamsDraw.screenPos.Z < 1.0f)
                        {
                            EngineGame.m_EffectParams.Texture0.SetValue(tmpParamsDraw.icon as Texture);
                            // Health first draws a thin bar 0.15 below the icon at 2.5 times the
                            // icon alpha. The bar's UV Z grows from 0 as refreshTime falls from 3,
                            // so 1.5 remaining gives 0.5. The icon itself is then drawn at 0.15 by
                            // 0.125 instead of 0.125 square, both scaled by the size factor.
                            if (tmpParamsDraw.type == UnlockTypes.Health)
                            {
                                tmpIconTrans.M11 = 0.08f * tmpParamsDraw.screenPos.Z;
                                tmpIconTrans.M22 = 0.02f * tmpParamsDraw.screenPos.Z;
                                tmpUVOffset = new Vector4(0.5f, 0.1f, 0.5f, 0.9f);
                                if (tmpParamsDraw.refreshTime > 0.0f)
                                    tmpUVOffset.Z = 1.0f - (tmpParamsDraw.refreshTime / 3.0f);
                                else
                                    tmpUVOffset.Z = 0.50f;
                                tmpIconTrans.Translation = tmpParamsDraw.screenPos + new Vector3( 0f, -0.15f, 0f);
                                EngineGame.m_EffectParams.matWorld.SetValue(tmpIconTrans);
                                EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                                EngineGame.m_EffectParams.iconAlphaBlend.SetValue(tmpParamsDraw.alphaBlend * 2.5f);
                                EngineGame.m_Effect.CommitChanges();
                                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[0];
                                tmpPass.Begin();
                                EngineGame.GetDevice().DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                                tmpPass.End();
                                tmpIconTrans.M11 = 0.15f * tmpParamsDraw.screenPos.Z;
                                tmpIconTrans.M22 = 0.125f * tmpParamsDraw.screenPos.Z;
                                tmpUVOffset = new Vector4(1.0f, 0.9f, 0.0f, 0.0f);
                            }
                            else
                            {
                                tmpIconTrans.M11 = 0.125f * tmpParamsDraw.screenPos.Z;
                                tmpIconTrans.M22 = 0.125f * tmpParamsDraw.screenPos.Z;
                                tmpUVOffset = new Vector4(1.0f, 0.9f, 0.0f, 0.0f);
                            }
                            tmpIconTrans.Translation = tmpParamsDraw.screenPos;
                            EngineGame.m_EffectParams.matWorld.SetValue(tmpIconTrans); 
                            EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                            EngineGame.m_EffectParams.iconAlphaBlend.SetValue(tmpParamsDraw.alphaBlend);
                            EngineGame.m_Effect.CommitChanges();
                            tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[0];
                            tmpPass.Begin();
                            EngineGame.GetDevice().DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            tmpPass.End();
                        }
                    }
                }

                EngineGame.m_Effect.End();
            }

            // Draws only the prompt meshes named for the active flags. It uses pass 3 of the
            // weapon-UI technique, takes its alpha from the fade timer, and places each mesh by
            // its bone transform and then this view's placement from UpdateTransform.
            if (renderAmmoButton || renderHealthButton || renderWeaponButton)
            {
                if (renderFadeTimer > 0.0f)
                {
                    foreach (ModelMesh mesh in modelUI.Meshes)
                    {
                        bool draw = false;
                        if (renderAmmoButton && mesh.Name == "ui_ammo")
                            draw = true;
                        else if (renderHealthButton && mesh.Name == "ui_health")
                            draw = true;
                        else if (renderWeaponButton && mesh.Name == "ui_weapon")
                            draw = true;
                        if (draw == true)
                        {
                            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
                            EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
                            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawWeaponUI;
                            EngineGame.m_Effect.Begin();
                            tmpPass = EngineGame.m_EffectParams.T_DrawWeaponUI.Passes[3];
                            tmpPass.Begin();
                            EngineGame.m_EffectParams.iconAlphaBlend.SetValue(renderFadeTimer);
                            EngineGame.m_EffectParams.matWorld.SetValue(transformUI[mesh.ParentBone.Index] * UITransform[qIndex]);
                            EngineGame.m_Effect.CommitChanges();
                            EngineGame.GetDevice().Indices = mesh.IndexBuffer;
                            EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                            EngineGame.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, 0, mesh.MeshParts[0].VertexStride);
                            // Only the first mesh part of each mesh is drawn.
                            EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0, mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
                            tmpPass.End();
                            EngineGame.m_Effect.End();
                        }
                    }
                }
            }
        }

        public static bool IsDrawUnlockActive()
        {
            if (unlockCamera.state != UnlockCameraParameters.UnlockCameraState.InActive)
                return true;
            return false;
        }

        /// <summary>
        /// Compares by enum order, so every state numbered from UnlockDoor up to, but not
        /// including, TransitionDone counts.
        /// </summary>
        public static bool IsDrawUnlockMode()
        {
            if (unlockCamera.state >= UnlockCameraParameters.UnlockCameraState.UnlockDoor &&
                unlockCamera.state < UnlockCameraParameters.UnlockCameraState.TransitionDone)
                return true;
            return false;
        }

        /// <summary>
        /// While a sequence runs, it darkens the back buffer by 255 - timer*255, and fadeOutTimer
        /// takes precedence over fadeInTimer. A fadeOutTimer of 0.25 gives 255 - 63 = 192.
        /// </summary>
        public static void DrawUnlockCamera()
        {
            if (unlockCamera.state != UnlockCameraParameters.UnlockCameraState.InActive)
            {
                if (unlockCamera.fadeOutTimer > 0.0f)
                {
                    MenuMgr.FadeBackBufferToBlack(255 - (int)(unlockCamera.fadeOutTimer * 255.0f));
                }
                else if (unlockCamera.fadeInTimer < 1.0f)
                {
                    MenuMgr.FadeBackBufferToBlack(255 - (int)(unlockCamera.fadeInTimer * 255.0f));
                }
            }
        }

        /// <summary>
        /// Advances the door sequence by eTime seconds. It returns true while the sequence is
        /// active and false when it is inactive. Every frame spent in MoveToDoor resets the door
        /// timer to 4.
        /// </summary>
        public static bool UpdateUnlockCamera(float eTime)
        {
            if (unlockCamera.state != UnlockCameraParameters.UnlockCameraState.InActive)
            {
                if (unlockCamera.state == UnlockCameraParameters.UnlockCameraState.MoveToDoor)
                {
                    unlockCamera.doorTimer = 4.0f;
                    unlockCamera.FadeToState(UnlockCameraParameters.UnlockCameraState.UnlockDoor, eTime);
                }
                else if (unlockCamera.state == UnlockCameraParameters.UnlockCameraState.UnlockDoor)
                {
                    // The angle starts at -π, set in UnlockWave, and drops 0.65 rad per second
                    // until it is clamped at -4.625. That is about 1.48 rad, or roughly 2.3 s of
                    // swing.
                    unlockCamera.doorAngle -= eTime * 0.65f;
                    if (unlockCamera.doorAngle < -4.625f)
                        unlockCamera.doorAngle = -4.625f;
                    tmpMatRotate = Matrix.CreateFromAxisAngle(Vector3.UnitY, unlockCamera.doorAngle);
                    // The door's offset is Right*30 rotated, plus Right*30. At the starting angle
                    // of -π, a horizontal Right rotates to -Right*30, so the offset cancels and
                    // the door stays at its saved position. The offset then grows as the angle
                    // decreases.
                    tmpVecTrans = unlockCamera.renderObjMatrix.Right * 30.0f;
                    tmpVecTrans = Vector3.Transform(tmpVecTrans, tmpMatRotate);
                    tmpVecTrans += unlockCamera.renderObjMatrix.Right * 30.0f;
                    unlockCamera.renderObj.transform = unlockCamera.renderObjMatrix;
                    unlockCamera.renderObj.transform.Translation = Vector3.Zero;

                    unlockCamera.renderObj.transform = tmpMatRotate * unlockCamera.renderObj.transform;
                    unlockCamera.renderObj.transform.Translation = unlockCamera.renderObjMatrix.Translation + tmpVecTrans;
                    // The inverse, the rotation-only copy and the physics matrix are rebuilt from
                    // the new pose so that rendering and collision stay in step.
                    unlockCamera.renderObj.inverseTransform = Matrix.Invert(unlockCamera.renderObj.transform);
                    unlockCamera.renderObj.rotateTransform = unlockCamera.renderObj.transform;
                    unlockCamera.renderObj.rotateTransform.Translation = Vector3.Zero;
                    unlockCamera.renderObj.physicsMesh[0].worldMatrix = unlockCamera.renderObj.transform;

                    unlockCamera.FadeToState(UnlockCameraParameters.UnlockCameraState.UnlockDoor, eTime);
                    if (unlockCamera.doorTimer > 0.0f)
                    {
                        unlockCamera.doorTimer -= eTime;
                        // During the door stage the unlocked icon's alpha follows the fade-in.
                        UnlockList[unlockCamera.unlockIndex].alphaBlend = unlockCamera.fadeInTimer;
                    }
                    else
                    {
                        unlockCamera.fadeOutTimer = 1.0f;
                        unlockCamera.state = UnlockCameraParameters.UnlockCameraState.MoveToPlayer;
                    }
                }
                else if (unlockCamera.state == UnlockCameraParameters.UnlockCameraState.MoveToPlayer ||
                         unlockCamera.state == UnlockCameraParameters.UnlockCameraState.TransitionDone)
                {
                    // On the way back the icon's alpha follows fadeOutTimer until FadeToState
                    // returns true, and then the sequence goes inactive.
                    UnlockList[unlockCamera.unlockIndex].alphaBlend = unlockCamera.fadeOutTimer;
                    if (unlockCamera.FadeToState(UnlockCameraParameters.UnlockCameraState.TransitionDone, eTime) == true)
                    {
                        unlockCamera.state = UnlockCameraParameters.UnlockCameraState.InActive;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens every still-locked entry whose unlockWave equals waveNum. It points the camera at
        /// the door of each one, so when several entries open in one wave, the last of them wins.
        /// It also records newly opened weapon names, saves, and then clears the per-wave counters.
        /// </summary>
        public static void UnlockWave( int waveNum )
        {
            EngineGame.numUnlockNames = 0;
            for (int i = 0; i < UnlockList.Count; i++)
            {
                if (UnlockList[i].locked == true && UnlockList[i].unlockWave == waveNum)
                {
                    UnlockList[i].locked = false;
                    
                    if (UnlockList[i].renderObject != null)
                    {
                        unlockCamera.renderObj  = (UnlockList[i].renderObject as XBoxPropObject);
                        unlockCamera.renderObjMatrix = unlockCamera.renderObj.transform;
                        unlockCamera.unlockIndex = i;
                        unlockCamera.doorAngle = -MathHelper.Pi;
                        unlockCamera.doorTimer = 0.0f;
                        unlockCamera.fadeInTimer = 0.0f;
                        unlockCamera.fadeOutTimer = 1.0f;
                        
                        // The camera sits 200 units along the door's Forward, 30 units against its
                        // Right, and 80 units up, looking at the door. It uses a 45-degree, 16:9
                        // projection with near 1 and far 100000.
                        unlockCamera.cameraPosition = unlockCamera.renderObj.transform.Translation +
                                                       unlockCamera.renderObj.transform.Forward * 200.0f +
                                                       unlockCamera.renderObj.transform.Right * -30.0f;
                        unlockCamera.cameraPosition.Y += 80.0f;
                        unlockCamera.cameraDirection  = unlockCamera.renderObj.transform.Translation  - unlockCamera.cameraPosition;
                        unlockCamera.cameraDirection.Normalize();
                        unlockCamera.state = UnlockCameraParameters.UnlockCameraState.MoveToDoor;
                        unlockCamera.cameraView  = Matrix.CreateLookAt(unlockCamera.cameraPosition, unlockCamera.cameraPosition + unlockCamera.cameraDirection * 1000.0f, Vector3.UnitY);
                        unlockCamera.cameraProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.Pi / 4.0f, 1.7777f, 1.0f, 1.0f * 100000.0f);
                    }

                    if (UnlockList[i].type >= UnlockTypes.M4 && UnlockList[i].type <= UnlockTypes.ShotGun)
                    {
                        // Indexes unlockSaveNames by the list position i, so the names are right
                        // only when the loaded list follows that array's order.
                        EngineGame.currentUnlockNames[EngineGame.numUnlockNames] = unlockSaveNames[i];
                        EngineGame.numUnlockNames++;
                    }
                }
            }

            EngineGame.ThreadSaveUnlock();
            ResetForWave();
        }
	}
}
