namespace Engine
{
    /// <summary>
    /// The player's foley sound sets, one per value (the player casts 0 to 4). Footsteps always
    /// use FootDirt, so it must be 0.
    /// </summary>
    public enum FoleySoundType
    {
        FootDirt = 0,
        FootConcrete,
        FootGrass,
        FootMetal,
        FootWood
    }
}
