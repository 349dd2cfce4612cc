// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GameTime (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>Game and real clock readings for one frame (3.1 members).</summary>
    public class GameTime
    {
        /// <summary>All zero.</summary>
        public GameTime()
        {
        }

        /// <summary>Builds a reading (3.1 argument order).</summary>
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        /// <summary>Real time since the game started.</summary>
        public TimeSpan TotalRealTime { get; private set; }
        /// <summary>Real time since the last frame.</summary>
        public TimeSpan ElapsedRealTime { get; private set; }
        /// <summary>Game time since the game started.</summary>
        public TimeSpan TotalGameTime { get; private set; }
        /// <summary>Game time of this step.</summary>
        public TimeSpan ElapsedGameTime { get; private set; }
    }
}
