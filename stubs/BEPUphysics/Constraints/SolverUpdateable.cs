// Stand-in for BEPUphysics 0.x: BEPUphysics.Constraints.SolverUpdateable (headless; written from the game's calls).

namespace BEPUphysics.Constraints
{
    /// <summary>The base of joints and limits. The stand-in stores them in the space but does not solve them.</summary>
    public abstract class SolverUpdateable
    {
    }
}
