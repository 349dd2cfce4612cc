/*
 * Plain data record for one weapon, holding its type and unlock kind, view and aim settings,
 * models and textures, ammo counts, firing and recoil values, animations and sound cues. It has no
 * behaviour of its own; the only values fixed here are the three fire-mode constants.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public class WeaponParams
    {
        public WeaponTypes wepType;

        public UnlockTypes wepUnlock;

        public float fov;

        public float sighted_fov;

        public Vector3 sighted_offset;
        
        public Model model;

        public Matrix[] transform;

        public Texture2D diffTex;

        public Texture2D normTex;

        public Model modelUI;

        public Matrix[] transformUI;

        public Vector3 movementRelax;

        public Vector3 movementSightedRelax;

        public int ammoTaotalMax;

        public int ammoClipMax;

        public int ammoTotal;

        public int ammoClip;

        public float damage;

        public float range;

        public float accuracy;

        public float accuracySighted;

        public float accuracyHip;

        public Vector3 recoil;

        public Vector3 recoilSighted;

        public Vector3 muzzleOffset;

        public Vector3 reticleOffset;

        public Vector3 vibrationSingle;

        public Vector3 vibrationFull;

        public float fFOV;

        public float fsightedFOV;

        public Vector3 fsightedOffset;

        public float reflectEnv;

        public float fireRate;

        /// <summary>
        /// Set to one of the FIRE_MODE constants below: 0 for single, 1 for burst, 2 for automatic.
        /// </summary>
        public int fireMode;

        public const int FIRE_MODE_SINGLE = 0;
        public const int FIRE_MODE_BURST = 1;
        public const int FIRE_MODE_AUTO = 2;

        /// <summary>
        /// Ten animation slots, one per weapon action.
        /// </summary>
        public Anim animIdle;
        public Anim animWalk;
        public Anim animScope;
        public Anim animScopeFire;
        public Anim animFire;
        public Anim animRun;
        public Anim animReload;
        public Anim animPullout;
        public Anim animPutaway;
        public Anim animMallee;

        public AudioCue shotSound;

        public AudioCue reloadSound;
    }
}
