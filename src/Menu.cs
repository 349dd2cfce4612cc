using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;


namespace Engine
{
    /// <summary>
    /// Base class for screens that contain a menu of options. The user can
    /// move up and down to select an entry, or cancel to back out of the screen.
    /// </summary>
    public abstract class Menu
    {

        #region Fields

        /// <summary>
        /// Entries in this menu.
        /// </summary>
        readonly List<MenuEntry> menuEntries = new List<MenuEntry>();

        /// <summary>
        /// Tracks the position of the currently selected menu entry.
        /// The user can move the selection up or down with the gamepad,
        /// or cancel the menu screen with the Back or B buttons.
        /// </summary>
        int selectedEntry = 0;

        /// <summary>
        /// Gets the selected entry.
        /// </summary>
        /// <value>The selected entry.</value>
        public int SelectedEntry
        {
            get { return selectedEntry; }
            set { selectedEntry = value; }
        }
        /// <summary>
        /// Gets the list of menu entries, so derived classes can add
        /// or change the menu contents.
        /// </summary>
        public IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }
        /// <summary>
        /// The title of the menu.
        /// </summary>
        public string menuTitle;
        /// <summary>
        /// The player controlling this menu, or null to accept input from any player.
        /// </summary>
        public PlayerIndex? controllingPlayer;
        /// <summary>
        /// The game
        /// </summary>
        public static Game game;


        /// <summary>
        /// The content manager
        /// </summary>
        public static ContentManager content;
        /// <summary>
        /// The sprite batch
        /// </summary>
        public static SpriteBatch spriteBatch;
        /// <summary>
        /// The font
        /// </summary>
        public static SpriteFont font;
        /// <summary>
        /// The blank texture
        /// </summary>
        public static Texture2D blankTexture;
        /// <summary>
        /// The text area
        /// </summary>
        public static Texture2D textArea;

        /// <summary>
        /// The title safe area
        /// </summary>
        public static Rectangle titleSafeArea;
        /// <summary>
        /// The title scale
        /// </summary>
        public static float titleScale, textScale;
        /// <summary>
        /// The title position
        /// </summary>
        public static Vector2 titlePosition, textPosition;

        /// <summary>
        /// Checks whether this screen is serving as the active foreground screen.
        /// </summary>
        public bool IsActive
        {
            get { return menuState == MenuState.TransitionOn || menuState == MenuState.Active; }
        }

        /// <summary>
        /// Tracks how long the screen should take to transition on when it is activated.
        /// </summary>
        TimeSpan transitionOnTime = TimeSpan.Zero;

        /// <summary>
        /// Tracks how long the screen should take to transition off when it is deactivated.
        /// </summary>
        TimeSpan transitionOffTime = TimeSpan.Zero;

        /// <summary>
        /// Controls the position amount of transition
        /// </summary>
        float transitionPosition = 1;

        /// <summary>
        /// Returns the alpha value of the transition
        /// </summary>
        public byte TransitionAlpha
        {
            // Alpha goes opposite to position: position 0 gives 255 (opaque) and position 1 gives
            // 0; 0.5 gives 127 after truncation.
            get { return (byte)(255 - (TransitionPosition * 255)); }
        }

        /// <summary>
        /// The time in milliseconds that the screen should transition on
        /// </summary>
        public TimeSpan TransitionOnTime
        {
            get { return transitionOnTime; }
            protected set { transitionOnTime = value; }
        }

        /// <summary>
        /// The time in milliseconds that the screen should transition off
        /// </summary>
        public TimeSpan TransitionOffTime
        {
            get { return transitionOffTime; }

            protected set { transitionOffTime = value; }
        }

        /// <summary>
        /// Current position in the transition. 0-1f
        /// </summary>
        public float TransitionPosition
        {
            get { return transitionPosition; }
            protected set { transitionPosition = value; }
        }

