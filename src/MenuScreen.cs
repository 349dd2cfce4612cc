/*
 * Provides the base for list-style menu screens. It keeps an ordered list of entries and a
 * selected index, moves that index with up/down input that wraps at both ends, and forwards select
 * and cancel input to overridable handlers. Each update passes every entry its selected state,
 * which is true only while the screen is active. Each draw renders the title centred near the top
 * of the title-safe area, sliding and fading with the screen transition. Drawing goes through the
 * sprite batch and font exposed statically by Menu, so those must exist before this screen draws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    internal abstract class MenuScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Position in this list is the selection index; derived classes fill it through
        /// MenuEntries.
        /// </summary>
        private List<MenuEntry> menuEntries = new List<MenuEntry>();
        private int selectedEntry = 0;
        private string menuTitle;

        public int SelectedEntry
        {
            get { return selectedEntry; }
        }

        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        #endregion

        #region Initialization

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Up decrements and wraps to the last entry, down increments and wraps to the first: with
        /// three entries, up from 0 gives 2 and down from 2 gives 0. With an empty list, up leaves
        /// the index at -1 and down resets it to 0.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (input.IsMenuUp(ControllingPlayer))
            {
                selectedEntry--;

                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }

            if (input.IsMenuDown(ControllingPlayer))
            {
                selectedEntry++;

                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }


            PlayerIndex playerIndex;
            // Select is checked before cancel, so select wins when both are pressed in one frame.
            // The out parameter reports which pad pressed, and that player is passed on to the
            // handler.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }

        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Raises the Selected event of the entry at the current selection index.
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }


        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Has the event-handler signature, so a menu entry's Selected event can be wired straight
        /// to cancel.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }
        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // An entry counts as selected only while IsActive holds, so an inactive screen
                // passes no highlighted entry.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(isSelected, gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Rectangle viewport = Menu.game.GraphicsDevice.Viewport.TitleSafeArea;

            SpriteBatch titleBatch = Menu.spriteBatch;
            SpriteFont titleFont = Menu.font;

            Vector2 position = new Vector2(viewport.Left, viewport.Top);

            position.X += viewport.Width / 12.8f;
            position.Y += viewport.Height / 4.8f;

            // Squaring TransitionPosition eases the motion: halfway through (0.5) the factor is
            // 0.25.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (ScreenState == ScreenState.TransitionOn)
                position.X -= transitionOffset * 256;
            else
                position.X += transitionOffset * 512;

            titleBatch.Begin();

            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);
            }

            Vector2 titlePosition = new Vector2(viewport.Left, viewport.Top);
            titlePosition.X += viewport.Width / 2;
            titlePosition.Y += viewport.Height * 0.1f;

            // Using half the measured string size as the origin centres the title on titlePosition
            // instead of starting it there.
            Vector2 titleOrigin = titleFont.MeasureString(menuTitle) / 2;

            // The alpha tracks TransitionAlpha, so the title fades with the screen transition.
            Color titleColor = new Color(192, 192, 192, TransitionAlpha);

            // Scales text relative to a 576-pixel-high safe area: 720 pixels gives 1.25, 576 gives
            // 1.
            float titleScale = viewport.Height / 576f;

            // The title is lifted by 100 times the squared factor, e.g. 25 pixels at factor 0.25,
            // and sits in place when the factor is 0.
            titlePosition.Y -= transitionOffset * 100;

            titleBatch.DrawString(titleFont, menuTitle, titlePosition, titleColor, 0,
                                                            titleOrigin, titleScale, SpriteEffects.None, 0);
            titleBatch.End();
        }
        #endregion
    }
}
