namespace Engine
{
    /// <summary>
    /// The part of the first-person weapon model a mesh draws (WeaponsMesh.SetRenderType).
    /// </summary>
    public enum WeaponMeshType
    {
        Skin,
        Weapon,
        Sights,
        AmbientLens,
        EnvLens,
        Muzzle,
        Reticle
    }
}
