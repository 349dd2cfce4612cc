/*
 * Drives skeletal animation for one skinned model by cross-fading between two animation players
 * and reporting when one-off clips end. A static table maps each Anim value to a clip name, flags
 * and blend settings. Initialize loads every clip into that table once and binds both players to
 * the model, so it must run before PlayAnimation or Update. PlayAnimation starts a requested clip
 * on player 1 and sets a blend weight, and each Update advances the players, mixes their bone
 * transforms with that weight and counts the weight down until the players swap. When a one-off
 * clip reaches its blend-out point, Update raises AnimationBlendOut and otherwise falls back to
 * the last looping clip or freezes on a death clip.
 */
namespace Engine
{
    using System;
    using System.Runtime.CompilerServices;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    using BEPUphysics;

    using SkinnedModel;

    public class Animation
    {
        /// <summary>
        /// The flags are bit values combined with | in the table and tested with &amp;; an entry
        /// with only AF_CLEAR has no bits set, so it counts as neither one-off nor fire.
        /// </summary>
        const uint AF_CLEAR = 0;
        /// <summary>
        /// A one-off clip cannot be replaced by a non-one-off request unless forced, and when it
        /// reaches blend-out Update raises AnimationBlendOut or restarts the previous clip.
        /// </summary>
        const uint AF_ONEOFF = 1;
        const uint AF_CROUCH = 2;
        const uint AF_CAN_FIRE = 4;
        /// <summary>
        /// Together with AF_ONEOFF, a death clip is not restarted at its end; Update sets
        /// m_DeathAnimDone instead.
        /// </summary>
        const uint AF_DEATH = 8;
        /// <summary>
        /// Fire clips are always forced by PlayAnimation, and during their blend bone 2 is taken
        /// from the new clip unweighted.
        /// </summary>
        const uint AF_FIRE = 16;

        /// <summary>
        /// Once true, Update stops advancing the players and skips blending, so the model keeps its
        /// last computed pose.
        /// </summary>
        bool m_DeathAnimDone;

        /// <summary>
        /// How many players Update advances: 1 while a single clip plays, 2 from PlayAnimation
        /// until the blend weight reaches zero.
        /// </summary>
        int m_NumAnimations;
        /// <summary>
        /// Player 0 holds the clip being shown or faded out and player 1 the clip fading in; the
        /// two are swapped when a blend completes.
        /// </summary>
        AnimationPlayer[] m_AnimationPlayer = new AnimationPlayer[2];
        public Anim m_CurrentAnim;
        /// <summary>
        /// The clip to return to after a one-off ends; PlayAnimation records only non-one-off clips
        /// here.
        /// </summary>
        Anim m_PreviusAnim;
        /// <summary>
        /// Weight of player 0 during a cross-fade, counted down by Update; zero means no blend is
        /// running.
        /// </summary>
        float m_AnimationBlendTime;
        float m_AnimationBlendTimeScale;
        /// <summary>
        /// Bone count of the bound model's bind pose, which bounds every per-bone loop in Update.
        /// </summary>
        int boneCount;

        /// <summary>
        /// One instance is reused for every AnimationBlendOut call; a handler signals that it
        /// started a clip by setting StartedNewAnimation.
        /// </summary>
        public AnimationEventArgs animEventArg = new AnimationEventArgs();

        /// <summary>
        /// Scans the table in increasing Anim order and returns the first value whose entry has
        /// this name, or Anim.Invalid if none does. Several entries share the name "sw50melee", so
        /// that name always resolves to the lowest of them.
        /// </summary>
        public Anim GetAnimation(string animName)
        {
            for (Anim a = Anim.m4Idle; a < Anim.Count; a++)
            {
                if (m_Anims[(int)a].name == animName)
                {
                    return a;
                }
            }
            return Anim.Invalid;
        }

        // retrive a transform value by index
        public Matrix GetTransformByIndex(int q, int index)
        {
            // q picks one of the two m_ModelTransform slots that Update fills by qIndex, and index
            // is the bone within it.
            return m_ModelTransform[q][index];
        }

        public Matrix[] GetTransforms(int q)
        {
            return m_ModelTransform[q];
        }

        public Matrix[] GetWorldTransform(int q)
        {
            // Returns player 0's world transforms, which after a finished blend belong to the
            // current clip.
            return m_AnimationPlayer[0].GetWorldTransforms();
        }

        public void GetWorldTransformBlend(int q, out Matrix m)
        {
            // q is used as a bone index into the blended world transforms; the array is static, so
            // it holds what the most recent Update of any instance wrote.
            m = m_WorldTransformBlend[0][q];
        }

