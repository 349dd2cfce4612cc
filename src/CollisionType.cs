namespace Engine
{
    /// <summary>
    /// The shape a collision mesh stands for. The values index the collision name table in
    /// PhysicsWorld, so the order must stay; Total is the count.
    /// </summary>
    public enum CollisionType
    {
        Undefined,
        OOBB,
        Sphere,
        Cylinder,
        Mesh,
        Trigger,
        Total
    }
}
