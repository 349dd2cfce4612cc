/*
 * Holds two plain data classes. UnlockParameters keeps an unlockable item's wave gating, per-wave
 * use counts and display data. UnlockCameraParameters keeps the camera, door and fade state for a
 * door-unlock sequence. FadeToState moves that sequence between UnlockCameraState values: it runs
 * the fade-out timer down first, then switches state, then ramps the fade-in timer up.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;

namespace Engine
{
    public class UnlockParameters
    {
        public UnlockParameters()
        {
        }

        /// <summary>
        /// Sets only the type; every other field keeps its default value.
        /// </summary>
        public UnlockParameters(UnlockTypes t)
        {
            type = t;
        }

        public int Id;
        public bool locked;
        public UnlockTypes type;
        public int unlockWave;
        public int numUsesPerWave;
        public int curUseThisWave;
        public float refreshTime;
        public string name;
        public float alphaBlend;
        public Vector3 pos;
        public Vector3 screenPos;
        public Matrix transform;
        public Matrix transformSave;
        public object renderObject;        // what we are displaying in the world
        public object icon;                // how this thing is displayed when we make hardpoint select
    }

    public class UnlockCameraParameters
    {
        public enum UnlockCameraState
        {
            InActive,
            MoveToDoor,
            UnlockDoor,
            MoveToPlayer,
            TransitionDone
        }

        public UnlockCameraState state;

        //door we opening
        public int unlockIndex;

        //door open rotation
        public float doorAngle;
        public float doorTimer;
        public float fadeInTimer;
        public float fadeOutTimer;

        //camera parameters
        public Vector3 cameraPosition;
        public Vector3 cameraDirection;
        public Matrix cameraView;
        public Matrix cameraProjection;
        public Matrix renderObjMatrix;

        //unlock door is it renders
        public XBoxPropObject renderObj;

        /// <summary>
        /// Starts inactive with both timers at zero and identity view and projection matrices.
        /// </summary>
        public UnlockCameraParameters()
        {
            fadeInTimer = 0f;
            fadeOutTimer = 0f;
            state = UnlockCameraState.InActive;
            cameraView = Matrix.Identity;
            cameraProjection = Matrix.Identity;
        }

        public bool FadeToState(UnlockCameraState s, float eTime)
        {
            if(fadeOutTimer > 0f)
            {
                // Both timers move at 1.5 per unit of eTime, so a full fade of 1 takes about 0.67
                // units.
                fadeOutTimer -= eTime * 1.5f;
                if(fadeOutTimer <= 0f)
                {
                    fadeOutTimer = 0f;
                    fadeInTimer = 0f;
                    // The state changes only here, and only once the fade-out ends. This call
                    // still returns false, and the fade-in starts on the next call.
                    state = s;
                }
            }
            else
            {
                if (fadeInTimer < 1f)
                {
                    fadeInTimer += eTime * 1.5f;
                    // With eTime 0.25 the fade-in goes 0.375, 0.75, then 1.125, which is clamped
                    // to 1, so only that third call returns true.
                    if (fadeInTimer >= 1f)
                    {
                        fadeInTimer = 1f;
                        return true;
                    }
                }
            }

            // Also reached on every call after the fade-in has already reached 1.
            return false;
        }
    }
}
