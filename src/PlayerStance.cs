namespace Engine
{
    /// <summary>
    /// What the player is doing with body and weapon; it picks the weapon clip to play. Idle is
    /// first because it is the stance a new player starts in.
    /// </summary>
    public enum PlayerStance
    {
        Idle,
        Walk,
        Run,
        IdleScope,
        WalkScope,
        Malee,
        Reload
    }
}
