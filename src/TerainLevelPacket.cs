namespace Engine
{
    /// <summary>
    /// A terrain level the match options can choose from.
    /// </summary>
    public struct TerainLevelPacket
    {
        /// <summary>The level's name, as GameplayScreen.LevelName takes it.</summary>
        public string name;
    }
}
