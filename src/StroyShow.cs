/*
 * Plays five story slides in sequence with fades. Update accumulates real time after a one-second
 * delay. Draw reads the timers and advances the slide index itself. Each slide fades in over a
 * second, with the previous slide cross-fading out, and holds until its timer passes 9 seconds.
 * The last slide fades out once its timer passes 6 seconds. Initialize must run first to load the
 * slides. Draw issues no Begin or End, so the shared Menu sprite batch must already be begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    //----------------------------//
    // --   STORY SLIDESHOW  -- //
    //--------------------------//
    public class StroyShow
    {
        const int numSlideShow = 5; //Num loaded slides

        /// <summary>
        /// Slots are filled only by Initialize. Draw indexes slides 0 to 4.
        /// </summary>
        Texture2D[] slideShow = new Texture2D[numSlideShow];
        int slideShowIndex;
        bool slideShowFadeOut;
        float slideShowTimer;
        float slideShowFadeTimer;
        float slideShowStartTimer;

        //---------------------//
        // -- Initialize -- //
        //-------------------//
        public void Initialize()
        {
            //Slide Show for Story
            slideShowIndex = 0;
            slideShowFadeOut = false;
            slideShowTimer = 0;
            slideShowFadeTimer = 0;
            slideShowStartTimer = 0;

            slideShow[0] = EngineGame.m_Content.Load<Texture2D>("textures\\story\\newspaper_a");
            slideShow[1] = EngineGame.m_Content.Load<Texture2D>("textures\\story\\newspaper_b");
            slideShow[2] = EngineGame.m_Content.Load<Texture2D>("textures\\story\\newspaper_c");
            slideShow[3] = EngineGame.m_Content.Load<Texture2D>("textures\\story\\newspaper_d");
            slideShow[4] = EngineGame.m_Content.Load<Texture2D>("textures\\story\\newspaper_e");
        }

        //-------------------//
        // -- Update -- //
        //-----------------//
        public void Update(GameTime gameTime)
        {
            // The whole elapsed time counts, a frame of a second or longer included.
            slideShowStartTimer += (float)gameTime.ElapsedRealTime.TotalSeconds;
            // Nothing advances during the first second after Initialize.
            if (slideShowStartTimer > 1.0f)
            {
                slideShowTimer += (float)gameTime.ElapsedRealTime.TotalSeconds;
                slideShowFadeTimer += (float)gameTime.ElapsedRealTime.TotalSeconds;
                // The fade timer serves directly as alpha, so it is clamped to 1.
                if (slideShowFadeTimer > 1.0f)
                {
                    slideShowFadeTimer = 1.0f;
                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Menu.spriteBatch;
            SpriteFont font = Menu.font;
            GraphicsDevice graphicsDevice = EngineGame.GetDevice();
            Viewport viewport = graphicsDevice.Viewport;

            Vector2 pos = new Vector2(viewport.TitleSafeArea.Left, viewport.TitleSafeArea.Top);
            Vector2 size = new Vector2(viewport.TitleSafeArea.Width, viewport.TitleSafeArea.Height);

            Rectangle imageRect = new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);

            // The slide is advanced here rather than in Update. A slide moves on once its timer
            // passes 9 seconds, and slide 4 stops there.
            if (slideShowTimer > 6)
            {
                if (slideShowTimer > 9 && slideShowIndex < 4)
                {
                    slideShowIndex++;
                    slideShowTimer = 0;
                    slideShowFadeTimer = 0;
                }
                else if (slideShowIndex >= 4 && !slideShowFadeOut)
                {
                    // On the last slide the fade timer is reset once, past 6 seconds, and the
                    // fade-out then runs over one second.
                    slideShowFadeTimer = 0;
                    slideShowFadeOut = true;
                }
            }

            if (slideShowFadeOut == true)
            {
                // Fade-out alpha falls from 1 to 0 over one second and then stays at 0, since the
                // fade timer is clamped.
                spriteBatch.Draw(slideShow[slideShowIndex],
                    imageRect, new Color(1, 1, 1, 1.0f - slideShowFadeTimer));
            }
            else if (slideShowIndex == 0)
            {
                // The first slide has no predecessor, so it only fades in from transparent.
                spriteBatch.Draw(slideShow[slideShowIndex],
                    imageRect, new Color(1, 1, 1, slideShowFadeTimer));
            }
            else
            {
                // During the first second after a switch, the previous slide fades out while the
                // new one fades in on top of it.
                if (slideShowFadeTimer < 1.0f)
                {
                    spriteBatch.Draw(slideShow[slideShowIndex - 1],
                        imageRect, new Color(1, 1, 1, 1.0f - slideShowFadeTimer));
                    spriteBatch.Draw(slideShow[slideShowIndex],
                        imageRect, new Color(1, 1, 1, slideShowFadeTimer));
                }
                else
                {
                    spriteBatch.Draw(slideShow[slideShowIndex],
                        imageRect, new Color(1, 1, 1, 1.0f));
                }
            }
        }
    }
}
