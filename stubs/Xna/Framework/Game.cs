// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Game (headless; written from the game's calls).
using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The game's frame loop, headless: a fixed step of 1/60 s of real time (paced by sleeping), each
    /// frame Update, then Draw and Present, until Exit.
    /// </summary>
    public class Game : IDisposable
    {
        private static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        private volatile bool exitRequested;
        private bool resetElapsed;

        /// <summary>Builds the game with an empty service container and a content manager on it.</summary>
        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection(this);
            Content = new ContentManager(Services);
        }

        /// <summary>The service container (GraphicsDeviceManager adds itself here).</summary>
        public GameServiceContainer Services { get; private set; }

        /// <summary>The components that Update updates.</summary>
        public GameComponentCollection Components { get; private set; }

        /// <summary>The game's content manager.</summary>
        public ContentManager Content { get; private set; }

        /// <summary>The device of the IGraphicsDeviceService service, or null before it exists.</summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        internal bool IsInitialized { get; private set; }

        /// <summary>Ends Run after the current frame.</summary>
        public void Exit()
        {
            exitRequested = true;
        }

        /// <summary>The next frame's real time counts as one step, so a long pause (loading) is not counted.</summary>
        public void ResetElapsedTime()
        {
            resetElapsed = true;
        }

        /// <summary>Creates the device, initializes, then runs frames until Exit.</summary>
        public void Run()
        {
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
            {
                manager.CreateDevice();
            }
            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan lastReal = TimeSpan.Zero, totalGame = TimeSpan.Zero, nextFrame = TimeSpan.Zero;
            while (!exitRequested)
            {
                TimeSpan now = clock.Elapsed;
                if (resetElapsed)
                {
                    resetElapsed = false;
                    lastReal = now - Step;
                }
                totalGame += Step;
                GameTime gameTime = new GameTime(now, now - lastReal, totalGame, Step);
                lastReal = now;
                Update(gameTime);
                if (manager == null || manager.BeginDraw())
                {
                    Draw(gameTime);
                    if (manager != null)
                    {
                        manager.EndDraw();
                    }
                }
                // Sleep to the next 1/60 s; a late frame does not make later frames hurry.
                nextFrame += Step;
                TimeSpan wait = nextFrame - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }
                else
                {
                    nextFrame = clock.Elapsed;
                }
            }
        }

        /// <summary>Initializes the components, then calls LoadContent.</summary>
        protected virtual void Initialize()
        {
            IsInitialized = true;
            foreach (GameComponent component in Components)
            {
                component.Initialize();
            }
            LoadContent();
        }

        /// <summary>Override to load content.</summary>
        protected virtual void LoadContent()
        {
        }

        /// <summary>Override to unload content; called by Dispose.</summary>
        protected virtual void UnloadContent()
        {
        }

        /// <summary>Updates the enabled components in the order added.</summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components)
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        /// <summary>Override to draw the frame.</summary>
        protected virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>Unloads content and disposes the components.</summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>Unloads content and disposes the components.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnloadContent();
                foreach (GameComponent component in Components)
                {
                    component.Dispose();
                }
            }
        }
    }
}
