// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.IGraphicsDeviceManager (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>What Game.Run needs of the device owner (found in Game.Services).</summary>
    public interface IGraphicsDeviceManager
    {
        /// <summary>Creates the device; called once before Initialize.</summary>
        void CreateDevice();
        /// <summary>True if the frame may be drawn.</summary>
        bool BeginDraw();
        /// <summary>Presents the frame.</summary>
        void EndDraw();
    }
}
