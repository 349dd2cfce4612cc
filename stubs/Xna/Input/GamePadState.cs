// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Input.GamePadState, GamePadButtons, GamePadDPad, GamePadThumbSticks, GamePadTriggers (headless; written from the game's calls).
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>One reading of a pad; the default value is a pad that is not connected.</summary>
    public struct GamePadState
    {
        private readonly Buttons down;

        internal GamePadState(Buttons down, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
        {
            this.down = down;
            ThumbSticks = thumbSticks;
            Triggers = triggers;
            IsConnected = true;
        }

        /// <summary>Whether the pad is connected.</summary>
        public bool IsConnected { get; private set; }
        /// <summary>Stick positions, -1..1 (Y up).</summary>
        public GamePadThumbSticks ThumbSticks { get; private set; }
        /// <summary>Trigger positions, 0..1.</summary>
        public GamePadTriggers Triggers { get; private set; }
        /// <summary>The face, shoulder, stick and menu buttons.</summary>
        public GamePadButtons Buttons { get { return new GamePadButtons(down); } }
        /// <summary>The directional pad.</summary>
        public GamePadDPad DPad { get { return new GamePadDPad(down); } }

        /// <summary>True if every button named is down.</summary>
        public bool IsButtonDown(Buttons button)
        {
            return (down & button) == button;
        }

        /// <summary>True if every button named is up.</summary>
        public bool IsButtonUp(Buttons button)
        {
            return (down & button) == 0;
        }
    }

    /// <summary>The face, shoulder, stick and menu buttons of a reading.</summary>
    public struct GamePadButtons
    {
        private readonly Buttons down;

        internal GamePadButtons(Buttons down)
        {
            this.down = down;
        }

        private ButtonState Get(Buttons b)
        {
            return (down & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>A.</summary>
        public ButtonState A { get { return Get(Buttons.A); } }
        /// <summary>B.</summary>
        public ButtonState B { get { return Get(Buttons.B); } }
        /// <summary>X.</summary>
        public ButtonState X { get { return Get(Buttons.X); } }
        /// <summary>Y.</summary>
        public ButtonState Y { get { return Get(Buttons.Y); } }
        /// <summary>Start.</summary>
        public ButtonState Start { get { return Get(Buttons.Start); } }
        /// <summary>Back.</summary>
        public ButtonState Back { get { return Get(Buttons.Back); } }
        /// <summary>Left shoulder.</summary>
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        /// <summary>Right shoulder.</summary>
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
        /// <summary>Left stick click.</summary>
        public ButtonState LeftStick { get { return Get(Buttons.LeftStick); } }
        /// <summary>Right stick click.</summary>
        public ButtonState RightStick { get { return Get(Buttons.RightStick); } }
    }

    /// <summary>The directional pad of a reading.</summary>
    public struct GamePadDPad
    {
        private readonly Buttons down;

        internal GamePadDPad(Buttons down)
        {
            this.down = down;
        }

        private ButtonState Get(Buttons b)
        {
            return (down & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        /// <summary>Up.</summary>
        public ButtonState Up { get { return Get(Buttons.DPadUp); } }
        /// <summary>Down.</summary>
        public ButtonState Down { get { return Get(Buttons.DPadDown); } }
        /// <summary>Left.</summary>
        public ButtonState Left { get { return Get(Buttons.DPadLeft); } }
        /// <summary>Right.</summary>
        public ButtonState Right { get { return Get(Buttons.DPadRight); } }
    }

    /// <summary>Stick positions of a reading, -1..1 (Y up).</summary>
    public struct GamePadThumbSticks
    {
        internal GamePadThumbSticks(Vector2 left, Vector2 right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>Left stick.</summary>
        public Vector2 Left { get; private set; }
        /// <summary>Right stick.</summary>
        public Vector2 Right { get; private set; }
    }

    /// <summary>Trigger positions of a reading, 0..1.</summary>
    public struct GamePadTriggers
    {
        internal GamePadTriggers(float left, float right)
        {
            Left = left;
            Right = right;
        }

        /// <summary>Left trigger.</summary>
        public float Left { get; private set; }
        /// <summary>Right trigger.</summary>
        public float Right { get; private set; }
    }
}
