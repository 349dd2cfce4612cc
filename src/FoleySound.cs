namespace Engine
{
    /// <summary>
    /// One set of foley cues, played in turn.
    /// </summary>
    public class FoleySound
    {
        public FoleySoundType type;
        public int numSounds;
        /// <summary>The cue names, numSounds of them.</summary>
        public string[] sounds;
        /// <summary>The cue to play next.</summary>
        public int currentIndex;
    }
}
