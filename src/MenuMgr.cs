/*
 * Owns one instance of each menu screen in a static array indexed by the Menus enum, and drives
 * the screens each frame. LoadContent builds and loads them all, hides them, then fades in the
 * background and main menu. Update refreshes the shared input state, updates every visible menu
 * and gives input only to active ones, and in trial mode can force the unlock screen. Draw renders
 * visible menus in index order. The static helpers switch screens, show a popup and draw
 * full-screen fades; every one except the fades needs LoadContent to have run first.
 */
using System;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    /// <summary>
    /// Each value's integer is its slot in menuList, so the order here fixes update and draw order,
    /// with Background first and at the bottom.
    /// </summary>
    public enum Menus
    {
        Background,
        MainMenu,
        MatchOptions,
        SelectMap,
        GamerSighIn,
        ProfileSignIn,
        CreateOrFind,
        Join,
        Loading,
        Game,
        MessageBox,
        UnlockGame,
        OptionsMenu,
        ControlsMenu,
        HighScore
    }

    public class MenuMgr
    {
        /// <summary>
        /// Static, so every MenuMgr shares one set of screens. The array is null until LoadContent
        /// runs.
        /// </summary>
        private static Menu[] menuList;
        public static Game game;

        /// <summary>
        /// A single input state that Update and UpdateBackGround refresh before use, then hand to
        /// the menus.
        /// </summary>
        public static InputState inputState = new InputState();

        private static bool isPopup = false;
        public static bool IsPopup
        {
            get { return isPopup; }
            set { isPopup = value; }
        }
        private static bool allHidden = false;
        /// <summary>
        /// Scans only slots 0 to 7 (Background through Join), so Loading, Game and the later
        /// screens do not affect the result. Each read also overwrites the allHidden field.
        /// </summary>
        public static bool AllHidden
        {
            get
            {
                allHidden = true;
                for (int i = 0; i < 8; i++)
                {
                    if (menuList[i].AccMenuState != MenuState.Hidden)
                    {
                        allHidden = false;
                        break;
                    }
                }
                return allHidden;
            }
        }

        public static bool forceUnlockMenu = false;
        /// <summary>
        /// Sets every menu to Hidden at once, with no fade-out transition.
        /// </summary>
        public static void HiddenAll()
        {
            for (int i = 0; i < Resources.numMenus; i++)
            {
                menuList[i].AccMenuState = MenuState.Hidden;
            }
        }


        /// <summary>
        /// Unlike MenuMoveTo, this leaves the other menus in whatever state they are in.
        /// </summary>
        public static void MakeActive(Menus menu)
        {
            menuList[(int)menu].MakeActive();
        }


        public static Menu GetMenu(Menus menu)
        {
            return menuList[(int)menu];
        }


        public MenuMgr()
        {
            
        }
        /// <summary>
        /// game is static, so constructing another MenuMgr replaces the game every screen uses.
        /// </summary>
        public MenuMgr(Game g)
        {
            game = g;
        }

        public void LoadContent()
        {
            // Every slot up to Resources.numMenus must be filled below, because the later loops
            // call methods on each entry.
            menuList = new Menu[Resources.numMenus];

            menuList[(int)Menus.Background] = new BackgroundMenu(game, Resources.NullString);
            menuList[(int)Menus.MainMenu] = new MainMenu(game, Resources.NullString);
            menuList[(int)Menus.MatchOptions] = new MatchOptionsMenu(game, Resources.NullString);
            menuList[(int)Menus.SelectMap] = new SelectMapMenu(game, Resources.NullString);
            menuList[(int)Menus.GamerSighIn] = new GamersSignInMenu(game, Resources.NullString);
            menuList[(int)Menus.ProfileSignIn] = new ProfileSignInMenu(game, Resources.NullString);
            menuList[(int)Menus.CreateOrFind] = new CreateOrFindMenu(game, Resources.NullString);
            menuList[(int)Menus.Join] = new JoinSessionMenu(game, Resources.NullString);
            menuList[(int)Menus.Loading] = new LoadingMenu(game, Resources.NullString);
            menuList[(int)Menus.Game] = new GameplayScreen(game, Resources.NullString);
            menuList[(int)Menus.MessageBox] = new MessageBoxMenu(game, Resources.NullString);
            menuList[(int)Menus.UnlockGame] = new UnlockGameMenu(game, Resources.NullString);
            menuList[(int)Menus.OptionsMenu] = new OptionsMenu(game, Resources.NullString);
            menuList[(int)Menus.ControlsMenu] = new ControlsMenu(game, Resources.NullString);
            menuList[(int)Menus.HighScore] = new HighScoreMenu(game, Resources.NullString);

            // Each menu loads its content and then starts hidden, so only the two set afterwards
            // appear at startup.
            for (int i = 0; i < Resources.numMenus; i++)
            {
                menuList[i].LoadContent();
                menuList[i].AccMenuState = MenuState.Hidden;
            }

            // Set the background and main menu to transition on.
            menuList[(int)Menus.Background].AccMenuState = MenuState.TransitionOn;
            menuList[(int)Menus.MainMenu].AccMenuState = MenuState.TransitionOn;
        }


        public void UnloadContent()
        {
            for (int i = 0; i < Resources.numMenus; i++)
            {
                menuList[i].UnloadContent();
            }
        }

        public void Update(GameTime gameTime)
        {
            // Update all visible menus
            inputState.Update();
            for (int i = 0; i < Resources.numMenus; i++)
            {
                if (menuList[i].AccMenuState != MenuState.Hidden)
                {
                    menuList[i].Update(gameTime);
                    // Only Active menus receive input, and none do while the Guide overlay is open
                    // or the loading screen is loading. When several menus are active, each gets
                    // the same input in index order.
                    if (!Guide.IsVisible &&
                        menuList[i].AccMenuState == MenuState.Active &&
                        !((LoadingMenu)menuList[(int)Menus.Loading]).IsLoading)
                    {
                        menuList[i].HandleInput(inputState, gameTime);
                    }
                }
            }

            // force the unlock menu to come up if game isn't unlocked
            if (!forceUnlockMenu && Guide.IsTrialMode)
            {
                // TotalGameTime.Minutes is the minutes field, not total minutes, so the check
                // fires from minute 7 to 59 of each hour.
                // Not during a load: the load would never finish and keep menu input blocked.
                if (gameTime.TotalGameTime.Minutes >= 7 && menuList[(int)Menus.UnlockGame].AccMenuState != MenuState.Active && !((LoadingMenu)menuList[(int)Menus.Loading]).IsLoading)
                {
                    // The flag stops later frames from opening the screen again for as long as it
                    // stays true.
                    forceUnlockMenu = true;
                    MenuMoveTo(Menus.UnlockGame);
                }
            }

        }


        /// <summary>
        /// Ascending index order draws the background first, with later screens painted over it.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Draw all visible menus
            for (int i = 0; i < Resources.numMenus; i++)
            {
                if (menuList[i].AccMenuState != MenuState.Hidden)
                {
                    menuList[i].Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// Updates the background alone and passes it no input.
        /// </summary>
        public void UpdateBackGround(GameTime gameTime)
        {
            // Update the background menu
            inputState.Update();

            if (menuList[(int)Menus.Background].AccMenuState != MenuState.Hidden)
            {
                menuList[(int)Menus.Background].Update(gameTime);
            }

        }


        public void DrawBackGround(GameTime gameTime)
        {
            // Draw the background menu
            if (menuList[(int)Menus.Background].AccMenuState != MenuState.Hidden)
            {
                menuList[(int)Menus.Background].Draw(gameTime);
            }
        }

        /// <summary>
        /// The loop starts at 1, so the background keeps its state while every other visible menu
        /// fades out. The target is activated after the loop.
        /// </summary>
        public static void MenuMoveTo(Menus menu)
        {
            // Transition off all but the background menu.
            for (int i = 1; i < Resources.numMenus; i++)
            {
                if (menuList[i].AccMenuState != MenuState.Hidden)
                {
                    menuList[i].AccMenuState = MenuState.TransitionOff;
                }
            }

            // Activate the requested menu.
            menuList[(int)menu].MakeActive();
        }

        /// <summary>
        /// Unlike MenuMoveTo, this includes the background and also sets already hidden menus to
        /// TransitionOff.
        /// </summary>
        public static void HideAllMenus()
        {
            for (int i = 0; i < Resources.numMenus; i++)
            {
                menuList[i].AccMenuState = MenuState.TransitionOff;
            }
        }

        public static void SetMenuTransition(Menus menu, MenuState transition)
        {
            menuList[(int)menu].AccMenuState = transition;
        }

        /// <summary>
        /// The message box is activated on top of the current screens without fading them out, so
        /// they stay visible behind it.
        /// </summary>
        public static void DisplayPopupBox(string message, PlayerIndex? playerIndex, EventHandler<PlayerIndexEventArgs> acceptMethod, uint flags)
        {
            MessageBoxMenu mb = menuList[(int)Menus.MessageBox] as MessageBoxMenu;
            mb.MakeActive();
            mb.Popup(message, playerIndex, acceptMethod, flags);
        }

        /// <summary>
        /// Covers the player's viewport with black at the given alpha, where 0 leaves it unchanged
        /// and 255 blacks it out. The cast to byte wraps values outside 0–255, so 256 becomes 0.
        /// </summary>
        public static void FadeBackBufferToBlack(int alpha, player playerRef)
        {
            Menu.spriteBatch.Begin();
            Rectangle screenRect = new Rectangle(0, 0, playerRef.m_Viewport.Width, playerRef.m_Viewport.Height);
            Menu.spriteBatch.Draw(Menu.blankTexture, screenRect, new Color(0, 0, 0, (byte)alpha));
            Menu.spriteBatch.End();
        }
        public static void FadeBackBufferToBlack(int alpha)
        {
            Menu.spriteBatch.Begin();
            Rectangle screenRect = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            Menu.spriteBatch.Draw(Menu.blankTexture, screenRect, new Color(0, 0, 0, (byte)alpha));
            Menu.spriteBatch.End();
        }
        /// <summary>
        /// Stretches the texture over the player's whole viewport with no tint.
        /// </summary>
        public static void Draw2DIcon(Texture2D tex, player playerRef)
        {
            Menu.spriteBatch.Begin();
            Rectangle screenRect = new Rectangle(0, 0, playerRef.m_Viewport.Width, playerRef.m_Viewport.Height);
            Menu.spriteBatch.Draw(tex, screenRect, Color.White);
            Menu.spriteBatch.End();
        }

        /// <summary>
        /// Grays out every main-menu entry whose text equals the load-saved label. The entry stays
        /// in the list.
        /// </summary>
        public static void DisableLoadSavedOption()
        {
             foreach (MenuEntry menuEntry in menuList[(int)Menus.MainMenu].MenuEntries)
             {
                 if (menuEntry.Text == Resources.LoadSavedGame)
                 {
                     menuEntry.IsGrayedOut = true;
                 }
             }
        }

        /// <summary>
        /// Removes only the first matching entry. Breaking out right away avoids continuing an
        /// indexed loop over a list that has just shrunk.
        /// </summary>
        public static void RemoveUnlockGameOption()
        {
            for (int i = 0; i < menuList[(int)Menus.MainMenu].MenuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuList[(int)Menus.MainMenu].MenuEntries[i];
                if (menuEntry.Text == Resources.UnlockGame)
                {
                    menuList[(int)Menus.MainMenu].MenuEntries.Remove(menuEntry);
                    break;
                }
            }
        }
    }
}
