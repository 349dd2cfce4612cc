// Stand-in for BEPUphysicsDrawer: BEPUphysicsDrawer.Models.ModelDrawer (headless; the game only declares fields of this type).

namespace BEPUphysicsDrawer.Models
{
    /// <summary>The debug drawer of a space; never created by the game.</summary>
    public class ModelDrawer
    {
    }
}
