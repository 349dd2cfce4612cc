// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Input.Buttons and ButtonState (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>Pad buttons, as flags.</summary>
    [Flags]
    public enum Buttons
    {
        DPadUp = 1 << 0,
        DPadDown = 1 << 1,
        DPadLeft = 1 << 2,
        DPadRight = 1 << 3,
        Start = 1 << 4,
        Back = 1 << 5,
        LeftStick = 1 << 6,
        RightStick = 1 << 7,
        LeftShoulder = 1 << 8,
        RightShoulder = 1 << 9,
        A = 1 << 10,
        B = 1 << 11,
        X = 1 << 12,
        Y = 1 << 13,
        LeftTrigger = 1 << 14,
        RightTrigger = 1 << 15
    }

    /// <summary>Whether a button is down.</summary>
    public enum ButtonState { Released, Pressed }
}
