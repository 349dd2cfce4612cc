/*
 * Drives a first-person weapon. A static table, built once from parallel per-weapon arrays, holds
 * each weapon's models, tuning and ammo, while each instance tracks the held weapon, fire timer,
 * view sway and field-of-view blend. Update runs every frame with the player's stance and trigger
 * input. It gates firing by fire rate and mode, picks stance animations and moves the weapon with
 * view turns. On a shot it casts one ray, or four shotgun pellets, and applies damage, score,
 * impact effects, recoil and ammo use. Animation end events return through AnimationBlendOut,
 * which finishes weapon swaps, reloads, shotgun pump and shell cycles, and melee hits; Draw and
 * DrawUI reuse the transforms Update stored for the same qIndex.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Engine
{
    /// <summary>
    /// Instance state covers one player's view of the weapon. Ammo and models sit in the static
    /// weapons table, so every instance reads and changes the same ammo counts.
    /// </summary>
    public class Weapons
    {
        /// <summary>
        /// Every array from here to the sound names is indexed by weapon type in one order: M4,
        /// AK47, SW50, Mac10, shotgun. Each array needs at least WeaponTypes.MAX entries in that
        /// order, or Initialize goes out of range or pairs data with the wrong weapon.
        /// </summary>
        public static string[] weaponNames = new string[] { "fpshands_m4\\m4", "fpshands_ak47\\ak47", "fpshands_sw50\\sw50", "fpshands_mac10\\mac10", "fpshands_shotgun\\shotgun" };
        public static string[] weaponUINames = new string[] { "fpshands_m4\\ui_weaponm4", "fpshands_ak47\\ui_weaponak", "fpshands_sw50\\ui_weaponsw", "fpshands_mac10\\ui_weaponmac10", "fpshands_shotgun\\ui_weaponshotgun" };
        public static UnlockTypes[] weaponUnlock = new UnlockTypes[] { UnlockTypes.M4, UnlockTypes.AK47, UnlockTypes.SW50, UnlockTypes.Mac10, UnlockTypes.ShotGun };
        /// <summary>
        /// Sway limits. Update clamps the stored turn sway to plus or minus X horizontally and plus
        /// or minus Y vertically before easing it; Z is not read.
        /// </summary>
        public static Vector3[] weaponMovementRelax = new Vector3[] { new Vector3(0.9f, 1.1f, 0.0f), new Vector3(0.9f, 1.1f, 0.0f), new Vector3(0.7f, 1.1f, 0.0f), new Vector3(0.9f, 1.1f, 0.0f), new Vector3(0.9f, 1.1f, 0.0f) };
        public static Vector3[] weaponMovementSightedRelax = new Vector3[] { new Vector3(0.15f, 0.9f, 0.0f), new Vector3(0.25f, 0.9f, 0.0f), new Vector3(0.4f, 0.9f, 0.0f), new Vector3(0.4f, 0.9f, 0.0f), new Vector3(0.4f, 0.9f, 0.0f) };
        /// <summary>
        /// Reserve and clip sizes. Initialize starts every weapon full, and RefillAmmo restores
        /// both.
        /// </summary>
        public static int[] ammoMaxTotal = new int[] { 90, 90, 99, 90, 50 };
        public static int[] ammoMaxClip = new int[] { 30, 30, 8, 30, 9 };
        /// <summary>
        /// Damage scales a base hit of 500 per ray in Update. Range is the distance beyond which
        /// that hit falls off in proportion.
        /// </summary>
        public static float[] weaponDamage = new float[] { 0.9f, 0.7f, 0.50f, 0.20f, 1.0f };
        public static float[] weaponRange = new float[] { 3000.0f, 800.0f, 600.0f, 600.0f, 400.0f };
        /// <summary>
        /// Only weaponAccuracy seeds wepAccuracy in Set, and it becomes wepReticleStance after a
        /// pullout. While the trigger is held, Update eases wepAccuracy toward the hip or sighted
        /// value; higher means a tighter spread.
        /// </summary>
        public static float[] weaponAccuracy = new float[] { 0.98f, 0.75f, 0.95f, 0.80f, 0.40f };
        public static float[] accuracySighted = new float[] { 0.98f, 0.78f, 0.95f, 0.80f, 0.40f };
        public static float[] accuracyHip = new float[] { 0.5f, 0.25f, 0.5f, 0.30f, 0.05f };
        /// <summary>
        /// Recoil components as Update reads them: X is the largest sideways kick, Y the upward
        /// kick, and Z is passed as the second force argument to both kicks.
        /// </summary>
        public static Vector3[] weaponRecoil = new Vector3[] { new Vector3(0.012f, 0.051f, 2.5f), new Vector3(0.012f, 0.0515f, 2.5f), new Vector3(0.034f, 0.082f, 2.5f), new Vector3(0.012f, 0.051f, 2.5f), new Vector3(0.035f, 0.0515f, 4.0f) };
        public static Vector3[] weaponRecoilSighted = new Vector3[] { new Vector3(0.015f, 0.05f, 1.5f), new Vector3(0.015f, 0.05f, 1.5f), new Vector3(0.02f, 0.15f, 1.5f), new Vector3(0.01f, 0.05f, 1.5f), new Vector3(0.02f, 0.05f, 2.0f) };
        /// <summary>
        /// Seconds between shots, compared against wepFireTimer. 0.07 allows about 14 shots per
        /// second.
        /// </summary>
        public static float[] fireRate = new float[] { 0.070f, 0.070f, 0.080f, 0.070f, 0.15f };
        public static float[] weaponReflective = new float[] { 0.1f, 0.25f, 0.28f, 0.50f, 0.2f };
        /// <summary>
        /// Offsets in the frame of animation bone 16. The muzzle point places the flash; the
        /// reticle point becomes the ray origin and tracer start while aiming down sights.
        /// </summary>
        public static Vector3[] weaponMuzzlePos = new Vector3[] { new Vector3(25.84f, -35.50f, -5.39f), new Vector3(9.50f, -34.50f, -2.0f), new Vector3(20.0f, -26.0f, 0.0f), new Vector3(18.0f, -30.0f, 3.0f), new Vector3(30.0f, -40f, 6f) };
        public static Vector3[] weaponReticlePos = new Vector3[] { new Vector3(15.0f, 8.0f, 0.0f), new Vector3(20.0f, 0.0f, 0.0f), new Vector3(22f, -38f, 0f), new Vector3(19f, -10f, -2f), new Vector3(19f, -10f, -2f) };
        /// <summary>
        /// The Single vector is used when this frame's input is singleFire, and the Full vector
        /// otherwise. Its X, Y and Z go to the vibration call in that order.
        /// </summary>
        public static Vector3[] weaponVibrationSingle = new Vector3[] { new Vector3(2.0f, 1.0f, 0.3f), new Vector3(2.0f, 1.0f, 0.3f), new Vector3(1.5f, 1f, 0), new Vector3(2.0f, 1.0f, 0.3f), new Vector3(2.0f, 1.0f, 0.0f) };
        public static Vector3[] weaponVibrationFull = new Vector3[] { new Vector3(0.5f, 0.5f, 0.25f), new Vector3(0.5f, 0.5f, 0.25f), new Vector3(0.75f, 0.5f, 0.25f), new Vector3(0.5f, 0.5f, 0.25f), new Vector3(0.75f, 0.5f, 0.25f) };

        /// <summary>
        /// One row per weapon, with columns in the order Initialize reads them: idle, walk, scope,
        /// scope fire, fire, run, reload, pullout, putaway, melee. The shotgun's reload column is
        /// its insert-shell clip, which AnimationBlendOut loops one shell at a time.
        /// </summary>
        public static Anim[,] anims = { { Anim.m4Idle, Anim.m4Walk, Anim.m4Scope, Anim.m4ScopeFire, Anim.m4Fire, Anim.m4Run, Anim.m4Reload, Anim.m4Pullout, Anim.m4Putaway, Anim.m4Malle },
                           { Anim.ak47Idle, Anim.ak47Walk, Anim.ak47Scope, Anim.ak47ScopeFire, Anim.ak47Fire, Anim.ak47Run, Anim.ak47Reload, Anim.ak47Pullout, Anim.ak47Putaway, Anim.ak47Malle },
                           { Anim.sw50Idle, Anim.sw50Walk, Anim.sw50Scope, Anim.sw50ScopeFire, Anim.sw50Fire, Anim.sw50Run, Anim.sw50Reload, Anim.sw50Pullout, Anim.sw50Putaway, Anim.sw50Malle },
                           { Anim.mac10Idle, Anim.mac10Walk, Anim.mac10Scope, Anim.mac10ScopeFire, Anim.mac10Fire, Anim.mac10Run, Anim.mac10Reload, Anim.mac10Pullout, Anim.mac10Putaway, Anim.mac10Malle },
                           { Anim.shotgunIdle, Anim.shotgunWalk, Anim.shotgunScope, Anim.shotgunScopeFire, Anim.shotgunFire, Anim.shotgunRun, Anim.shotguninsertshell, Anim.shotgunPullout, Anim.shotgunPutaway, Anim.shotgunMalle } };

        public static string[] weaponSounds = new string[]  { "m4_fire",
                                               "ak_fire",
                                               "sw_fire",
                                               "mac10_fire",
                                               "shotgun_fire",};

        public static string[] reloadSounds = new string[]  { "m4_reload",
                                               "ak_reload",
                                               "sw_reload",
                                               "mac10_reload",
                                               "shotgun_reload"};


        /// <summary>
        /// Shared per-weapon state filled by Initialize. Nothing is created here, so any use before
        /// Initialize finds null entries.
        /// </summary>
        static WeaponParams[] weapons = new WeaponParams[(int)WeaponTypes.MAX];

        public bool IsMaleeDone()
        {
            return maleeDone;
        }
       
        /// <summary>
        /// Call once, before any instance calls Set, because Set and every later method index into
        /// the weapons table built here.
        /// </summary>
        public static void Initialize()
        {
            textureUI = EngineGame.m_Content.Load<Texture2D>("textures\\ui_weapon");
            // For each weapon, this loads the models and textures, tags the meshes, copies the
            // tuning arrays and wires the animations and sounds.
            for (int x = 0; x < (int)WeaponTypes.MAX; x++)
            {
                weapons[x] = new WeaponParams();
                weapons[x].model = EngineGame.m_Content.Load<Model>("models\\character\\" + weaponNames[x]);
                weapons[x].diffTex = EngineGame.m_Content.Load<Texture2D>("textures\\character\\" + weaponNames[x]);
                weapons[x].normTex = EngineGame.m_Content.Load<Texture2D>("textures\\character\\" + weaponNames[x] + "_norm");
                
                // Absolute bone transforms are captured once. DrawUI uses the UI model's
                // transforms to place each counter mesh.
                weapons[x].transform = new Matrix[weapons[x].model.Bones.Count];
                weapons[x].model.CopyAbsoluteBoneTransformsTo(weapons[x].transform);

                weapons[x].modelUI = EngineGame.m_Content.Load<Model>("models\\character\\" + weaponUINames[x]);
                weapons[x].transformUI = new Matrix[weapons[x].modelUI.Bones.Count];
                weapons[x].modelUI.CopyAbsoluteBoneTransformsTo(weapons[x].transformUI);

                // Each mesh gets a WeaponsMesh tag built from its name. Draw reads that tag's
                // effectPass and renderType, so every mesh of a weapon model needs one.
                foreach (ModelMesh mesh in weapons[x].model.Meshes)
                {
                    mesh.Tag = new WeaponsMesh();
                    ((WeaponsMesh)mesh.Tag).SetRenderType(mesh.Name);

                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        meshPart.Effect = EngineGame.MaterialEffect;
                    }
                }

                weapons[x].muzzleOffset = weaponMuzzlePos[x];
                weapons[x].reticleOffset = weaponReticlePos[x];
                weapons[x].movementRelax = weaponMovementRelax[x];
                weapons[x].movementSightedRelax = weaponMovementSightedRelax[x];
                weapons[x].ammoTaotalMax = ammoMaxTotal[x];
                weapons[x].ammoClipMax = ammoMaxClip[x];
                // Both counts start at their maximum.
                weapons[x].ammoTotal = weapons[x].ammoTaotalMax;
                weapons[x].ammoClip = weapons[x].ammoClipMax;
                weapons[x].damage = weaponDamage[x];
                weapons[x].range = weaponRange[x];
                weapons[x].accuracy = weaponAccuracy[x];
                weapons[x].accuracySighted = accuracySighted[x];
                weapons[x].accuracyHip = accuracyHip[x];
                weapons[x].recoil = weaponRecoil[x];
                weapons[x].recoilSighted = weaponRecoilSighted[x];
                weapons[x].fireRate = fireRate[x];
                
                // These are the hip targets that Update eases fFOV, fsightedFOV and fsightedOffset
                // back toward when the player is not aiming: pi*0.25 for fov and pi*0.2 for the
                // sighted fov.
                weapons[x].sighted_offset = new Vector3(0, -100.0f, 0.0f );
                weapons[x].sighted_fov = (float)Math.PI*0.2f;
                weapons[x].fov = (float)Math.PI*0.25f;
                weapons[x].wepType = (WeaponTypes)x;
                weapons[x].wepUnlock = weaponUnlock[x];
                weapons[x].reflectEnv = weaponReflective[x];
                weapons[x].vibrationSingle = weaponVibrationSingle[x];
                weapons[x].vibrationFull = weaponVibrationFull[x];

                // Fire mode and aiming targets are picked by matching the exact model path. An
                // entry whose path matches none of these five gets no fireMode, fFOV, fsightedFOV
                // or fsightedOffset from this method.
                if(weaponNames[x] == "fpshands_ak47\\ak47")
                {
                    weapons[x].fireMode = WeaponParams.FIRE_MODE_AUTO;
                    weapons[x].fFOV = 0.5983986f;
                    weapons[x].fsightedFOV = (float)Math.PI / 12.0f;
                    weapons[x].fsightedOffset = new Vector3(0.0f, 0.0f, 0.0f);
                }
                if (weaponNames[x] == "fpshands_m4\\m4")
                {
                    weapons[x].fireMode = WeaponParams.FIRE_MODE_AUTO;
                    weapons[x].fFOV = (float)Math.PI / 6.0f;
                    weapons[x].fsightedFOV = (float)Math.PI * 0.05f;
                    weapons[x].fsightedOffset = new Vector3(-10.0f, 0.0f, 0.0f);
                }
                if (weaponNames[x] == "fpshands_sw50\\sw50")
                {
                    weapons[x].fireMode = WeaponParams.FIRE_MODE_SINGLE;
                    weapons[x].fFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedOffset = new Vector3(0.0f, -100.0f, 0.0f);
                }
                if(weaponNames[x] == "fpshands_mac10\\mac10")
                {
                    weapons[x].fireMode = WeaponParams.FIRE_MODE_AUTO;
                    weapons[x].fFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedOffset = new Vector3(0.0f, 0.0f, 0.0f);
                }
                if(weaponNames[x] == "fpshands_shotgun\\shotgun")
                {
                    weapons[x].fireMode = WeaponParams.FIRE_MODE_SINGLE;
                    weapons[x].fFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedFOV = (float)Math.PI * 0.25f;
                    weapons[x].fsightedOffset = new Vector3(0.0f, 0.0f, 0.0f);
                }


                // Unpacks this weapon's row of the anims table into named fields, in the column
                // order listed there.
                weapons[x].animIdle = anims[x, 0];
                weapons[x].animWalk = anims[x, 1];
                weapons[x].animScope = anims[x, 2];
                weapons[x].animScopeFire = anims[x, 3];
                weapons[x].animFire = anims[x, 4];
                weapons[x].animRun = anims[x, 5];
                weapons[x].animReload = anims[x, 6];
                weapons[x].animPullout = anims[x, 7];
                weapons[x].animPutaway = anims[x, 8];
                weapons[x].animMallee = anims[x, 9];

                // Both cues share the one static soundEmitter, which Update moves every frame, so
                // shot and reload sounds come from the current player position.
                weapons[x].shotSound = new AudioCue(weaponSounds[x], soundEmitter, false);
                weapons[x].reloadSound = new AudioCue(reloadSounds[x], soundEmitter, false);
            }
        }

       /// <summary>
       /// Binds the arm and current-weapon textures, starts the animator on the weapon indexed by
       /// curWeapon (0, the M4, unless set earlier), and resets the view blend and both slots to
       /// the SW50.
       /// </summary>
       public void Set()
       {
            
            fpsArmsDiffTex = EngineGame.m_Content.Load<Texture2D>("textures\\character\\fpshands");
            fpsArmsNormTex = EngineGame.m_Content.Load<Texture2D>("textures\\character\\fpshands_norm");
            
            EngineGame.MaterialParams.fpsHandsDiffuse.SetValue(fpsArmsDiffTex);
            EngineGame.MaterialParams.fpsHandsNormal.SetValue(fpsArmsNormTex);
            EngineGame.MaterialParams.fpsWeaponDiffuse.SetValue(weapons[curWeapon].diffTex);
            EngineGame.MaterialParams.fpsWeaponNormal.SetValue(weapons[curWeapon].normTex);
            // The animator must be given the model before the first PlayAnim; later swaps use
            // fpsAnim.Set in AnimationBlendOut instead.
            fpsAnim.Initialize(weapons[curWeapon].model);
            PlayAnim(weapons[curWeapon].animIdle, false);
            // Every swap, reload, pump and melee step below advances only through this handler.
            fpsAnim.AnimationBlendOut += new EventHandler<AnimationEventArgs>(AnimationBlendOut);
            wepAccuracy = weapons[curWeapon].accuracy;
            fFOV = (float)Math.PI * 0.25f;
            fsightedFOV = (float)Math.PI * 0.25f;
            fsightedOffset = Vector3.Zero;
            primaryWeapon = (int)WeaponTypes.SW50;
            secondaryWeapon = (int)WeaponTypes.SW50;
   
       }
        /// <summary>
        /// Live values eased each Update toward the current weapon's sighted or hip targets, read
        /// by other code for the view.
        /// </summary>
        public  Vector3 fsightedOffset = Vector3.Zero;
        public  float fsightedFOV = (float)Math.PI * 0.25f;
        public  float fFOV = (float)Math.PI * 0.25f;

       
    /// <summary>
    /// Weapon type indices that NextWeapon toggles between. A melee forces a swap to the primary
    /// when neither the held weapon nor the pending one is the SW50.
    /// </summary>
    public int primaryWeapon = (int)WeaponTypes.SW50;
    public  int secondaryWeapon = (int)WeaponTypes.SW50;

    /// <summary>
    /// True from reload start until its animation ends. Update blocks firing and the scope pose
    /// while it is set.
    /// </summary>
    public bool reloading;
    /// <summary>
    /// Set during the shotgun pump and shell-insert sequence. It blocks firing in Update, and
    /// PlayAnim refuses every clip while it is set, so stance animations cannot cut the sequence
    /// short.
    /// </summary>
    public bool shottyPump;

    public PlayerStance currentStance;
    /// <summary>
    /// curWeapon is the held weapon's index into the static table. nextWeapon is the one that
    /// AnimationBlendOut switches to when the putaway clip ends.
    /// </summary>
    public int curWeapon;
    public int nextWeapon;
    public bool wepFired;
    public bool wepFiredLastFrame;
    /// <summary>
    /// Seconds since fire was last allowed. It may go negative after a long pause, which delays the
    /// next shot; see Update.
    /// </summary>
    public float wepFireTimer;
    public int totalAmmo;
    public int clipAmmo;
    /// <summary>
    /// The weapon's base accuracy, refreshed when a pullout ends.
    /// </summary>
    public float wepReticleStance;
    public float wepAccuracy;
    public float wepTargetAccuracy;

    public Animation fpsAnim = new Animation();
    public Model fpsArms;
    public Texture2D fpsArmsDiffTex;
    public Texture2D fpsArmsNormTex;
    public Texture2D fpsDiffTex;
    public Texture2D fpsNormTex;
    /// <summary>
    /// Ring of the last eight cues started by PlaySound, shared by all instances, with
    /// curSoundCueIndex pointing at the next slot to overwrite.
    /// </summary>
    static int curSoundCueIndex = 0;
    static Cue[] soundCue = new Cue[8];

    /// <summary>
    /// Smoothed view-turn sway. X and Y follow the change in player angles and drive the weapon's
    /// offset and tilt.
    /// </summary>
    public Vector3 weaponAngleMovement = Vector3.Zero;

    public Vector3 currentPos = Vector3.Zero;
    public Vector3 currentDir = Vector3.Zero;

    public static Texture2D textureUI;

    public bool weaponSighted;

    int tracerCount = 0;

    /// <summary>
    /// One draw transform per qIndex, so qIndex must be 0 or 1. Update writes the slot and DrawUI
    /// reads it, so each slot needs an Update before its first DrawUI.
    /// </summary>
    static Matrix[] currentDrawTransform = new Matrix[2];

    static WeaponAudioEmitter soundEmitter = new WeaponAudioEmitter();
   
    /// <summary>
    /// Melee gate. A new melee can start only when maleeDone is true. It becomes true when the
    /// melee clip blends out, or once maleeTimerHack passes 2.0.
    /// </summary>
    float maleeTimerHack = 0.0f;
    bool maleeDone = true;

    /// <summary>
    /// The camera out parameter receives the animated camera transform, whose Translation and Left
    /// become the shot origin and direction. The stored position and direction also feed the melee
    /// test.
    /// </summary>
    public void Update(GameTime gameTime, int qIndex, bool autoFire, bool singleFire, PlayerStance playerStance, ref Matrix trans, out Matrix camera, player playerRef)
    {
        // 0.0005 per millisecond gives half a second per real second, a frame of a second or more
        // included. At 16 ms this adds 0.008, so the 2.0 melee timeout is about four seconds.
        float deltaTime = (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.0005f;
        weaponSighted = false;
        // Holds the inverse of this frame's singleFire, not a record of the previous frame. Only
        // the vibration choice below reads it.
        wepFiredLastFrame = !singleFire;
        // Hip accuracy is the default target. The scope branch below replaces it when aiming.
        wepTargetAccuracy = weapons[curWeapon].accuracyHip;
        
        maleeTimerHack += deltaTime;

        if (maleeTimerHack > 2.0f)
        {
            maleeDone = true;
        }

        // Starting a melee cancels any reload. If neither the held weapon nor the pending one is
        // the SW50, it swaps weapons first, and the pullout handler plays the melee clip while the
        // stance is still Malee. Otherwise the melee clip plays at once.
        if (maleeDone && playerStance == PlayerStance.Malee)
        {
            maleeTimerHack = 0.0f;
            maleeDone = false;
            if (reloading) 
            {
                reloading = false;
                shottyPump = false;
                fpsAnim.DumpAnimationForNew(weapons[curWeapon].animIdle);
            }
            if (weapons[curWeapon].wepType != WeaponTypes.SW50 && weapons[nextWeapon].wepType != WeaponTypes.SW50)
            {
                NextWeapon(true, WeaponTypes.SW50);
            }
            else
            {
                PlayAnim(weapons[curWeapon].animMallee, true);
            }
        }
        wepFired = false;
        
        // Seconds, from real elapsed milliseconds.
        wepFireTimer += (float)gameTime.ElapsedRealTime.TotalMilliseconds * 0.001f;
        
        if (!reloading && !shottyPump)
        {
            if (singleFire || autoFire)
            {
                // The timer is spent whenever the trigger is held outside Run and the interval has
                // passed, even if the clip is empty or the input does not match the fire mode.
                if (playerStance != PlayerStance.Run && wepFireTimer > weapons[curWeapon].fireRate)
                {
                    // After a pause longer than two intervals the timer is reset, which adds a
                    // quarter-interval delay. For the M4 (0.07) a timer of 0.5 becomes -0.0175, so
                    // the next shot waits another 0.0875 s. A timer of 0.08 instead drops to 0.01,
                    // which keeps the leftover time for a steady rate.
                    if (wepFireTimer > weapons[curWeapon].fireRate * 2.0f)
                    {
                        wepFireTimer = 0.0f - weapons[curWeapon].fireRate *0.25f;
                    }
                    else
                    {
                        wepFireTimer -= weapons[curWeapon].fireRate;
                    }
                    if (weapons[curWeapon].ammoClip > 0)
                    {
                        // A shot happens only when the input kind matches the mode: singleFire for
                        // single and burst, and autoFire for auto. Burst fires once per singleFire
                        // here.
                        if (singleFire && weapons[curWeapon].fireMode == WeaponParams.FIRE_MODE_SINGLE)
                        {
                            wepFired = true;
                        }
                        else if (singleFire && weapons[curWeapon].fireMode == WeaponParams.FIRE_MODE_BURST)
                        {
                            wepFired = true;
                        }
                        else if (autoFire && weapons[curWeapon].fireMode == WeaponParams.FIRE_MODE_AUTO)
                        {
                            wepFired = true;
                        }
                    }
                    else
                    {
                        // An empty clip turns the local stance into Reload, so the branch below
                        // starts a reload on this same frame.
                        playerStance = PlayerStance.Reload;
                    }
                }
            }

        }


        if (playerStance == PlayerStance.Reload)
        {
            Reload();
        }
        else
        {
            // The scope pose is skipped during a reload, so the reload animation keeps playing.
            if (!reloading && (playerStance == PlayerStance.IdleScope || playerStance == PlayerStance.WalkScope))
            {
                weaponSighted = true;
                wepTargetAccuracy = weapons[curWeapon].accuracySighted;

                if (wepFired)
                {
                    PlayAnim(weapons[curWeapon].animScope, true);
                    PlayAnim(weapons[curWeapon].animScopeFire, false);
                }
                else
                {
                    PlayAnim(weapons[curWeapon].animScope, false);
                }
                // At 16 ms the blend amount is 0.16 for the fov and offset and 0.24 for the
                // sighted fov. It reaches 1 at about 100 ms and 67 ms.
                fFOV = math.fltLerp(fFOV, weapons[curWeapon].fFOV, gameTime.ElapsedGameTime.Milliseconds * 0.01f);
                fsightedFOV = math.fltLerp(fsightedFOV, weapons[curWeapon].fsightedFOV, gameTime.ElapsedGameTime.Milliseconds * 0.015f);
                fsightedOffset = Vector3.Lerp(fsightedOffset, weapons[curWeapon].fsightedOffset, gameTime.ElapsedGameTime.Milliseconds * 0.01f);
            }
            else
            {
                if (playerStance == PlayerStance.Idle)
                {

                    if (wepFired)
                    {
                        PlayAnim(weapons[curWeapon].animIdle, true);
                        PlayAnim(weapons[curWeapon].animFire, false);

                    }
                    else
                    {
                        PlayAnim(weapons[curWeapon].animIdle, false);
                    }
                }
                else if (playerStance == PlayerStance.Walk)
                {
                    if (wepFired)
                    {
                        PlayAnim(weapons[curWeapon].animWalk, true);
                        PlayAnim(weapons[curWeapon].animFire, false);
                    }
                    else
                    {
                        PlayAnim(weapons[curWeapon].animWalk, false);
                    }
                }
                else if (playerStance == PlayerStance.Run)
                {
                    PlayAnim(weapons[curWeapon].animRun, false);
                }

                // The not-aiming branch eases the same three values back toward the hip targets
                // set in Initialize.
                fFOV = math.fltLerp(fFOV, weapons[curWeapon].fov, gameTime.ElapsedGameTime.Milliseconds * 0.01f);
                fsightedFOV = math.fltLerp(fsightedFOV, weapons[curWeapon].sighted_fov, gameTime.ElapsedGameTime.Milliseconds * 0.015f);
                fsightedOffset = Vector3.Lerp(fsightedOffset, weapons[curWeapon].sighted_offset, gameTime.ElapsedGameTime.Milliseconds * 0.01f);
            }
        }


       // tmpInTransUpdate keeps only the orientation of trans, so transforming an offset by it
       // rotates without adding position.
       tmpInTransUpdate = trans;
       tmpOffsetUpdate = trans.Translation - trans.Up * 20.0f;
       tmpOffsetUpdate.Y += 20.0f;
       tmpInTransUpdate.Translation = tmpVectorZero;

       // The UI draw frame starts at the view position, moved 20 units down along trans.Up and 20
       // up in world Y, plus (20, 0, -60) turned into the view's orientation.
       currentDrawTransform[qIndex]=trans; 

       currentDrawTransform[qIndex].Translation = tmpOffsetUpdate;

       Vector3 tmpweaponOffset = new Vector3(20.0f, 0.0f, -60.0f);
       Vector3.Transform(ref tmpweaponOffset, ref tmpInTransUpdate, out tmpweaponOffset);
       currentDrawTransform[qIndex].Translation = tmpOffsetUpdate + tmpweaponOffset;

       // Sighted sway eases more slowly and uses the tighter sighted limits.
       float movementSpeedModifyer = 0.1f;

       tmpWeaponRelax = weapons[curWeapon].movementRelax;
       if(playerStance == PlayerStance.IdleScope || playerStance == PlayerStance.WalkScope)
       {
           movementSpeedModifyer = 0.05f;
           tmpWeaponRelax = weapons[curWeapon].movementSightedRelax;
       }
       // While the view turns, the sway is first clamped to plus or minus the limit and then
       // smoothstepped toward the turn amount. The clamp bounds only the start, so a large turn
       // can carry it past the limit. SmoothStep at 0.1 moves 2.8% of the way, and at 0.05 it
       // moves 0.725%.
       if (playerRef.m_LastAngles.X != playerRef.m_Angles.X)
       {
           if (weaponAngleMovement.X > tmpWeaponRelax.X)
           {
               weaponAngleMovement.X= tmpWeaponRelax.X;
           }
           else if(weaponAngleMovement.X < -tmpWeaponRelax.X)
           {
               weaponAngleMovement.X= -tmpWeaponRelax.X;
           }
           weaponAngleMovement.X= MathHelper.SmoothStep(weaponAngleMovement.X , playerRef.m_LastAngles.X- playerRef.m_Angles.X, movementSpeedModifyer);
       }
       else
       {
           // With no turn the target delta is zero, so the sway decays by 20% each frame: 0.5,
           // 0.4, 0.32.
           weaponAngleMovement.X= MathHelper.Lerp(weaponAngleMovement.X, playerRef.m_LastAngles.X - playerRef.m_Angles.X, 0.2f);
       }
       if (playerRef.m_LastAngles.Y != playerRef.m_Angles.Y)
       {
           if (weaponAngleMovement.Y > tmpWeaponRelax.Y)
           {
                weaponAngleMovement.Y= tmpWeaponRelax.Y;
           }
           else if (weaponAngleMovement.Y < -tmpWeaponRelax.Y)
           {
                weaponAngleMovement.Y= -tmpWeaponRelax.Y;
           }
           weaponAngleMovement.Y= MathHelper.SmoothStep(weaponAngleMovement.Y, playerRef.m_LastAngles.Y- playerRef.m_Angles.Y, movementSpeedModifyer);
        }
        else
        {
            weaponAngleMovement.Y= MathHelper.Lerp(weaponAngleMovement.Y, playerRef.m_LastAngles.Y - playerRef.m_Angles.Y, 0.15f);
        }
        
        // The sway turns the weapon about the view's up axis by -0.1 times X. A sway of 0.5 gives
        // -0.05 radians and shifts the weapon 0.6 along -Right. A vertical sway of 0.5 shifts it
        // 0.25 along -Up.
        tmpMatRotUpdate = Matrix.CreateFromAxisAngle(tmpInTransUpdate.Up, weaponAngleMovement.X * -0.1f);
        Matrix.Multiply(ref tmpInTransUpdate, ref tmpMatRotUpdate, out tmpInTransUpdate);
        
        tmpOffsetUpdate -= trans.Right * (weaponAngleMovement.X * 1.2f);
        tmpOffsetUpdate -= trans.Up * (weaponAngleMovement.Y * 0.5f);
        tmpInTransUpdate.Translation = tmpOffsetUpdate;
        
        // The animator receives the sway-adjusted frame for this qIndex. Draw later reads the bone
        // matrices computed here.
        fpsAnim.Update(gameTime, ref tmpInTransUpdate, qIndex);

        // The camera comes from animator slot 2, so recoil forces added to the animator also move
        // the aim on later frames.
        fpsAnim.GetWorldTransformBlend(2, out camera);
        soundEmitter.Translation = trans.Translation * 20.0f + trans.Forward * 40.0f;
        soundEmitter.Transform = trans;
        // Everything from here to the ammo decrement runs once per shot, whatever the pellet
        // count.
        if (wepFired)
        {
            weapons[curWeapon].shotSound.Play();
            if (!wepFiredLastFrame)
            {
                input.VibrateController((PlayerIndex)playerRef.m_PlayerIndex, weapons[curWeapon].vibrationSingle.X, 0.0f, weapons[curWeapon].vibrationSingle.Y, weapons[curWeapon].vibrationSingle.Z);
            }
            else
            {
                input.VibrateController((PlayerIndex)playerRef.m_PlayerIndex, weapons[curWeapon].vibrationFull.X, 0.0f, weapons[curWeapon].vibrationFull.Y, weapons[curWeapon].vibrationFull.Z);
            }
            // Animation bone 16 is the weapon frame: the muzzle and reticle offsets are
            // transformed by it. While aiming, the shotgun's flash uses a fixed offset of (30,
            // -20, 0) in place of its muzzle offset.
            tmpMuzzleUpdate = fpsAnim.GetTransformByIndex(qIndex, 16);
            tmpDirUpdate = camera.Left;
            muzzlePosUpdate = tmpVectorZero;
            if (weapons[curWeapon].wepType == WeaponTypes.ShotGun && (playerStance == PlayerStance.WalkScope || playerStance == PlayerStance.IdleScope))
            {

                Vector3 tmpSightedMuzzleOffset= new Vector3(30.0f, -20.0f, 0.0f);
                Vector3.Transform(ref tmpSightedMuzzleOffset, ref tmpMuzzleUpdate, out muzzlePosUpdate);
               
            }
            else
            {

                Vector3.Transform(ref weapons[curWeapon].muzzleOffset, ref tmpMuzzleUpdate, out muzzlePosUpdate);
            }
            if (weapons[curWeapon].wepType == WeaponTypes.ShotGun)
            {
                particles.SpawnMuzzleFlashShotty(ref muzzlePosUpdate, ref tmpDirUpdate, false);
            }
            else
            {
                particles.SpawnMuzzleFlash(ref muzzlePosUpdate, ref tmpDirUpdate, false);
            }

            // The shot starts at the camera and points along camera.Left, scaled to length 50 so
            // the spread offsets below stay small beside it.
            tmpPhyE.active = true;
            tmpPhyE.velocity = 1.0f;
            tmpPhyE.type = PhysicsWorld.RayCastStruct.RCT_BULLET;
            tmpPhyE.origin = camera.Translation;
            tmpPhyE.direction = camera.Left * 50.0f;

            float tmpx = 0.0f, tmpy = 0.0f, tmpz = 0.0f;


            // Each axis gets an offset in [-0.5, 0.5) times (1 - accuracy). At accuracy 0.5 that
            // is at most 0.25 against a length of 50, about 0.29 degrees per axis. At accuracy 1.0
            // the shot is exact.
            float deltaAcc =1.0f- wepAccuracy;

            tmpx = ((float)EngineGame.randNum.NextDouble() - 0.5f)*deltaAcc;
            tmpy = ((float)EngineGame.randNum.NextDouble() - 0.5f) * deltaAcc;
            tmpz = ((float)EngineGame.randNum.NextDouble() - 0.5f) * deltaAcc;
            tmpPhyE.direction.X+=tmpx;
            tmpPhyE.direction.Y+=tmpy;
            tmpPhyE.direction.Z+=tmpz;
            tmpPhyE.direction.Normalize();

            // While aiming, the ray origin moves to the reticle point on the weapon.
            // muzzlePosUpdate is overwritten too, so tracers start there as well.
            if (playerStance == PlayerStance.IdleScope || playerStance == PlayerStance.WalkScope)
            {
                tmpRecoil = weapons[curWeapon].recoilSighted;
         
               
                muzzlePosUpdate = weapons[curWeapon].reticleOffset;
                Vector3.Transform(ref muzzlePosUpdate, ref tmpMuzzleUpdate, out muzzlePosUpdate);
                tmpPhyE.origin = muzzlePosUpdate;
            }
            else
            {
                tmpRecoil = weapons[curWeapon].recoil;
            }
            
            tmpRaycastResult.haveHit = false;
            // The shotgun casts four pellets in one shot; every other weapon casts one.
            int rayCount=1;
            if (weapons[curWeapon].wepType == WeaponTypes.ShotGun)
            {
                rayCount = 4;
            }
            for (int x = 0; x < rayCount; x++)
            {
                // Tracers apply only to the M4, AK47 and Mac10. The counter runs 1, 2, 3 (tracer),
                // then 4 resets it to 0, so every fourth round of these weapons shows a tracer.
                if (weapons[curWeapon].wepType != WeaponTypes.ShotGun && weapons[curWeapon].wepType != WeaponTypes.SW50)
                {
                    tracerCount++;
                    if (tracerCount == 3)
                    {
                        particles.SpawnTracerBullet(ref muzzlePosUpdate, ref tmpPhyE.direction, true);
                    }
                    else if (tracerCount > 3) tracerCount = 0;
                }
                PhysicsWorldXBox.Raycast(ref tmpPhyE.origin, ref tmpPhyE.direction, tmpRaycastResult, playerRef.qBuffer[qIndex].ViewFrustumList, playerRef.qBuffer[qIndex].numViewList, false);

                if (tmpRaycastResult.haveHit)
                {
                    if (tmpRaycastResult.hitOnBot)
                    {
                        // The direction is reversed for the blood effect and turned back after
                        // the hit vectors, which use negative factors to make up for it, so the
                        // next shotgun pellet flies forward.
                        tmpPhyE.direction = tmpPhyE.direction * -1.0f;
                        particles.SpawnBulletHitMutant(ref tmpRaycastResult.hitPosition, ref tmpPhyE.direction);
                      
                        // Base hit before weapon scaling. AddHit receives damage times this value,
                        // truncated to an int.
                        float hitDamage = 500.0f;
                        float dist = (tmpRaycastResult.hitBot.Position - tmpPhyE.origin).Length();
                        // Beyond range the hit falls off in proportion. An M4 hit at 6000 units
                        // with range 3000 gives 250, times damage 0.9, so AddHit receives 225.
                        if (dist > weapons[curWeapon].range)
                        {
                            hitDamage *= weapons[curWeapon].range / dist;
                        }
                        // The vectors point along the shot. With the M4's damage of 0.9, the hit
                        // vector has length 67.5 and the impulse has length 27.
                        tmpRaycastResult.hitBot.hitVector =
                                                   tmpPhyE.direction * (weapons[curWeapon].damage * -75.0f);
                        tmpRaycastResult.hitBot.impalseVector =
                            tmpPhyE.direction * (weapons[curWeapon].damage * -30.0f);
                        tmpPhyE.direction = tmpPhyE.direction * -1.0f;

                        // Shotgun pellets that miss the neck deal four times the base. Within
                        // range a pellet gives 2000, so four body pellets total 8000, while a neck
                        // pellet gives 500.
                        if (weapons[curWeapon].wepType == WeaponTypes.ShotGun)
                        {
                            if (tmpRaycastResult.hitBone != PhysicsBoneMap.neck)
                            {
                                hitDamage *= 4.0f;
                            }
                            tmpRaycastResult.hitBot.AddHit(ref tmpHitAxis, 0.0f, tmpRaycastResult.hitBone, (int)(weapons[curWeapon].damage * hitDamage));
                        }
                        else
                        {
                            tmpRaycastResult.hitBot.AddHit(ref tmpHitAxis, 0.0f, tmpRaycastResult.hitBone, (int)(weapons[curWeapon].damage * hitDamage));
                        }

                        // Score counts per ray, so a shotgun shot can score up to 4 points, or 20
                        // when all four pellets hit the neck.
                        if (tmpRaycastResult.hitBone == PhysicsBoneMap.neck)
                        {
                            playerRef.score += 5;

                        }
                        else
                        {
                            playerRef.score ++;
                        }
                    }
                    else
                    {
                        // Terrain gets only a dirt effect. Every other material gets a sticker,
                        // plus a matching effect for metal, concrete, wood and brick.
                        if (tmpRaycastResult.material == MaterialType.Terrian)
                        {
                            particles.SpawnBulletHitDirt(tmpRaycastResult.hitPosition);
                        }
                        else
                        {
                            // The unit direction pulls the sticker one unit back toward the
                            // shooter from the hit point.
                            tmpSticker.position = tmpRaycastResult.hitPosition + tmpPhyE.direction * -1.0f;
                            tmpSticker.normal = tmpRaycastResult.hitNormal;
                            tmpSticker.scale = 5.0f;
                            EngineGame.Stickers.Spawn(ref tmpSticker);
                            if (tmpRaycastResult.material == MaterialType.Metal)
                            {
                                particles.SpawnBulletHitMetal(ref tmpRaycastResult.hitPosition, ref tmpRaycastResult.hitNormal);
                            }
                            else if (tmpRaycastResult.material == MaterialType.Concrete)
                            {
                                particles.SpawnBulletHitRock(ref tmpRaycastResult.hitPosition, ref tmpRaycastResult.hitNormal);
                            }
                            else if (tmpRaycastResult.material == MaterialType.Wood)
                            {
                                particles.SpawnBulletHitWood(ref tmpRaycastResult.hitPosition, ref tmpRaycastResult.hitNormal);
                            }
                            else if (tmpRaycastResult.material == MaterialType.Brick)
                            {
                                particles.SpawnBulletHitRock(ref tmpRaycastResult.hitPosition, ref tmpRaycastResult.hitNormal);
                            }
                        }
                    }
                }

                // The next pellet turns away from the previous pellet's direction, not from the
                // aim. Each axis offset is at most 1 against a length of 15, about 3.8 degrees, so
                // the pellets wander step by step.
                if (weapons[curWeapon].wepType == WeaponTypes.ShotGun)
                {
                    tmpPhyE.direction = tmpPhyE.direction * 15.0f;
                    tmpPhyE.direction.X += ((float)EngineGame.randNum.NextDouble() * 2.0f - 1.0f);
                    tmpPhyE.direction.Y += ((float)EngineGame.randNum.NextDouble() * 2.0f - 1.0f);
                    tmpPhyE.direction.Z += ((float)EngineGame.randNum.NextDouble() * 2.0f - 1.0f);
                    tmpPhyE.direction.Normalize();
                }
            }
            // An upward kick uses recoil Y. The sideways kick uses one random number for both its
            // sign and its size: values under 0.5 kick along -Y with less than half of recoil X,
            // and the rest kick along +Y with half to all of it.
            Vector3 recoilAxis = Vector3.UnitX;
            fpsAnim.AddForce(ref recoilAxis, tmpRecoil.Y, tmpRecoil.Z, 0);
            float tmpRX = (float)EngineGame.randNum.NextDouble();
            if (tmpRX < 0.5f)
            {
                recoilAxis = -Vector3.UnitY;
            }
            else
            {
                recoilAxis = Vector3.UnitY;
            }
            fpsAnim.AddForce(ref recoilAxis, tmpRX * tmpRecoil.X, tmpRecoil.Z, 1);
            // One round per shot, pellets included. The clip cannot go negative because firing
            // required ammoClip above zero.
            weapons[curWeapon].ammoClip--;
        }

        // While the trigger is held, accuracy drifts toward the stance target at 0.005 per
        // millisecond, 0.08 at 16 ms. Released, it returns toward 1.0 twice as fast.
        if (singleFire || autoFire)
        {
            wepAccuracy = MathHelper.Lerp(wepAccuracy, wepTargetAccuracy, gameTime.ElapsedRealTime.Milliseconds * 0.005f);
        }
        else
        {
            wepAccuracy = MathHelper.Lerp(wepAccuracy, 1.0f, gameTime.ElapsedRealTime.Milliseconds * 0.01f);
        }

        // Copies the shared counts for display, and for DrawUI's counters.
        totalAmmo = weapons[curWeapon].ammoTotal;
        clipAmmo = weapons[curWeapon].ammoClip;

       
        // Saved for TestForMaleeHit, which runs later from the animation handler using these
        // values.
        currentStance = playerStance;
        currentPos = camera.Translation;
        currentDir = camera.Left;
    }
    
    /// <summary>
    /// Runs when a melee clip blends out. A bot found along the last stored view takes 500 damage
    /// at the neck bone, with a sound and a blood effect 60 units above its position; a miss does
    /// nothing.
    /// </summary>
    private void TestForMaleeHit()
    {
       
        Bot hitBot = PhysicsWorldXBox.MaleeTest(ref currentPos, ref currentDir);
        if (hitBot != null)
        {
            hitBot.AddHit(ref tmpMaleeHitAxis, 0.0f, PhysicsBoneMap.neck, 500);
            PlaySound("sw_mellee");
            melleeHitPos = hitBot.Position;
            melleeHitPos.Y +=60.0f;
            particles.SpawnBulletHitMutant(ref melleeHitPos, ref tmpMaleeHitAxis);
        }
    }
    /// <summary>
    /// Draws the held weapon with the bone matrices the animator computed for qIndex in Update.
    /// </summary>
    public void Draw(int renderPass, int qIndex)
    {
        EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_FPSWeapon;
        EngineGame.MaterialParams.matBones.SetValue(fpsAnim.GetTransforms(qIndex));
        EngineGame.MaterialParams.fReflectiveness.SetValue(weapons[curWeapon].reflectEnv);
        EngineGame.MaterialEffect.Begin();
        
        for (int passIndex = 0; passIndex < EngineGame.MaterialParams.T_FPSWeapon.Passes.Count; passIndex++)
        {
            EffectPass pass = EngineGame.MaterialParams.T_FPSWeapon.Passes[passIndex];
            pass.Begin();

            // Each mesh is drawn only in the pass given by its tag's effectPass, so a mesh whose
            // pass index exceeds the technique's pass count is never drawn.
            for (int x = 0; x < weapons[curWeapon].model.Meshes.Count; x++)
            {
                ModelMesh mesh = weapons[curWeapon].model.Meshes[x];

                if (((WeaponsMesh)mesh.Tag).effectPass == passIndex)
                {
                    // The M4's lens mesh is drawn only while aiming and not in the reload clip;
                    // every other mesh passes this test.
                    if ((weapons[curWeapon].wepType != WeaponTypes.M4 ||
                        ((WeaponsMesh)mesh.Tag).renderType != WeaponMeshType.AmbientLens) ||
                        (weaponSighted && fpsAnim.m_CurrentAnim != weapons[curWeapon].animReload))
                    {

                        // Only the first mesh part of each mesh is set up and drawn.
                        EngineGame.GetDevice().Indices = mesh.IndexBuffer;
                        EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                        EngineGame.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, 0, mesh.MeshParts[0].VertexStride);
                        EngineGame.GetDevice().DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0, mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
                    }
                }
            }
            pass.End();
        }
        EngineGame.MaterialEffect.End();
    }

    /// <summary>
    /// Draws the ammo counters on the weapon's UI model, moving the counter texture by a UV offset
    /// per digit or round.
    /// </summary>
    public void DrawUI(int renderPass, int qIndex)
    {
        int meshNum = 0;
        // The clip counter steps 1/60 per missing round, and each digit steps 1/20.
        float cUV = 1.0f/60.0f;
        float hudUV = 1.0f / 20.0f;

        EngineGame.GetDevice().RenderState.CullMode = CullMode.None;

        EngineGame.m_EffectParams.Texture0.SetValue(textureUI);
        EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawWeaponUI;
        EngineGame.m_Effect.Begin();

        // meshNum counts passes, not meshes. counter1 is drawn only in the first pass, and
        // counter2 and counter3 only in the second; other passes draw nothing.
        for (int passIndex = 0; passIndex < EngineGame.m_EffectParams.T_DrawWeaponUI.Passes.Count; passIndex++)
        {
            EffectPass pass = EngineGame.m_EffectParams.T_DrawWeaponUI.Passes[passIndex];
            pass.Begin();

            foreach (ModelMesh mesh in weapons[curWeapon].modelUI.Meshes)
            {
                bool draw = false;
                if (meshNum == 0 && mesh.Name == "counter1")
                {
                    draw = true;
                    // Missing rounds set the offset. An M4 with 25 of 30 rounds gives 5/60.
                    EngineGame.m_EffectParams.weaponBulletUVOffset.SetValue((weapons[curWeapon].ammoClipMax - clipAmmo)*cUV);
                }
                else if (meshNum == 1 && mesh.Name == "counter2")
                {
                    draw = true;
                    // Tens digit of the reserve. 87 rounds gives 8, so the offset is 0.4.
                    float tmp = (int)(totalAmmo / 10.0f);
                    EngineGame.m_EffectParams.weaponBulletUVOffset.SetValue(tmp*hudUV);
                }
                else if (meshNum == 1 && mesh.Name == "counter3")
                {
                    draw = true;
                    // Units digit. 87 rounds gives 7, so the offset is 0.35.
                    float tmp = totalAmmo % 10;
                    EngineGame.m_EffectParams.weaponBulletUVOffset.SetValue(tmp*hudUV);
                }
                if (draw)
                {
                    // Places the counter with its bone in the frame Update stored for this qIndex.
                    tmpDrawWepUI = weapons[curWeapon].transformUI[mesh.ParentBone.Index] * currentDrawTransform[qIndex];
                    EngineGame.m_EffectParams.matWorld.SetValue(tmpDrawWepUI);
                    EngineGame.m_Effect.CommitChanges();

                    EngineGame.GetDevice().Indices = mesh.IndexBuffer;
                    EngineGame.GetDevice().VertexDeclaration = mesh.MeshParts[0].VertexDeclaration;
                    EngineGame.GetDevice().Vertices[0].SetSource(mesh.VertexBuffer, 0, mesh.MeshParts[0].VertexStride);
                    EngineGame.GetDevice().DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, mesh.MeshParts[0].BaseVertex, 0, mesh.MeshParts[0].NumVertices, mesh.MeshParts[0].StartIndex, mesh.MeshParts[0].PrimitiveCount);
                }
            }
            meshNum++;
            pass.End();
        }
        EngineGame.m_Effect.End();
    }
    /// <summary>
    /// Returns false without playing while the shotgun pump or shell sequence runs; otherwise it
    /// returns the animator's answer.
    /// </summary>
    public bool PlayAnim(Anim animClip, bool force)
    {
        if (shottyPump)
        {
            return false;
        }
        else
        {
            return fpsAnim.PlayAnimation(animClip, force);
        }
    }
    /// <summary>
    /// Nothing happens with no reserve or a full clip. The reload also starts only from the idle,
    /// scope or walk clip, so a fire, run or swap clip must end first.
    /// </summary>
    public void Reload()
    {
        if (weapons[curWeapon].ammoTotal < 1 || weapons[curWeapon].ammoClip == weapons[curWeapon].ammoClipMax) return;

        if (fpsAnim.m_CurrentAnim == weapons[curWeapon].animIdle || fpsAnim.m_CurrentAnim == weapons[curWeapon].animScope ||
            fpsAnim.m_CurrentAnim == weapons[curWeapon].animWalk)
        {
            reloading = true;
            // The sound plays only when the animator accepts the reload clip. The ammo moves when
            // that clip ends, in AnimationBlendOut.
            if (PlayAnim(weapons[curWeapon].animReload, true))
            {
                weapons[curWeapon].reloadSound.Play();
            }
        }
    }

    /// <summary>
    /// Toggles between the primary and secondary slots. Without force it does nothing when both
    /// slots hold the same weapon. A held weapon in neither slot goes to the primary. The swap
    /// itself happens when the putaway clip blends out.
    /// </summary>
    public void NextWeapon(bool force, WeaponTypes wepType)
    {
        if (force || primaryWeapon != secondaryWeapon)
        {
            if (curWeapon == primaryWeapon)
            {
                nextWeapon = secondaryWeapon;
            }
            else
            {
                nextWeapon = primaryWeapon;
            }
            PlayAnim(weapons[curWeapon].animPutaway, true);
        }
    }

    /// <summary>
    /// Putting a new weapon in the secondary slot also makes it the pending weapon, so it is pulled
    /// out next even if the primary was held. Offering the weapon already there does nothing.
    /// </summary>
    public void SwapSecoundaryWeapon(WeaponTypes newWepType)
    {
        if (secondaryWeapon != (int)newWepType)
        {
            secondaryWeapon = (int)newWepType;
            nextWeapon = secondaryWeapon;
            PlayAnim(weapons[curWeapon].animPutaway, true);
        }
    }

    /// <summary>
    /// The animation state machine. Each branch handles one clip ending, and setting
    /// StartedNewAnimation tells the animator this handler chose the next clip. Shotgun clips are
    /// checked before the generic reload branch, so the shotgun's insert-shell reload never reaches
    /// it.
    /// </summary>
    private void AnimationBlendOut(object sender, AnimationEventArgs e)
    {
        // Putaway finished: switch to the pending weapon, rebind its textures and model, start its
        // pullout and clear any reload.
        if (e.CurrentAnimationType == AnimType.PutawayWeapon)
        {
            e.StartedNewAnimation = true;
            curWeapon = nextWeapon;
            EngineGame.MaterialParams.fpsWeaponDiffuse.SetValue(weapons[curWeapon].diffTex);
            EngineGame.MaterialParams.fpsWeaponNormal.SetValue(weapons[curWeapon].normTex);
            EngineGame.MaterialParams.fReflectiveness.SetValue(weapons[curWeapon].reflectEnv);
            fpsAnim.Set(weapons[curWeapon].model);
            fpsAnim.PlayAnimation(weapons[curWeapon].animPullout, true);
            reloading = false;
            shottyPump = false;
        }
        else if (e.CurrentAnimationType == AnimType.PulloutWeapon)
        {
            // Pullout finished: resume a pending melee or go idle, reset accuracy to perfect and
            // refresh the displayed counts.
            e.StartedNewAnimation = true;
            if (currentStance == PlayerStance.Malee)
            {
                fpsAnim.PlayAnimation(weapons[curWeapon].animMallee, true);
            }
            else
            {
                fpsAnim.PlayAnimation(weapons[curWeapon].animIdle, true);
            }
            wepAccuracy = 1.0f;
            wepReticleStance = weapons[curWeapon].accuracy;
            totalAmmo = weapons[curWeapon].ammoTotal;
            clipAmmo = weapons[curWeapon].ammoClip;
        }
        else if (e.CurrentAnimation == Anim.shotgunFire || e.CurrentAnimation == Anim.shotgunScopeFire)
        {
            // After a shotgun shot: pump if shells remain, start inserting shells if only the
            // reserve has any, or else stop.
            if (weapons[curWeapon].ammoClip > 0)
            {
                shottyPump = true;
                e.StartedNewAnimation = true;
                if (e.CurrentAnimation == Anim.shotgunFire)
                {
                    fpsAnim.PlayAnimation(Anim.shotgunpump, true);
                }
                else
                {
                    fpsAnim.PlayAnimation(Anim.shotgunscopepump, true);
                }
                PlaySound("shotgun_cock");
            }
            else if (weapons[curWeapon].ammoTotal > 0)
            {
                reloading = true;
                shottyPump = true;
                e.StartedNewAnimation = true;
                fpsAnim.PlayAnimation(Anim.shotguninsertshell, true);
                PlaySound("shotgun_reload");
            }
            else
            {
                reloading = false;
                shottyPump = false;
                e.StartedNewAnimation = false;
            }
        }
        else if (e.CurrentAnimation == Anim.shotguninsertshell)
        {
            // Each insert clip that ends moves one shell from the reserve to the clip and plays
            // again. From 7 of 9 with reserve left, it runs 8, 9 and then the pump.
            if (weapons[curWeapon].ammoClip < weapons[curWeapon].ammoClipMax && weapons[curWeapon].ammoTotal > 0)
            {
                weapons[curWeapon].ammoClip++;
                weapons[curWeapon].ammoTotal--;
                e.StartedNewAnimation = true;
                fpsAnim.PlayAnimation(Anim.shotguninsertshell, true);
                PlaySound("shotgun_reload");
            }
            else
            {
                reloading = true;
                shottyPump = true;
                e.StartedNewAnimation = true;
                fpsAnim.PlayAnimation(Anim.shotgunpump, true);
                PlaySound("shotgun_cock");
            }
        }
        else if (e.CurrentAnimation == Anim.shotgunpump || e.CurrentAnimation == Anim.shotgunscopepump)
        {
            // The pump ended, so the shotgun can fire and animate normally again.
            reloading = false;
            shottyPump = false;
        }
        else if (e.CurrentAnimation == weapons[curWeapon].animReload)
        {
            if (weapons[curWeapon].wepType == WeaponTypes.SW50)
            {
                // The SW50 fills its clip without drawing from ammoTotal, so its reserve count
                // does not drop on reload.
                weapons[curWeapon].ammoClip = weapons[curWeapon].ammoClipMax;
            }
            else if (weapons[curWeapon].ammoTotal >= weapons[curWeapon].ammoClipMax - weapons[curWeapon].ammoClip)
            {
                // An M4 at 12 of 30 with 90 in reserve ends at 30 in the clip and 72 in reserve.
                // With 10 in reserve, the branch below gives 22 in the clip and 0 in reserve.
                weapons[curWeapon].ammoTotal -= weapons[curWeapon].ammoClipMax - weapons[curWeapon].ammoClip;
                weapons[curWeapon].ammoClip = weapons[curWeapon].ammoClipMax;
            }
            else
            {
                // When reserve is below the rounds missing, all of it is added to the clip.
                weapons[curWeapon].ammoClip += weapons[curWeapon].ammoTotal;
                weapons[curWeapon].ammoTotal = 0;
            }

            reloading = false;
        }
        else if (e.CurrentAnimationType == AnimType.Malle)
        {
            // Melee finished: reopen the melee gate, go idle, drop any pending swap, and test for
            // a hit.
            maleeDone = true;
            e.StartedNewAnimation = true;
            fpsAnim.PlayAnimation(weapons[curWeapon].animIdle, true);
            nextWeapon = curWeapon;
            TestForMaleeHit();
        }
    }

    /// <summary>
    /// Plays a cue by name and keeps it in the next ring slot, wrapping after slot 7, so the eight
    /// most recent cues stay referenced.
    /// </summary>
    private void PlaySound(String soundName)
    {
        soundCue[curSoundCueIndex] = EngineGame.m_SoundBank.GetCue(soundName);
        soundCue[curSoundCueIndex].Play();
        curSoundCueIndex++;
        if (curSoundCueIndex > 7)
        {
            curSoundCueIndex = 0;
        }
    }
    static AudioListener tmp3DListener = new AudioListener();
    static AudioEmitter tmp3DEmitter = new AudioEmitter();

    private void PlaySound3D(ref Vector3 earDir, ref Vector3 sndPos, String soundName)
    {

        tmp3DEmitter.Position = sndPos;
        Cue cue = EngineGame.m_SoundBank.GetCue(soundName);
        cue.Play();
    }
    /// <summary>
    /// Fills every weapon, not just the held one. The displayed counts catch up on the next Update.
    /// </summary>
    public void RefillAmmo()
    {
        for (int x = 0; x < (int)WeaponTypes.MAX; x++)
        {
            weapons[x].ammoTotal = weapons[x].ammoTaotalMax;
            weapons[x].ammoClip = weapons[x].ammoClipMax;
        }
    }

    /// <summary>
    /// Static scratch values shared by every instance and call. Each is written before it is read
    /// within one call, so nothing is carried between calls through them.
    /// </summary>
    static Matrix tmpInTransUpdate= Matrix.Identity;
    static Matrix tmpMatRotUpdate = Matrix.Identity;
    static Vector3 tmpOffsetUpdate =Vector3.Zero;
    static Vector3 tmpVectorZero = Vector3.Zero;
    static Vector3 tmpWeaponRelax = Vector3.Zero;

    static Vector3 tmpRecoil = Vector3.Zero;
    static Vector3 tmpHitAxis = Vector3.UnitX;
    static Matrix tmpMuzzleUpdate = Matrix.Identity;
    static Vector3 tmpDirUpdate = Vector3.Zero;
    static Vector3 muzzlePosUpdate = Vector3.Zero;
    static PhysicsWorld.RayCastStruct tmpPhyE = new PhysicsWorld.RayCastStruct();
    static Matrix tmpMatSoundEmit = Matrix.Identity;
    static RaycastCollision tmpRaycastResult = new RaycastCollision();
    static StickersClass.StickerQueue_Struct tmpSticker;
    static Vector3 melleeHitPos;
    static Vector3 tmpMaleeHitAxis = Vector3.UnitX;
    static Matrix tmpFPSWeaponTransform = Matrix.Identity;

    static ModelMesh tmpMeshDraw;
    static EffectPass tmpPass;
    static Matrix tmpDrawWepUI;
}
}
