// Stand-in for the XNA Skinned Model sample: SkinnedModel.AnimationPlayer with the game's additions (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework;

namespace SkinnedModel
{
    /// <summary>
    /// Plays a clip in a loop on a skeleton and gives its bone, world and skin transforms, plus
    /// short procedural kicks of single bones (recoil, flinches).
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData m_Data;
        private AnimationClip m_Clip;
        private TimeSpan m_Time;
        private int m_Keyframe;
        private bool m_BlendOutReached;

        private Matrix[] m_Bones;
        private Matrix[] m_World;
        private Matrix[] m_Skin;

        // Per bone: the kick's rotation vector (axis times angle) at its start, its length and the
        // time it has left, in seconds.
        private Vector3[] m_Kick;
        private float[] m_KickLength;
        private float[] m_KickLeft;

        /// <summary>A player with no clip, posed at the bind pose.</summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            SetSkinningData(skinningData);
        }

        /// <summary>The clip playing, or null.</summary>
        public AnimationClip CurrentClip
        {
            get { return m_Clip; }
        }

        /// <summary>True once the clip has played to its end, until the next StartClip.</summary>
        public bool BlendOutReached
        {
            get { return m_BlendOutReached; }
        }

        /// <summary>Starts a clip from its beginning at the bind pose; null leaves the player without a clip.</summary>
        public void StartClip(AnimationClip clip)
        {
            m_Clip = clip;
            m_Time = TimeSpan.Zero;
            m_BlendOutReached = false;
            Rewind();
        }

        /// <summary>
        /// Moves to another skeleton and keeps the clip and its time. The pose restarts from the
        /// bind pose and the keyframes up to the current time are played again at the next Update.
        /// </summary>
        public void SetSkinningData(SkinningData skinningData)
        {
            m_Data = skinningData;
            int count = skinningData.BindPose.Count;
            if (m_Bones == null || m_Bones.Length != count)
            {
                m_Bones = new Matrix[count];
                m_World = new Matrix[count];
                m_Skin = new Matrix[count];
                m_Kick = new Vector3[count];
                m_KickLength = new float[count];
                m_KickLeft = new float[count];
            }
            Rewind();
            Pose(Matrix.Identity, 0f);
        }

        /// <summary>
        /// Advances the clip by time (or to time, if not relative), looping at its end, and poses
        /// the skeleton under rootTransform. Without a clip the last pose is kept.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            if (m_Clip == null)
            {
                return;
            }
            TimeSpan elapsed = relativeToCurrentTime ? time : time - m_Time;
            if (relativeToCurrentTime)
            {
                time += m_Time;
            }
            if (time < m_Time)
            {
                Rewind();
            }
            TimeSpan duration = m_Clip.Duration;
            if (time >= duration)
            {
                m_BlendOutReached = true;
                time = duration > TimeSpan.Zero ? TimeSpan.FromTicks(time.Ticks % duration.Ticks) : TimeSpan.Zero;
                Rewind();
            }
            m_Time = time;
            while (m_Keyframe < m_Clip.Keyframes.Count && m_Clip.Keyframes[m_Keyframe].Time <= time)
            {
                Keyframe k = m_Clip.Keyframes[m_Keyframe++];
                // Clips come from separate animation models; bones this skeleton lacks are skipped.
                if (k.Bone < m_Bones.Length)
                {
                    m_Bones[k.Bone] = k.Transform;
                }
            }
            Pose(rootTransform, Math.Max(0f, (float)elapsed.TotalSeconds));
        }

        /// <summary>
        /// Kicks a bone about an axis in its own space: force is the kick's speed in radians a
        /// second and timeScale its length in tenths of a second. The bone swings out at once by
        /// force times that length and comes back over it; a new kick adds to what is left of the last.
        /// </summary>
        public void AddForce(ref Vector3 axis, float force, float timeScale, int bone)
        {
            if (bone < 0 || bone >= m_Kick.Length || axis.LengthSquared() == 0f || timeScale <= 0f)
            {
                return;
            }
            float length = timeScale * 0.1f;
            Vector3 left = m_KickLeft[bone] > 0f ? m_Kick[bone] * (m_KickLeft[bone] / m_KickLength[bone]) : Vector3.Zero;
            m_Kick[bone] = left + Vector3.Normalize(axis) * (force * length);
            m_KickLength[bone] = length;
            m_KickLeft[bone] = length;
        }

        /// <summary>The player's own array of bone world transforms, as last posed.</summary>
        public Matrix[] GetWorldTransforms()
        {
            return m_World;
        }

        /// <summary>The player's own array of skin transforms (inverse bind pose times world).</summary>
        public Matrix[] GetSkinTransforms()
        {
            return m_Skin;
        }

        /// <summary>
        /// Writes into skinTransforms the skin transforms of world transforms given by the caller
        /// (one per bone), making the array if it is missing or short.
        /// </summary>
        public void GetUserSkinTransforms(ref Matrix[] userWorldTransforms, ref Matrix[] skinTransforms)
        {
            int count = Math.Min(m_Skin.Length, userWorldTransforms.Length);
            if (skinTransforms == null || skinTransforms.Length < count)
            {
                skinTransforms = new Matrix[count];
            }
            for (int i = 0; i < count; i++)
            {
                skinTransforms[i] = m_Data.InverseBindPose[i] * userWorldTransforms[i];
            }
        }

        // Back to the bind pose, to play the keyframes again from the clip's start.
        private void Rewind()
        {
            m_Keyframe = 0;
            m_Data.BindPose.CopyTo(m_Bones);
        }

        // World = bone (with its kick) x parent's world, the root under rootTransform; skin =
        // inverse bind pose x world. Kicks run down by the elapsed seconds.
        private void Pose(Matrix rootTransform, float seconds)
        {
            for (int i = 0; i < m_Bones.Length; i++)
            {
                Matrix local = m_Bones[i];
                if (m_KickLeft[i] > 0f)
                {
                    m_KickLeft[i] -= seconds;
                    Vector3 kick = m_Kick[i] * (Math.Max(m_KickLeft[i], 0f) / m_KickLength[i]);
                    float angle = kick.Length();
                    if (angle > 0f)
                    {
                        local = Matrix.CreateFromAxisAngle(kick * (1f / angle), angle) * local;
                    }
                }
                int parent = m_Data.SkeletonHierarchy[i];
                m_World[i] = local * (parent < 0 ? rootTransform : m_World[parent]);
                m_Skin[i] = m_Data.InverseBindPose[i] * m_World[i];
            }
        }
    }
}
