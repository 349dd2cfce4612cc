/*
 * Menu screen listing the network sessions found by a search, one entry each, followed by a Back
 * entry that returns to the CreateOrFind screen. MakeActive rebuilds the entry list every time the
 * screen becomes active. Loading, unloading, updating and drawing all defer to Menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public class JoinSessionMenu : Menu
    {
        Texture2D backgroundTexture;

        public JoinSessionMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            // Half-second fade in and fade out.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Load graphics content for the game screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// Unload graphics content used by the game screen.
        /// </summary>
        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Allows the screen the chance to update
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the game screen
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        void ContinueMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Moves to the GamerSighIn menu.
            MenuMgr.MenuMoveTo(Menus.GamerSighIn);
        }

        void SelectMapMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Moves to the SelectMap menu.
            MenuMgr.MenuMoveTo(Menus.SelectMap);
        }

        void GameModeMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {            
        }

        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.CreateOrFind);
        }

        public override void MakeActive()
        {
            base.MakeActive();

            // Clearing on each activation keeps repeat visits from duplicating entries and shows
            // sessions found since the last visit.
            MenuEntries.Clear();

            // With no session list, the menu stays empty, without even a Back entry.
            if (EngineGame.NetSession.AvailNetSessions != null)
            {
                foreach (var session in EngineGame.NetSession.AvailNetSessions)
                {
                    MenuEntry sessionNameEntry = new AvailableSessionMenuEntry(session);
                    sessionNameEntry.Selected += AvailableSessionMenuEntrySelected;
                    MenuEntries.Add(sessionNameEntry);
                    // The check follows the add, so at most MaxSessionResults session entries
                    // appear, and Back makes one more; a limit of 8 gives 9 entries.
                    if(MenuEntries.Count >= Network.MaxSessionResults)
                        break;
                }
                // Add entries to the menu.
                MenuEntry cancelEntry = new MenuEntry(Resources.Back);
                // Hook up menu event handlers.
                cancelEntry.Selected += OnCancel;
                MenuEntries.Add(cancelEntry);
            }
        }

        void AvailableSessionMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
        }
    }
}