        public void GetUserWorldTransformBlend(ref Matrix[] userWorldTransform, ref Matrix[] worldTransform)
        {
            // Both arrays are passed on to player 0 only, so player 1's clip does not contribute
            // here during a blend.
            m_AnimationPlayer[0].GetUserSkinTransforms(ref userWorldTransform, ref worldTransform);
        }

        public event EventHandler<AnimationEventArgs> AnimationBlendOut;


        public void AddForce(ref Vector3 axis, float force, float timeScale, int bone)
        {
            for (int a = 0; a < m_NumAnimations;a++)
            {
                // Every active player receives the force scaled by 2.5, so a force of 4 becomes 10
                // on each; during a blend both clips get it.
                m_AnimationPlayer[a].AddForce(ref axis, force * 2.5f, timeScale, bone);
            }
        }

        /// <summary>
        /// Shared by all instances and indexed by (int)Anim, so the Anim order must match this
        /// order. The clip of each entry is unset here and filled from content by Initialize.
        /// </summary>
        public static AnimationState[] m_Anims = new AnimationState[]{
        new AnimationState("m4idle",                    Animation.AF_CLEAR,                         0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("m4walk",                    Animation.AF_CLEAR,                         0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("m4scope",                   Animation.AF_CLEAR,                         0.00f, 0.50f, null, AnimType.Scope),
        new AnimationState("m4scopefire",               Animation.AF_ONEOFF|Animation.AF_FIRE,      0.00f, 0.10f, null, AnimType.ScopeFire),
        new AnimationState("m4fire",                    Animation.AF_ONEOFF|Animation.AF_FIRE,      0.00f, 0.10f, null, AnimType.Fire),
        new AnimationState("m4run",                     Animation.AF_CLEAR,                         0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("m4reload",                  Animation.AF_ONEOFF,                        0.00f, 0.50f, null, AnimType.Reload),
        new AnimationState("m4pullout",                 Animation.AF_ONEOFF,                        0.00f, 0.15f, null, AnimType.PulloutWeapon),
        new AnimationState("m4putaway",                 Animation.AF_ONEOFF,                        0.00f, 0.15f, null, AnimType.PutawayWeapon),
        new AnimationState("sw50melee",                 Animation.AF_ONEOFF,                        0.00f, 0.15f, null, AnimType.Malle),
        new AnimationState("ak47idle",                  Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("ak47walk",                  Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("ak47scope",                 Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Scope),
        new AnimationState("ak47scopefire",             Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.ScopeFire),
        new AnimationState("ak47fire",                  Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.Fire),
        new AnimationState("ak47run",                   Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("ak47reload",                Animation.AF_ONEOFF,                                0.00f, 0.50f, null, AnimType.Reload),
        new AnimationState("ak47pullout",               Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PulloutWeapon),
        new AnimationState("ak47putaway",               Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PutawayWeapon),
        new AnimationState("sw50melee",                 Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.Malle),
        new AnimationState("sw50idle",                  Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("sw50walk",                  Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("sw50scope",                 Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Scope),
        new AnimationState("sw50scopefire",             Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.ScopeFire),
        new AnimationState("sw50fire",                  Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.Fire),
        new AnimationState("sw50run",                   Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("sw50reload",                Animation.AF_ONEOFF,                                0.00f, 0.75f, null, AnimType.Reload),
        new AnimationState("sw50pullout",               Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PulloutWeapon),
        new AnimationState("sw50putaway",               Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PutawayWeapon),
        new AnimationState("sw50melee",                 Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.Malle),
        new AnimationState("mac10idle",                 Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("mac10walk",                 Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("mac10scope",                Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Scope),
        new AnimationState("mac10scopefire",            Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.ScopeFire),
        new AnimationState("mac10fire",                 Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.Fire),
        new AnimationState("mac10run",                  Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("mac10reload",               Animation.AF_ONEOFF,                                0.00f, 0.50f, null, AnimType.Reload),
        new AnimationState("mac10pullout",              Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PulloutWeapon),
        new AnimationState("mac10putaway",              Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PutawayWeapon),
        new AnimationState("sw50melee",                 Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.Malle),
        new AnimationState("shotgunidle",               Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("shotgunwalk",               Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("shotgunscope",              Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Scope),
        new AnimationState("shotgunscopefire",          Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.ScopeFire),
        new AnimationState("shotgunfire",               Animation.AF_ONEOFF|Animation.AF_FIRE,              0.00f, 0.10f, null, AnimType.Fire),
        new AnimationState("shotgunrun",                Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("shotgunreload",             Animation.AF_ONEOFF,                                0.00f, 0.50f, null, AnimType.Reload),
        new AnimationState("shotgunpullout",            Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PulloutWeapon),
        new AnimationState("shotgunputaway",            Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.PutawayWeapon),
        new AnimationState("sw50melee",                 Animation.AF_ONEOFF,                                0.00f, 0.15f, null, AnimType.Malle),
        new AnimationState("shotgunpump",               Animation.AF_ONEOFF,                                0.00f, 0.9f, null, AnimType.ShotgunPump),
        new AnimationState("shotgunscopepump",          Animation.AF_ONEOFF,                                0.00f, 0.9f, null, AnimType.ShotgunScopePump),
        new AnimationState("shotguninsertshell",        Animation.AF_ONEOFF,                                0.00f, 0.9f, null, AnimType.ShotgunInsertShell),
        new AnimationState("mt_cowboy_idle",            Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Idle),
        new AnimationState("mt_cowboy_walk",            Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Walk),
        new AnimationState("mt_cowboy_run",             Animation.AF_CLEAR,                                 0.00f, 0.50f, null, AnimType.Run),
        new AnimationState("mt_cowboy_attack",          Animation.AF_ONEOFF,                                0.00f, 0.50f, null, AnimType.Attack)
        };

        /// <summary>
        /// Two output pose buffers per instance; Update writes the slot chosen by qIndex and leaves
        /// the other untouched.
        /// </summary>
        private Matrix[][] m_ModelTransform = new Matrix[2][];
        /// <summary>
        /// Static scratch buffers that receive each player's skin transforms every Update, shared
        /// by all instances.
        /// </summary>
        private static Matrix[][] m_TransformBlend = new Matrix[2][];
        private static Matrix[][] m_WorldTransformBlend = new Matrix[2][];

        /// <summary>
        /// Guards the one-time loading of all table clips, which are static and shared.
        /// </summary>
        static bool clipInit = false;
        static bool animationInit = false;
        static bool modelInit = false;
        static int m_AnimPlayerIndex = 0;

        /// <summary>
        /// Static scratch values used while loading clips and binding models; Initialize overwrites
        /// skinningData during loading and reloads it from the model afterwards.
        /// </summary>
        static string animName;
        static Model tmpModel;
        static SkinningData skinningData;

        /// <summary>
        /// Advances the active players, then either cross-fades their poses into
        /// m_ModelTransform[qIndex] or copies player 0 alone and handles the end of a one-off clip,
        /// and finally counts the blend weight down.
        /// </summary>
        public void Update(GameTime gameTime, ref Matrix transform, int qIndex)
        {
            for (int a = 0; a < m_NumAnimations;a++)
            {
                // only update if I am not dead yet
                if (!m_DeathAnimDone)
                {
                    m_AnimationPlayer[a].Update(gameTime.ElapsedGameTime, true, transform);
                }

                // Taken from every active player; the player 1 entries are read only while a blend
                // is running.
                m_TransformBlend[a] = m_AnimationPlayer[a].GetSkinTransforms();
                m_WorldTransformBlend[a] = m_AnimationPlayer[a].GetWorldTransforms();
            }

            if (m_AnimationBlendTime > 0.0f && !m_DeathAnimDone)
            {
                for (int a = 0; a < boneCount;a++)
                {
                    // Player 0 contributes blendTime and player 1 the rest, so with blendTime 0.3
                    // a bone is 0.3 of the old pose plus 0.7 of the new one.
                    m_ModelTransform[qIndex][a] = Matrix.Multiply(m_TransformBlend[0][a], m_AnimationBlendTime);
                    m_WorldTransformBlend[0][a] = Matrix.Multiply(m_WorldTransformBlend[0][a], m_AnimationBlendTime);

                    if (m_NumAnimations > 1)
                    {
                        // For fire clips, bone 2 is not blended. Its skin and world transforms
                        // come straight from player 1, the newly started fire clip, so this bone
                        // follows the shot immediately instead of fading in.
                        if ((m_Anims[(int)m_CurrentAnim].flags & Animation.AF_FIRE) > 0 && a == 2)
                        {
                            m_ModelTransform[qIndex][a] = m_TransformBlend[1][a];
                            m_WorldTransformBlend[0][a] = m_WorldTransformBlend[1][a];
                        }
                        else
                        {
                            m_ModelTransform[qIndex][a] += Matrix.Multiply(m_TransformBlend[1][a], (1.0f - m_AnimationBlendTime));
                            m_WorldTransformBlend[0][a] += Matrix.Multiply(m_WorldTransformBlend[1][a], (1.0f - m_AnimationBlendTime));
                        }
                    }
                }
            }
            else
            {
                for (int a = 0; a < boneCount; a++)
                {
                    // Only skin transforms are copied here; the world buffer for player 0 was
                    // already set in the loop above.
                    m_ModelTransform[qIndex][a] = m_TransformBlend[0][a];
                }

                // if current clip is a one off and we have reached the end blend out
                // start the previous playing animation again if required
                if ((m_Anims[(int)m_CurrentAnim].flags & Animation.AF_ONEOFF) > 0 && m_AnimationPlayer[0].BlendOutReached)
                {
                    // The current clip is reported before any restart, so a handler sees the clip
                    // that is ending.
                    animEventArg.CurrentAnimation = m_CurrentAnim;
                    animEventArg.CurrentAnimationType = m_Anims[(int)m_CurrentAnim].aType;
                    animEventArg.StartedNewAnimation = false;

                    // subscribed event so the owner is warned that the anim is about to blend out so
                    // that it can decide to start a new anim
                    if (AnimationBlendOut != null)
                    {
                        AnimationBlendOut(this, animEventArg);
                    }

                    // The handler may start a clip itself, which resets the blend; only if it did
                    // not does the fallback below run.
                    if (!animEventArg.StartedNewAnimation)
                    {
                        if ((m_Anims[(int)m_CurrentAnim].flags & AF_DEATH) > 0)
                        {
                            m_DeathAnimDone = true;
                        }
                        else
                        {
                            // something went wrong and the subscriber did not restart an anim so do the auto restart from the old stored anim
                            PlayAnimation(m_PreviusAnim, true);
                        }
                    }
                }
            }

            if (m_AnimationBlendTime > 0.0f && !m_DeathAnimDone)
            {
                // The weight falls by 0.005 per millisecond, 5 per second: a 0.50 blend at 16 ms
                // frames loses 0.08 a frame and ends after 7 frames, a 0.10 fire blend after 2.
                m_AnimationBlendTime -= ((float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.005f);
                if (m_AnimationBlendTime <= 0.0f)
                {
                    m_AnimationBlendTime = 0.0f;
                    // Swapping rather than restarting leaves the new clip running on player 0 at
                    // its current time and frees player 1 for the next PlayAnimation.
                    m_NumAnimations = 1;

                    // make the player with just the current anim playing
                    AnimationPlayer tmpAnimPlayer = m_AnimationPlayer[0];
                    m_AnimationPlayer[0] = m_AnimationPlayer[1];
                    m_AnimationPlayer[1] = tmpAnimPlayer;

                    m_AnimationPlayer[1].StartClip(null);
                }
            }
        }

        /// <summary>
        /// Returns true when the clip was started and false when it was refused, which happens when
        /// a one-off is running without force, a blend is still running, or the clip already plays
        /// on player 0.
        /// </summary>
        public bool PlayAnimation(Anim animClip, bool force)
        {
            // Despite its name this describes the requested clip, not the one playing.
            bool currentAnimOneOff = false;
            
            if ((m_Anims[(int)animClip].flags & AF_ONEOFF) > 0)
            {
                currentAnimOneOff = true;
            }

            // With nothing on player 0 yet, the clip starts there directly with no blend and
            // becomes its own previous clip.
            if (m_AnimationPlayer[0].CurrentClip == null)
            {
                m_CurrentAnim = animClip;
                m_PreviusAnim = m_CurrentAnim;
                m_AnimationPlayer[0].StartClip(m_Anims[(int)m_CurrentAnim].clip);
                return true;
            }

            // Making fire clips forced lets each shot restart the fire clip even while it or a
            // blend is still running.
            if ((m_Anims[(int)animClip].flags & AF_FIRE) > 0)
            {
                force = true;
            }

            // only force play the anim if the anim in the anim clip is different, this stops immediate repeats
            // also only allow new anims to start if the last one has been finished or I'm forcing it in, only
            // enter this if statement if we have blend out of regards to OneOff anims as they need to complete
            if (force || currentAnimOneOff || (m_Anims[(int)m_CurrentAnim].flags & AF_ONEOFF) < 1)
            {
                // only allow new anims to start if we have finished the last blend or I'm forcing it in
                if (m_NumAnimations < 2 || force)
                {
                    // The comparison is with player 0's clip, so requesting the clip that is
                    // already shown does nothing unless forced.
                    if (!m_AnimationPlayer[0].CurrentClip.Equals(m_Anims[(int)animClip].clip) || force)
                    {
                        // A one-off is never stored as previous: idle, then fire, then reload
                        // keeps idle as previous, so idle resumes after the reload.
                        if ((m_Anims[(int)m_CurrentAnim].flags & AF_ONEOFF) < 1)
                        {
                            m_PreviusAnim = m_CurrentAnim;
                        }
                        m_CurrentAnim = animClip;
                        m_NumAnimations = 2;
                        // The weight comes from the table entry, so a fire clip blends from 0.10
                        // and an idle clip from 0.50.
                        m_AnimationBlendTime = m_Anims[(int)m_CurrentAnim].blendTime;
                        // Player 0 keeps the old clip, so both poses are available for Update to
                        // mix.
                        m_AnimationPlayer[1].StartClip(m_Anims[(int)m_CurrentAnim].clip);
                        return true;
                    }
                }
            };
            return false;
        }

        /// <summary>
        /// This switches to the clip at once on player 0 with no cross-fade, and it clears player
        /// 1. There is no blend time, so Update shows player 0 alone.
        /// </summary>
        public void DumpAnimationForNew(Anim animClip)
        {
            m_CurrentAnim = animClip;
            // Making the clip its own previous clip means a one-off started this way replays
            // itself if no handler picks a new clip.
            m_PreviusAnim = m_CurrentAnim;
            m_NumAnimations = 1;
            m_AnimationBlendTime = 0.0f;
            m_AnimationPlayer[0].StartClip(m_Anims[(int)m_CurrentAnim].clip);
            m_AnimationPlayer[1].StartClip(null);
        }

        /// <summary>
        /// m.Tag must hold SkinningData; otherwise reading BindPose throws. Clip loading happens
        /// once for the static table, while the two players are created for this model on every
        /// call.
        /// </summary>
        public void Initialize(Model m)
        {
            m_NumAnimations = 1;
            m_AnimationBlendTime = 0.0f;
            m_AnimationBlendTimeScale = 1.0f;

            skinningData = m.Tag as SkinningData;
            boneCount = skinningData.BindPose.Count;

            if (!animationInit)
            {
                for (int a = 0; a < 2; a++)
                {
                    m_ModelTransform[a] = new Matrix[boneCount];
                    for (int c = 0; c < boneCount; c++)
                    {
                        m_ModelTransform[a][c] = (Matrix.Identity);
                    }
                }

                for (int a = 0; a < 2; a++)
                {
                    // A placeholder of 60 identity matrices; Update replaces these arrays with the
                    // players' transforms on its first call.
                    m_TransformBlend[a] = new Matrix[60];
                    for (int c = 0; c < 60; c++)
                    {
                        m_TransformBlend[a][c] = (Matrix.Identity);
                    }
                }

                for (int a = 0; a < 2; a++)
                {
                    m_WorldTransformBlend[a] = new Matrix[60];
                    for (int c = 0; c < 60; c++)
                    {
                        m_WorldTransformBlend[a][c] = (Matrix.Identity);
                    }
                }

                if (!clipInit)
                {
                    for (Anim a = Anim.m4Idle; a < Anim.Count; a++)
                    {
                        // Each table name becomes an asset path under models\animations, and the
                        // clip is read from that asset's skinning data under the key "Take 001".
                        animName = "models\\animations\\" + m_Anims[(int)a].name;
                        tmpModel = EngineGame.m_Content.Load<Model>(animName);
                        skinningData = tmpModel.Tag as SkinningData;
                        m_Anims[(int)a].clip = skinningData.AnimationClips["Take 001"];
                    }
                    clipInit = true;
                }
            }

            // The loading loop overwrote the shared skinningData, so it is read from the model
            // again before the players are created.
            skinningData = m.Tag as SkinningData;
            m_AnimationPlayer[0] = new AnimationPlayer(skinningData);
            skinningData = m.Tag as SkinningData;
            m_AnimationPlayer[1] = new AnimationPlayer(skinningData);
        }

        /// <summary>
        /// This rebinds the existing players to another model without creating new ones. The
        /// current clip state is kept, only the blend is reset, and the transforms take the new
        /// bone count.
        /// </summary>
        public void Set(Model m)
        {
            m_NumAnimations = 1;
            m_AnimationBlendTime = 0.0f;
            m_AnimationBlendTimeScale = 1.0f;

            skinningData = m.Tag as SkinningData;
            boneCount = skinningData.BindPose.Count;
            // Array.Resize keeps existing entries and fills new ones with zero matrices; Update
            // overwrites all boneCount entries of the slot it writes, so the zeros last until
            // then.
            Array.Resize(ref m_ModelTransform[0], boneCount);
            Array.Resize(ref m_ModelTransform[1], boneCount);

            // The players keep their current clips and are only bound to the new skeleton data.
            m_AnimationPlayer[0].SetSkinningData(skinningData);
            m_AnimationPlayer[1].SetSkinningData(skinningData);
        }
    }
}
