namespace Engine
{
    /// <summary>
    /// A hit on a skinned mesh. PhysicsWorldXBox keeps a pool of these but reads nothing from
    /// them.
    /// </summary>
    public class SkinnedMeshHit
    {
    }
}
