using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    class ProfileSignInMenu : Menu
    {
        NetworkSessionType sessionType;
        bool haveShownGuide;
        bool haveShownMarketplace;

        #region Event Handling

        public event EventHandler<PlayerIndexEventArgs> ProfileSignedIn;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public ProfileSignInMenu(Game game, string menuTitle) : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            sessionType = EngineGame.NetSession.SessionType;

            // empty - we use this merely as a backdrop among other things
            MenuEntry dummyEntry = new MenuEntry(Resources.NullString);
            // Selecting the only entry runs the base OnCancel overload, which does nothing here.
            dummyEntry.Selected += OnCancel;
            MenuEntries.Add(dummyEntry);

        }
        #endregion

        #region Update and Draw


        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Have we got a signed in local gamer of the right kind?
            if (ValidProfileSignedIn())
            {
                // Notify anyone waiting for this event that the profile
                // has now been chosen, and remove those event handler hookups
                if (ProfileSignedIn != null)
                {
                    // controllingPlayer has just been set by ValidProfileSignedIn, so Value does
                    // not throw here.
                    ProfileSignedIn(this, new PlayerIndexEventArgs(controllingPlayer.Value));
                    // Clearing every handler makes the notification fire once, and stops
                    // subscribers from stacking up over repeated sign-ins.
                    ProfileSignedIn = null;
                }

                // We dont need to be visible any more, since the next menu
                // in the chain will draw over us.
                MenuMgr.SetMenuTransition(Menus.ProfileSignIn, MenuState.Hidden);
            }
            else if (IsActive && !Guide.IsVisible)
            {
                // otherwise we must need to either sign someone in, or show that
                // a signed in gamer doesn't have the right privelages for this
                // type of network session

                // For trial games, initially show the marketplace down load screen
                if (Guide.IsTrialMode && 
                    MyNetworkSessionComponent.IsOnlineSessionType(sessionType) &&
                    SignedInGamer.SignedInGamers[controllingPlayer.Value] != null &&
                    !haveShownMarketplace)
                {
                    ShowMarketplace();
                    haveShownMarketplace = true;
                }
                // Otherwise show the signin UI
                else if (!haveShownGuide && !haveShownMarketplace)
                {
                    // The second argument asks for online-only profiles when the session type is
                    // an online one.
                    Guide.ShowSignIn(1, MyNetworkSessionComponent.IsOnlineSessionType(sessionType));
                    haveShownGuide = true;
                }
                // Otherwise go back to the main menu
                else
                {
                    // Falls back to the main menu once the guide or marketplace has been shown and
                    // no valid profile came back.
                    MenuMgr.MenuMoveTo(Menus.MainMenu);
                }
            }
        }


        /// <summary>
        /// Check that we have a local signed in profile
        /// that has the correct priviledges for the type of
        /// network session we are going to present. 
        /// </summary>
        /// <returns></returns>
        bool ValidProfileSignedIn()
        {
            // Overwrites whatever controlling player was assigned before, so the index set by the
            // caller is never used here.
            controllingPlayer = PlayerIndex.One; // always player one, due to the controls/keyboard handling

            // Have we got a signed-in gamer?
            SignedInGamer gamer = SignedInGamer.SignedInGamers[controllingPlayer.Value];
            if (gamer == null) return false;

            // If we are trying to do a Live networked game then the signed in gamer
            // must be Live enabled and have permissions to join sessions.
            if (MyNetworkSessionComponent.IsOnlineSessionType(sessionType))
            {
                // must have one signed into live
                if (!gamer.IsSignedInToLive) return false;

                // must have one with multiplayer privledges
                if (!gamer.Privileges.AllowOnlineSessions) return false;
            }

            return true;
        }


        void ShowMarketplace()
        {
            Guide.ShowMarketplace(controllingPlayer.Value);
        }


        #endregion

        #region Handle Input


        public override void MakeActive()
        {
            base.MakeActive();

            // Resetting these flags lets each new visit show the sign-in or marketplace UI once
            // more.
            haveShownGuide = false;
            haveShownMarketplace = false;
        }


        #endregion
    }
}
