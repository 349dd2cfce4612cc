using System;
using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// Where a screen is in its life.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }

    /// <summary>
    /// The base of a screen of the screen-manager kind, kept for MenuScreen: a screen slides on,
    /// takes input while active, and slides off when it exits.
    /// </summary>
    public abstract class GameScreen
    {
        /// <summary>How long the screen takes to slide on.</summary>
        public TimeSpan TransitionOnTime { get; protected set; }

        /// <summary>How long the screen takes to slide off.</summary>
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>0 when fully on, 1 when fully off.</summary>
        public float TransitionPosition { get; protected set; } = 1;

        /// <summary>The opacity that goes with TransitionPosition.</summary>
        public byte TransitionAlpha { get { return (byte)(255 - TransitionPosition * 255); } }

        /// <summary>Where the screen is in its life.</summary>
        public ScreenState ScreenState { get; protected set; }

        /// <summary>The pad the screen listens to; null for any.</summary>
        public PlayerIndex? ControllingPlayer { get; set; }

        /// <summary>True while the screen is on and no other screen has the focus.</summary>
        public bool IsActive { get; private set; }

        /// <summary>Set by ExitScreen: the screen slides off and stays off.</summary>
        bool isExiting;

        /// <summary>Reacts to the pads; only called while the screen is active.</summary>
        public virtual void HandleInput(InputState input)
        {
        }

        /// <summary>Moves the transition on and settles the state.</summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            bool off = isExiting || coveredByOtherScreen;
            TimeSpan time = off ? TransitionOffTime : TransitionOnTime;
            float delta = time == TimeSpan.Zero ? 1 : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);
            TransitionPosition = MathHelper.Clamp(TransitionPosition + (off ? delta : -delta), 0, 1);
            if (off)
                ScreenState = TransitionPosition >= 1 ? ScreenState.Hidden : ScreenState.TransitionOff;
            else
                ScreenState = TransitionPosition <= 0 ? ScreenState.Active : ScreenState.TransitionOn;
            IsActive = !otherScreenHasFocus && (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
        }

        /// <summary>Draws the screen.</summary>
        public abstract void Draw(GameTime gameTime);

        /// <summary>Starts sliding the screen off.</summary>
        public void ExitScreen()
        {
            isExiting = true;
        }
    }
}
