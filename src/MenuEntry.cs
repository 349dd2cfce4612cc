using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// One line of text in a menu. The owning menu moves the cursor and calls OnSelectEntry,
    /// which raises Selected for the handler the menu hooked up.
    /// </summary>
    public class MenuEntry
    {
        #region Fields

        string text;
        bool isEnabled = true;
        bool isGrayedOut = false;
        Vector2 textOffset = Vector2.Zero;

        /// <summary>
        /// 0 to 1: how far the selection pulse has faded in, so the pulse eases in and out as the
        /// cursor arrives and leaves.
        /// </summary>
        float selectionFade;

        #endregion

        #region Properties

        /// <summary>
        /// The text drawn for this entry.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Disabled entries are neither drawn nor selectable.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// Grayed-out entries are drawn dimmed, skipped by the cursor, and ignore selection.
        /// </summary>
        public bool IsGrayedOut
        {
            get { return isGrayedOut; }
            set { isGrayedOut = value; }
        }

        /// <summary>
        /// Subtracted from the draw position, e.g. half the text size to centre the text.
        /// </summary>
        public Vector2 TextOffset
        {
            get { return textOffset; }
            set { textOffset = value; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raises Selected for the pad that chose the entry. Grayed-out or disabled entries do
        /// nothing, so a locked entry (New Game in the trial) stays locked even when the cursor
        /// starts on it.
        /// </summary>
        public void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (isGrayedOut || !isEnabled)
                return;

            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs an entry with the given text.
        /// </summary>
        public MenuEntry(string text)
        {
            this.text = text;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Fades the selection pulse in while selected and out otherwise.
        /// </summary>
        public void Update(bool isSelected, GameTime gameTime)
        {
            // A full fade takes a quarter of a second.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// Draws the entry inside the caller's SpriteBatch.Begin/End, faded with the menu's
        /// transition and highlighted when selected.
        /// </summary>
        public void Draw(Menu screen, Vector2 position, float scale, bool isSelected, GameTime gameTime)
        {
            byte alpha = screen.TransitionAlpha;
            Color color = isGrayedOut ? new Color(128, 128, 128, alpha) : new Color(255, 255, 255, alpha);
            bool highlight = isSelected && !isGrayedOut;

            if (highlight)
            {
                // The selected entry pulses gently in size.
                double time = gameTime.TotalGameTime.TotalSeconds;
                scale *= 1 + (float)Math.Sin(time * 6) * 0.05f * selectionFade;
            }

            Menu.PrintMsg(text, position - textOffset, scale, color, highlight);
        }

        /// <summary>
        /// How far the menu moves down for the next entry.
        /// </summary>
        public float GetHeight(Menu screen)
        {
            return Menu.font.LineSpacing * Menu.textScale;
        }

        #endregion
    }
}
