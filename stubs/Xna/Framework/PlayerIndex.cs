// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.PlayerIndex (headless; written from the game's calls).
namespace Microsoft.Xna.Framework
{
    /// <summary>A controller slot.</summary>
    public enum PlayerIndex { One, Two, Three, Four }
}
