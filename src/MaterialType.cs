namespace Engine
{
    /// <summary>
    /// The surface a collision mesh is made of. The values up to Total index the material name
    /// table in PhysicsWorld (a mesh name holding "crete" is Concrete), so the order must stay.
    /// </summary>
    public enum MaterialType
    {
        Undefined,
        Metal,
        Wood,
        Rock,
        Brick,
        Concrete,
        Clothe,
        Terrian,
        Total,
        /// <summary>No material at all; it lies past Total so that no named material equals it.</summary>
        EMPTY
    }
}
