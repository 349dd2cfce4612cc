// Stand-in for BEPUphysics 0.x: CharacterController (headless; the game only declares a field of this type).

namespace BEPUphysics
{
    /// <summary>A walking character body; never created by the game.</summary>
    public class CharacterController
    {
    }
}
