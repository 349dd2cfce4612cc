/*
 * A menu screen whose constructor adds one entry, labeled from Resources.Continue, with
 * half-second transitions in and out. Choosing that entry moves the shared menu manager to the
 * match-options menu and marks the network session as hosting. The other handlers route to
 * sign-in, match options or the main menu. The content, update, draw and activation overrides only
 * forward to the base menu.
 */
using System;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics; 
using Microsoft.Xna.Framework.Input; 

namespace Engine
{
    public class CreateOrFindMenu : Menu
    {        
        Texture2D backgroundTexture;

        public CreateOrFindMenu(Game game, string menuTitle)
            : base (game, menuTitle)
        {
            // Both transitions take half a second.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            // Create our menu entries.
            MenuEntry CreateMenuEntry = new MenuEntry(Resources.Continue);
            // Without this subscription, choosing the entry would do nothing.
            CreateMenuEntry.Selected += CreateMenuEntrySelected;
            MenuEntries.Add(CreateMenuEntry);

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
            base.Draw(gameTime);
        }

        void CreateMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // One selection does two things: it switches to the match-options menu and sets the
            // shared session flag to hosting.
            MenuMgr.MenuMoveTo(Menus.MatchOptions);
            EngineGame.NetSession.IsHosting = true; 
        }

        void JoinMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.GamerSighIn);
        }

        void ConfirmSessionCreated(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.MatchOptions);
        }

        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.MainMenu);
        }

        public override void MakeActive()
        {
            base.MakeActive();
        }
    }
}
