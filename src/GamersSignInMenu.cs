using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// Sign-in screen for up to four local players: each slot shows join entries until that
    /// controller joins, then that player's own options menu in its corner.
    /// </summary>
    public class GamersSignInMenu : Menu
    {
        private PlayerInputSplitScreen[] playerSelection;

        /// <summary>
        /// The menu entries shown to players that have not joined yet.
        /// </summary>
        private List<MenuEntry> joinMenuEntries = new List<MenuEntry>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public GamersSignInMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            // Both transitions take half a second, which sets the speed of the slide driven by
            // TransitionPosition in Draw.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            MenuEntry join = new MenuEntry(Resources.JoinGame);
            MenuEntry back = new MenuEntry(Resources.Back);

            // Half the measured text size, so each entry can be placed by its centre.
            join.TextOffset = font.MeasureString(join.Text) / 2;
            back.TextOffset = font.MeasureString(back.Text) / 2;

            // Hook up menu event handlers.
            join.Selected += JoinGameSelected;
            // Back only leaves the screen when no slot is connected; see OnCancel.
            back.Selected += OnCancel;

            // Add entries to the menu.
            joinMenuEntries.Add(join);
            joinMenuEntries.Add(back);
        }

        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            // Create our fonts and effects
            base.LoadContent();
        }

        /// <summary>
        /// Unload graphics content used by the menu.
        /// </summary>
        public override void UnloadContent()
        {
            // Unloads only this menu's content manager; base.UnloadContent is not called.
            content.Unload();
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The loop bound of four must match the size of EngineGame.m_Players and the four
            // corner positions in Draw.
            for (int i = 0; i < Network.MaxLocalGamers; i++)
            {
                if (EngineGame.m_Players[i].m_IsConnected == true)
                {
                    // Only joined players' options menus are updated; a slot's options menu is
                    // skipped until it joins.
                    EngineGame.m_Players[i].gamerOptionsMenu.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // cache values and precalc things
            float lPosX, rPosX, tPosY, bPosY;
            // Corners sit at 10% and 90% across and 10% and 50% down the title safe area, in
            // player order top-left, top-right, bottom-left, bottom-right.
            lPosX = Menu.titleSafeArea.Left + Menu.titleSafeArea.Width * 0.1f;
            rPosX = Menu.titleSafeArea.Left + Menu.titleSafeArea.Width * 0.9f;
            tPosY = Menu.titleSafeArea.Top + Menu.titleSafeArea.Height * 0.1f;
            bPosY = Menu.titleSafeArea.Top + Menu.titleSafeArea.Height * 0.5f;
            Vector2[] positions = { new Vector2(lPosX, tPosY), new Vector2(rPosX, tPosY), 
                                    new Vector2(lPosX, bPosY), new Vector2(rPosX, bPosY) };


            for (int playerNum = 0; playerNum < 4; playerNum++)
            {
                // Start at a position just to one side of the menu.
                Vector2 position = positions[playerNum];
                // Slides left by up to 256 pixels while turning on and right by up to 512 otherwise;
                // the offset is squared, so at TransitionPosition 0.5 it is 64 or 128.
                if (AccMenuState == MenuState.TransitionOn)
                {
                    position.X -= transitionOffset * 256;
                }
                else
                    position.X += transitionOffset * 512;


                if (EngineGame.m_Players[playerNum].m_IsConnected == false)
                {
                    // Each unjoined slot opens and closes its own batch, so every begin has a
                    // matching end inside the loop.
                    spriteBatch.Begin();
                    for (int i = 0; i < joinMenuEntries.Count; i++)
                    {
                        MenuEntry menuEntry = joinMenuEntries[i];
                        // Each slot highlights its own selectionJoin, so players move their
                        // cursors independently.
                        bool isSelected = IsActive && (i == EngineGame.m_Players[playerNum].selectionJoin);
                        menuEntry.Update(isSelected, gameTime);
                        menuEntry.Draw(this, position, textScale, isSelected, gameTime);
                        // Entries stack down from the slot's corner by each entry's height.
                        position.Y += menuEntry.GetHeight(this);
                    }
                    spriteBatch.End();
                }
                else
                {
                    // The options menu draws at the same sliding position the join entries would
                    // use.
                    EngineGame.m_Players[playerNum].gamerOptionsMenu.TextPosition = position;
                    EngineGame.m_Players[playerNum].gamerOptionsMenu.Draw(gameTime, EngineGame.m_Players[playerNum]);
                }
            }


            // Draw the title for this menu
            spriteBatch.Begin();
            Vector2 titlePos = Menu.titlePosition;
            Vector2 titleOrigin = Menu.font.MeasureString(menuTitle) / 2f;
            Color titleColor = new Color(192, 192, 192, TransitionAlpha);

            // The title rises by up to 100 pixels as the screen transitions.
            titlePos.Y -= transitionOffset * 100;

            spriteBatch.DrawString(Menu.font, menuTitle,
                                   titlePos, titleColor, 0, titleOrigin,
                                   Menu.titleScale, 0, 0);
            spriteBatch.End();
        }

        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;
            // Move to the previous menu item?
            if (input.IsMenuUp(null, out playerIndex))
            {
                // Input goes to the controller that pressed it: unjoined slots move their join
                // cursor, joined slots hand the input to their options menu.
                if (EngineGame.m_Players[(int)playerIndex].m_IsConnected == false)
                {
                    EngineGame.m_Players[(int)playerIndex].selectionJoin--;

                    // Wraps from the first entry to the last.
                    if (EngineGame.m_Players[(int)playerIndex].selectionJoin < 0)
                        EngineGame.m_Players[(int)playerIndex].selectionJoin = joinMenuEntries.Count - 1;
                }
                else
                {
                    EngineGame.m_Players[(int)playerIndex].gamerOptionsMenu.HandleInput(input, playerIndex, gameTime);
                }
            }

            // Move to the next menu item?
            if (input.IsMenuDown(null, out playerIndex))
            {
                if (EngineGame.m_Players[(int)playerIndex].m_IsConnected == false)
                {
                    EngineGame.m_Players[(int)playerIndex].selectionJoin++;

                    // Wraps from the last entry back to the first.
                    if (EngineGame.m_Players[(int)playerIndex].selectionJoin >= joinMenuEntries.Count)
                        EngineGame.m_Players[(int)playerIndex].selectionJoin = 0;
                }
                else
                {
                    EngineGame.m_Players[(int)playerIndex].gamerOptionsMenu.HandleInput(input, playerIndex, gameTime);
                }
            }

            // Left and right go only to a joined slot's options menu; the join list has nothing
            // to change sideways.
            if ((input.IsMenuLeft(null, out playerIndex) || input.IsMenuRight(null, out playerIndex)) &&
                EngineGame.m_Players[(int)playerIndex].m_IsConnected)
            {
                EngineGame.m_Players[(int)playerIndex].gamerOptionsMenu.HandleInput(input, playerIndex, gameTime);
            }

            // Accept or cancel the menu?
            if (input.IsMenuSelect(null, out playerIndex))
            {
                if (EngineGame.m_Players[(int)playerIndex].m_IsConnected == false)
                {
                    // selectionJoin stays within the entry list through the wrapping above and the
                    // resets to zero.
                    joinMenuEntries[EngineGame.m_Players[(int)playerIndex].selectionJoin].OnSelectEntry(playerIndex);
                }
                else
                {
                    EngineGame.m_Players[(int)playerIndex].gamerOptionsMenu.HandleInput(input, playerIndex, gameTime);
                }
            }
        }

        /// <summary>
        /// Re-entering the screen puts every slot's cursors back on the first entry and resets each
        /// options menu.
        /// </summary>
        public override void MakeActive()
        {
            base.MakeActive();
            for (int i = 0; i < Network.MaxLocalGamers; i++)
            {
                EngineGame.m_Players[i].selectionJoin = 0;
                EngineGame.m_Players[i].selectionContinue = 0;
                EngineGame.m_Players[i].gamerOptionsMenu.MakeActive();
            }
        }

        /// <summary>
        /// The controller that pressed Join takes the slot of the same index, so slot and
        /// controller index always match here.
        /// </summary>
        private void JoinGameSelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = true;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = true;
            // A newly joined player starts not ready and has to confirm in the options menu.
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = false;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionJoin = 0;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionContinue = 0;
            EngineGame.m_Players[(int)e.PlayerIndex].m_ControllerIndex = e.PlayerIndex;
            EngineGame.m_Players[(int)e.PlayerIndex].gamerOptionsMenu.MakeActive();
        }

        private void leaveGameSelected(object sender, PlayerIndexEventArgs e)
        {
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = false;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = false;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = false;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionJoin = 0;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionContinue = 0;
        }

        /// <summary>
        /// Returns to the match options when no player has joined.
        /// </summary>
        private void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            for (int i = 0; i < Network.MaxLocalGamers; i++)
            {
                if (EngineGame.m_Players[i].m_IsConnected == true)
                    return;
            }

            MenuMgr.MenuMoveTo(Menus.MatchOptions);
        }

        private struct PlayerInputSplitScreen
        {
            public bool isConnected;
            public int selectionJoin;
            public int selectionContinue;
            public object Tag;
        }
    }
}
