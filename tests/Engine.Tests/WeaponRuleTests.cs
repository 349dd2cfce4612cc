using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// Ammo, reload, weapon-switch and damage rules of Weapons, driven as the player drives it:
    /// Update each frame with the trigger and stance, the animation's blend-out events doing the
    /// work. The per-weapon ammo is shared by every Weapons, so each test ends with RefillAmmo, as a
    /// respawn does.
    /// </summary>
    public class WeaponRuleTests
    {
        [Fact]
        public void ReloadTakesOnlyTheMissingRoundsAndTheSw50NeverSpendsItsReserve()
        {
            Armed(w =>
            {
                Equip(w, WeaponTypes.SW50);
                Fire(w, 3);
                Assert.Equal(5, w.clipAmmo);
                Reload(w);
                Assert.Equal(8, w.clipAmmo);
                Assert.Equal(99, w.totalAmmo);

                // A full clip does not reload.
                w.Reload();
                Assert.False(w.reloading);

                Equip(w, WeaponTypes.Mac10);
                Fire(w, 12);
                Reload(w);
                Assert.Equal(30, w.clipAmmo);
                Assert.Equal(78, w.totalAmmo);
            });
        }

        [Fact]
        public void AnEmptyClipReloadsOnTheTriggerAndALastPartialReserveTopsUpTheClip()
        {
            Armed(w =>
            {
                Equip(w, WeaponTypes.Mac10);
                for (int clip = 0; clip < 2; clip++)
                {
                    Fire(w, 30);
                    Assert.True(Frames(w, () => w.reloading, auto: true), "no reload on an empty trigger");
                    Assert.True(Frames(w, () => !w.reloading));
                }
                Assert.Equal(30, w.clipAmmo);
                Assert.Equal(30, w.totalAmmo);

                Fire(w, 5);
                Reload(w);
                Assert.Equal(30, w.clipAmmo);
                Assert.Equal(25, w.totalAmmo);

                // 20 left in the clip and 25 in reserve: the 10 missing come from the reserve.
                Fire(w, 10);
                Reload(w);
                Assert.Equal(30, w.clipAmmo);
                Assert.Equal(15, w.totalAmmo);

                // 10 left and 15 in reserve: the whole reserve tops the clip up.
                Fire(w, 20);
                Reload(w);
                Assert.Equal(25, w.clipAmmo);
                Assert.Equal(0, w.totalAmmo);

                Fire(w, 1);
                w.Reload();
                Assert.False(w.reloading);
            });
        }

        [Fact]
        public void TheShotgunPumpsAfterAShotAndReloadsAShellAtATime()
        {
            Armed(w =>
            {
                Equip(w, WeaponTypes.ShotGun);
                Fire(w, 1);
                Assert.True(Frames(w, () => w.shottyPump));
                // No clip may cut the pump short.
                Assert.False(w.PlayAnim(Anim.shotgunIdle, true));
                Assert.True(Frames(w, () => !w.shottyPump));
                Assert.False(w.reloading);

                Fire(w, 2);
                Reload(w);
                Assert.Equal(9, w.clipAmmo);
                Assert.Equal(47, w.totalAmmo);

                // The last shell fired starts the shell loop by itself.
                Fire(w, 9);
                Assert.True(Frames(w, () => w.reloading));
                Assert.True(Frames(w, () => !w.reloading && !w.shottyPump, max: 200));
                Assert.Equal(9, w.clipAmmo);
                Assert.Equal(38, w.totalAmmo);
            });
        }

        [Fact]
        public void RefillAmmoFillsEveryWeaponNotOnlyTheOneInHand()
        {
            Armed(w =>
            {
                Equip(w, WeaponTypes.Mac10);
                Fire(w, 12);
                Equip(w, WeaponTypes.SW50);
                Fire(w, 3);

                w.RefillAmmo();
                // The counts of the weapon in hand are read again each frame.
                Frames(w, () => false, max: 1);
                Assert.Equal(8, w.clipAmmo);
                Equip(w, WeaponTypes.Mac10);
                Assert.Equal(30, w.clipAmmo);
                Assert.Equal(90, w.totalAmmo);
            });
        }

        [Fact]
        public void NextWeaponTogglesTheTwoSlotsAndAPickupTakesTheSecondSlot()
        {
            Armed(w =>
            {
                Equip(w, WeaponTypes.SW50);

                // Both slots hold the SW50: only a forced switch puts it away, and it comes back.
                w.NextWeapon(false, WeaponTypes.M4);
                Assert.Equal(Anim.sw50Idle, w.fpsAnim.m_CurrentAnim);
                w.NextWeapon(true, WeaponTypes.M4);
                Assert.Equal(Anim.sw50Putaway, w.fpsAnim.m_CurrentAnim);
                Assert.True(Frames(w, () => w.fpsAnim.m_CurrentAnim == Anim.sw50Idle));
                Assert.Equal((int)WeaponTypes.SW50, w.curWeapon);

                w.SwapSecoundaryWeapon(WeaponTypes.Mac10);
                Assert.True(Frames(w, () => w.fpsAnim.m_CurrentAnim == Anim.mac10Idle));
                Assert.Equal((int)WeaponTypes.Mac10, w.secondaryWeapon);
                Assert.Equal((int)WeaponTypes.SW50, w.primaryWeapon);

                // The same pickup again changes nothing.
                w.SwapSecoundaryWeapon(WeaponTypes.Mac10);
                Assert.Equal(Anim.mac10Idle, w.fpsAnim.m_CurrentAnim);

                // The weapon type asked for is ignored: Y toggles to the other slot.
                w.NextWeapon(false, WeaponTypes.ShotGun);
                Assert.True(Frames(w, () => w.fpsAnim.m_CurrentAnim == Anim.sw50Idle));
                w.NextWeapon(false, WeaponTypes.ShotGun);
                Assert.True(Frames(w, () => w.fpsAnim.m_CurrentAnim == Anim.mac10Idle));
                Assert.Equal((int)WeaponTypes.Mac10, w.curWeapon);
            });
        }

        [Fact]
        public void AHitDoesFiveHundredTimesTheWeaponsDamageLessBeyondItsRangeAndScoresItsBone()
        {
            RuleLevel.Loaded();
            Armed(w => Target(bot =>
            {
                // SW50: damage 0.5, range 600. 250 -> 200 after the bot's cut: a quarter on the
                // torso, all of it on the neck.
                Equip(w, WeaponTypes.SW50);
                Assert.Equal(50, Shoot(w, bot, 300, PhysicsBoneMap.spine_a));
                Assert.Equal(200, Shoot(w, bot, 300, PhysicsBoneMap.neck));
                // At 1100 the base falls to 500 * 600 / 1100: 136 -> 108 -> 27 on the torso.
                Assert.Equal(27, Shoot(w, bot, 1100, PhysicsBoneMap.spine_a));
            }));
        }

        [Fact]
        public void ShotgunPelletsAfterOneHitsABotStillFlyForward()
        {
            RuleLevel.Loaded();
            Armed(w => Target(ahead => Target(behind =>
            {
                Equip(w, WeaponTypes.ShotGun);
                Place(w, ahead, 300, PhysicsBoneMap.spine_a);
                Place(w, behind, -300, PhysicsBoneMap.spine_a);
                Fire(w, 1);
                Assert.True(ahead.Health < 100);
                Assert.Equal(100, behind.Health);
            }, 1)));
        }

        /// <summary>
        /// Puts the bot the distance along the weapon's line of fire, its hit boxes posed so the
        /// shot crosses the bone's box, fires once and gives the health lost. A neck hit must
        /// score 5 and any other 1.
        /// </summary>
        static int Shoot(Weapons w, Bot bot, float distance, PhysicsBoneMap bone)
        {
            player p = EngineGame.m_Players[0];
            Place(w, bot, distance, bone);
            bot.setBotRagdoll = false;
            int score = p.score;
            Fire(w, 1);
            Assert.Equal(score + (bone == PhysicsBoneMap.neck ? 5 : 1), p.score);
            return 100 - bot.Health;
        }

        /// <summary>
        /// Puts the bot at full health the distance along the weapon's line of fire (behind it
        /// when negative), its hit boxes posed so the line crosses the bone's box.
        /// </summary>
        static void Place(Weapons w, Bot bot, float distance, PhysicsBoneMap bone)
        {
            Frames(w, () => false, max: 5);
            Matrix camera;
            w.fpsAnim.GetWorldTransformBlend(2, out camera);
            bot.Position = camera.Translation + Vector3.Normalize(camera.Left) * distance;
            // Box centres above the bones' origin: mt_cowboy_phys's spine_a 8 and neck 21.5,
            // doubled as the physics world scales the hit model.
            Matrix pose = Matrix.CreateTranslation(bot.Position - new Vector3(0, bone == PhysicsBoneMap.neck ? 43 : 16, 0));
            for (int i = 0; i < bot.animPose[0].Length; i++)
                bot.animPose[0][i] = pose;
            bot.Health = 100;
        }

        /// <summary>
        /// A live bot of the level's pool (the first unless told) as the target, with the
        /// player's view held still (no weapon sway); the bot, the view and the score are put
        /// back after.
        /// </summary>
        static void Target(Action<Bot> body, int index = 0)
        {
            player p = EngineGame.m_Players[0];
            Bot bot = LevelObject.mutantGroup.GetBot(index);
            Matrix[] pose = (Matrix[])bot.animPose[0].Clone();
            Vector3 position = bot.Position, lastAngles = p.m_LastAngles;
            int health = bot.Health, score = p.score;
            bool active = bot.Active;
            p.m_LastAngles = p.m_Angles;
            bot.Active = true;
            try
            {
                body(bot);
            }
            finally
            {
                bot.Active = active;
                bot.Health = health;
                bot.setBotRagdoll = false;
                bot.Position = position;
                pose.CopyTo(bot.animPose[0], 0);
                p.m_LastAngles = lastAngles;
                p.score = score;
            }
        }

        /// <summary>
        /// A weapon set up as the player's (Set, full ammo) while the game sits at the main menu.
        /// </summary>
        static void Armed(Action<Weapons> body)
        {
            RuleLevel.MainMenu();
            Weapons w = new Weapons();
            w.Set();
            w.RefillAmmo();
            try
            {
                body(w);
            }
            finally
            {
                w.RefillAmmo();
            }
        }

        /// <summary>Runs 100 ms frames until the condition holds; false if it never does.</summary>
        static bool Frames(Weapons w, Func<bool> until, bool auto = false, bool single = false, int max = 60)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(100);
            for (int i = 0; i < max; i++)
            {
                Matrix view = Matrix.Identity;
                Matrix camera;
                w.Update(new GameTime(TimeSpan.Zero, step, TimeSpan.Zero, step), 0, auto, single, PlayerStance.Idle,
                    ref view, out camera, EngineGame.m_Players[0]);
                if (until())
                    return true;
            }
            return false;
        }

        /// <summary>Fires the given number of rounds with the weapon's own trigger mode.</summary>
        static void Fire(Weapons w, int rounds)
        {
            bool auto = w.curWeapon != (int)WeaponTypes.SW50 && w.curWeapon != (int)WeaponTypes.ShotGun;
            int clip = w.clipAmmo - rounds;
            Assert.True(Frames(w, () => w.clipAmmo == clip, auto, !auto, 200), "clip " + w.clipAmmo + ", not " + clip);
        }

        /// <summary>X once the fire clip has played out, then frames until the reload is done.</summary>
        static void Reload(Weapons w)
        {
            Assert.True(Frames(w, () => w.fpsAnim.m_CurrentAnim == w.fpsAnim.GetAnimation(WeaponName(w) + "idle")));
            w.Reload();
            Assert.True(w.reloading);
            Assert.True(Frames(w, () => !w.reloading && !w.shottyPump, max: 200), "reload never ended");
        }

        static string WeaponName(Weapons w)
        {
            return new[] { "m4", "ak47", "sw50", "mac10", "shotgun" }[w.curWeapon];
        }

        /// <summary>Switches to the weapon as a pickup or Y does, and waits for it.</summary>
        static void Equip(Weapons w, WeaponTypes type)
        {
            if (w.curWeapon != (int)type)
            {
                if (type != WeaponTypes.SW50 && w.secondaryWeapon != (int)type)
                    w.SwapSecoundaryWeapon(type);
                else
                    w.NextWeapon(true, type);
            }
            Assert.True(Frames(w, () => w.curWeapon == (int)type && w.fpsAnim.m_CurrentAnim == w.fpsAnim.GetAnimation(WeaponName(w) + "idle")));
        }
    }
}
