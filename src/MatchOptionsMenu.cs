/*
 * Builds the pre-match options menu with Continue and Select Map entries, and sets the gameplay
 * level name to the first terrain level. Choosing Continue while hosting creates a network session
 * and shows a popup. The popup's callback then moves to the sign-in menu. A player who is not
 * hosting goes straight to the sign-in menu. Select Map moves to the map menu. Drawing renders the
 * base menu first, then lists any entries held in availSessions below the top of the title-safe
 * area, none of them highlighted.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    public class MatchOptionsMenu : Menu
    {
        //For Background
        Texture2D backgroundTexture;
        List<MenuEntry> availSessions = new List<MenuEntry>();
        public MatchOptionsMenu(Microsoft.Xna.Framework.Game game, string menuTitle) : base (game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            TerainLevelPacket[] Terrains;
            // The terrain level list comes back through the out parameter, and indexing [0] below
            // requires it to hold at least one level.
            EngineGame.Terrain.GetTerrianLevels(out Terrains);

            // The first terrain level becomes the level name before any map has been chosen on
            // this menu.
            GameplayScreen.LevelName = Terrains[0].name;

            MenuEntry continueMenuEntry = new MenuEntry(Resources.Continue);

            MenuEntry selectMapMenuEntry = new MenuEntry(Resources.SelectMap);

            // Hook up menu event handlers.
            continueMenuEntry.Selected += ContinueMenuEntrySelected;

            selectMapMenuEntry.Selected += SelectMapMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(continueMenuEntry);

            MenuEntries.Add(selectMapMenuEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Anchors the session list at the horizontal centre and 10% down the title-safe area;
            // a 1280x720 safe area at the origin gives (640, 72).
            float X = titleSafeArea.Left + (titleSafeArea.Width * 0.5f);
            float Y = titleSafeArea.Top + (titleSafeArea.Height * 0.1f);

            Vector2 position = new Vector2(X, Y);

            // The base menu is drawn before the session list, so the list is layered on top of it.
            base.Draw(gameTime);

            if(availSessions.Count > 0)
            {
                float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
                // Draw each menu entry in turn.
                spriteBatch.Begin();
                for (int i = 0; i < availSessions.Count; i++)
                {
                    MenuEntry menuEntry = availSessions[i];

                    // Session entries are only displayed here, so each is drawn unhighlighted.
                    bool isSelected = false;

                    menuEntry.Draw(this, position, textScale, isSelected, gameTime);

                    // Move to the next line
                    position.Y += menuEntry.GetHeight(this);
                }

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Event handler for when the Continue menu entry is selected.
        /// </summary>
        private void ContinueMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // When hosting, the session is created before the popup is shown; the move to sign-in
            // happens only through the popup's ConfirmSessionCreated callback.
            if (EngineGame.NetSession.IsHosting)
            {
                EngineGame.NetSession.CreateSession(e.PlayerIndex);
                MenuMgr.DisplayPopupBox("Creating Session...", e.PlayerIndex,
                                                            ConfirmSessionCreated, 1);
            }
            else
            {
                // Players who are not hosting skip session creation and go directly to the sign-in
                // menu.
                MenuMgr.MenuMoveTo(Menus.GamerSighIn);
            }
            
        }

        /// <summary>
        /// Event handler for when the Select Map menu entry is selected.
        /// </summary>
        private void SelectMapMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.SelectMap);
        }

        private void GameModeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            
        }

        private void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.MainMenu);
        }

        public override void MakeActive()
        {
            base.MakeActive();
        }

        /// <summary>
        /// Popup callback for the host path; it ends in the same sign-in menu that non-hosting
        /// players reach directly.
        /// </summary>
        void ConfirmSessionCreated(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.GamerSighIn);
        }
    }
}
