namespace Engine
{
    /// <summary>
    /// The kind of a clip in Animation.m_Anims, whatever the weapon or character it belongs to.
    /// </summary>
    public enum AnimType
    {
        Idle,
        Walk,
        Scope,
        ScopeFire,
        Fire,
        Run,
        Reload,
        PulloutWeapon,
        PutawayWeapon,
        Malle,
        ShotgunPump,
        ShotgunScopePump,
        ShotgunInsertShell,
        Attack
    }
}
