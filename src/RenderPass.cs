namespace Engine
{
    /// <summary>
    /// The pass a draw call belongs to: the scene, the two shadow maps, decals, or everything.
    /// </summary>
    public enum RenderPass
    {
        Undefined,
        Normal,
        Shadow,
        Shadow2,
        Decal,
        Full
    }
}
