// Stand-in for BEPUphysics 0.x: BEPUphysics.ThreadManager (headless; written from the game's calls).

namespace BEPUphysics
{
    /// <summary>The space's worker threads; the stand-in steps on the caller's thread and has none.</summary>
    public class ThreadManager
    {
        /// <summary>Work run on a worker thread.</summary>
        public delegate void ThreadTask(object information);

        /// <summary>Would run the task on each worker; with no workers there is nothing to run it on.</summary>
        public void add(ThreadTask task, object information)
        {
        }
    }
}
