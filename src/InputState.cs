using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    /// <summary>
    /// Reads the four pads once a frame and answers the menu questions: a new press of a
    /// direction, select, cancel or pause, or a direction held down. A null PlayerIndex means
    /// any pad, and the out PlayerIndex tells which pad it was.
    /// </summary>
    public class InputState
    {
        #region Fields

        const int MaxInputs = 4;

        /// <summary>
        /// How far the left stick must lean to count as a direction.
        /// </summary>
        const float StickThreshold = 0.5f;

        /// <summary>
        /// This frame's and last frame's pad states, static so the gameplay input (class input)
        /// reads the same frame the menus do.
        /// </summary>
        public static GamePadState[] CurrentGamePadStates = new GamePadState[MaxInputs];
        public static GamePadState[] LastGamePadStates = new GamePadState[MaxInputs];

        /// <summary>
        /// Whether each pad was connected last frame, so a pad pulled out shows up once as a
        /// lost connection.
        /// </summary>
        public bool[] GamePadWasConnected = new bool[MaxInputs];

        /// <summary>
        /// The states this instance answers from: the static frame for the menus' instance, its
        /// own copies for a follower.
        /// </summary>
        readonly GamePadState[] current, last;
        readonly bool follows;

        /// <summary>
        /// Set while the wave and unlock scenes run; IsPauseGame then answers false.
        /// </summary>
        public static bool disablePause = false;

        #endregion

        #region Update

        /// <summary>
        /// The menus' instance: Update reads the pads into the static frame.
        /// </summary>
        public InputState() : this(false)
        {
        }

        /// <summary>
        /// With follow, Update copies the menus' frame and compares it with the one this instance
        /// saw at its last Update, so a reader on another thread (the pause menu, on the gameplay
        /// thread) sees each press once whatever its pace.
        /// </summary>
        public InputState(bool follow)
        {
            follows = follow;
            current = follow ? new GamePadState[MaxInputs] : CurrentGamePadStates;
            last = follow ? new GamePadState[MaxInputs] : LastGamePadStates;
        }

        /// <summary>
        /// Keeps last frame's states and reads every pad (or the menus' frame, for a follower).
        /// </summary>
        public void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                last[i] = current[i];
                current[i] = follows ? CurrentGamePadStates[i] : GamePad.GetState((PlayerIndex)i);
                GamePadWasConnected[i] = last[i].IsConnected;
            }
        }

        #endregion

        #region Menu questions

        /// <summary>
        /// A new press of up on the DPad or the left stick.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsMenuUp(controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of up on the DPad or the left stick; playerIndex is the pad.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Up, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of down on the DPad or the left stick.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsMenuDown(controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of down on the DPad or the left stick; playerIndex is the pad.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Down, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of left on the DPad or the left stick.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsMenuLeft(controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of left on the DPad or the left stick; playerIndex is the pad.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Left, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of right on the DPad or the left stick.
        /// </summary>
        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsMenuRight(controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of right on the DPad or the left stick; playerIndex is the pad.
        /// </summary>
        public bool IsMenuRight(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Right, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Left held down, true every frame, for sliders that move a little each frame.
        /// </summary>
        public bool IsMenuLeftPush(PlayerIndex? controllingPlayer)
        {
            return IsHeld(MenuKey.Left, controllingPlayer);
        }

        /// <summary>
        /// Right held down, true every frame, for sliders that move a little each frame.
        /// </summary>
        public bool IsMenuRightPush(PlayerIndex? controllingPlayer)
        {
            return IsHeld(MenuKey.Right, controllingPlayer);
        }

        /// <summary>
        /// A new press of A; playerIndex is the pad. Not Start: it also pauses and resumes, and the
        /// pause menu, read on the gameplay thread, would pick an entry with the same press.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Select, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of B or Back; playerIndex is the pad.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewPress(MenuKey.Cancel, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// A new press of Start or Back, unless pausing is disabled.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return !disablePause && IsNewPress(MenuKey.Pause, controllingPlayer, out playerIndex);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The menu controls, each read from several buttons.
        /// </summary>
        enum MenuKey
        {
            Up,
            Down,
            Left,
            Right,
            Select,
            Cancel,
            Pause
        }

        static bool IsDown(GamePadState s, MenuKey key)
        {
            switch (key)
            {
                case MenuKey.Up: return s.IsButtonDown(Buttons.DPadUp) || s.ThumbSticks.Left.Y > StickThreshold;
                case MenuKey.Down: return s.IsButtonDown(Buttons.DPadDown) || s.ThumbSticks.Left.Y < -StickThreshold;
                case MenuKey.Left: return s.IsButtonDown(Buttons.DPadLeft) || s.ThumbSticks.Left.X < -StickThreshold;
                case MenuKey.Right: return s.IsButtonDown(Buttons.DPadRight) || s.ThumbSticks.Left.X > StickThreshold;
                case MenuKey.Select: return s.IsButtonDown(Buttons.A);
                case MenuKey.Cancel: return s.IsButtonDown(Buttons.B) || s.IsButtonDown(Buttons.Back);
                default: return s.IsButtonDown(Buttons.Start) || s.IsButtonDown(Buttons.Back); // Pause
            }
        }

        /// <summary>
        /// True when the key is down this frame but did not last frame, on the given pad or, for
        /// null, on the first pad where it does.
        /// </summary>
        bool IsNewPress(MenuKey key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (controllingPlayer.HasValue && i != (int)controllingPlayer.Value)
                    continue;

                if (IsDown(current[i], key) && !IsDown(last[i], key))
                {
                    playerIndex = (PlayerIndex)i;
                    return true;
                }
            }
            playerIndex = controllingPlayer ?? PlayerIndex.One;
            return false;
        }

        /// <summary>
        /// True while the key is down this frame, on the given pad or any pad for null.
        /// </summary>
        bool IsHeld(MenuKey key, PlayerIndex? controllingPlayer)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                if (controllingPlayer.HasValue && i != (int)controllingPlayer.Value)
                    continue;

                if (IsDown(current[i], key))
                    return true;
            }
            return false;
        }

        #endregion
    }
}