        /// <summary>
        /// Controls the state of the screen, transitioning off, on and hidden
        /// </summary>
        MenuState menuState;

        /// <summary>
        /// Gets or Sets the state of the menu
        ///  Transition Off, Transition On or Hidden
        /// </summary>
        public MenuState AccMenuState
        {
            get { return menuState; }
            set { menuState = value; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public Menu()
        {
        }
        /// <summary>
        /// Constructs a new menu
        /// </summary>
        /// <param name="g">The game the menu is contained in</param>
        /// <param name="menuTitle">The title of the menu</param>
        public Menu(Game g, string menuTitle)
        {
            game = g;
            this.menuTitle = menuTitle;

            // The shared sprite batch, font, textures and layout are statics, so only the first
            // menu built loads them, and every later menu reuses that first game's graphics device
            // and content.
            if (!isInitialized)
            {
                isInitialized = true;

                // Reuses the engine's content manager, so unloading it also unloads the shared
                // font and textures every menu draws with.
                content = EngineGame.m_Content;
                // create our sprite batch
                spriteBatch = new SpriteBatch(game.GraphicsDevice);
                // load the font and background we're going to use
                font = content.Load<SpriteFont>(@"fonts\wasteland");
                // tighten the line spacing of the font
                font.LineSpacing = (int)(font.LineSpacing * 0.9f);
                blankTexture = content.Load<Texture2D>(@"blank");
                textArea = content.Load<Texture2D>(@"textures\ui_mainmenu_frame");

                // calculate our title area
                CalculateTitleArea(game.GraphicsDevice.Viewport.TitleSafeArea);
            }
        }

        #endregion

        #region Loading and Unloading Content

        /// <summary>
        /// Virtual LoadContent(), for subclasses to implement
        /// </summary>
        public virtual void LoadContent()
        {

        }

        /// <summary>
        /// Virtual UnloadContent(), for subclasses to implement
        /// </summary>
        public virtual void UnloadContent()
        {

        }

        /// <summary>
        /// Updates the state of the menu
        /// </summary>
        /// <param name="gameTime">The gameTime that the game is running at</param>
        public virtual void Update(GameTime gameTime)
        {
            // TransitionPosition runs from 1 when fully off screen to 0 when fully on, so
            // transitioning off steps it up (+1) and on steps it down (-1).
            if (menuState == MenuState.TransitionOff)
            {
                // TransitionOff
                if (UpdateTransition(gameTime, transitionOffTime, 1))
                {
                    // Still moving; the state stays as it is until UpdateTransition reports the
                    // end.
                    menuState = MenuState.TransitionOff;
                }
                else
                {
                    menuState = MenuState.Hidden;
                }
            }
            else if (menuState == MenuState.TransitionOn)
            {
                // TransitionOn
                if (UpdateTransition(gameTime, transitionOnTime, -1))
                {
                    menuState = MenuState.TransitionOn;
                }
                else
                {
                    // we are now active
                    menuState = MenuState.Active;
                }
            }
            // when active update the menu entries
            if (IsActive)
            {
                // Entries update only while the menu is transitioning on or active, so a hidden or
                // exiting menu leaves its entries' animation where it stopped.
                bool isSelected;
                for (int i = 0; i < menuEntries.Count; ++i)
                {
                    // The IsActive test is always true inside this block; the selection alone
                    // decides which entry is highlighted.
                    isSelected = (IsActive && (i == selectedEntry));
                    menuEntries[i].Update(isSelected, gameTime);
                }
            }
        }

        /// <summary>
        /// Updates the transition type we are going to the
        /// </summary>
        /// <param name="gameTime">The gameTime that the game is running at</param>
        /// <param name="time">The amount of time of the transition to update</param>
        /// <param name="direction">-1 = transition on, 1 = transition off</param>
        /// <returns>true while the transition is still running</returns>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // how much to move?
            float transitionDelta;
            // A zero duration would divide by zero, so it moves the whole range in one frame and
            // the transition ends on the first update.
            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // update the position
            transitionPosition += transitionDelta * direction;

            // did we reach the end of the transition?
            if (((direction < 0) && (transitionPosition <= 0)) || ((direction > 0) && (transitionPosition >= 1)))
            {
                // Overshoot is clamped so TransitionAlpha stays within 0 to 255; at a 500 ms
                // transition a 16 ms frame moves about 0.032.
                transitionPosition = MathHelper.Clamp(transitionPosition, 0, 1);
                return false;
            }

            // otherwise we are still in transition
            return true;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the menu - its position, colors...
        /// </summary>
        /// <param name="gameTime">The gameTime that the game is running at</param>
        public virtual void Draw(GameTime gameTime)
        {
            // make sure our entries are in the right place before we draw them
            Vector2 p_textPosition = textPosition;
            // Squaring eases the slide: halfway through (0.5) the offset is 0.25 of the full
            // distance.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // Left Menu Coordinates
            if (AccMenuState == MenuState.TransitionOn)
            {
                // Slides in from up to 256 pixels left while turning on, and out up to 512 pixels
                // right otherwise, so enter and exit differ.
                p_textPosition.X -= transitionOffset * 256;
            }
            else
            {
                p_textPosition.X += transitionOffset * 512;
            }

            // start spritebatch, note that we DON'T want to use immediate mode here!
            spriteBatch.Begin();

            float lineSpacing = 0f;
            Vector2 menuDimm = Vector2.Zero;
            for (int i = 0; i < menuEntries.Count; ++i)
            {
                MenuEntry entry = menuEntries[i];
                if (entry.IsEnabled)
                {
                    // Only enabled entries size the frame, matching the draw loop below, which
                    // skips disabled entries.
                    Vector2 dimm = MeasureString(entry.Text, textScale);
                    if (dimm.X > menuDimm.X)
                        menuDimm.X = dimm.X;
                    // Line spacing comes from the last enabled entry measured, not the tallest; it
                    // pushes the frame down by 40% of a text line.
                    lineSpacing = dimm.Y * 0.4f;
                    menuDimm.Y += entry.GetHeight(this);
                }
            }

            // The frame starts 12 pixels left of the text and is 48 pixels wider than the widest
            // entry, giving margins on both sides.
            Rectangle rectangle = new Rectangle((int)p_textPosition.X - 12, (int)p_textPosition.Y + (int)lineSpacing, (int)menuDimm.X + 48, (int)menuDimm.Y);
            spriteBatch.Draw(textArea, rectangle, new Color(0, 0, 0, TransitionAlpha));

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; ++i)
            {
                MenuEntry menuEntry = menuEntries[i];
                if (menuEntry.IsEnabled)
                {
                    bool _entryIsSelected = (IsActive && (i == selectedEntry));
                    menuEntry.Draw(this, p_textPosition, textScale, _entryIsSelected, gameTime);

                    // Each enabled entry moves the next one down by its own height, so disabled
                    // entries leave no gap.
                    p_textPosition.Y += menuEntry.GetHeight(this);
                }

            }
            // Draw the menu title
            p_textPosition = titlePosition;
            if (menuTitle == null)
            {
                // A null title becomes empty so MeasureString and DrawString below get a string.
                menuTitle = "";
            }

            // Half the measured size as origin centers the title on titlePosition, which is the
            // middle of the safe area.
            Vector2 origin = font.MeasureString(menuTitle) / 2; // allows us to center the text
            Color titleColor = new Color(192, 192, 192, TransitionAlpha);
            // The title lifts up to 100 pixels as the menu slides off screen.
            p_textPosition.Y -= transitionOffset * 100;
            spriteBatch.DrawString(font, menuTitle, p_textPosition, titleColor, 0f, origin, titleScale, SpriteEffects.None, 0);

            // end the spritebatch
            spriteBatch.End();
        }
        #endregion
        #region UI - MessageBox - Hint - Popup Notification (WIP)
        #region SharedFields
        static bool isInitialized = false;
        static Vector2 msgShadowOffset = new Vector2(1.0f, 1.0f);
        static Color tmpShadow = Color.Black;
        // Display things like "Health up!", "Missile lauched!" etc.
        #region MsgDisplay
        static int MaxDisplayMessages = 8;
        /// <summary>
        /// Fixed pool of slots; a message is dropped without notice when all eight are active.
        /// </summary>
        static DisplayMessageInfo[] displayMessages = new DisplayMessageInfo[MaxDisplayMessages];
        #endregion
        #endregion
        #region HelperMethods
        public static Vector2 MeasureString(string m, float s)
        {
            return Menu.font.MeasureString(m) * s;
        }

        public static void PrintMsg(string msg, Vector2 pos, float scale,
                                Color c, bool highLight)
        {
            // The shadow color is a shared static that is rebuilt on every call, because its alpha
            // is changed to match the caller's color.
            tmpShadow.R = 0;
            tmpShadow.G = 0;
            tmpShadow.B = 0;
            tmpShadow.A = 0xFF;
            if (highLight)
            {
                // Highlighting overrides the caller's color with opaque yellow and enlarges the
                // text by 10%.
                c.R = 255;
                c.G = 255;
                c.B = 0;
                c.A = 255;
                scale *= 1.1f;
            }
            tmpShadow.A = c.A;
            // The shadow is drawn first, one pixel down and right, so the text lands on top of it.
            spriteBatch.DrawString(font, msg, pos + msgShadowOffset, tmpShadow,
                                0, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, msg, pos, c, 0, Vector2.Zero, scale,
                                SpriteEffects.None, 0f);
        }
        public static void DisplayMessage(string msg, Vector2 pos, float scale, Color c, float time, bool fade)
        {
            for (int i = 0; i < MaxDisplayMessages; ++i)
            {
                if (displayMessages[i].active == false)
                {
                    displayMessages[i].Set(msg, pos, c, scale, time, fade);
                    return;
                }
            }
        }
        public static void UpdateDisplayMessages(GameTime gameTime)
        {
            // Uses real elapsed time, not game time, so messages keep counting down while game
            // time is paused or slowed.
            float deltaSeconds = (float)(gameTime.ElapsedRealTime.TotalMilliseconds * 0.001);
            for (int i = 0; i < MaxDisplayMessages; ++i)
            {
                displayMessages[i].Update(deltaSeconds);
            }
        }
        public static void DrawDisplayMessages()
        {
            // Begin and End are skipped entirely when no slot is active, saving an empty batch
            // each frame.
            bool isActive = false;

            for (int c = 0; c < MaxDisplayMessages; c++)
            {
                if (displayMessages[c].active == true)
                {
                    isActive = true;
                    break;
                }
            }
            if (isActive == true)
            {
                spriteBatch.Begin();
                for (int c = 0; c < MaxDisplayMessages; c++)
                {
                    displayMessages[c].Draw();
                }
                spriteBatch.End();
            }
        }
        public static Vector2 GetAssetWindowTextPos()
        {
            Rectangle safeArea = EngineGame.m_DefaultViewport.TitleSafeArea;
            // Positions are fractions of the safe area's right and bottom edges, not of its width
            // and height, so the safe area's offset is scaled as well.
            return new Vector2(safeArea.Right * 0.825f, safeArea.Bottom * 0.05f);
        }
        public static Vector2 GetPropertiesWindowTextPos()
        {
            Rectangle safeArea = EngineGame.m_DefaultViewport.TitleSafeArea;
            return new Vector2(safeArea.Right * 0.825f, safeArea.Bottom * 0.4f);
        }
        public static Vector2 GetDisplayWindowTextPos()
        {
            Rectangle safeArea = EngineGame.m_DefaultViewport.TitleSafeArea;
            return new Vector2(safeArea.Right * 0.825f, safeArea.Bottom * 0.75f);
        }
        public static Vector2 GetPropertiesWindowPos()
        {
            Rectangle safeArea = EngineGame.m_DefaultViewport.TitleSafeArea;
            return new Vector2(safeArea.Right * 0.800f, safeArea.Bottom * 0.4f);
        }
        #endregion
        #endregion

        #region Public Methods

        /// <summary>
        /// Respond to user input, changing menu selection.
        /// </summary>
        public virtual void HandleInput(InputState input, GameTime gameTime)
        {
            // Move to the previous menu item?
            if (input.IsMenuUp(controllingPlayer) && menuEntries.Exists(e => !e.IsGrayedOut && e.IsEnabled))
            {
                // Skips grayed-out and disabled entries, wrapping from the top to the last entry;
                // the cursor stays when no entry can take it.
                do
                {
                    --selectedEntry;

                    if (selectedEntry < 0)
                        selectedEntry = menuEntries.Count - 1;
                }
                while ((menuEntries[selectedEntry].IsGrayedOut == true) || (!menuEntries[selectedEntry].IsEnabled));
            }

            // Move to the next menu item?
            if (input.IsMenuDown(controllingPlayer) && menuEntries.Exists(e => !e.IsGrayedOut && e.IsEnabled))
            {
                do
                {
                    ++selectedEntry;

                    if (selectedEntry >= menuEntries.Count)
                        selectedEntry = 0;
                }
                while ((menuEntries[selectedEntry].IsGrayedOut == true) || (!menuEntries[selectedEntry].IsEnabled));
            }

            // Accept or cancel the menu? We pass in our ControllingPlayer, which may
            // either be null (to accept input from any player) or a specific index.
            // If we pass a null controlling player, the InputState helper returns to
            // us which player actually provided the input. We pass that through to
            // OnSelectEntry and OnCancel, so they can tell which player triggered them.
            PlayerIndex playerIndex;
            // Cancel is only checked when select was not pressed, so one frame never fires both.
            if (input.IsMenuSelect(controllingPlayer, out playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(controllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }


        /// <summary>
        /// Handler for when the user has chosen a menu entry.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            // Uses the field rather than entryIndex; the two are equal when called from
            // HandleInput.
            menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }

        /// <summary>
        /// Handler for when the user has cancelled the menu.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
        }


        /// <summary> 
        /// Makes the menu transition out of focus
        /// </summary>
        public void ExitScreen()
        {
            AccMenuState = MenuState.TransitionOff;
        }

        /// <summary>
        /// Marks this menu as active so it will be focused
        /// </summary>
        public virtual void MakeActive()
        {
            // Reactivation always resets the selection to the first entry.
            SelectedEntry = 0;
            AccMenuState = MenuState.TransitionOn;
        }

        /// <summary>
        /// Calculates the area of the menu presented to the player.
        /// </summary>
        /// <param name="titleArea"></param>
        public void CalculateTitleArea(Rectangle titleArea)
        {
            // store the safe area
            titleSafeArea = titleArea;

            // Sizes scale against fixed heights: a 648-pixel safe area gives a title scale of
            // 1.125 and a text scale of 0.9.
            titleScale = (titleSafeArea.Height / 576.0f);

            titlePosition =
                         new Vector2(titleSafeArea.Left,
                                     titleSafeArea.Top);
            titlePosition.X += titleSafeArea.Width / 2;
            titlePosition.Y += (titleSafeArea.Height * 0.05f);

            textPosition =
                         new Vector2(titleSafeArea.Left,
                                     titleSafeArea.Top);
            // The menu text sits one sixth across and about 21% down the safe area.
            textPosition.X += titleSafeArea.Width / 6f;
            textPosition.Y += titleSafeArea.Height / 4.8f;
            textScale = (titleSafeArea.Height / 720.0f);
        } // CalculateTitleArea

        #endregion
    }
}
