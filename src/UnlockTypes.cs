namespace Engine
{
    /// <summary>
    /// What an unlock gives, in the order of UnloackMachanic.unlockNames: the five weapons (the
    /// same values as WeaponTypes), then ammo and health.
    /// </summary>
    public enum UnlockTypes
    {
        M4,
        AK47,
        SW50,
        Mac10,
        ShotGun,
        Ammo,
        Health,
        /// <summary>No unlock: the count of the types above.</summary>
        NumUnlockTypes,
        /// <summary>Where the weapons end: every value below it is a weapon.</summary>
        SkipToNextWeapons = Ammo
    }
}
