/*
 * A per-player options menu with two entries. Continue marks the player ready and moves the menu
 * manager to Loading. Leave clears the player's connection fields and transitions the menu off.
 * Separately, left/right input steps a wrapping index in 0..16 and starts a scroll value that
 * Update eases back to 0. While a new step waits for that value to return to 0, further presses
 * are ignored. Draw replaces the entries with a Ready message once the player is ready, then
 * restores 3D render states for the drawing that follows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class GamerOptionsMenu : Menu
    {
        Vector2 textPosition;
        /// <summary>
        /// Wrapping index in 0..16, stepped by HandleInput.
        /// </summary>
        int menuScrollSelected;
        /// <summary>
        /// Ranges from -1 to 1. It is set to ±1 on each step and decays to exactly 0 in Update.
        /// </summary>
        float menuScrollTransition;

        public GamerOptionsMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            MenuEntry continueMenuEntry = new MenuEntry(Resources.Continue);
            // Half the measured text size, so the entry is centred on its draw position.
            continueMenuEntry.TextOffset = font.MeasureString(continueMenuEntry.Text) / 2f;
            continueMenuEntry.Selected += continueMenuEntrySelected;
            MenuEntries.Add(continueMenuEntry);

            MenuEntry cancelMenuEntry = new MenuEntry(Resources.LeaveGame);
            cancelMenuEntry.TextOffset = font.MeasureString(cancelMenuEntry.Text) / 2f;
            cancelMenuEntry.Selected += OnCancel;
            MenuEntries.Add(cancelMenuEntry);
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public PlayerIndex? ControllingPlayer
        {
            get { return controllingPlayer; }
            set { controllingPlayer = value; }
        }

        public Vector2 TextPosition
        {
            set { textPosition = value; }
        }

        public int MenuScrollSelected
        {
            get { return menuScrollSelected; }
            set { menuScrollSelected = value; }
        }

        public float MenuScrollTransition
        {
            get { return menuScrollTransition; }
            set { menuScrollTransition = value; }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            //Scroll the transition
            if(MenuScrollTransition < 0)
            {
                // Moves 0.0025 per millisecond, so a full ±1 takes 400 ms. For example, a 16.7 ms
                // frame moves it about 0.042.
                MenuScrollTransition += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0025f;

                // Clamps overshoot to exactly 0, which HandleInput's == 0 test depends on.
                MenuScrollTransition = (MenuScrollTransition < 0) ? MenuScrollTransition : 0;
            }
            else if (MenuScrollTransition > 0)
            {
                MenuScrollTransition -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.0025f;
                MenuScrollTransition = (MenuScrollTransition > 0) ? MenuScrollTransition : 0;
            }
        }

        /// <summary>
        /// Uses the shared Menu sprite batch and font. It draws from textPosition, so the
        /// TextPosition setter should be given a value before the first call.
        /// </summary>
        public void Draw(GameTime gameTime, player playerRef)
        {
            SpriteBatch spriteBatch = Menu.spriteBatch;
            SpriteFont font = Menu.font;

            // Draw each menu entry in turn.
            Vector2 position = textPosition;

            // Make the entry string scale and fade in and out while it is being selected.
            double time = Math.Pow(TransitionPosition, 2);
            float scale = Menu.textScale;

            spriteBatch.Begin();

            // A ready player sees only the Ready message, drawn at title scale and centred on the
            // same position as the entries.
            if (playerRef.m_IsReady)
            {
                float msgScale = Menu.titleScale;
                // Half the text size as the origin centres the Ready message on the position, as
                // the entries are.
                Vector2 size = (Menu.font.MeasureString(Resources.Ready) / 2);

                Color color = new Color(192, 192, 192, 255);

                spriteBatch.DrawString(font, Resources.Ready, position, color, 0.0f, size, msgScale,
                                 SpriteEffects.None, 0.0f);
            }
            else
            {
                for (int i = 0; i < MenuEntries.Count; i++)
                {
                    MenuEntry menuEntry = MenuEntries[i];

                    // The entry is only highlighted while this menu is active.
                    bool isSelected = IsActive && (i == SelectedEntry);

                    menuEntry.Draw(this, position, scale, isSelected, gameTime);

                    // Entries stack downward, each offset by the previous entry's height.
                    position.Y += menuEntry.GetHeight(this);
                }
            }

            spriteBatch.End();

            // Restores the 3D states (depth buffer on and writing, no alpha blend or alpha test,
            // counter-clockwise culling) after SpriteBatch has changed them.
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        /// <summary>
        /// Input is read for the given player only. Once that player is ready, all input is
        /// ignored, base handling included.
        /// </summary>
        public virtual void HandleInput(InputState input, PlayerIndex pIndex, GameTime gameTime)
        {
            if(EngineGame.m_Players[(int)pIndex].m_IsReady)
            {
                return;
            }

            base.HandleInput(input, gameTime);

            if(input.IsMenuLeft(pIndex))
            {
                // A step is only taken once the previous scroll has eased back to 0.
                if(MenuScrollTransition == 0)
                {
                    MenuScrollTransition = -1.0f;

                    // Left counts up with wrap, so 16 goes to 0, and the scroll starts at -1.
                    MenuScrollSelected = (MenuScrollSelected + 1 >= 17) ? 0 : MenuScrollSelected + 1;
                }
            }

            if (input.IsMenuRight(pIndex))
            {
                if (MenuScrollTransition == 0)
                {
                    MenuScrollTransition = 1.0f;

                    // Right counts down with wrap, so 0 goes to 16, and the scroll starts at +1.
                    MenuScrollSelected = (MenuScrollSelected - 1 < 0) ? 16 : MenuScrollSelected - 1;
                }
            }
        }

        public override void MakeActive()
        {
            base.MakeActive();
        }

        void SignInMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {

        }

        void continueMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Marks the player who chose Continue as ready, which also switches Draw and
            // HandleInput to the Ready state.
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsReady = true;

            MenuMgr.MenuMoveTo(Menus.Loading);
        }

        /// <summary>
        /// Resets the choosing player's connection, local flag and join/continue selections, then
        /// transitions the menu off.
        /// </summary>
        void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            //Clear the current connection

            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = false;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = false;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionJoin = 0;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionContinue = 0;
            
            AccMenuState = MenuState.TransitionOff;
        }

        /// <summary>
        /// Performs the same player reset as OnCancel but leaves the menu state unchanged.
        /// </summary>
        void ConfirmLeavetMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            //Clear the current connection

            EngineGame.m_Players[(int)e.PlayerIndex].m_IsConnected = false;
            EngineGame.m_Players[(int)e.PlayerIndex].m_IsLocal = false;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionJoin = 0;
            EngineGame.m_Players[(int)e.PlayerIndex].selectionContinue = 0;
        }

    }
}
