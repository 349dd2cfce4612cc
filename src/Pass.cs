namespace Engine.Obj
{
    /// <summary>
    /// The pass the particle system draws, passed to it as a number.
    /// </summary>
    public enum Pass
    {
        Normal,
        Decal
    }
}
