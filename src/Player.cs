/*
 * Holds one player's first-person state. Each frame it turns input flags into camera, projection,
 * shadow-light and HUD matrices, footstep sounds and game-flow changes. Input code sets the ip*
 * flags and movement values. For a local player, Update advances the meters, jump and head bob,
 * builds the camera frame matTrans and drives the Weapons object. It then fills slot qIndex of
 * qBuffer with view, frustum and light matrices and clears the one-shot flags. Draw, DrawWeapon
 * and DrawWeaponUI read back the same slot, and many scratch values and the foley tables are
 * static, so all player instances share them.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;
using BEPUphysics;
using BEPUphysics.Entities;
#endregion

namespace Engine
{
    /// <summary>
    /// Fields at the bottom mix per-player state with static scratch that every instance of the
    /// class shares and overwrites.
    /// </summary>
    public class player
    {
        /// <summary>
        /// Number of selectable avatars; DrawMenu wraps neighbour indices inside 0..16 with it.
        /// </summary>
        public const int MAX_AVATARS = 17;

        /// <summary>
        /// NumOf sits after the last real kind, so its integer value, 4, is the count of kinds.
        /// </summary>
        public enum WeaponMestType
        {
            NonRenderable,
            Normal,
            EnvironmentMap,
            AmbientOnly,
            NumOf,
        }

        /// <summary>
        /// Stores the index as given, without checking it against MAX_AVATARS.
        /// </summary>
        public void SetAvatar(int selected)
        {
            avatarIndex = selected;
        }

        #region constructors and Initialize
        /// <summary>
        /// Starts the player unready and unconnected at a fixed map position with yaw -16 degrees.
        /// The health bar model is loaded through EngineGame.m_Content, so the content manager must
        /// exist before any player is built. Model and bone transforms are static, so each new
        /// player reloads and replaces them for all.
        /// </summary>
        public player(Game game, int index)
        {
            m_Valid = false;
            m_IsConnected = false;
            m_IsPaused = false;
            m_IsPlaying = false;

            m_PlayerIndex = index;
            m_Pos = new Vector3(14830.0f, 0.0f, 16090.0f);
            m_NewPos = new Vector3(14830.0f, 0.0f, 16090.0f);
            m_Dir = Vector3.UnitZ;
            m_Angles = new Vector3(-16.0f, 0.0f, 0.0f);
            m_Projection = Matrix.Identity;
            m_WepProjection = Matrix.Identity;
            m_WepSightedProjection = Matrix.Identity;
            m_Viewport = new Viewport();

            // Both qBuffer slots get identity views and frustums and 320-entry prop lists up
            // front, so per-frame code fills them without allocating; both list counts start at
            // zero.
            for (int i = 0; i < 2; i++)
            {
                qBuffer[i].pos = Vector3.Zero;
                qBuffer[i].dir = Vector3.Zero;
                qBuffer[i].angles = Vector3.Zero;
                qBuffer[i].view = Matrix.Identity;
                qBuffer[i].frustum = new BoundingFrustum(Matrix.Identity);
                qBuffer[i].lightFrustum = new BoundingFrustum(Matrix.Identity);
                qBuffer[i].lightFrustum2 = new BoundingFrustum(Matrix.Identity);
                qBuffer[i].numViewList = 0;
                qBuffer[i].numShadowList = 0;
                qBuffer[i].lightPos = Vector3.Zero;
                qBuffer[i].ViewFrustumList = new XBoxPropObject[320];
                qBuffer[i].LightFrustumList = new XBoxPropObject[320];
                qBuffer[i].LightFrustumList2 = new XBoxPropObject[320];
            }
            pauseMenu = new PauseMenu(game, Resources.Paused);
            gamerOptionsMenu = new GamerOptionsMenu(game, Resources.GamerOptions);

            modelHealthUI = EngineGame.m_Content.Load<Model>("models\\character\\ui_healthbar");
            transformHealthUI = new Matrix[modelHealthUI.Bones.Count];
            modelHealthUI.CopyAbsoluteBoneTransformsTo(transformHealthUI);
            UIProjection = Matrix.Identity;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Must run before Update, which plays footsteps from foleySounds[0] and drives fpsWeapon.
        /// </summary>
        public void LoadContent()
        {
            if (!choosableListInit)
            {
                choosableListInit = true;
            }

            this.fpsWeapon.Set();
            fpsWeapon.curWeapon = 2;

            // Capsule at height 128. A zero inverse inertia tensor keeps it from rotating, gravity
            // is off, it stays active, and it has no friction or allowed penetration. The NoSolver
            // rule lets BEPU report contacts without pushing the capsule back.
            FPSCollision = new Capsule(new Vector3(0, 128, 0), 18, 20, 1.0f);
            FPSCollision.localInertiaTensorInverse = BEPUphysics.Toolbox.zeroMatrix;
            FPSCollision.isAffectedByGravity = false;
            FPSCollision.isAlwaysActive = true;
            FPSCollision.dynamicFriction = 0.0f;
            FPSCollision.allowedPenetration = 0.0f;
            FPSCollision.collisionRules.personal = BEPUphysics.CollisionRule.NoSolver;

            // Entry i takes FoleySoundType i and its cue count from foleyNumSounds[i], so the enum
            // and that table must stay in the same order; Update plays only entry 0.
            for (int i = 0; i < 5; i++)
            {
                foleySounds[i] = new FoleySound();

                foleySounds[i].type = (FoleySoundType)i;
                foleySounds[i].numSounds = foleyNumSounds[i];
                foleySounds[i].sounds = new string[foleySounds[i].numSounds];
                if (foleySounds[i].type == FoleySoundType.FootDirt)
                {
                    foleySounds[i].sounds[0] = "dirtstep0";
                    foleySounds[i].sounds[1] = "dirtstep1";
                    foleySounds[i].sounds[2] = "dirtstep2";
                    foleySounds[i].sounds[3] = "dirtstep3";
                    foleySounds[i].sounds[4] = "dirtstep4";
                    foleySounds[i].sounds[5] = "dirtstep5";
                }
                else if (foleySounds[i].type == FoleySoundType.FootConcrete)
                {
                    foleySounds[i].sounds[0] = "dirtstep0";
                    foleySounds[i].sounds[1] = "dirtstep1";
                    foleySounds[i].sounds[2] = "dirtstep2";
                    foleySounds[i].sounds[3] = "dirtstep3";
                    foleySounds[i].sounds[4] = "dirtstep4";
                    foleySounds[i].sounds[5] = "dirtstep5";
                }
                else if (foleySounds[i].type == FoleySoundType.FootGrass)
                {
                    foleySounds[i].sounds[0] = "woodstep0";
                    foleySounds[i].sounds[1] = "woodstep1";
                    foleySounds[i].sounds[2] = "woodstep2";
                    foleySounds[i].sounds[3] = "woodstep3";
                    foleySounds[i].sounds[4] = "woodstep4";
                    foleySounds[i].sounds[5] = "woodstep5";
                }
            }
        }

        #endregion

        #region Update and Draw
        /// <summary>
        /// qIndex picks the qBuffer and healthBarTransform slot written this frame; the draw
        /// methods must be given the same index to read it. Only a local player is simulated, but
        /// every player gets its one-shot flags cleared and m_Ready set at the end.
        /// </summary>
        public void Update(GameTime gameTime, int qIndex)
        {
            if (m_IsLocal)
            {
                if (GameplayScreen.currentLevel.IsEditorMode)
                {
                    // In editor mode the position jumps straight to m_NewPos and the angles are
                    // not turned into a direction, so m_Dir keeps its last value.
                    m_Pos = m_NewPos;
                }
                else if (GameplayScreen.currentLevel.LeveLoaded == 3)
                {
                    // Pitch is clamped to ±80 degrees, e.g. 95 becomes 80, which also keeps the
                    // flattened direction used for matTrans below from shrinking to zero length.
                    if (m_Angles.Y > 80.0f) m_Angles.Y = 80.0f;
                    else if (m_Angles.Y < -80.0f) m_Angles.Y = -80.0f;

                    // Yaw rotates unit Z about Y, the right axis is up × yawed direction, and
                    // pitching about that axis gives m_Dir; with yaw 90 and pitch 0, m_Dir comes
                    // out as unit X.
                    Matrix.CreateRotationY(MathHelper.ToRadians(m_Angles.X), out matYaw);
                    Vector3.Transform(ref tmpVectorUnitZ, ref matYaw, out tmpDir);

                    Vector3.Cross(ref vecUp, ref tmpDir, out vecRight);

                    Matrix.CreateFromAxisAngle(ref vecRight, MathHelper.ToRadians(m_Angles.Y), out matPitch);
                    Vector3.Transform(ref tmpDir, ref matPitch, out m_Dir);
                }

                // Drains 0.00025 per real millisecond, so a full unit lasts 4 seconds, and stops
                // at zero.
                healthMeter -= (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.00025f;
                if (healthMeter < 0) healthMeter = 0;

                // Keeping health at or above zero holds DrawWeaponUI's bar fill within 0..0.25.
                if (health <= 0) health = 0;

                // Awards a life each time the score gains more than 600 since the last award. From
                // a mark of 0, score 601 gives a life and moves the mark to 601. newLifePoints is
                // static, so every player shares one mark.
                if ((score - newLifePoints) > 600)
                {
                    numOfLives++;
                    newLifePoints = score;
                }

                // A score of 9999 or more is capped and ends the run. The controlling player,
                // which need not be this one, stops playing and is unpaused, gameplay ends, and
                // the high-score menu opens with that player's score.
                if (score >= 9999)
                {
                    score = 9999;

                    EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPlaying = false;
                    EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsReady = false;

                    GameplayScreen.EndGamePlay();
                    MenuMgr.HiddenAll();
                    MenuMgr.MakeActive(Menus.HighScore);

                    MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn);
                    HighScoreMenu.newHighScore = EngineGame.m_Players[(int)EngineGame.controllingPlayer].score;
                    MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn);
                    EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPaused = false;
                }


                // Running adds 1.0 per second of game time. At 2.5 the out-of-breath cue plays
                // once if ipInduranceFlag is set, and the meter then keeps rising whether running
                // or not; past 3.5 it drops to 1.75. From 0, 2.5 s of running reaches 2.5, and
                // about a second later it falls back to 1.75.
                if (induranceMeter >= 2.5f)
                {
                    if (ipInduranceFlag == true)
                    {
                        ipInduranceFlag = false;

                        soundOutOfBreath = EngineGame.m_SoundBank.GetCue("sound_outofbreath");
                        soundOutOfBreath.Play();
                    }

                    induranceMeter += (float)EngineGame.m_CurrentGameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

                    if (induranceMeter > 3.5f)
                    {
                        induranceMeter = 1.75f;
                    }
                }
                else if (ipRun == true)
                {
                    induranceMeter += (float)EngineGame.m_CurrentGameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                }
                else if (induranceMeter > 0.0f)
                {
                    induranceMeter -= (float)EngineGame.m_CurrentGameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                }

                // Speeds under 0.01 snap to zero, which also stops footstep timing below.
                if (m_Speed < 0.01f) m_Speed = 0.0f;
                // The jump clock runs at 2.0 per real second whether or not a jump is in progress.
                ipJumpTimer += (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.002f;


                // A new jump starts only when ipJump is set and the clock has passed 2.0, one
                // second after the last start. ipJump is cleared at the end of every Update, so
                // input has to set it again before the Update where it should count.
                if (ipJump && ipJumpTimer > 2.0f)       //reset jumpping flag
                {
                    ipJump = false;
                    jumpAccel = 0.0f;
                    ipJumpTimer = 0.0f;
                }

                // For the first half second (clock below 1.0) a velocity accumulates sin(3t+2)*2.5
                // each frame and moves both positions. At t=0 it adds about +2.27, the sine
                // crosses zero near t=0.38, and at t=1 it adds about -2.40, so the rise turns into
                // a fall.
                if (ipJumpTimer < 1.0f)
                {
                    jumpAccel += (float)Math.Sin((ipJumpTimer * 3) + 2) * 2.500f;
                    m_Pos.Y += jumpAccel;
                    m_NewPos.Y += jumpAccel;
                }


                // The footstep timer drains by speed × ms × 0.00075: at speed 1 a timer of 1.0
                // lasts about 1333 ms, and at speed 0 no steps play.
                soundTimer -= ((m_Speed) * (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.00075f);


                //set time
                if (soundTimer < 0.0f)
                {
                    // Running refills to 0.75 instead of 1.0, so the gap between steps is a
                    // quarter shorter at the same speed.
                    if (playerStance == PlayerStance.Run)
                        soundTimer = 0.75f;
                    else
                        soundTimer = 1.0f;

                    // Steps cycle through the six FootDirt cues of entry 0 and wrap to the first
                    // after the last.
                    foleySounds[0].currentIndex++;

                    if (foleySounds[0].currentIndex >= foleySounds[0].numSounds)
                        foleySounds[0].currentIndex = 0;

                    // Each new cue goes into the next of four soundCue slots, so the last four
                    // step cues stay referenced; the slot index wraps from 3 back to 0.
                    soundCue[curSoundCueIndex] = EngineGame.m_SoundBank.GetCue(foleySounds[0].sounds[foleySounds[0].currentIndex]);
                    soundCue[curSoundCueIndex].Play();

                    curSoundCueIndex++;
                    if (curSoundCueIndex > 3)
                        curSoundCueIndex = 0;
                }

                // The bob phase advances 0.01 rad per ms walking with amplitude 1, or 0.0195 rad
                // per ms running with amplitude 2.25; other stances leave the phase unchanged.
                if (playerStance == PlayerStance.Walk)
                {
                    playerHeadJog += (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.01f;
                    playerHeadJogYOffset = (float)Math.Cos(playerHeadJog);
                }
                else if (playerStance == PlayerStance.Run)
                {
                    playerHeadJog += (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.0195f;
                    playerHeadJogYOffset = (float)Math.Cos(playerHeadJog) * 2.25f;
                }


                // The camera origin is the position raised by the bob. Afterwards the offset keeps
                // 99% of itself each Update, so in stances without a bob it fades out over later
                // frames.
                cameraHeadJog = m_Pos;
                cameraHeadJog.Y += playerHeadJogYOffset;
                playerHeadJogYOffset = MathHelper.Lerp(playerHeadJogYOffset, 0, 0.01f);

                //calculate matricies
                tmpDir = m_Dir; tmpDir.Y = 0.0f; tmpDir.Normalize();
                // Forward is the full look direction. Right comes from the flattened direction so
                // it stays horizontal, and Up is Right × Forward, giving an orthogonal basis at
                // the bobbed eye point.
                matTrans = Matrix.Identity;
                matTrans.Forward = m_Dir;
                matTrans.Right = Vector3.Cross(tmpDir, Vector3.UnitY);
                matTrans.Up = Vector3.Cross(matTrans.Right, m_Dir);
                matTrans.Translation = cameraHeadJog;

                // Stance follows input unless a melee is running, which ends only through
                // IsMaleeDone below. Scoping (right mouse or m_Scope) picks IdleScope or WalkScope
                // at the 0.5 speed split, but running overrides both with Run.
                if (playerStance != PlayerStance.Malee)
                {
                    if (input.mouseRightButton == input.BUTTON_DOWN || m_Scope == true)
                    {
                        if (ipRun == false)
                        {
                            if (m_Speed < 0.5f)
                                playerStance = PlayerStance.IdleScope;
                            else
                                playerStance = PlayerStance.WalkScope;
                        }
                        else
                            playerStance = PlayerStance.Run;
                    }
                    else
                    {
                        if (ipRun == false)
                        {
                            if (m_Speed < 0.5f)
                                playerStance = PlayerStance.Idle;
                            else
                                playerStance = PlayerStance.Walk;
                        }
                        else
                            playerStance = PlayerStance.Run;
                    }
                }

                // Health bar placement starts 20 units down the camera's Up and 20 up in world Y.
                // Then (-15, -6, -80) is added after rotating it by the camera orientation alone,
                // with translation zeroed. Because Forward is stored negated in the third row,
                // local -80 Z lands 80 units ahead, 15 to the left and 6 down.
                tmpTransUpdate = matTrans;
                tmpOffsetUpdate = matTrans.Translation - (matTrans.Up * 20.0f);
                tmpOffsetUpdate.Y += 20.0f;
                tmpTransUpdate.Translation = Vector3.Zero;
                healthBarTransform[qIndex] = matTrans;

                tmpUIOffset = Vector3.Transform(new Vector3(-15.0f, -6.0f, -80.0f), tmpTransUpdate);
                healthBarTransform[qIndex].Translation = tmpOffsetUpdate + tmpUIOffset;

                UnloackMachanic.UpdateTransform(ref matTrans, qIndex);

                // Weapons.Update gets the fire flags and stance, receives matTrans by reference
                // and outputs matCamera. The flags are cleared right after, so each fire request
                // reaches the weapon in one Update only.
                fpsWeapon.Update(gameTime, qIndex, ipFire, ipSingleFire, playerStance, ref matTrans, out matCamera, this);
                ipFire = false;
                ipSingleFire = false;

                // A melee stance returns to Idle once the weapon reports the swing finished; the
                // stance selection above then runs again next Update.
                if (playerStance == PlayerStance.Malee)
                {
                    if (fpsWeapon.IsMaleeDone())
                    {
                        playerStance = PlayerStance.Idle;
                    }
                }

                // Each field of view is clamped to 0.1..3.0 radians because
                // CreatePerspectiveFieldOfView accepts only angles strictly between 0 and π. The
                // main projection uses fFOV, both weapon projections use fsightedFOV, and all have
                // far plane 100000.
                float fFovAdj = fpsWeapon.fFOV;
                if (fFovAdj < 0.1f) fFovAdj = 0.1f;
                else if (fFovAdj > 3.0f) fFovAdj = 3.0f;
                Matrix.CreatePerspectiveFieldOfView(fFovAdj, m_AspectRatio, 1.0f, 100000.0f, out m_Projection);

                fFovAdj = fpsWeapon.fsightedFOV;
                if (fFovAdj < 0.1f) fFovAdj = 0.1f;
                else if (fFovAdj > 3.0f) fFovAdj = 3.0f;
                Matrix.CreatePerspectiveFieldOfView(fFovAdj, m_AspectRatio, 1.0f, 100000.0f, out m_WepProjection);

                fFovAdj = fpsWeapon.fsightedFOV;
                if (fFovAdj < 0.1f) fFovAdj = 0.1f;
                else if (fFovAdj > 3.0f) fFovAdj = 3.0f;
                Matrix.CreatePerspectiveFieldOfView(fFovAdj, m_AspectRatio, 1.0f, 100000.0f, out m_WepSightedProjection);

                //calculate light matricies
                float yawAngle;
                // While the unlock mode draws, light matrices follow the unlock camera, with yaw
                // as its angle from unit Z in degrees; otherwise they follow the player, with
                // m_Angles.X as yaw.
                if (UnloackMachanic.IsDrawUnlockMode())
                {
                    yawAngle = MathHelper.ToDegrees(math.AngleBetweenVectors(tmpVectorUnitZ, UnloackMachanic.unlockCamera.cameraDirection));
                    CalculateLightMatrices(ref UnloackMachanic.unlockCamera.cameraPosition, ref UnloackMachanic.unlockCamera.cameraDirection, yawAngle, qIndex);
                }
                else
                    CalculateLightMatrices(ref m_Pos, ref m_Dir, m_Angles.X, qIndex);

                // Publishes this frame's camera frame, positions, direction and angles into slot
                // qIndex for the draw methods.
                qBuffer[qIndex].weapon = matTrans;
                qBuffer[qIndex].pos = m_Pos;
                qBuffer[qIndex].newPos = m_NewPos;
                qBuffer[qIndex].dir = m_Dir;
                qBuffer[qIndex].angles = m_Angles;

                if (!GameplayScreen.currentLevel.IsEditorMode)
                {
                    // A dead player's camera sinks 3 units per Update while the offset is under
                    // 50, so it stops at 51 after 17 Updates (16 × 3 = 48, then one more step).
                    if (health <= 0 && tmpDeathOffset < 50.0f)
                    {
                        tmpDeathOffset += 3.0f;
                    }

                    // The look point is 5000 units ahead of tmpTranslation as left by the previous
                    // Update, lowered by the death offset and raised 20; tmpTranslation is
                    // reassigned further down this block.
                    tmpTranslation.Y -= tmpDeathOffset;
                    lastCameraLookPoint = tmpTranslation + (matTrans.Forward * 5000.0f) + Vector3.UnitY * 20.0f;

                    // The eye sits on the camera frame, moved along Forward by the weapon's
                    // sighted offset X and raised 20, then lowered by the death offset.
                    tmpTranslation = matTrans.Translation + matTrans.Forward * fpsWeapon.fsightedOffset.X + Vector3.UnitY * 20.0f;
                    tmpTranslation.Y -= tmpDeathOffset;
                    qBuffer[qIndex].view = Matrix.CreateLookAt(tmpTranslation, this.lastCameraLookPoint, Vector3.UnitY);
                    // The UI camera uses the eye without the death drop and a fixed 45 degree,
                    // 1..1000 projection, so the HUD has its own depth range.
                    tmpTranslation = matTrans.Translation + Vector3.UnitY * 20.0f;
                    Matrix.CreatePerspectiveFieldOfView(0.7853982f, m_AspectRatio, 1.0f, 1000.0f, out UIProjection);
                    qBuffer[qIndex].uiViewProjection = Matrix.CreateLookAt(tmpTranslation, lastCameraLookPoint, Vector3.UnitY) * UIProjection;
                }
                else
                {
                    // The editor view looks from the raw position along m_Dir, with no bob, death
                    // offset or UI matrix.
                    tmpDir = m_Dir;
                    tmpDir.Normalize();
                    qBuffer[qIndex].view = Matrix.CreateLookAt(m_Pos, m_Pos + (tmpDir * 5000.0f), Vector3.UnitY);
                    qBuffer[qIndex].uiViewProjection = Matrix.Identity;
                }

                // The unlock camera replaces the view. In both branches the view frustum uses
                // m_Projection, and the two light frustums use the view and projection pairs built
                // by CalculateLightMatrices.
                if (UnloackMachanic.IsDrawUnlockMode())
                {
                    qBuffer[qIndex].view = UnloackMachanic.unlockCamera.cameraView;
                    qBuffer[qIndex].frustum.Matrix = qBuffer[qIndex].view * m_Projection;
                    qBuffer[qIndex].lightFrustum.Matrix = qBuffer[qIndex].lightView * qBuffer[qIndex].lightProjection;
                    qBuffer[qIndex].lightFrustum2.Matrix = qBuffer[qIndex].lightView2 * qBuffer[qIndex].lightProjection2;

                }
                else
                {
                    qBuffer[qIndex].frustum.Matrix = qBuffer[qIndex].view * m_Projection;
                    qBuffer[qIndex].lightFrustum.Matrix = qBuffer[qIndex].lightView * qBuffer[qIndex].lightProjection;
                    qBuffer[qIndex].lightFrustum2.Matrix = qBuffer[qIndex].lightView2 * qBuffer[qIndex].lightProjection2;

                }

                // Reload and next-weapon requests act in one Update and are then cleared.
                if (ipReload)
                {
                    ipReload = false;
                    fpsWeapon.Reload();
                }

                if (ipNextWeapon == true)
                {
                    ipNextWeapon = false;
                    fpsWeapon.NextWeapon(false, WeaponTypes.SW50);
                }

                // Sound Engine Update           
                EngineGame.audioManager.Listener.Position = qBuffer[qIndex].pos * 20.0f;
                // The listener follows the slot just written: its position is the player position
                // scaled by 20, and its velocity is set to the facing direction.
                EngineGame.audioManager.Listener.Forward = qBuffer[qIndex].dir;
                EngineGame.audioManager.Listener.Up = Vector3.UnitY;
                EngineGame.audioManager.Listener.Velocity = qBuffer[qIndex].dir;
            }

            // Runs for every player: it records the angles, clears the one-shot inputs and sets
            // m_Ready so that Draw will render.
            m_LastAngles = m_Angles;
            this.ipJump = false;
            this.ipKick = false;
            this.ipPunch = false;
            this.ipWalk = false;
            this.ipSSLeft = false;
            this.ipSSRight = false;
            m_Ready = true;

            // While the system Guide overlay is open the player is marked paused; nothing in this
            // method unpauses it.
            if (Guide.IsVisible)
            {
                m_IsPaused = true;
            }
        }

        /// <summary>
        /// Builds two orthographic shadow cameras for slot qIndex. Each aims at a point ahead of
        /// pos along the flattened dir, 150 units for the first and 800 for the second. Each sits
        /// 5000 units back along GameplayScreen.lightDirection and covers depth 0..7500.
        /// </summary>
        public void CalculateLightMatrices(ref Vector3 pos, ref Vector3 dir, float yawAngle, int qIndex)
        {
            float size = 5000.0f;
            lightLookAt = dir;
            lightLookAt.Y = 0;
            lightLookAt.Normalize();
            lightLookAt = pos + (lightLookAt * 150.0f);
            lightPosition = lightLookAt - (GameplayScreen.lightDirection * size);

            qBuffer[qIndex].lightPos = lightPosition;
            qBuffer[qIndex].lightView = Matrix.CreateLookAt(lightPosition, lightLookAt, tmpVectorUp);

            float farPlane = size * 1.5f;
            float nearPlane = size * 0.0f;
            // The 3072 × 2048 box has bottom 1024 and top -1024, which flips Y in light space.
            qBuffer[qIndex].lightProjection = Matrix.CreateOrthographicOffCenter(-1536, 1536, 1024, -1024, nearPlane, farPlane);
           
            float pitchAngle = 0.0f;
            float distance = 0.0f;
           
            // Pitch and distance are zero, so qPitch is identity and M24 stays 0, leaving a roll
            // of -yaw degrees about Z followed by a scale. An X/Y scale of 5.5 shrinks the covered
            // area to about 559 × 372 units, giving the near pass finer detail.
            Quaternion.CreateFromAxisAngle(ref tmpVectorUnitZ, MathHelper.ToRadians(-yawAngle), out qYaw);
            Quaternion.CreateFromAxisAngle(ref tmpVectorUnitX, pitchAngle, out qPitch);
            Quaternion.Multiply(ref qPitch, ref qYaw, out qYawPitch);
            Matrix.CreateFromQuaternion(ref qYawPitch, out mRotate);
            mScale.M24 = distance;
            mScale.M11 = 5.50f;                     
            mScale.M22 = 5.50f;                     
            mScale.M33 = 1.00f;                       
            // With XNA's row vectors, points are rotated first, then scaled, then projected.
            qBuffer[qIndex].lightProjection = mRotate * mScale * qBuffer[qIndex].lightProjection;

            //secound pass light
            lightLookAt = dir;
            // The second pass repeats the setup 800 units ahead with scale 1.75, covering about
            // 1755 × 1170 units.
            lightLookAt.Y = 0;
            lightLookAt.Normalize();
            lightLookAt = pos + (lightLookAt * 800.0f);
            lightPosition = lightLookAt - (GameplayScreen.lightDirection * size);
            qBuffer[qIndex].lightView2 = Matrix.CreateLookAt(lightPosition, lightLookAt, tmpVectorUp);
            qBuffer[qIndex].lightProjection2 = Matrix.CreateOrthographicOffCenter(-1536, 1536, 1024, -1024, nearPlane, farPlane);

            pitchAngle = 0.0f;
            distance = 0.0f;

            Quaternion.CreateFromAxisAngle(ref tmpVectorUnitZ, MathHelper.ToRadians(-yawAngle), out qYaw);
            Quaternion.CreateFromAxisAngle(ref tmpVectorUnitX, pitchAngle, out qPitch);
            Quaternion.Multiply(ref qPitch, ref qYaw, out qYawPitch);
            Matrix.CreateFromQuaternion(ref qYawPitch, out mRotate);
            mScale.M24 = distance;
            mScale.M11 = 1.75f;
            mScale.M22 = 1.75f;
            mScale.M33 = 1.00f;
            qBuffer[qIndex].lightProjection2 = mRotate * mScale * qBuffer[qIndex].lightProjection2;
        }

        /// <summary>
        /// Renders the character model for slot qIndex with normal mapping and culling off; it
        /// returns early until Update has set m_Ready.
        /// </summary>
        public void Draw(ref Matrix view, ref Matrix projection, int qIndex)
        {
            if (!m_Ready) return;
            EngineGame.EffectParametersStruct effectParams = EngineGame.m_EffectParams;

            EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.None;
            EngineGame.m_Effect.CurrentTechnique = effectParams.T_NormalMapping;
            EngineGame.m_EffectParams.Texture0.SetValue(charDiffTex);
            EngineGame.m_EffectParams.Texture1.SetValue(charNormTex);
            EngineGame.m_EffectParams.matView.SetValue(view);
            EngineGame.m_EffectParams.matProj.SetValue(projection);
            // Bone transforms are copied into a freshly allocated array on every call.
            Matrix[] transforms = new Matrix[charModel.Bones.Count];
            charModel.CopyAbsoluteBoneTransformsTo(transforms);

            Matrix world = Matrix.Identity;
            // The world orientation is yaw only: the slot's direction with Y removed and Up fixed
            // to world up, so looking up or down does not tilt the body.
            Vector3 tmpDir = qBuffer[qIndex].dir;

            tmpDir.Y = 0.0f;
            tmpDir.Normalize();
            world.Forward = tmpDir; ;
            world.Right = Vector3.Cross(tmpDir, Vector3.Up);
            world.Up = Vector3.Up;

            foreach (ModelMesh mesh in charModel.Meshes)

            {
                // Each mesh starts from the player's world, so it carries only its own bone
                // transform.
                Matrix meshWorld = transforms[mesh.ParentBone.Index] * world;
                // Each mesh's translation is replaced by the player position 38 units lower, so
                // bone translations are dropped and all meshes share that anchor.
                meshWorld.Translation = m_Pos + new Vector3(0.0f, -38f, 0.0f);
                EngineGame.m_EffectParams.matWorld.SetValue(meshWorld);

                mesh.Draw();
            }
        }

        /// <summary>
        /// Draws nothing during the player-death phase. Scoped stances use the sighted projection
        /// and the others the weapon projection. Afterwards m_Projection is put back, so later
        /// draws using MaterialParams see the main projection.
        /// </summary>
        public void DrawWeapon(int renderPass, int qIndex)
        {
            if (WaveMachanic.InPlayerDeath) return;

            if (playerStance == PlayerStance.IdleScope || playerStance == PlayerStance.WalkScope)
            {
                EngineGame.MaterialParams.matProj.SetValue(m_WepSightedProjection);
            }
            else
            {
                EngineGame.MaterialParams.matProj.SetValue(m_WepProjection);
            }

            fpsWeapon.Draw(renderPass, qIndex);

            EngineGame.MaterialParams.matProj.SetValue(m_Projection);
        }

        /// <summary>
        /// One health bar world matrix per qBuffer slot, written by Update and read by
        /// DrawWeaponUI.
        /// </summary>
        private Matrix[] healthBarTransform = new Matrix[2];
        public void DrawWeaponUI(int renderPass, int qIndex)
        {
            // The fill is missing health × 0.0025, capped at 1: health 100 gives 0, 60 gives 0.1
            // and 0 gives 0.25; it is passed to the shader as a UV offset.
            float currentHealthValue = (100 - health); currentHealthValue *= 0.0025f;
            currentHealthValue = currentHealthValue < 1 ? currentHealthValue : 1;
            fpsWeapon.DrawUI(renderPass, qIndex);
            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
            EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawWeaponUI;
            // The effect is begun before pass 2. Parameters changed inside the active pass need
            // CommitChanges before each draw, and the two End calls close in reverse order.
            EngineGame.m_Effect.Begin();

            tmpPassHealth = EngineGame.m_EffectParams.T_DrawWeaponUI.Passes[2];
            tmpPassHealth.Begin();
            for (int i = 0; i < modelHealthUI.Meshes.Count; i++)
            {
                ModelMesh mesh = modelHealthUI.Meshes[i];
                EngineGame.m_EffectParams.weaponBulletUVOffset.SetValue(currentHealthValue);          

                tmpDrawWepUI = transformHealthUI[mesh.ParentBone.Index] * healthBarTransform[qIndex];
                EngineGame.m_EffectParams.matWorld.SetValue(tmpDrawWepUI);
                EngineGame.m_Effect.CommitChanges();

                // Each mesh is drawn by hand from its first mesh part only, binding the index
                // buffer, vertex declaration and vertex stream 0.
                EngineGame.GetDevice().Indices = mesh.IndexBuffer;
                EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                EngineGame.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, 0, mesh.MeshParts[0].VertexStride);
                EngineGame.GetDevice().DrawIndexedPrimitives(PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0,
                    mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
            }

            tmpPassHealth.End();
            EngineGame.m_Effect.End();
        }

        /// <summary>
        /// Computes world matrices for the three avatars around selected on the selection carousel,
        /// taking one of four offset sets by this player's controller index.
        /// </summary>
        public void DrawMenu(GameTime gameTime, Vector3 position, int selected, float scrollTransition)
        {
            Matrix view = Matrix.CreateLookAt(new Vector3(-5.0f, 0.0f, 0.0f), new Vector3(1.0f, 0.0f, 0.0f), Vector3.Up);
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, EngineGame.m_DefaultViewport.AspectRatio, 0.01f, 200.0f);
            Matrix rotYMat = Matrix.CreateRotationY(MathHelper.PiOver2);
            // Neighbours wrap around: selected 0 gives left 16, and selected 16 gives right 0.
            int idLeft = selected - 1 < 0 ? (MAX_AVATARS - 1) : selected - 1;
            int idRight = selected + 1 > (MAX_AVATARS - 1) ? 0 : selected + 1;

            // All avatars turn 90 degrees about Y; the middle one keeps full size and the side
            // ones are scaled to 0.65.
            Matrix midWorld = rotYMat;
            midWorld.Translation = playerOffsetMid[(int)m_ControllerIndex];
            rotYMat *= Matrix.CreateScale(0.65f);

            Matrix leftWorld, rightWorld;
            leftWorld = rotYMat; leftWorld.Translation = playerOffsetLeft[(int)m_ControllerIndex];
            rightWorld = rotYMat; rightWorld.Translation = playerOffsetRight[(int)m_ControllerIndex];
            Matrix zeroWorld, leftWorldTarget, midWorldTarget, rightWorldTarget;
            Matrix currentWorld = Matrix.Identity;

            // A positive t in (0,1] slides each model one slot left by blending matrices and
            // offsets. The middle moves to the left slot and the right one to the middle. The old
            // left model collapses to zero scale while a new one grows in at the right. At t = 0.5
            // the middle model sits halfway between its own offset and the left one.
            if (scrollTransition > 0.0f)
            {       // to the right transtion
                leftWorldTarget = leftWorld * Matrix.CreateScale(0.0f) * scrollTransition + leftWorld * (1.0f - scrollTransition);
                leftWorldTarget.Translation = playerOffsetLeft[(int)m_ControllerIndex];

                midWorldTarget = leftWorld * scrollTransition + midWorld * (1.0f - scrollTransition);
                midWorldTarget.Translation = playerOffsetLeft[(int)m_ControllerIndex] * scrollTransition + playerOffsetMid[(int)m_ControllerIndex] * (1.0f - scrollTransition);

                rightWorldTarget = midWorld * scrollTransition + rightWorld * (1.0f - scrollTransition);
                rightWorldTarget.Translation = playerOffsetMid[(int)m_ControllerIndex] * scrollTransition + playerOffsetRight[(int)m_ControllerIndex] * (1.0f - scrollTransition);

                zeroWorld = rightWorld * scrollTransition + rightWorld * Matrix.CreateScale(0.0f) * (1.0f - scrollTransition);

                zeroWorld.Translation = playerOffsetRight[(int)m_ControllerIndex];
            }
            else if (scrollTransition < 0.0f)
            {     // to the left transition   
                // Negative values mirror the motion to the right, with |t| as the blend weight.
                scrollTransition *= -1.0f;
                leftWorldTarget = midWorld * scrollTransition + leftWorld * (1.0f - scrollTransition);
                leftWorldTarget.Translation = playerOffsetMid[(int)m_ControllerIndex] * scrollTransition + playerOffsetLeft[(int)m_ControllerIndex] * (1.0f - scrollTransition);

                midWorldTarget = rightWorld * scrollTransition + midWorld * (1.0f - scrollTransition);
                midWorldTarget.Translation = playerOffsetRight[(int)m_ControllerIndex] * scrollTransition + playerOffsetMid[(int)m_ControllerIndex] * (1.0f - scrollTransition);

                rightWorldTarget = leftWorld * Matrix.CreateScale(0.0f) * scrollTransition + rightWorld * (1.0f - scrollTransition);
                rightWorldTarget.Translation = playerOffsetRight[(int)m_ControllerIndex];

                zeroWorld = leftWorld * scrollTransition + leftWorld * Matrix.CreateScale(0.0f) * (1.0f - scrollTransition);
                zeroWorld.Translation = playerOffsetLeft[(int)m_ControllerIndex];
            }
            else
            {
                // With no scroll, each model keeps its own slot.
                leftWorldTarget = leftWorld;
                midWorldTarget = midWorld;
                rightWorldTarget = rightWorld;
            }
        }
        #endregion

        #region UnlockMachanic
        /// <summary>
        /// Acts only while ipBButton is set. Ammo refills when UseUnlockObject accepts the use.
        /// Health rises 0.5 per call to at most 100, e.g. 99.8 becomes 100. At full health the
        /// &amp;&amp; stops before UseUnlockObject, so the pickup is not used. A type whose value
        /// is below SkipToNextWeapons and reaches the last test is cast to WeaponTypes, so the two
        /// enums must line up.
        /// </summary>
        public void UnlockItem(UnlockTypes unlockType, int id)
        {
            if (ipBButton == true)
            {
                if (unlockType == UnlockTypes.Ammo && UnloackMachanic.UseUnlockObject(unlockType, id))
                {
                    fpsWeapon.RefillAmmo();
                }
                else if (health < 100 && unlockType == UnlockTypes.Health && UnloackMachanic.UseUnlockObject(unlockType, id))
                {
                    health += 0.5f;
                    if (health > 100)
                        health = 100;
                }
                else if (unlockType < UnlockTypes.SkipToNextWeapons)
                {
                    fpsWeapon.SwapSecoundaryWeapon((WeaponTypes)unlockType);
                }
            }
        }
        #endregion

        #region helper variables
        /// <summary>
        /// The footstep tables and cue ring are static, shared by every player and rebuilt by each
        /// LoadContent call.
        /// </summary>
        static FoleySound[] foleySounds = new FoleySound[5];
        static int curSoundCueIndex = 0;
        /// <summary>
        /// Cue counts per FoleySoundType in enum order; the first three must be at least 6, because
        /// LoadContent writes six names into each of them.
        /// </summary>
        static int[] foleyNumSounds = { 6, 6, 6, 4, 1 };
        static Cue[] soundCue = new Cue[4];
        static Random m_Random = new Random();
        /// <summary>
        /// Static scratch from here on is overwritten by every player's Update or
        /// CalculateLightMatrices call, so each value has meaning only within the call that set it.
        /// </summary>
        static Matrix matTrans = Matrix.Identity;
        static List<Entity> hitEntities = new List<Entity>();
        static List<Vector3> hitLocations = new List<Vector3>();
        static List<Vector3> hitNormals = new List<Vector3>();
        static List<float> hitTimes = new List<float>();
        static Vector3 raycastPos = new Vector3(0.0f, 2048.0f, 0.0f);     //raise it up for safety
        static Vector3 tmpDir = Vector3.Zero;
        static Vector3 vecRight = Vector3.Zero;
        static Vector3 vecUp = Vector3.Up;
        static Matrix matWorld = Matrix.Identity;
        static Matrix matYaw = Matrix.Identity;
        static Matrix matPitch = Matrix.Identity;
        static Matrix matCamera = Matrix.Identity;
        static float distance = 0.0f;
        static Vector3 cameraHeadJog = Vector3.Zero;

        /// <summary>
        /// Per instance, unlike its neighbours; Update reads the value left by the previous frame
        /// before reassigning it.
        /// </summary>
        Vector3 tmpTranslation = Vector3.Zero;
        static Vector3 hitLocation = Vector3.Zero;
        static Vector3 hitNormal = Vector3.Zero;
        static Vector3 testHitLocation = Vector3.Zero;
        static Vector3 testHitNormal = Vector3.Zero;
        static Vector3 sweep = Vector3.Zero;
        static Vector3 startingLocation = Vector3.Zero;
        static Vector3 seperationAxis = Vector3.Zero;
        static Vector3 centerPosition = Vector3.Zero;
        static Vector3 lightPosition = Vector3.Zero;
        static Vector3 lightLookAt = Vector3.Zero;

        static Quaternion orientation = Quaternion.Identity;
        static Quaternion qYaw = Quaternion.Identity;
        static Quaternion qPitch = Quaternion.Identity;
        static Quaternion qYawPitch = Quaternion.Identity;
        static Matrix mRotate = Matrix.Identity;
        /// <summary>
        /// CalculateLightMatrices sets only M11, M22, M33 and M24; every other element stays as in
        /// the identity.
        /// </summary>
        static Matrix mScale = Matrix.Identity;
        static Vector3 tmpCameraAt = Vector3.Zero;
        
        static Vector3 tmpVectorUp = Vector3.Up;
        static Vector3 tmpVectorUnitX = Vector3.UnitX;
        static Vector3 tmpVectorUnitY = Vector3.UnitY;
        static Vector3 tmpVectorUnitZ = Vector3.UnitZ;
        static string[] renderTypes = { "norenderable", "normal", "environment", "ambient" };
        static Model modelHealthUI;
        private static Matrix[] transformHealthUI;
        /// <summary>
        /// Each table holds four offsets indexed by m_ControllerIndex, so only controller indices 0
        /// to 3 fit.
        /// </summary>
        private static Vector3[] playerOffsetMid = { new Vector3(1, 0, -1.5f), new Vector3(1, 0, 1.5f), new Vector3(1, -1.8f, -1.5f), new Vector3(1, -1.8f, 1.5f) };
        private static Vector3[] playerOffsetLeft = { new Vector3(1, 0, -2.5f), new Vector3(1, 0, 0.5f), new Vector3(1, -1.8f, -2.5f), new Vector3(1, -1.8f, 0.5f) };
        private static Vector3[] playerOffsetRight = { new Vector3(1, 0, -0.5f), new Vector3(1, 0, 2.5f), new Vector3(1, -1.8f, -0.5f), new Vector3(1, -1.8f, 2.5f) };

        /// <summary>
        /// A 45 degree projection for HUD elements, rebuilt on every non-editor Update and shared
        /// by all players.
        /// </summary>
        public static Matrix UIProjection;

        private static bool choosableListInit = false;

        public Weapons fpsWeapon = new Weapons();
        private Model tst;
        private Matrix[] tstTrans;
        private Animation tstAnim;
        private Texture2D tstDiff;
        private Texture2D tstNorm;
        public Animation charAnim = new Animation();
        public CharacterController characterController;
        public Capsule FPSCapsule;
        public Capsule FPSCollision;
        public float tmpDeathOffset = 0;
        public static int newLifePoints = 0;
        #endregion

        private int avatarIndex;
        public GamerOptionsMenu gamerOptionsMenu;
        public PauseMenu pauseMenu;

        public bool flyMode;
        /// <summary>
        /// Update keeps it at or above zero, and UnlockItem caps its increases at 100.
        /// </summary>
        public float health = 100;
        public Model charModel;
        public Texture2D charDiffTex;
        public Texture2D charNormTex;
        public Texture2D holoScope;
        public float induranceMeter;
        public float healthMeter;
        public int score;
        public int numOfLives;

        public string m_GamerTag;
        /// <summary>
        /// Set at the end of every Update; Draw renders nothing while it is false.
        /// </summary>
        public bool m_Ready;
        public bool m_Valid;
        public bool m_IsConnected;
        public bool m_IsLocal;
        public bool m_IsPaused;
        public bool m_IsPlaying;
        public bool m_IsReady;

        public PlayerIndex m_ControllerIndex;
        public int m_PlayerIndex;

        public GamePadState lastControllerState = new GamePadState();

        public bool m_Scope;
        public float m_GravityAccel;
        public float m_Speed;
        public Vector3 m_Pos;
        public Vector3 m_NewPos;
        public Vector3 m_Angles;
        public Vector3 m_LastAngles;
        public Vector3 m_Dir = Vector3.UnitX;
        public Vector3 lastCameraLookPoint = Vector3.Zero;
        public Matrix m_Projection;
        public Matrix m_WepProjection;
        public Matrix m_WepSightedProjection;
        public Viewport m_Viewport;
        /// <summary>
        /// 16:9 by default; every projection that Update builds uses it.
        /// </summary>
        public float m_AspectRatio = 1.7777f;
        public PlayerDataBuffer[] qBuffer = new PlayerDataBuffer[2];

        public int selectionJoin;
        public int selectionContinue;

        /// <summary>
        /// The ip* flags are input requests. Update clears the one-shot ones: fire, reload, next
        /// weapon, jump, kick, punch, walk, ipSSLeft and ipSSRight. It leaves held ones such as
        /// ipRun and ipBButton as set.
        /// </summary>
        public bool ipBButton;
        public bool ipMalee;
        public bool ipFire;
        public bool ipSingleFire;
        public bool ipJump;
        public bool ipRun;
        public bool ipInduranceFlag;
        public bool ipPunch;
        public bool ipKick;
        public bool ipWalk;
        public bool ipSSLeft;
        public bool ipSSRight;
        public float ipInputTimer;
        public float ipTimer;
        public float jumpAccel;
        /// <summary>
        /// The jump clock counts 2 units per second; the jump arc runs while it is below 1.0.
        /// </summary>
        public float ipJumpTimer;
        public bool ipReload;
        public bool ipNextWeapon;
        public float ipSpeed;
        public float ipMoveFB;
        public float ipMoveLR;
        public float playerHeadJog;
        public float playerHeadJogYOffset;
        public PlayerStance playerStance;
        public int selectedEntry;
        /// <summary>
        /// Time left until the next footstep, in speed-scaled units; a new step plays once it drops
        /// below zero.
        /// </summary>
        private float soundTimer;
        static Cue soundOutOfBreath;

        //temp all static
        private static Entity candidate = null;
        private static Matrix tmpTransUpdate;
        private static Vector3 tmpOffsetUpdate;
        private static Vector3 tmpUIOffset;
        private static EffectPass tmpPassHealth;
        private static Matrix tmpDrawWepUI;
    }
}
