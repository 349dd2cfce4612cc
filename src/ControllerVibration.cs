using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// The rumble of one pad, decaying each update (input.VibrateController sets it). A struct, so
    /// the array of four is usable before input.Initialize runs.
    /// </summary>
    public struct ControllerVibration
    {
        public PlayerIndex index;
        /// <summary>Time left; the rumble stops at 0 or below.</summary>
        public float timer;
        /// <summary>The share of the motor speeds kept at each update.</summary>
        public float fallOff;
        public float leftMotor;
        public float rightMotor;
    }
}
