namespace Engine
{
    /// <summary>
    /// The life of a wave of mutants in WaveMachanic.
    /// </summary>
    public enum WaveStates
    {
        Ready,
        Start,
        Running,
        Done
    }
}
