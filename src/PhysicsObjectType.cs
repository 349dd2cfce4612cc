namespace Engine
{
    /// <summary>
    /// How a world object takes part in physics: not at all, as a fixed obstacle, or moving.
    /// </summary>
    public enum PhysicsObjectType
    {
        Undefined,
        Static,
        Dynamic
    }
}
