using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// The unlock list (UnloackMachanic) of the loaded level: what New Game locks, what a wave end
    /// opens, what a trigger opens and how often a pickup may be used. The unlock state, the
    /// unlock records and their save file are put back after each test.
    /// </summary>
    public class UnlockRuleTests
    {
        static readonly UnlockTypes[] Types = { UnlockTypes.M4, UnlockTypes.AK47, UnlockTypes.SW50, UnlockTypes.Mac10, UnlockTypes.ShotGun, UnlockTypes.Ammo, UnlockTypes.Health };

        [Fact]
        public void NewGameLocksAllButTheSw50AndAWaveEndOpensTheEntriesOfThatWaveOnly()
        {
            Unlocks(() =>
            {
                UnloackMachanic.Reset();
                foreach (UnlockTypes type in Types)
                    Assert.Equal(type == UnlockTypes.SW50, UnloackMachanic.IsUnlocked(type));

                // After wave 3 the shotgun opens; the Mac10 (1) and ammo (2), still locked, stay so.
                UnloackMachanic.UnlockWave(3);
                Assert.True(UnloackMachanic.IsUnlocked(UnlockTypes.ShotGun));
                Assert.False(UnloackMachanic.IsUnlocked(UnlockTypes.Mac10));
                Assert.False(UnloackMachanic.IsUnlocked(UnlockTypes.Ammo));
                Assert.Equal(1, EngineGame.numUnlockNames);
                Assert.Equal("Shotgun", EngineGame.currentUnlockNames[0]);
                Assert.Contains("Shotgun_true", EngineGame.unlocksInFile);
                // Its door is shown opening.
                Assert.Equal(UnlockCameraParameters.UnlockCameraState.MoveToDoor, UnloackMachanic.unlockCamera.state);
                Assert.Equal((int)UnlockTypes.ShotGun, UnloackMachanic.unlockCamera.unlockIndex);

                // Ammo is no weapon: no name to save.
                UnloackMachanic.unlockCamera.state = UnlockCameraParameters.UnlockCameraState.InActive;
                UnloackMachanic.UnlockWave(2);
                Assert.True(UnloackMachanic.IsUnlocked(UnlockTypes.Ammo));
                Assert.Equal(0, EngineGame.numUnlockNames);
                Assert.Equal((int)UnlockTypes.Ammo, UnloackMachanic.unlockCamera.unlockIndex);

                // An entry already open is not opened again.
                UnloackMachanic.unlockCamera.state = UnlockCameraParameters.UnlockCameraState.InActive;
                UnloackMachanic.UnlockWave(2);
                Assert.Equal(UnlockCameraParameters.UnlockCameraState.InActive, UnloackMachanic.unlockCamera.state);
            });
        }

        [Fact]
        public void ATriggerOpensItsEntryOnceItsWaveIsReachedAndOnlyWithin300Units()
        {
            Unlocks(() =>
            {
                UnloackMachanic.Reset();
                XBoxPropObject m4 = Trigger(UnlockTypes.M4);
                Assert.False(UnloackMachanic.UnlockType(UnlockTypes.M4, m4, 6));
                Assert.False(UnloackMachanic.IsUnlocked(UnlockTypes.M4));
                UnloackMachanic.renderWeaponButton = false;
                Assert.True(UnloackMachanic.UnlockType(UnlockTypes.M4, m4, 7));
                Assert.True(UnloackMachanic.IsUnlocked(UnlockTypes.M4));
                Assert.True(UnloackMachanic.renderWeaponButton);
                // Once open, in any wave.
                Assert.True(UnloackMachanic.UnlockType(UnlockTypes.M4, m4, 0));

                XBoxPropObject ammo = Trigger(UnlockTypes.Ammo);
                XBoxPropObject far = Farthest(ammo);
                Assert.True((far.transform.Translation - ammo.transform.Translation).Length() > 400);
                Assert.False(UnloackMachanic.UnlockType(UnlockTypes.Ammo, far, 99));
                Assert.False(UnloackMachanic.IsUnlocked(UnlockTypes.Ammo));
                UnloackMachanic.renderAmmoButton = false;
                Assert.True(UnloackMachanic.UnlockType(UnlockTypes.Ammo, ammo, 2));
                Assert.True(UnloackMachanic.IsUnlocked(UnlockTypes.Ammo));
                Assert.True(UnloackMachanic.renderAmmoButton);
            });
        }

        [Fact]
        public void APickupHasItsUsesPerWaveAndHealthChargesForAboutThreeHundredCallsFirst()
        {
            Unlocks(() =>
            {
                UnloackMachanic.Reset();
                int ammo = Trigger(UnlockTypes.Ammo).Id;
                Assert.False(UnloackMachanic.UseUnlockObject(UnlockTypes.Ammo, ammo + 1000));
                Assert.True(UnloackMachanic.UseUnlockObject(UnlockTypes.Ammo, ammo));
                Assert.True(UnloackMachanic.UseUnlockObject(UnlockTypes.Ammo, ammo));
                Assert.False(UnloackMachanic.UseUnlockObject(UnlockTypes.Ammo, ammo));

                // Health: refreshTime 3 falls by 0.01 a call, then one call spends its one use.
                XBoxPropObject health = Trigger(UnlockTypes.Health);
                int calls = 0;
                while (calls < 1000 && UnloackMachanic.UseUnlockObject(UnlockTypes.Health, health.Id))
                    calls++;
                Assert.InRange(calls, 300, 302);

                // Spent, the trigger still opens its entry but raises no prompt.
                UnloackMachanic.renderHealthButton = false;
                Assert.True(UnloackMachanic.UnlockType(UnlockTypes.Health, health, 99));
                Assert.False(UnloackMachanic.renderHealthButton);

                // A new game gives the uses back.
                UnloackMachanic.Reset();
                Assert.True(UnloackMachanic.UseUnlockObject(UnlockTypes.Ammo, ammo));
                Assert.True(UnloackMachanic.UnlockType(UnlockTypes.Health, health, 99));
                Assert.True(UnloackMachanic.renderHealthButton);
            });
        }

        /// <summary>The level's trigger prop bound to the entry of this type.</summary>
        static XBoxPropObject Trigger(UnlockTypes type)
        {
            WorldObject.ObjectType kind = WorldObject.ObjectType.TriggerUnlockM4 + (int)type;
            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                XBoxPropObject prop = XBoxPropObject.ObjectList[i];
                if (prop.ObjType == kind && prop.tag is UnlockParameters)
                    return prop;
            }
            throw new InvalidOperationException("no trigger for " + type);
        }

        static XBoxPropObject Farthest(XBoxPropObject from)
        {
            XBoxPropObject far = from;
            for (int i = 0; i < XBoxPropObject.numObjectsList; i++)
            {
                XBoxPropObject prop = XBoxPropObject.ObjectList[i];
                if ((prop.transform.Translation - from.transform.Translation).Length() > (far.transform.Translation - from.transform.Translation).Length())
                    far = prop;
            }
            return far;
        }

        /// <summary>
        /// Runs the body on the loaded level's unlock list, then puts back which entries are open,
        /// the door camera, the prompts, the unlock records and the save file.
        /// </summary>
        static void Unlocks(Action body)
        {
            RuleLevel.Loaded();
            bool[] open = Array.ConvertAll(Types, UnloackMachanic.IsUnlocked);
            UnlockCameraParameters.UnlockCameraState camera = UnloackMachanic.unlockCamera.state;
            bool[] prompts = { UnloackMachanic.renderMessageButton, UnloackMachanic.renderAmmoButton, UnloackMachanic.renderHealthButton, UnloackMachanic.renderWeaponButton };
            string[] records = (string[])EngineGame.unlocksInFile.Clone();
            string[] names = (string[])EngineGame.currentUnlockNames.Clone();
            int nameCount = EngineGame.numUnlockNames;
            string file = EngineGame.m_Container == null ? null : Path.Combine(EngineGame.m_Container.Path, "unlocks.xml");
            byte[] saved = null;
            if (file != null)
                Retry(() => saved = File.Exists(file) ? File.ReadAllBytes(file) : null);
            try
            {
                body();
            }
            finally
            {
                UnloackMachanic.Reset();
                for (int i = 0; i < Types.Length; i++)
                {
                    if (open[i])
                        UnloackMachanic.UnlockType(Types[i], Trigger(Types[i]), int.MaxValue);
                }
                UnloackMachanic.unlockCamera.state = camera;
                UnloackMachanic.renderMessageButton = prompts[0];
                UnloackMachanic.renderAmmoButton = prompts[1];
                UnloackMachanic.renderHealthButton = prompts[2];
                UnloackMachanic.renderWeaponButton = prompts[3];
                records.CopyTo(EngineGame.unlocksInFile, 0);
                names.CopyTo(EngineGame.currentUnlockNames, 0);
                EngineGame.numUnlockNames = nameCount;
                if (file != null)
                    PutBack(file, saved);
            }
        }

        /// <summary>Once the saves started by the wave ends are written, puts the file back as it was.</summary>
        static void PutBack(string file, byte[] saved)
        {
            Thread.Sleep(500);
            Retry(() =>
            {
                if (saved == null)
                    File.Delete(file);
                else
                    File.WriteAllBytes(file, saved);
            });
        }

        /// <summary>Retries a file access while a save thread of the game holds the file.</summary>
        static void Retry(Action access)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    access();
                    return;
                }
                catch (IOException)
                {
                    if (attempt > 30)
                        throw;
                    Thread.Sleep(100);
                }
            }
        }
    }
}
