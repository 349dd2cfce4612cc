/*
 * Runs the level-loading screen and holds several shared gameplay types. LoadingMenu, when made
 * active, hides the other menus, starts the level load, and each frame updates and draws a story
 * sequence with animated loading text. Once a frame has been drawn with the other menus hidden and
 * both terrain and level report loaded, it starts the game systems and switches to the game menu.
 * A polling loop can also redraw the screen and pump a network session on its own thread until
 * terrain is loaded. DisplayMessageInfo is a timed, optionally fading on-screen message. The input
 * class turns up to four local gamepads into look angles, movement and action flags on each player
 * and decays controller vibration, while OptimizedMesh and OptimizedModel only hold mesh data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Engine
{

    /// <summary>
    /// The loading menu is displayed when the game is loading a new
    /// level. It shows the story sequence and an animated loading text
    /// until the level has finished loading.
    /// </summary>
    class LoadingMenu : Menu
    {
        bool loadingIsSlow;
        /// <summary>
        /// Set by Draw and read by Update, so the load cannot complete until a frame has been drawn
        /// with every other menu hidden.
        /// </summary>
        bool otherScreensAreGone;

        Thread backgroundThread;
        EventWaitHandle backgroundThreadExit;

        GraphicsDevice graphicsDevice;
        NetworkSession networkSession;
        IMessageDisplay messageDisplay;
        GameTime loadStartTime;
        /// <summary>
        /// Nothing here resets this, so it keeps accumulating across loads; only its phase within
        /// each two-second dot cycle is visible.
        /// </summary>
        TimeSpan loadAnimationTimer;

        /// <summary>
        /// Static, so the setting applies to every LoadingMenu instance; Load starts the loading
        /// song only while it is true.
        /// </summary>
        public static bool playLoadingSong = true;
        Texture2D loadingScreen;
        private bool isLoading = false;
        public bool IsLoading
        {
            get { return isLoading; }
            set { isLoading = value; }
        }

        /// <summary>
        /// Load reinitialises it for each activation, and this menu then updates and draws it every
        /// frame.
        /// </summary>
        StroyShow story = new StroyShow(); 

        public LoadingMenu(Game game, string menuTitle) : base(game, menuTitle)
        {
            // The loading screen is never shown for very long, because normally
            // another screen will become active right away. The one time it does
            // briefly appear is while the first few levels are loading.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Prepares per-load state and is called from MakeActive just before the level load starts,
        /// so it runs once per activation.
        /// </summary>
        public void Load()
        {
            // How long will the entire transition take, in total?
            TransitionOnTime = TimeSpan.FromSeconds(0.5);

            // Store useful information.
            this.backgroundThread = new Thread(BackgroundWorkerThread);
            // A manual-reset event stays signalled once set, so every later WaitOne returns at
            // once. The previous load's handle is closed first.
            if (this.backgroundThreadExit != null)
                this.backgroundThreadExit.Close();
            this.backgroundThreadExit = new ManualResetEvent(false);
            this.graphicsDevice = game.GraphicsDevice;
            loadingScreen = Menu.content.Load<Texture2D>(@"textures\ui_loading");

         
            story.Initialize();

            // Kick off playing of the loading song.
            if (playLoadingSong)
                EngineGame.PlayLoadingSong();

            EngineGame.StopMenuSong();
        }


        /// <summary>
        /// Polls for load completion each frame; completion needs the menu to be Active, a
        /// hidden-menus frame already drawn, terrain loaded, and the level in one of two loaded
        /// states.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            story.Update(gameTime);

            if (otherScreensAreGone)
            {
                if (this.AccMenuState == MenuState.Active)
                    if (EngineGame.Terrain.TerrainLoaded)
                    {
                        // Terrain is checked first, so a level that reports loaded before its
                        // terrain still waits.
                        if (GameplayScreen.currentLevel.LeveLoaded == LevelObject.LOADED || GameplayScreen.currentLevel.LeveLoaded == LevelObject.LOADED_READY)
                        {
                            // once the load has finished, we use ResetElapsedTime to tell the game's
                            // timing mechanism that we have just finished a very long frame, and that
                            // it should not try to catch up.
                            
                            EngineGame.LoadSystems();
                            // Systems are loaded before the switch to the game menu.
                            MenuMgr.MenuMoveTo(Menus.Game);
                            game.ResetElapsedTime();
                            EngineGame.StopVideo();

                            // Cleared only here, on the path where the load has finished.
                            IsLoading = false;

                            EngineGame.FadeOutLoadingSong();
                        }
                    }     
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // If we are the only active screen, that means all the previous screens
            // must have finished transitioning off. We check for this in the Draw
            // method, rather than in Update, because it isn't enough just for the
            // screens to be gone: in order for the transition to look good we must
            // have actually drawn a frame without them before we perform the load.
            if (this.AccMenuState == MenuState.Active)
                if (MenuMgr.AllHidden)
                {
                    otherScreensAreGone = true;
                }

            SpriteBatch spriteBatch = Menu.spriteBatch;
            SpriteFont font = Menu.font;
            string message = Resources.Loading;

            // Center the text in the title safe area.
            Viewport viewport = game.GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewport.TitleSafeArea;
            // Only the safe area's width and height are used, so the centring is measured from the
            // viewport origin and not from the safe area's offset.
            Vector2 viewportSize = new Vector2(titleSafeArea.Width, titleSafeArea.Height);
            Vector2 textSize = font.MeasureString(message);
            Vector2 textPosition = (viewportSize - textSize) / 2;

            // The alpha follows TransitionAlpha, so the text fades in with the menu transition.
            Color color = new Color(220, 220, 220, TransitionAlpha);

            // The video is drawn before the sprite batch begins, so the story and the text appear
            // over it.
            if (EngineGame.IsVideoPlaying())
                EngineGame.DisplayVideo();

            // Animate the loading dots.
            loadAnimationTimer += gameTime.ElapsedGameTime;

            // A new dot appears every 0.2 seconds, and the count wraps after nine; at 1.3 seconds,
            // 1.3 × 5 = 6.5 truncates to 6, giving six dots.
            int LoadDotCycle = (int)(loadAnimationTimer.TotalSeconds * 5.0) % 10;
            message += new string('.', LoadDotCycle);

            // Draw the text.
            spriteBatch.Begin();

            story.Draw(gameTime);

            // The text is shifted 42 pixels right, and its top edge is placed at the safe area's
            // height.
            textPosition.X += 42f;
            textPosition.Y = viewportSize.Y;

            // The dark copy is drawn first, offset by three pixels, so the main text lands on top
            // of it as a drop shadow.
            spriteBatch.DrawString(font, message, textPosition + new Vector2(3, 3), new Color(20, 20, 20, 255));
            spriteBatch.DrawString(font, message, textPosition, color);

            spriteBatch.End();
        }

        /// <summary>
        /// Activates the loading menu, hides all other menus and starts loading the level.
        /// </summary>
        public override void MakeActive()
        {
            // Set before anything else so that IsLoading already reads true while the menus are
            // hidden and the load begins.
            IsLoading = true;

            base.MakeActive();

            MenuMgr.HideAllMenus();
            // All menus are hidden first, and then this one alone is set to transition on.
            MenuMgr.SetMenuTransition(Menus.Loading, MenuState.TransitionOn);

            // Reset so that Update waits for a fresh Draw in which every other menu is hidden.
            otherScreensAreGone = false;

            Load();

            // The level load starts after Load has initialised the story and the song.
            EngineGame.LoadLevel(GameplayScreen.LevelName);
            
        }

        /// <summary>
        /// Loops until the exit event is signalled or terrain finishes loading, and on each pass
        /// draws one loading frame and updates the network session.
        /// </summary>
        void BackgroundWorkerThread()
        {
            long previousTimestamp = Stopwatch.GetTimestamp();
            // The 33 ms timeout paces the loop at about 30 passes a second; a signalled event
            // returns true and ends it.
            while (backgroundThreadExit.WaitOne(33, false) == false)
            {

                if (EngineGame.Terrain.TerrainLoaded)
                    break;

                // previousTimestamp is passed by reference, so each pass measures only the time
                // since the previous pass.
                GameTime gameTime = this.GetGameTime(ref previousTimestamp);

                this.DrawLoadAnimation(gameTime);
                this.UpdateNetworkSession();
            }
        }

        /// <summary>
        /// Builds a GameTime from the Stopwatch ticks since lastTime and moves lastTime forward to
        /// now.
        /// </summary>
        GameTime GetGameTime(ref long lastTime)
        {
            long timestamp = Stopwatch.GetTimestamp();
            long elapsed = timestamp - lastTime;
            lastTime = timestamp;
            // Converts Stopwatch ticks to TimeSpan ticks; for example, with a frequency of
            // 3,000,000, an elapsed count of 100,000 gives 100,000 × 10,000,000 / 3,000,000 =
            // 333,333 ticks, about 33.3 ms.
            TimeSpan elapsedTimeSpan = TimeSpan.FromTicks(
                elapsed * TimeSpan.TicksPerSecond / Stopwatch.Frequency);

            // The totals are loadStartTime's totals plus this one interval, not a running sum of
            // all intervals.
            return new GameTime(this.loadStartTime.TotalRealTime + elapsedTimeSpan, elapsedTimeSpan,
                this.loadStartTime.TotalGameTime + elapsedTimeSpan, elapsedTimeSpan);
        }

        /// <summary>
        /// Draws and presents one full frame by hand, outside the normal game draw cycle.
        /// </summary>
        void DrawLoadAnimation(GameTime gameTime)
        {
            // Because we do not have to call EndDraw, we can test if device is lost
            // by calling Present() and catching all exceptions.
            if (this.graphicsDevice == null || this.graphicsDevice.IsDisposed)
                return;

            try
            {
                graphicsDevice.Clear(Color.Black);

                // Draw the loading screen.
                this.Draw(gameTime);
                // Draw messages
                if (this.messageDisplay != null)
                {
                    this.messageDisplay.Update(gameTime);
                    this.messageDisplay.Draw(gameTime);
                }
                this.graphicsDevice.Present();
            }
            catch
            {
                // Any failure drops the device reference, so every later call returns at the null
                // check and stops drawing.
                this.graphicsDevice = null;
            }
        }

        void UpdateNetworkSession()
        {
            // The session is skipped when it is absent or has ended.
            if (this.networkSession == null || this.networkSession.SessionState == NetworkSessionState.Ended)
                return;

            try
            {
                this.networkSession.Update();
            }
            catch
            {
                // A failed update drops the session, so it is not updated again.
                this.networkSession = null;
            }
        }
    }

    /// <summary>
    /// As a struct, Set and Update change only the instance they are called on, so callers must
    /// call them on a variable or array element and not on a copy.
    /// </summary>
    public struct DisplayMessageInfo{
        public bool active;
        public float time;
        string msg;
        float scale;
        bool fade;
        Color clr;
        Vector2 pos;


        /// <summary>
        /// Activates the message for t units of the caller's elapsed time; when f is set, it fades
        /// out during the final unit.
        /// </summary>
        public void  Set(string m, Vector2 p, Color c, float s, float t, bool f)
        {
            this.active = true;
            this.time = t;

            this.msg = m;
            this.scale = s;
            this.fade = f;
            this.clr = c;
            this.pos = p;
        }

        /// <summary>
        /// While fading, alpha follows the time left before it is reduced; with 0.5 left, alpha is
        /// 127. The message goes inactive once time drops below zero.
        /// </summary>
        public void Update(float eTime)
        {
            if (this.active == true)
            {
                if (this.time >= 0.0f)
                {
                    if (this.fade)
                        if (this.time <= 1.0f)
                           this.clr.A = (byte)(this.time * 255.0f);
                    
                    this.time -= eTime;

                    if (this.time < 0.0f)
                    {
                        this.active = false;
                    }
                }
            }
        }

        public void Draw()
        {
            if (this.active == true)
                Menu.PrintMsg(this.msg, this.pos, this.scale, this.clr,false);
        }

    }


    
    /// <summary>
    /// Its static fields are shared by every player and instance, so the settings and the vibration
    /// state are global.
    /// </summary>
    public class input
    {
        public static bool gotoFPSMode = false;
        public static bool gotoEditorMode = false;
      
        /// <summary>
        /// This is the base look gain; PlayerInput replaces it with 0.35 while the scope is held.
        /// </summary>
        public static float stickSensitivity = 0.55f;
        public static ControllerSensitivity sensitivitySetting = ControllerSensitivity.Standard;
        public static float floatspeed = 0.05f;
        public static float mouseScrollWheel = 0.0f;
        public static int mouseLeftButton = 0;
        public static int mouseMiddleButton = 0;
        public static int mouseRightButton = 0;
        public static Vector2 stickInputLeft = Vector2.Zero;

        public const int BUTTON_UP = 0;
        public const int BUTTON_DOWN = 1;
        public const int BUTTON_CLICK = 2;

        /// <summary>
        /// One slot per PlayerIndex, 0 to 3; Initialize fills the slots that Update and
        /// VibrateController read.
        /// </summary>
        static ControllerVibration[] controllerVibration = new ControllerVibration[4];

        public void Initialize()
        {
            for (int i = 0; i < 4; i++)
            {
                controllerVibration[i] = new ControllerVibration();
                // A negative timer marks the slot idle, so Update sends zero vibration for it.
                controllerVibration[i].timer = -1.0f;
            }
        }

        /// <summary>
        /// Connects gamepads that press Start, applies input for local connected players unless
        /// unlock drawing is active, and then steps each controller's vibration.
        /// </summary>
        public void Update(float eTime)
        {
            //Check for connections
            for (int i = 0; i < 4; i++)
            {
                if (EngineGame.m_Players[i].m_IsConnected == false)
                    if (GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed)
                        EngineGame.m_Players[i].m_IsConnected = true;
            }

            //Controller input
            if (UnloackMachanic.IsDrawUnlockMode() == false)
                for (int i = 0; i < 4; i++)
                    if (EngineGame.m_Players[i].m_IsLocal == true && EngineGame.m_Players[i].m_IsConnected == true)
                        this.PlayerInput(EngineGame.m_Players[i]);

            //Manage vibartion
            for (int i = 0; i < 4; i++)
            {
                // While the timer is positive, each update multiplies both motors by the stored
                // keep factor, so the rumble decays geometrically; an idle slot is held at zero.
                if (controllerVibration[i].timer > 0.0f)
                {
                    controllerVibration[i].timer -= eTime * 0.01f;
                    controllerVibration[i].leftMotor *= controllerVibration[i].fallOff;
                    controllerVibration[i].rightMotor *= controllerVibration[i].fallOff;

                    GamePad.SetVibration((PlayerIndex)i, controllerVibration[i].leftMotor, controllerVibration[i].rightMotor);
                }
                else
                    GamePad.SetVibration((PlayerIndex)i, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// These scratch values are shared by every PlayerInput call, so their contents are
        /// meaningful only within a single call.
        /// </summary>
        static GamePadState currentState;
        static Vector2 tmpMove;
        static Vector3 tmpDir;
        static Vector3 tmpRight;
        static Vector3 staticVecUp = Vector3.Up;
        /// <summary>
        /// Turns one player's gamepad state into look-angle changes, a new position, and action
        /// flags; it returns early while the player is paused, dead or disconnected.
        /// </summary>
        public void PlayerInput(player p)
        {
            // eTime is elapsed milliseconds divided by ten, so a 16.67 ms frame gives about 1.667.
            float eTime = (float)EngineGame.m_CurrentGameTime.ElapsedGameTime.TotalMilliseconds * 0.1f;

            if (p.m_IsPaused == true)
                return;

            if (p.health <= 0.0f)
                return;

            currentState = InputState.CurrentGamePadStates[p.m_PlayerIndex];
            // Last frame's state is stored on the player before the connection check, and the
            // press-edge tests below compare against it.
            p.lastControllerState = InputState.LastGamePadStates[p.m_PlayerIndex];

            //Check for disconected playres and skip
            if (currentState.IsConnected == false)
                return;

            float moveSpeed, x, y, speed, rX, rY;

            //LS ie movement of player
            stickInputLeft = currentState.ThumbSticks.Left;

            //RS ie player concentration
            rX = currentState.ThumbSticks.Right.X;
            rY = currentState.ThumbSticks.Right.Y;

            if (EngineGame.GameSettings.GameInvertPitch != false)
                rY = -rY;

            x = rX;
            y = rY;
            // The signs are kept in x and y and the magnitudes are curved, because cosh is even
            // and would lose the direction.
            rX = Math.Abs(rX);
            rY = Math.Abs(rY);

            speed = stickSensitivity;
            // Holding either look axis past 0.35 builds an acceleration bonus up to 2.5; at 1.667
            // per frame it grows about 0.092 a frame, so it caps after roughly 27 frames.
            if (rX > 0.35f || rY > 0.35f)
            {
                p.ipInputTimer += eTime * 0.055f;
                if (p.ipInputTimer > 2.50F)
                    p.ipInputTimer = 2.50f;
            }
            else
                p.ipInputTimer = 0.0f;

            //Check for melee
            p.ipMalee = false;
            if (currentState.IsButtonDown(Buttons.RightStick) && p.playerStance != PlayerStance.Malee)
            {
                p.ipMalee = true;
                p.playerStance = PlayerStance.Malee;
            }

            //Check for scope
            p.m_Scope = false;
            if (currentState.IsButtonDown(Buttons.LeftTrigger) && p.playerStance != PlayerStance.Malee && p.playerStance != PlayerStance.Reload)
            {
                p.m_Scope = true;
                speed = 0.35f;
            }

            if (sensitivitySetting == ControllerSensitivity.Standard)
            {
                // cosh(v) − 1 is zero at rest and grows slowly near zero; a full X deflection with
                // no bonus gives cosh(1 × 2.5 × 0.55) − 1 = cosh(1.375) − 1 ≈ 1.10, while 0.2
                // gives only about 0.04.
                rX = (float)Math.Cosh(rX * (2.5f + p.ipInputTimer) * speed) - 1.0f;
                rY = (float)Math.Cosh(rY * (2.0f + p.ipInputTimer) * speed) - 1.0f;
            }
            else
            {
                // The non-standard setting uses fixed gains and ignores the acceleration bonus.
                rX = (float)Math.Cosh(rX * 3.65f * speed) - 1.0f;
                rY = (float)Math.Cosh(rY * 3.25f * speed) - 1.0f;
            }

        

            if (x < 0.0f)
                rX *= -1.0f;
            if (y < 0.0f)
                rY *= -1.0f;

            // The curved values are subtracted, so positive stick input lowers the angles.
            p.m_Angles.X -= rX;
            p.m_Angles.Y -= rY;

            //Player position
            tmpMove = currentState.ThumbSticks.Left;

            p.ipRun = false;
            p.ipWalk = false;
            moveSpeed = 2.0f;//walk
            // Running needs the left stick pressed, no scope, no melee stance, and an endurance
            // meter below 2.5.
            if (p.m_Scope == false && p.playerStance != PlayerStance.Malee && currentState.IsButtonDown(Buttons.LeftStick))
                if (p.induranceMeter < 2.5f)
                {
                    p.ipRun = true;
                    p.ipInduranceFlag = true;
                    moveSpeed = 3.1f;
                }

            tmpDir = p.m_Dir;
            if (p.flyMode == false)
            {
                // Outside fly mode, the facing is flattened onto the ground plane, so looking up
                // or down does not change ground movement.
                tmpDir.Y = 0;
                tmpDir.Normalize();
            }
            

            // Strafing is scaled to three quarters while running.
            if (p.ipRun == true)
                tmpMove.X *= 0.75f;

            // Stick strength is the sum of both axes, capped at 1; for example, (0.6, 0.6) sums to
            // 1.2 and is clamped to full speed.
            y = Math.Abs(tmpMove.X) + Math.Abs(tmpMove.Y);
            y = y > 1.0f ? 1.0f : y;

            //Change speed
            moveSpeed *= y;
            p.m_Speed = moveSpeed;

            // The forward step scales with both m_Speed and the stick's Y value, so partial
            // deflection reduces it twice.
            p.m_NewPos += tmpDir * eTime * p.m_Speed * tmpMove.Y;
            
            // With XNA's right-handed axes, a facing of (0, 0, −1) crossed with up gives (1, 0,
            // 0), so positive stick X moves the player to the right.
            Vector3.Cross(ref tmpDir, ref staticVecUp, out tmpRight);
            tmpRight.Normalize();
            p.m_NewPos += tmpRight * eTime * p.m_Speed * tmpMove.X;

            //Check for next weapon
            if (p.lastControllerState.IsButtonDown(Buttons.Y) == false && currentState.IsButtonDown(Buttons.Y) == true && p.playerStance != PlayerStance.Malee)
                p.ipNextWeapon = true;

            //Check for fire and single shot 
            if (currentState.IsButtonDown(Buttons.RightTrigger) && p.playerStance != PlayerStance.Malee)
            {
                // ipFire is only ever set here while the trigger is held, and ipSingleFire marks
                // the frame the trigger went down.
                p.ipFire = true;
                if (p.lastControllerState.IsButtonUp(Buttons.RightTrigger) == true)
                    p.ipSingleFire = true;
            }

            //Check for B button 
            p.ipBButton = false;
            if (currentState.IsButtonDown(Buttons.B))
                p.ipBButton = true;

            p.ipTimer += eTime;
            // Once the gate passes, at most one action fires per call, in the order jump, kick,
            // reload. Only kick and reload reset the gate, so jumps are not held back by it.
            if (p.ipTimer > 0.5f)
            {
                if (currentState.IsButtonDown(Buttons.A) == true && p.lastControllerState.IsButtonUp(Buttons.A) == true && p.playerStance != PlayerStance.Malee)
                {
                    p.ipJump = true; 
                }
                else
                 if (currentState.IsButtonDown(Buttons.B) == true)
                 {
                     p.ipKick = true;
                     p.ipTimer = 0.0f;
                 }
                else
                    if (currentState.IsButtonDown(Buttons.X) == true && p.playerStance != PlayerStance.Malee)
                    {
                        p.ipReload = true;
                        p.ipTimer = 0.0f;
                    }
                          
            }
        }

        /// <summary>
        /// The stored keep factor is 1 − fallOff; a fallOff of 0.1 keeps 90% of each motor's
        /// strength per update.
        /// </summary>
        public static void VibrateController(PlayerIndex index, float timer, float fallOff, float leftMotor, float rightMotor)
        {
            controllerVibration[(int)index].index = index;
            controllerVibration[(int)index].timer = timer;
            controllerVibration[(int)index].fallOff = 1.0f - fallOff;
            controllerVibration[(int)index].leftMotor = leftMotor;
            controllerVibration[(int)index].rightMotor = rightMotor;
        }
    }

    /// <summary>
    /// Holds a mesh's CPU-side index and vertex arrays, their counts, the matching GPU buffers, a
    /// transform and a bounding sphere; Tag exposes tag read-only.
    /// </summary>
    public class OptimizedMesh
    {
        public object tag;

        public int numIndice;
        public int numVertice;

        public Matrix transform;

        public short[] bufIndices;
        public VertexFormatLight[] bufVertices;

        public IndexBuffer indiceBuffer;
        public VertexBuffer verticeBuff;

        public BoundingSphere boundingSphere;


        public object Tag
        {
            get { return this.tag; }
        }
    }

    /// <summary>
    /// A model made up of an ordered list of these meshes.
    /// </summary>
    public class OptimizedModel
    {
        public List<OptimizedMesh> mesh = new List<OptimizedMesh>();
    }

}
