namespace Engine
{
    /// <summary>
    /// Where a menu is in its life: sliding on, taking input, sliding off, or neither updated nor
    /// drawn. MenuMgr sets every slot explicitly, so the order carries no meaning.
    /// </summary>
    public enum MenuState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
