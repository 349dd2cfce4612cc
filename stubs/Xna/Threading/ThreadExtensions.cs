// Stand-in for the Xbox 360 .NET Compact Framework: Thread.SetProcessorAffinity (headless; does nothing).
namespace System.Threading
{
    /// <summary>
    /// The Xbox-only thread member, as an extension so the game's calls on Thread compile.
    /// </summary>
    public static class ThreadExtensions
    {
        /// <summary>Would pin the thread to the given hardware threads; the operating system schedules it here.</summary>
        public static void SetProcessorAffinity(this Thread thread, params int[] processorAffinity)
        {
        }
    }
}
