/*
 * Shows a ten-row high score table and lets the player enter three-letter initials for a new
 * score. A score is handed in through the static newHighScore; Update inserts it in rank order,
 * shifts lower rows down and marks the row as being edited. HandleInput then steps letters and the
 * cursor, Update blinks the current letter, and choosing Back commits the tag, starts a save and
 * returns to the main menu. Scores live in EngineGame as zero-padded strings and are turned back
 * into numbers by GetScoreFromString for comparison.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    /// <summary>
    /// High score menu that is global to the the main menu, online matchmaking menu and pause menu.
    /// </summary>
    public class HighScoreMenu : Menu
    {
        ContentManager content;

        // High Score texture.
        Texture2D backgroundTexture;

        /// <summary>
        /// Seconds since the last blink cycle began; it drives the underscore over the letter being
        /// edited.
        /// </summary>
        float blinkTimer = 0.0f;
        /// <summary>
        /// Set from outside, for example by the pause menu when a match is quit, and read and
        /// cleared on the next Update.
        /// </summary>
        public static int newHighScore = 0;

        public static bool MainIsParent = false;

        /// <summary>
        /// numSet means a new score was inserted at newIndex; tagSet means its initials were
        /// committed. Editing is active only while numSet is true and tagSet is false.
        /// </summary>
        bool numSet = false;
        bool tagSet = false;
        int newIndex = -1;

        char[] newTag = new char[3];
        int newTagdigit = 0;

        Vector2 textSizeTitle;
        Vector2 textSizeScore;
        Vector2 textSizeBack;
        /// <summary>
        /// Static and reassigned to (-4, -3) in every Draw, so the value here only lasts until the
        /// first frame.
        /// </summary>
        static Vector2 shadowTextOffset = new Vector2(-2, -2);

        public HighScoreMenu(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);

            MenuEntry backMenuEntry = new MenuEntry(Resources.Back);
            backMenuEntry.Selected += BackToParent;

            MenuEntries.Add(backMenuEntry);

            // Half sizes serve as centering offsets; the score pattern matches a drawn row of
            // rank, tag and four-digit score.
            textSizeTitle = Menu.MeasureString(" High Scores", (0.5f) * 2) / 2;
            textSizeScore = Menu.MeasureString("        ---     0000", (0.25f) * 2) / 2;
            textSizeBack = Menu.MeasureString(Resources.Back, (0.375f) * 2) / 2;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Created once and kept, so leaving and reopening the menu reuses the same content
            // manager.
            if (content == null)
                content =
                    new ContentManager(Menu.game.Services, "Content");

            backgroundTexture = content.Load<Texture2D>("textures\\ui_highscoremenu");
        }

        public override void UnloadContent()
        {
            content.Unload();
        }

        public override void MakeActive()
        {
            base.MakeActive();
            // Resets editing state each time the menu opens; the tag starts as "AAA" with the
            // cursor on its first letter.
            blinkTimer = 0.0f;
            numSet = false;
            tagSet = false;
            newIndex = -1;
            newTagdigit = 0;
            newTag[0] = 'A';
            newTag[1] = 'A';
            newTag[2] = 'A';
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            InputState.disablePause = false;

            // Runs once per handed-in score, because newHighScore is cleared at the end whether or
            // not the score ranked.
            if (!numSet && newHighScore > 0) // someone spawned high score
            {
                int indexFirstSmaller = -1;
                // Walking down from row 9, the last match kept is the highest-ranked row the new
                // score equals or beats. With rows 0500, 0400, 0300 and a new score of 450, rows 2
                // and 1 match and 1 is kept.
                for (int i = 9; i >= 0; i--)
                {
                    int score = GetScoreFromString(EngineGame.highScoreNum[i]);
                    if (newHighScore >= score)
                        indexFirstSmaller = i;
                }
                if (indexFirstSmaller >= 0)
                {
                    // Save last in highscore, get rid of it
                    int j = 9;
                    // Each row from 8 down to the insert point moves one place lower, so row 9's
                    // old entry is overwritten and drops off the table.
                    for (int i = 8; i >= indexFirstSmaller; i--)
                    {
                        EngineGame.highScoreNum[j] = EngineGame.highScoreNum[i];
                        EngineGame.highScoreTag[j] = EngineGame.highScoreTag[i];
                        j--;
                    }
                    numSet = true;

                    string newHighScoreString = newHighScore.ToString();
                    // Pads to four digits, so 45 becomes "0045". A score of five or more digits
                    // gives a negative count and is stored unpadded.
                    for (int i = 0, numZeros = 4 - newHighScoreString.Length; i < numZeros; i++)
                        newHighScoreString = "0" + newHighScoreString;

                    newIndex = indexFirstSmaller;
                    EngineGame.highScoreNum[indexFirstSmaller] = newHighScoreString;
                    EngineGame.highScoreTag[indexFirstSmaller] = "---";
                }
                newHighScore = 0;
            }

            // Offer to change new initials tag
            if (numSet && !tagSet)
            {
                // The full tag is rewritten every frame so the blink below can replace one letter
                // with an underscore.
                EngineGame.highScoreTag[newIndex] = String.Concat(newTag[0].ToString(), newTag[1].ToString(), newTag[2].ToString());

                blinkTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

                // The underscore shows between 0.3 and 0.4 seconds; past 0.4 the timer resets,
                // giving a cycle of about 0.4 seconds.
                if (blinkTimer > 0.3f)
                {
                    if (blinkTimer > 0.4f)
                        blinkTimer = 0.0f;

                    if (newTagdigit == 0)
                        EngineGame.highScoreTag[newIndex] = String.Concat("_", newTag[1].ToString(), newTag[2].ToString());
                    else if (newTagdigit == 1)
                        EngineGame.highScoreTag[newIndex] = String.Concat(newTag[0].ToString(), "_", newTag[2].ToString());
                    else if (newTagdigit == 2)
                        EngineGame.highScoreTag[newIndex] = String.Concat(newTag[0].ToString(), newTag[1].ToString(), "_");
                }
            }

            // Vibration is turned off on all four gamepads every frame while this menu updates.
            for (int i = 0; i < 4; i++)
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Menu.spriteBatch;
            SpriteFont font = Menu.font;
            GraphicsDevice device = Menu.game.GraphicsDevice;
            Viewport viewport = device.Viewport;

            Rectangle titleSafeArea = viewport.TitleSafeArea;

            Vector2 position = new Vector2(titleSafeArea.Left,
                                                      viewport.TitleSafeArea.Top);
            Vector2 size = new Vector2(viewport.TitleSafeArea.Width,
                                       viewport.TitleSafeArea.Height);
            Color rankColor = new Color(200, 20, 20, TransitionAlpha);
            Color textColor = new Color(220, 220, 220, TransitionAlpha);
            Color shadowColor = new Color(20, 20, 20, TransitionAlpha);

            spriteBatch.Begin();

            // Expand out to fit the whole screen
            Rectangle source = new Rectangle((int)position.X - 10, (int)position.Y - 10,
                                              (int)size.X + 20, (int)size.Y + 20);

            // The background rectangle reaches 10 pixels past each edge of the title-safe area.
            spriteBatch.Draw(backgroundTexture, source,
                new Color(255, 255, 255, TransitionAlpha));

            spriteBatch.End();

            Vector2 offset = Menu.textPosition;
            Vector2 textSize = Menu.MeasureString("        ---     0000", 0.55f);

            // Rows are centered on the horizontal middle of the title-safe area, after subtracting
            // the measured half sizes.
            offset.X = position.X + (size.X) * 0.5f;
            offset.Y += 24;

            // Squaring the transition position makes the slide ease in. Entering slides left by up
            // to 256 pixels and leaving slides right by up to 512.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            if (AccMenuState == MenuState.TransitionOn)
                offset.X -= transitionOffset * 256;
            else
                offset.X += transitionOffset * 512;

            spriteBatch.Begin();

            // SpriteBatch subtracts the origin from the position, so this negative origin draws
            // each shadow 4 pixels right and 3 down from its text.
            shadowTextOffset = new Vector2(-4, -3);

            // Draw Title "High Scores"
            spriteBatch.DrawString(font, "High Scores",
                offset - textSizeTitle, shadowColor, 0,
                shadowTextOffset, 1,
                SpriteEffects.None, 0);
            spriteBatch.DrawString(font, "High Scores",
                offset - textSizeTitle, textColor, 0,
                Vector2.Zero, 1,
                SpriteEffects.None, 0);

            offset.Y += 48;

            // Draw high scores
            for (int i = 0; i < 10; i++)
            {
                // Rank, tag and score share one position; the leading spaces in the tag and score
                // strings keep them apart as columns.
                spriteBatch.DrawString(font, (i + 1).ToString(),
                    offset - textSizeScore, shadowColor, 0,
                    shadowTextOffset, 0.55f,
                    SpriteEffects.None, 0);
                spriteBatch.DrawString(font, (i + 1).ToString(),
                    offset - textSizeScore, rankColor, 0,
                    Vector2.Zero, 0.55f,
                    SpriteEffects.None, 0);

                spriteBatch.DrawString(font, "      " + EngineGame.highScoreTag[i],
                    offset - textSizeScore, shadowColor, 0,
                    shadowTextOffset, 0.55f,
                    SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "      " + EngineGame.highScoreTag[i],
                    offset - textSizeScore, textColor, 0,
                    Vector2.Zero, 0.55f,
                    SpriteEffects.None, 0);

                spriteBatch.DrawString(font, "             " + EngineGame.highScoreNum[i],
                    offset - textSizeScore, shadowColor, 0,
                    shadowTextOffset, 0.55f,
                    SpriteEffects.None, 0);
                spriteBatch.DrawString(font, "             " + EngineGame.highScoreNum[i], 
                    offset - textSizeScore, textColor, 0,
                    Vector2.Zero, 0.55f,
                    SpriteEffects.None, 0);

                // Rows step by 80 percent of the measured row height, which packs them closer than
                // the font's full line height.
                offset.Y += textSize.Y * 0.8f;
            }

            // Draw back
            float scale = (0.375f) * 2;
            offset.Y += 20;

            MenuEntry entry = MenuEntries[0];
            double time = gameTime.TotalGameTime.TotalSeconds;
            // The sine term plus one stays between 0 and 2, so Back's scale pulses between 0.75
            // and 0.85.
            float pulsate = (float)Math.Sin(time * 6) + 1;
            scale += pulsate * 0.05f;

            spriteBatch.DrawString(font, entry.Text,
                offset - textSizeBack, shadowColor, 0,
                shadowTextOffset, scale,
                SpriteEffects.None, 0);
            spriteBatch.DrawString(font, entry.Text,
                offset - textSizeBack, textColor, 0,
                Vector2.Zero, scale,
                SpriteEffects.None, 0);

            spriteBatch.End();
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Here allow the player to change their tag
            if (numSet && !tagSet)
            {
                // Up and Down step the letter under the cursor and wrap, so Down from 'A' gives
                // 'Z' and Up from 'Z' gives 'A'.
                if (input.IsMenuUp(EngineGame.controllingPlayer))
                {
                    newTag[newTagdigit]++;
                    newTag[newTagdigit] = newTag[newTagdigit] > 'Z' ? 'A' : newTag[newTagdigit];
                }
                if (input.IsMenuDown(EngineGame.controllingPlayer))
                {
                    newTag[newTagdigit]--;
                    newTag[newTagdigit] = newTag[newTagdigit] < 'A' ? 'Z' : newTag[newTagdigit];
                }
                // Left and Right move the cursor and clamp it to 0 to 2; they do not wrap.
                if (input.IsMenuLeft(EngineGame.controllingPlayer))
                {
                    newTagdigit--;
                    newTagdigit = newTagdigit < 0 ? 0 : newTagdigit;
                }
                if (input.IsMenuRight(EngineGame.controllingPlayer))
                {
                    newTagdigit++;
                    newTagdigit = newTagdigit > 2 ? 2 : newTagdigit;
                }
            }
            base.HandleInput(input, gameTime);
        }

        void SelectHighScore(object sender, PlayerIndexEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for when the back menu entry is selected.
        /// </summary>
        void BackToParent(object sender, PlayerIndexEventArgs e)
        {
            // Only a score still being edited is committed and saved; afterwards tagSet blocks
            // further edits and saves until MakeActive resets it.
            if (numSet && !tagSet)
            {
                EngineGame.highScoreTag[newIndex] = String.Concat(newTag[0].ToString(), newTag[1].ToString(), newTag[2].ToString());
                tagSet = true;

                EngineGame.ThreadSaveHighScore();
            }

            // Always returns to the main menu, whichever menu opened this one.
            MenuMgr.MenuMoveTo(Menus.MainMenu);
        }

        // Get number from string array
        public static int GetScoreFromString(string s)
        {
            if (s == null)
                return 0;

            int result = 0;
            char[] chars = s.ToCharArray();
            int numDigits = s.Length;

            // Starts at the place value of the first character, so "0450" begins at 1000 and sums
            // 0*1000 + 4*100 + 5*10 + 0*1 = 450.
            int placeValue = 1;
            for (int i = 0; i < (numDigits - 1); i++)
                placeValue *= 10;

            // Each character's value is its code minus the code of '0'. An empty string skips the
            // loop and yields 0.
            for (int i = 0; i < numDigits; i++)
            {
                placeValue = placeValue == 0 ? 1 : placeValue;
                result += (chars[i] - 48)*placeValue;
                placeValue /= 10;
            }
            return result;
        }

    }
}
