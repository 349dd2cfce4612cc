namespace Engine
{
    /// <summary>
    /// The five weapons, in the order of Weapons.weaponNames and of the weapon values of
    /// UnlockTypes (Player.UnlockItem casts one to the other). MAX is the count.
    /// </summary>
    public enum WeaponTypes
    {
        M4,
        AK47,
        SW50,
        Mac10,
        ShotGun,
        MAX
    }
}
