using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// The shared popup (slot MessageBox of MenuMgr): a message with an accept entry, a cancel
    /// entry or both. Accepting hides the box and calls the caller's handler; cancelling only
    /// hides it.
    /// </summary>
    public class MessageBoxMenu : Menu
    {
        #region Fields

        /// <summary>
        /// Bits of Popup's flags: which entries the box offers.
        /// </summary>
        const uint FlagAccept = 1;
        const uint FlagCancel = 2;

        string message = "";
        EventHandler<PlayerIndexEventArgs> accepted;
        bool canCancel;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs the message box; Popup fills it each time it is shown.
        /// </summary>
        public MessageBoxMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            // A short fade also keeps the press that opened the box from answering it in the
            // same frame, because input only reaches a fully active menu.
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        /// <summary>
        /// Shows message with the entries the flags ask for: 1 accept, 2 cancel, 3 both (a
        /// yes/no question). A box without either gets the accept entry, so it can be closed.
        /// </summary>
        public void Popup(string message, PlayerIndex? playerIndex, EventHandler<PlayerIndexEventArgs> acceptMethod, uint flags)
        {
            this.message = message ?? "";
            controllingPlayer = playerIndex;
            accepted = acceptMethod;

            canCancel = (flags & FlagCancel) != 0;
            bool canAccept = (flags & FlagAccept) != 0 || !canCancel;
            bool question = canAccept && canCancel;

            MenuEntries.Clear();
            SelectedEntry = 0;
            if (canAccept)
            {
                MenuEntry acceptEntry = new MenuEntry(question ? Resources.Yes : Resources.Continue);
                acceptEntry.Selected += AcceptSelected;
                MenuEntries.Add(acceptEntry);
            }
            if (canCancel)
            {
                MenuEntry cancelEntry = new MenuEntry(question ? Resources.No : Resources.Back);
                cancelEntry.Selected += CancelSelected;
                MenuEntries.Add(cancelEntry);
            }
        }

        #endregion

        #region Handlers

        void AcceptSelected(object sender, PlayerIndexEventArgs e)
        {
            // Hidden first, so a handler that moves to another menu or exits finds it gone.
            ExitScreen();
            if (accepted != null)
                accepted(this, e);
        }

        void CancelSelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
        }

        /// <summary>
        /// B or Back closes the box only when it offers a cancel entry.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            if (canCancel)
                ExitScreen();
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the message and the entries below it, centred in the safe area over a dark
        /// frame.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Vector2 messageSize = MeasureString(message, textScale);
            float entriesHeight = 0;
            for (int i = 0; i < MenuEntries.Count; i++)
                entriesHeight += MenuEntries[i].GetHeight(this);

            Vector2 position = new Vector2(titleSafeArea.X + (titleSafeArea.Width - messageSize.X) / 2,
                                           titleSafeArea.Y + (titleSafeArea.Height - messageSize.Y - entriesHeight) / 2);
            Rectangle frame = new Rectangle((int)position.X - 24, (int)position.Y - 16,
                                            (int)messageSize.X + 48, (int)(messageSize.Y + entriesHeight) + 32);

            spriteBatch.Begin();
            spriteBatch.Draw(textArea, frame, new Color(0, 0, 0, TransitionAlpha));
            PrintMsg(message, position, textScale, new Color(255, 255, 255, TransitionAlpha), false);

            position.Y += messageSize.Y;
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                MenuEntries[i].Draw(this, position, textScale, IsActive && i == SelectedEntry, gameTime);
                position.Y += MenuEntries[i].GetHeight(this);
            }
            spriteBatch.End();
        }

        #endregion
    }
}
