/*
 * Runs a split-screen game level on three threads: the main loop's Update and Draw, an update
 * thread and a physics thread. The update thread advances input, particles, players and the level
 * into one of two data-queue slots, marks the slot filled and moves to the other one. Draw renders
 * a filled slot, marks it empty and advances, so the two sides take turns through the slot status
 * guarded by m_UpdateMutex. Draw renders shadow maps, each player's scene, optional bloom and tone
 * mapping into finalTex, then the HUD, and PresentBackBuffer copies finalTex to the screen.
 * LoadContent must run before StartGame and Draw, which use its render targets and textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using System.Threading;
using SkinnedModel;
using BEPUphysics;
using Engine;
using Engine.Obj;
using LocalNetworkGamer = Microsoft.Xna.Framework.Net.LocalNetworkGamer;
using NetworkGamer = Microsoft.Xna.Framework.Net.NetworkGamer;

namespace Engine
{
    // This screen implements the actual game logic.
    public class GameplayScreen : Menu
    {
        public const bool OutPutDebugViewPort = true;
        public const float SHADOW_TEX_VIEWPORT = 512f;

        #region Fields

        /// <summary>
        /// Shared with the loader thread. ThreadLoadLevel assigns it before loading begins, and
        /// LoadLevel starts a loader only while it is null. Draw, ThreadUpdate and the map code
        /// read it without a null check, so a level must be assigned before gameplay draws or
        /// updates.
        /// </summary>
        public static LevelObject currentLevel = null;
		public static int botHits = 0;
        /// <summary>
        /// When true and the level is not in editor mode, Draw fills shadowTex and shadowTex2
        /// before the scene pass each frame.
        /// </summary>
        public bool EnableShadowPass = true;
        /// <summary>
        /// Copied from GameSettings in LoadContent. When true the scene is drawn into renderTex1
        /// and PostBloom writes the tone-mapped result into finalTex; when false the scene goes
        /// straight into finalTex and PostBloom returns at once.
        /// </summary>
        public bool EnablePost = false;
        /// <summary>
        /// Edge length of the three square bloom targets. PostBloom also derives its blur step from
        /// it as 1.25 / size, so a size of 256 gives about 0.0049.
        /// </summary>
        public int BloomTextureSize;
		
		NetworkSession networkSession;
 		ContentManager content;

        Vector2 playerPosition = new Vector2(100, 100);
        Vector2 enemyPosition = new Vector2(100, 100);

        Random random = new Random();

        /// <summary>
        /// X and Y drift downward with elapsed time in ThreadUpdate and W is held at 5000;
        /// StartGame uploads it to both effect parameter sets.
        /// </summary>
        Vector4 uvDisplacement;

        /// <summary>
        /// Computed once in StartGame and pushed to both effects; static, so every instance shares
        /// the same light.
        /// </summary>
        public static Vector3 lightPosition;
        public static Vector3 lightDirection;

        /// <summary>
        /// Picture-in-picture rectangle placed by StartGame and used by DrawSecondViewport as the
        /// sprite destination.
        /// </summary>
        public static Viewport PIPViewport;

        SkyDome skydome = new SkyDome();

        /// <summary>
        /// Built in LoadContent. It maps light clip space to shadow-map texture coordinates and is
        /// appended to each light view-projection in PlayerDraw and PlayerDrawShadow.
        /// </summary>
        Matrix matTextureProj;
        Matrix matReflection;

        /// <summary>
        /// Two single-channel shadow targets share one depth buffer, shadowDepth; Draw fills them
        /// one after the other and clears each before its pass.
        /// </summary>
        RenderTarget2D shadowTex;
        RenderTarget2D shadowTex2;
        DepthStencilBuffer shadowDepth;

        RenderTarget2D particleTex1;
        RenderTarget2D particleTex2;
        DepthStencilBuffer particleDepth;


        /// <summary>
        /// renderTex1 receives the scene when post-processing is on; finalTex holds the finished
        /// frame that PresentBackBuffer copies to the screen; finalTexPause is a 256-square capture
        /// taken on the first paused frame.
        /// </summary>
        RenderTarget2D renderTex1;
        RenderTarget2D renderTex2;
        RenderTarget2D[] bloomTex = new RenderTarget2D[3];
        RenderTarget2D renderTex;
        RenderTarget2D finalTex;
        RenderTarget2D finalTexPause;
        DepthStencilBuffer renderDepth;
        DepthStencilBuffer renderDepthPause;
        /// <summary>
        /// The device's own depth buffer, saved in LoadContent before any depth swap so
        /// PresentBackBuffer can put it back when drawing to the back buffer.
        /// </summary>
        DepthStencilBuffer OldDepthBuffer;
        DepthStencilBuffer bloomDepth;

        RenderTarget2D reflectTex;
        RenderTarget2D refractTex;
        DepthStencilBuffer reflectDepth;

        // Post stuff
        public static VertexDeclaration postVertexDeclaration;
        /// <summary>
        /// Four vertices of a quad covering clip space from -1 to 1, drawn as a two-triangle strip
        /// by every full-screen and 2D pass through postVertexBuff.
        /// </summary>
        VERT_POS_TEX[] postVertices;
        public static VertexBuffer postVertexBuff;

        // Reticle stuff
        static VertexDeclaration reticleVertexDeclaration;
        /// <summary>
        /// Four bars joined into one strip of 22 vertices; see SetupReticle.
        /// </summary>
        VERT_POS_TEX_INDEX[] reticleVertices;
        static VertexBuffer reticleVertexBuff;

        // Gamertag stuff
        static VertexDeclaration gamerTagVertexDeclaration;
        VERT_POS_TEX_INDEX[] gamerTagVertices;
        static VertexBuffer gamerTagVertexBuff;

        // Map Glyph
        Texture2D mapTex;
        static Texture2D lifeTex;
        static Texture2D mapMarkerTex;
        Texture2D damageTexture;
        Texture2D reticleTex;
        TextureCube environmentTexture;

        // FPS
        float updateTime = 0;
        float drawTime = 0;
        float physicsTime = 0;
        int updateCount = 0;
        int drawCount = 0;
        int physicsCount = 0;
        public static int updateFPS = 0;
        public static int drawFPS = 0;
        public static int physicsFPS = 0;

        /// <summary>
        /// Draw time in milliseconds, indexed by the data-queue slot Draw just rendered.
        /// </summary>
        public static int[] currentDrawTime = new int[2];

        /// <summary>
        /// Stops ThreadPhysics. ThreadPhysics clears it when it starts and ThreadUpdate sets it
        /// when its loop ends, so the physics thread runs only as long as the update thread.
        /// </summary>
        static bool m_ExitPhysics = false;
        /// <summary>
        /// Ends the ThreadUpdate loop when set; the thread clears it again on its way out.
        /// </summary>
        static bool m_ExitLevel = false;
        static bool gamePlayStarted = false;
        /// <summary>
        /// Count of local players, rebuilt in StartGame; it selects the viewport layout row.
        /// </summary>
        static int numberOfLocalPlayers = 0;
        static string levelName = "hbase";

        #endregion

        #region Initialization

        public static bool ExitLevel { get { return m_ExitLevel; } set { m_ExitLevel = value; } }
        public static bool GamePlayStarted { get { return gamePlayStarted; } set { gamePlayStarted = value; } }
        public static int NumberOfLocalPlayers { get { return numberOfLocalPlayers; } set { numberOfLocalPlayers = value; } }

        /// <summary>
        /// Ends play from outside the update loop: ExitLevel stops the update thread, which in turn
        /// stops the physics thread, and the cleared GamePlayStarted lets Update close the screen.
        /// The terrain flags are reset and the physics world unloaded in this same call.
        /// </summary>
        public static void EndGamePlay()
        {
            ExitLevel = true;
            GamePlayStarted = false;
            EngineGame.Terrain.TerrainLoaded = false;
            EngineGame.Terrain.IsLoading = false;
            PhysicsWorldXBox.UnloadWorld();
        }

        public static string LevelName { get { return levelName; } set { levelName = value; } }


        /// <summary>
        /// Constructor.
        /// </summary>
        public GameplayScreen(Game game, string menuTitle)
            : base(game, menuTitle)
        {
            // Set here as well as in StartGame, so Update may start the worker threads as soon as
            // the screen becomes active.
            GamePlayStarted = true;
            networkSession = null;

            // Durations the Menu base uses for its fade in and out; Draw fades the back buffer
            // while TransitionPosition is above 0.
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);

            uvDisplacement = Vector4.Zero;
        }

        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {
            // Settings are read once here; every render target below is sized from them, so a
            // later change takes effect only when LoadContent runs again.
            EnablePost = EngineGame.GameSettings.EnablePost;
            BloomTextureSize = EngineGame.GameSettings.BloomTextureSize;

            int rtSizeX = EngineGame.GameSettings.RenderTargetSizeX;
            int rtSizeY = EngineGame.GameSettings.RenderTargetSizeY;
            int reflectTextureSize = EngineGame.GameSettings.ReflectionTextureSize;
            int shadowTextureSize = EngineGame.GameSettings.ShadowTextureSize;
            GraphicsDevice device = EngineGame.m_Graphics.GraphicsDevice;

            currentDrawTime[0] = 0;
            currentDrawTime[1] = 0;


            // The content manager is created only once, so repeated LoadContent calls reuse it and
            // the assets it already holds.
            if (content == null)
            {
                content = new ContentManager(game.Services, "Content");
            }
            // Blocks the calling thread for one second; ResetElapsedTime right after tells the
            // game loop not to count that pause as elapsed game time.
            Thread.Sleep(1000);

            game.ResetElapsedTime();

			// PlayerDraw draws the skydome every frame, so it must be initialized before the first
			// Draw.
			skydome.Initialize();			

            // Shadow texture matrix
            float sr = 0.5f + (0.5f / shadowTextureSize);
            float sc = 0.5f + (0.5f / shadowTextureSize);

            // Row-vector matrix that scales x by 0.5 and y by -0.5 and then adds sr and sc, so
            // clip x of -1 maps near 0 and +1 near 1, and clip y of +1 maps to the top of the
            // texture. With a 1024 shadow map sr = 0.5 + 0.5 / 1024 ≈ 0.500488, so x = -1 lands at
            // 0.000488, half a texel in.
            matTextureProj.M11 = 0.5f;
            matTextureProj.M12 = 0f;
            matTextureProj.M13 = 0f;
            matTextureProj.M14 = 0f;
            matTextureProj.M21 = 0f;
            matTextureProj.M22 = -0.5f;
            matTextureProj.M23 = 0f;
            matTextureProj.M24 = 0f;
            matTextureProj.M31 = 0f;
            matTextureProj.M32 = 0f;
            matTextureProj.M33 = 1f;
            matTextureProj.M34 = 0f;
            matTextureProj.M41 = sr;
            matTextureProj.M42 = sc;
            matTextureProj.M43 = 0f;
            matTextureProj.M44 = 1f;

            // Reflection matrix
            matReflection.M11 = 1; matReflection.M12 = 0; matReflection.M13 = 0; matReflection.M14 = 0;
            // Identity except M22 = -1, so a point (x, y, z) maps to (x, -y, z): a mirror across
            // the y = 0 plane.
            matReflection.M21 = 0; matReflection.M22 = -1; matReflection.M23 = 0; matReflection.M24 = 0;
            matReflection.M31 = 0; matReflection.M32 = 0; matReflection.M33 = 1; matReflection.M34 = 0;
            matReflection.M41 = 0; matReflection.M42 = 0; matReflection.M43 = 0; matReflection.M44 = 1;

            // Render targets.
            shadowTex = new RenderTarget2D(device, shadowTextureSize, shadowTextureSize, 1, SurfaceFormat.Single, RenderTargetUsage.PreserveContents);
            shadowTex2 = new RenderTarget2D(device, shadowTextureSize, shadowTextureSize, 1, SurfaceFormat.Single, RenderTargetUsage.PreserveContents);
            shadowDepth = new DepthStencilBuffer(device, shadowTextureSize, shadowTextureSize, DepthFormat.Depth24Stencil8);

            // Scene targets are sized from the settings, not from the back buffer;
            // PresentBackBuffer stretches finalTex across the whole screen.
            renderTex1 = new RenderTarget2D(device, rtSizeX, rtSizeY, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            renderTex2 = new RenderTarget2D(device, rtSizeX, rtSizeY, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            // Particle targets are fixed at 512 square whatever the settings; particleTex2 uses a
            // two-channel half-float format.
            particleTex1 = new RenderTarget2D(device, 512, 512, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            particleTex2 = new RenderTarget2D(device, 512, 512, 1, SurfaceFormat.HalfVector2, RenderTargetUsage.PreserveContents);
            particleDepth = new DepthStencilBuffer(device, 512, 512, DepthFormat.Depth24Stencil8);
            
            renderTex = new RenderTarget2D(device, rtSizeX, rtSizeY, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            // finalTex and finalTexPause are created with a level count of 0, where the other
            // targets pass 1.
            finalTex = new RenderTarget2D(device, rtSizeX, rtSizeY, 0, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            
            renderDepth = new DepthStencilBuffer(device, rtSizeX, rtSizeY, DepthFormat.Depth24Stencil8);			

            // Small fixed-size capture target with its own matching depth buffer, used when
            // PostBloom renders the pause image.
            finalTexPause = new RenderTarget2D(device, 256, 256, 0, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            renderDepthPause = new DepthStencilBuffer(device, 256, 256, DepthFormat.Depth24Stencil8);			
			
            bloomTex[0] = new RenderTarget2D(device, BloomTextureSize, BloomTextureSize, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            bloomTex[1] = new RenderTarget2D(device, BloomTextureSize, BloomTextureSize, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            bloomTex[2] = new RenderTarget2D(device, BloomTextureSize, BloomTextureSize, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            bloomDepth = new DepthStencilBuffer(device, BloomTextureSize, BloomTextureSize, DepthFormat.Depth24Stencil8);

            reflectTex = new RenderTarget2D(device, reflectTextureSize, reflectTextureSize, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            refractTex = new RenderTarget2D(device, reflectTextureSize, reflectTextureSize, 1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
            reflectDepth = new DepthStencilBuffer(device, reflectTextureSize, reflectTextureSize, DepthFormat.Depth24Stencil8);
            // Read before any depth buffer is swapped; later passes change depth buffers freely
            // and PresentBackBuffer uses this to return to the original.
            OldDepthBuffer = device.DepthStencilBuffer;

            postVertexDeclaration = new VertexDeclaration(device, VERT_POS_TEX.VertexElements);

            // Corners in clip space: x and y from -1 to 1 cover the whole viewport, and UV (0, 0)
            // sits at the top left.
            Vector3 topLeftPosition = new Vector3(-1.0f, 1.0f, 0.0f);
            Vector3 topRightPosition = new Vector3(1.0f, 1.0f, 0.0f);
            Vector3 bottomLeftPosition = new Vector3(-1.0f, -1.0f, 0.0f);
            Vector3 bottomRightPosition = new Vector3(1.0f, -1.0f, 0.0f);

            postVertices = new VERT_POS_TEX[4];
            // Order top-left, top-right, bottom-left, bottom-right, so a triangle strip of two
            // primitives covers the quad.
            postVertices[0] = new VERT_POS_TEX(topLeftPosition, 0, 0);
            postVertices[1] = new VERT_POS_TEX(topRightPosition, 1, 0);
            postVertices[2] = new VERT_POS_TEX(bottomLeftPosition, 0, 1);
            postVertices[3] = new VERT_POS_TEX(bottomRightPosition, 1, 1);

            // Filled once here; SetupReticle later writes into the postVertices array, which does
            // not change what this buffer already holds.
            postVertexBuff = new VertexBuffer(device, postVertices.Length * VERT_POS_TEX.SizeInBytes, BufferUsage.None);
            postVertexBuff.SetData(postVertices);
            
            // Both setups run after the postVertexBuff upload above and create the static reticle
            // and gamer-tag vertex buffers.
            SetupReticle();
            SetupGamerTagDraw();
            // All HUD and environment textures come through this content manager, so UnloadContent
            // releases them.
            lifeTex = content.Load<Texture2D>("textures\\lifethumb");
            mapTex = content.Load<Texture2D>("textures\\map");
            mapMarkerTex = content.Load<Texture2D>("textures\\mapmarker");
            damageTexture = content.Load<Texture2D>("textures\\damage");
            reticleTex = content.Load<Texture2D>("textures\\reticle");
            environmentTexture = content.Load<TextureCube>("textures\\skydome\\envmap0");
            
                        // Force these thing to load early ..
            device.SetRenderTarget(0, bloomTex[0]);
            device.SetRenderTarget(0, bloomTex[1]);
            device.SetRenderTarget(0, bloomTex[2]);
            device.SetRenderTarget(0, shadowTex);
            device.SetRenderTarget(0, shadowTex2);
            device.SetRenderTarget(0, particleTex1);
            device.SetRenderTarget(0, particleTex2);
            device.SetRenderTarget(0, renderTex1);
            device.SetRenderTarget(0, renderTex2);
            device.SetRenderTarget(0, renderTex);
            device.SetRenderTarget(0, finalTex);
            device.SetRenderTarget(0, finalTexPause);
            // The last target bound above is finalTexPause; unbinding returns drawing to the back
            // buffer for whatever runs next.
            device.SetRenderTarget(0, null);
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Releases the assets loaded through this content manager in LoadContent.
            content.Unload();
        }
        #endregion

        #region Update and Draw

        public override void MakeActive()
        {
            // StartGame runs on every activation, so returning to this screen resets the exit
            // flag, player count, viewports and lighting.
            base.MakeActive();
            StartGame();
        }

        public void StartGame()
        {
            // With the exit flag cleared and GamePlayStarted set, the next Update may start a
            // fresh pair of worker threads.
            m_ExitLevel = false;
            GamePlayStarted = true;
            NumberOfLocalPlayers = 0;
            // Local play counts connected players in a first pass because the second pass needs
            // the final count to pick the viewport layout row; each connected slot is also marked
            // playing and added to the physics world.
            if (networkSession == null)
            {
                for (int i = 0; i < Network.MaxLocalGamers; i++)
                {
                    if (EngineGame.m_Players[i].m_IsConnected)
                    {
                        EngineGame.m_Players[i].m_IsPlaying = true;
                        PhysicsWorldXBox.AddPlayerToWorld(EngineGame.m_Players[i]);
                        NumberOfLocalPlayers++;
                    }
                }

                // Viewports come from row NumberOfLocalPlayers - 1, handed out in slot order. With
                // players at slots 0 and 2 the count is 2, slot 0 gets row 1 entry 0 and slot 2
                // gets row 1 entry 1. Aspect ratio is width over height, so 1280 by 360 gives
                // about 3.56.
                int viewPortIndex = 0;
                for (int i = 0; i < Network.MaxLocalGamers; i++)
                {
                    if (EngineGame.m_Players[i].m_IsConnected)
                    {
                        // The pause menu listens to this player's own controller.
                        EngineGame.m_Players[i].pauseMenu.ControllingPlayer = EngineGame.m_Players[i].m_ControllerIndex;
                        EngineGame.m_Players[i].m_Viewport = EngineGame.m_PlayerViewPorts[NumberOfLocalPlayers - 1][viewPortIndex++];
                        EngineGame.m_Players[i].m_AspectRatio = (float)EngineGame.m_Players[i].m_Viewport.Width / (float)EngineGame.m_Players[i].m_Viewport.Height;
                    }
                }
            }
            else
            {
                // Network play counts local gamers the same way and takes each player object from
                // the gamer's Tag through an as cast, which yields null for any other type.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    NumberOfLocalPlayers++;
                }

                int viewPortIndex = 0;
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    player aPlayer = gamer.Tag as player;
                    aPlayer.m_Viewport = EngineGame.m_PlayerViewPorts[NumberOfLocalPlayers - 1][viewPortIndex++];
                    aPlayer.m_AspectRatio = (float)aPlayer.m_Viewport.Width / (float)aPlayer.m_Viewport.Height;
                }
            }

            // Starts from the full device viewport, keeping its depth range, then sets a 510 by
            // 480 box 100 pixels in from the bottom-right corner; on a 1280 by 720 screen X = 670
            // and Y = 140.
            PIPViewport = EngineGame.GetDevice().Viewport;
            PIPViewport.Height = 480;
            PIPViewport.Width = 510;
            PIPViewport.X = EngineGame.GetDevice().Viewport.Width - PIPViewport.Width - 100;
            PIPViewport.Y = EngineGame.GetDevice().Viewport.Height - PIPViewport.Height - 100;

            // Light direction.
            Matrix lMatRot = Matrix.CreateRotationY(-0.395f);

            // The light starts at (0, 40000, 40000) and is turned about the Y axis by -0.395
            // radians; the direction is that position negated and normalized, pointing from the
            // light toward the origin.
            lightPosition = new Vector3(0, 40000, 20000 * 2);
            lightPosition = Vector3.Transform(lightPosition, lMatRot);
            lightDirection = lightPosition * -1;
            lightDirection.Normalize();

            // W is forced to 5000 here and again on every update tick.
            uvDisplacement.W = 5000.0f;
            Vector4 lightColor = new Vector4(1.7f, 1.7f, 1.6f, 1.0f);
            Vector4 ambientLightColor = new Vector4(0.39f, 0.36f, 0.37f, 1.0f);

            // A second direction, (0, 40000, -20000) negated and normalized, goes to the material
            // effect as its light direction in place of lightDirection.
            Vector3 reflectionDir = new Vector3(0, 40000, -20000) * -1;
            reflectionDir.Normalize();
            

            // The two effect parameter sets get the same shininess, light colours and light
            // position but different fog colours and light directions.
            EngineGame.m_EffectParams.fShininess.SetValue(0.3f);
            EngineGame.m_EffectParams.fSpecularPower.SetValue(16);
	            
                // fog color, middle of skydome
		    EngineGame.m_EffectParams.vecFogColor.SetValue(new Vector3((float)180 / 255, (float)151 / 255, (float)112 / 255));

            EngineGame.m_EffectParams.vecLightColor.SetValue(lightColor);
            EngineGame.m_EffectParams.vecAmbientLightColor.SetValue(ambientLightColor);
            EngineGame.m_EffectParams.vecLightPosition.SetValue(lightPosition);
            EngineGame.m_EffectParams.vecLightDirection.SetValue(lightDirection);
            EngineGame.m_EffectParams.uvDisplacement.SetValue(uvDisplacement);

            EngineGame.MaterialParams.fShininess.SetValue(0.3f);
            EngineGame.MaterialParams.fSpecularPower.SetValue(16);

	            
             // fog color, middle of skydome
		    EngineGame.MaterialParams.vecFogColor.SetValue(new Vector3(0.9f, 0.9f, 0.95f));

            EngineGame.MaterialParams.vecLightColor.SetValue(lightColor);
            EngineGame.MaterialParams.vecAmbientLightColor.SetValue(ambientLightColor);
            EngineGame.MaterialParams.vecLightPosition.SetValue(lightPosition);
            EngineGame.MaterialParams.vecLightDirection.SetValue(reflectionDir);
            EngineGame.MaterialParams.uvDisplacement.SetValue(uvDisplacement);
            // The cube map comes from LoadContent, so StartGame has to run after it.
            EngineGame.MaterialParams.EnvMap0.SetValue(environmentTexture);

        }

        /// <summary>
        /// Starts a background loader only while no level exists; the 1 ms sleep yields so the new
        /// thread can begin running.
        /// </summary>
        public static void LoadLevel()
        {
            if (currentLevel == null)
            {
                Thread thrdDSLoad = new Thread(ThreadLoadLevel);
                thrdDSLoad.Start();
                Thread.Sleep(1);
            }
        }


        /// <summary>
        /// Pins itself to hardware thread 3 through the Xbox SetProcessorAffinity call, creates the
        /// level object, publishes it through currentLevel, then loads it; Draw returns early while
        /// the level reports READY or LOADING.
        /// </summary>
        public static void ThreadLoadLevel()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            currentLevel = new YuchaWastelandLevel();
            currentLevel.LoadLevel();
        }

        /// <summary>
        /// Update loop on its own thread until m_ExitLevel is set. Each pass waits for the current
        /// data-queue slot to be empty (status 0), fills it with input, particle, player, level,
        /// sticker and message updates, marks it full (status 1) and moves to the other slot. Draw
        /// does the reverse, so the two threads alternate over two slots.
        /// </summary>
        public void ThreadUpdate()
        {
            // Shares hardware thread 3 with the level loader.
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 });

            EngineGame.m_MutexIsSet = true;

            currentMillisecounds = System.Environment.TickCount;
            // Starts from an empty GameTime; Draw replaces EngineGame.m_CurrentGameTime every
            // frame, so deltaTime below is the main loop's last frame time rather than time
            // measured on this thread.
            EngineGame.m_CurrentGameTime = new GameTime();

            while (!m_ExitLevel)
            {
                // Counted on every pass, including passes that find the slot still full, so
                // updateFPS counts loop passes.
                updateCount++;
                
                // While Draw has not yet consumed this slot (status 1), the loop releases the
                // mutex and starts over at once, without sleeping.
                EngineGame.m_UpdateMutex.WaitOne();                
                int dataQueueUpdate = EngineGame.m_DataQueueUpdate;
                if (EngineGame.m_DataQueue[dataQueueUpdate].status == 1)
                {
                    EngineGame.m_UpdateMutex.ReleaseMutex();
                    continue;
                }
                EngineGame.m_UpdateMutex.ReleaseMutex();   

                // Frame time in milliseconds, for example 16.7 at 60 frames per second.
                float deltaTime = (float)EngineGame.m_CurrentGameTime.ElapsedGameTime.TotalMilliseconds;

                // Playerinput
                EngineGame.Input.Update(deltaTime);

                // Reset 
                uvDisplacement.X -= deltaTime * 0.0001f;
                // X and Y each fall by 0.0001 per millisecond, about 0.00167 for a 16.7 ms frame,
                // and keep decreasing for as long as play lasts.
                uvDisplacement.Y -= deltaTime * 0.0001f;
                uvDisplacement.W = 5000.0f;

                // Particles
                EngineGame.m_Particles.Update(deltaTime * 0.0025f,dataQueueUpdate);

                // Every network gamer, remote ones included, goes through PlayerUpdate, which
                // returns early for non-local players after their own Update.
                if (networkSession != null)
                {
                    foreach (NetworkGamer gamer in networkSession.AllGamers)
                    {
                        // Get the player instance associated with this gamer.
                        player aPlayer = gamer.Tag as player;
                        PlayerUpdate(aPlayer, EngineGame.m_CurrentGameTime,dataQueueUpdate);
                    }
                }
                else
                {
                    for (int i = 0; i < Network.MaxLocalGamers; i++)
                    {
                        if (EngineGame.m_Players[i].m_IsConnected)
                        {
                            PlayerUpdate(EngineGame.m_Players[i], EngineGame.m_CurrentGameTime,dataQueueUpdate);
                        }
                    }
                }

                // The level stands still while the controlling player is paused, but PlayerUpdate
                // above still runs so the pause menu keeps responding.
                if (!EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPaused)
                {
                    // Level
                    currentLevel.Update(EngineGame.m_CurrentGameTime,dataQueueUpdate);
                }

                // Per-player level logic is skipped in editor mode.
                if (!currentLevel.IsEditorMode)
                {
                    if (networkSession != null)
                    {
                        foreach (NetworkGamer gamer in networkSession.AllGamers)
                        {
                            // Get the player instance associated with this gamer.
                            player aPlayer = gamer.Tag as player;
                            currentLevel.UpdatePlayer(EngineGame.m_CurrentGameTime, aPlayer,dataQueueUpdate);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < Network.MaxLocalGamers; i++)
                        {
                            if (EngineGame.m_Players[i].m_IsConnected)
                            {
                                currentLevel.UpdatePlayer(EngineGame.m_CurrentGameTime, EngineGame.m_Players[i],dataQueueUpdate);
                            }
                        }
                    }
                }

                EngineGame.Stickers.Update(deltaTime,dataQueueUpdate);

                UpdateDisplayMessages(EngineGame.m_CurrentGameTime);

                // Publishing under the mutex: the slot just filled becomes status 1 and the index
                // wraps 0, 1, 0, so Draw can take it next.
                EngineGame.m_UpdateMutex.WaitOne();
                EngineGame.m_DataQueue[EngineGame.m_DataQueueUpdate].status = 1;
                EngineGame.m_DataQueueUpdate++;
                if(EngineGame.m_DataQueueUpdate >= 2 )
                    EngineGame.m_DataQueueUpdate = 0;
                EngineGame.m_UpdateMutex.ReleaseMutex();   

                // The physics world update runs after the slot is published and outside the update
                // mutex; ThreadPhysics steps the space separately under m_PhysicsMutex.
                PhysicsWorldXBox.Update(EngineGame.m_CurrentGameTime);
                // Gives up the hardware thread for at least 1 ms each pass.
                Thread.Sleep(1);
            }

            // Shutdown order: restore the default viewport, stop the ambient sound, clear the exit
            // flag for the next start, stop the physics thread, and last clear
            // m_UpdateThreadRunning so Update may start new threads.
            EngineGame.m_Graphics.GraphicsDevice.Viewport = EngineGame.m_DefaultViewport;
            LevelObject.StopAmbientSound();
            m_ExitLevel = false;
            m_ExitPhysics = true;
            EngineGame.m_UpdateThreadRunning = false;

        }

        /// <summary>
        /// Steps the physics space by a fixed 0.03 whatever the real elapsed time, so the
        /// simulation rate follows how often this loop runs. Runs on hardware thread 5 until
        /// ThreadUpdate sets m_ExitPhysics.
        /// </summary>
        public void ThreadPhysics()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });


            m_ExitPhysics = false;
            // A local with the same name as the static field, so this thread never touches the
            // field.
            int currentMillisecounds = System.Environment.TickCount;

            while (!m_ExitPhysics)
            {
                // physics world update uses a fixed 0.03 step

                physicsCount++;

                // The 1 ms sleep happens while the physics mutex is held, so anything waiting on
                // m_PhysicsMutex is held up for that time too.
                EngineGame.m_PhysicsMutex.WaitOne();
                PhysicsWorldXBox.space.update(0.03f);      
                Thread.Sleep(1);
                EngineGame.m_PhysicsMutex.ReleaseMutex();   
            }

            m_ExitPhysics = true;
        }


        
        /// <summary>
        /// Starts the update and physics threads when the screen is active, play has started and no
        /// update thread is running, then closes the screen in local play once the level has ended.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (IsActive && !EngineGame.m_UpdateThreadRunning && GamePlayStarted)
            {
                // Set before the threads start so the next Update call does not start a second
                // pair; ThreadUpdate clears it when its loop ends.
                EngineGame.m_UpdateThreadRunning = true;

                Thread thrdDSUpdate = new Thread(ThreadUpdate);
                thrdDSUpdate.Start();
                // Short sleeps give each new thread a chance to start before the next step.
                Thread.Sleep(1);
                
               Thread thrdDSPhysics = new Thread(ThreadPhysics);
               thrdDSPhysics.Start();
               Thread.Sleep(1);
                
            }

            // In network play nothing more happens here, in the lobby or not; the exit check
            // applies only when there is no session.
            if (networkSession != null)
            {
                if (networkSession.SessionState == NetworkSessionState.Lobby)
                {
                    return;
                }
            }
            // EndGamePlay also clears GamePlayStarted, which the update thread does not reset
            // on its way out as it does ExitLevel.
            else if(m_ExitLevel || !GamePlayStarted)
            {
                ExitScreen(); 
            }
        }

        /// <summary>
        /// Routes pause input per player and throws on a null input state.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            if (input == null)
                throw new ArgumentNullException("input");


            // If the game is running over the network, all the players
            // should be passed into the common input handler.
            if (networkSession != null)
            {
                // Stops at the first local gamer whose input did not toggle pause, because
                // HandlePlayerInput returns true then; later gamers are not checked that frame.
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    // Get the player instance associated with this gamer.
                    player aPlayer = gamer.Tag as player;

                    if (HandlePlayerInput(input, aPlayer.m_ControllerIndex))
                    {
                        break;
                    }
                }
            }
            else
            {
                // Local play checks every connected slot, using the slot number as the controller
                // index.
                for (int i = 0; i < Network.MaxLocalGamers; i++)
                {
                    if (EngineGame.m_Players[i].m_IsConnected)
                    {
                        HandlePlayerInput(input, (PlayerIndex)i);
                    }                    
                }
            }
        }

        /// <summary>
        /// Toggles the player's pause state when pause is pressed or the pad has just been
        /// disconnected, opening the pause menu on entering pause; returns false in that case and
        /// true otherwise. The player is looked up in EngineGame.m_Players by controller index.
        /// </summary>
        private bool HandlePlayerInput(InputState input, PlayerIndex playerIndex)
        {
            // Check for button presses.
            bool lostConnection = !(InputState.CurrentGamePadStates[(int)playerIndex].IsConnected) && input.GamePadWasConnected[(int)playerIndex];
            // A pad that was connected last frame and is not connected now counts as a pause press
            // and toggles the state just as one would.
            if (input.IsPauseGame(playerIndex) || (lostConnection))
            {
                // Leaving pause calls nothing on the pause menu here; PlayerUpdate simply stops
                // driving it once m_IsPaused is false.
                EngineGame.m_Players[(int)playerIndex].m_IsPaused = !EngineGame.m_Players[(int)playerIndex].m_IsPaused;
                if (EngineGame.m_Players[(int)playerIndex].m_IsPaused)
                {
                    EngineGame.m_Players[(int)playerIndex].pauseMenu.MakeActive();
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared digit buffer for the four-digit displays; static and overwritten by each digit
        /// draw.
        /// </summary>
        private static int[] scoreDigits = new int [4];

        /// <summary>
        /// Renders one frame from the data-queue slot the update thread filled, or shows the last
        /// finalTex again when that slot is not ready.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Stored for the update thread, which takes its frame delta from this value.
            EngineGame.m_CurrentGameTime = gameTime;

            // While the level is READY or LOADING nothing is drawn or presented this frame.
            if (currentLevel.LeveLoaded == LevelObject.READY || currentLevel.LeveLoaded == LevelObject.LOADING)
            {
                return;
            }


            // When the update thread is not running no scene is rendered; only the statistics,
            // overlays and the final present below run.
            if (EngineGame.m_UpdateThreadRunning)
            {
                EngineGame.m_UpdateMutex.WaitOne();                
                int dataQueueRender = EngineGame.m_DataQueueRender;
                // Slot not filled yet (status 0): show the previous finalTex again and skip the
                // statistics and overlays instead of waiting.
                if (EngineGame.m_DataQueue[dataQueueRender].status == 0)
                {
                    EngineGame.m_UpdateMutex.ReleaseMutex();
                    PresentBackBuffer();
                    return;
                }
                EngineGame.m_UpdateMutex.ReleaseMutex();   

                int startOfDrawMS = System.Environment.TickCount;

                drawCount++;

                tmpDevice = EngineGame.m_Graphics.GraphicsDevice;

                // Both shadow passes use the shared shadowDepth buffer and start from a black
                // clear; PlayerDrawShadow then clears its own viewport to white.
                if (EnableShadowPass && !currentLevel.IsEditorMode)
                {
                    tmpDevice.SetRenderTarget(0, shadowTex);
                    tmpDevice.DepthStencilBuffer = shadowDepth;
                    tmpDevice.Clear(tmpClearBlack);
                    DrawShadowPass(gameTime, dataQueueRender,RenderPass.Shadow);

                    tmpDevice.SetRenderTarget(0, shadowTex2);
                    tmpDevice.DepthStencilBuffer = shadowDepth;
                    tmpDevice.Clear(tmpClearBlack);
                    DrawShadowPass(gameTime, dataQueueRender, RenderPass.Shadow2);
                }

                // Both post-enabled branches pick renderTex1, so the target depends only on
                // EnablePost: renderTex1 for PostBloom to read, or finalTex directly.
                if (EnablePost && !currentLevel.IsEditorMode)
                {
                    tmpDevice.SetRenderTarget(0, renderTex1);
                }
                else
                {
                    if (!EnablePost)
                    {
                        tmpDevice.SetRenderTarget(0, finalTex);
                    }
                    else
                    {
                        tmpDevice.SetRenderTarget(0, renderTex1);
                    }
                }

                // renderDepth serves the scene pass, the weapon pass and the paused redraw of
                // finalTex.
                tmpDevice.DepthStencilBuffer = renderDepth;

                tmpDevice.Clear(tmpClearBlack);

                tmpDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;  

                // The shadow maps are bound as textures only after their targets have been
                // replaced by the scene target.
                EngineGame.m_EffectParams.TextureShadowMap.SetValue(shadowTex.GetTexture());
                EngineGame.MaterialParams.TextureShadowMap.SetValue(shadowTex.GetTexture());
                EngineGame.MaterialParams.TextureShadowMap2.SetValue(shadowTex2.GetTexture());


                // Every player's scene goes into that player's own viewport of the same target.
                if (networkSession != null)
                {
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Get the player instance associated with this gamer.
                        player aPlayer = gamer.Tag as player;
                        PlayerDraw(aPlayer, gameTime, dataQueueRender);
                    }
                    
                }
                else
                {
                    for (int i = 0; i < Network.MaxLocalGamers; i++)
                    {
                        if (EngineGame.m_Players[i].m_IsConnected)
                        {
                            PlayerDraw(EngineGame.m_Players[i], gameTime, dataQueueRender);
                        }
                    }
                }


                // Skipped while UnloackMachanic is in its draw-unlock mode.
                if (!UnloackMachanic.IsDrawUnlockMode())
                {
                    for (int i = 0; i < Network.MaxLocalGamers; i++)
                    {
                        if (EngineGame.m_Players[i].m_IsConnected)
                        {
                            // View and projection are set again for each player because PlayerDraw
                            // left the last player's values in the effect.
                            tmpDevice.Viewport = EngineGame.m_Players[i].m_Viewport;
                            tmpView = EngineGame.m_Players[i].qBuffer[dataQueueRender].view;
                            tmpProjection = EngineGame.m_Players[i].m_Projection;
                            Matrix.Multiply(ref tmpView, ref tmpProjection, out tmpViewProj);

                            EngineGame.m_EffectParams.matView.SetValue(tmpView);
                            EngineGame.m_EffectParams.matProj.SetValue(tmpProjection);
                            EngineGame.m_EffectParams.matViewProj.SetValue(tmpViewProj);

                            // Decal particles go in before the depth clear below, so they are
                            // still tested against scene depth.
                            EngineGame.m_Particles.Draw((int)Pass.Decal, EngineGame.m_Players[i], dataQueueRender);
                            // Clear depth, then render the weapon
                            tmpDevice.Clear(ClearOptions.DepthBuffer, tmpClearBlack, 1.0f, 0);
                            EngineGame.m_Players[i].DrawWeapon(0, dataQueueRender);
                        }
                    }
                }
                // Runs after every player's scene and weapon are in renderTex1; while the
                // controlling player is paused it targets finalTexPause instead.
                PostBloom(EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPaused);

                // Draws into whatever target PostBloom or the scene pass left bound.
                UnloackMachanic.Draw(dataQueueRender);
                //---------------------Drawing UI stuff

                if (!UnloackMachanic.IsDrawUnlockMode())
                {
                    // Draw Ui for each local player on screen
                    for (int i = 0; i < Network.MaxLocalGamers; i++)
                    {
                        if (EngineGame.m_Players[i].m_IsConnected)
                        {
                            tmpDevice.Viewport = EngineGame.m_Players[i].m_Viewport;
                            tmpView = EngineGame.m_Players[i].qBuffer[dataQueueRender].view;
                            tmpProjection = EngineGame.m_Players[i].m_Projection;
                            Matrix.Multiply(ref tmpView, ref tmpProjection, out tmpViewProj);

                            EngineGame.m_EffectParams.matView.SetValue(tmpView);
                            EngineGame.m_EffectParams.matProj.SetValue(tmpProjection);
                            EngineGame.m_EffectParams.matViewProj.SetValue(tmpViewProj);

                            // The reticle is hidden for the two scope stances and while running.
                            if (EngineGame.m_Players[i].playerStance != PlayerStance.IdleScope && EngineGame.m_Players[i].playerStance != PlayerStance.WalkScope && EngineGame.m_Players[i].playerStance != PlayerStance.Run)
                            {
                                DrawReticle(EngineGame.m_Players[i].m_AspectRatio, EngineGame.m_Players[i]);
                            }

                            // Weapon ui final pass - usually skipped
                            EngineGame.m_EffectParams.matViewProj.SetValue(EngineGame.m_Players[i].qBuffer[dataQueueRender].uiViewProjection);
                            EngineGame.m_Players[i].DrawWeaponUI(0, dataQueueRender);


                            // Map offset: X and Z are shifted by -12288, divided by 12288 and
                            // lowered by 0.5, so x = 12288 gives -0.5 and x = 24576 gives 0.5.
                            Vector3 vecMapOffset = EngineGame.m_Players[i].m_Pos;
                            vecMapOffset.X -= 12.0f * 1024.0f;
                            vecMapOffset.Z -= 12.0f * 1024.0f;
                            vecMapOffset.Y = 0;
                            vecMapOffset.X *= 1.0f / (12.0f * 1024.0f);
                            vecMapOffset.Z *= 1.0f / (12.0f * 1024.0f);
                            vecMapOffset.X -= 0.5f;
                            vecMapOffset.Z -= 0.5f;

                            EngineGame.m_EffectParams.vecMapOffset.SetValue(vecMapOffset);
                            Matrix mapMat = Matrix.CreateScale(0.200f, 0.200f * EngineGame.m_Players[i].m_AspectRatio, 0.0f);
                            mapMat = Matrix.CreateRotationZ(-MathHelper.ToRadians(EngineGame.m_Players[i].m_Angles.X) - MathHelper.Pi) * mapMat;


                            mapMat.Translation = new Vector3(0.7f, 0.525f, 0.0f);
                            // DrawMap draws the map, enemy markers, lives, score and high score
                            // into the current viewport.
                            DrawMap(mapTex,EngineGame.m_Players[i]);  // top level
                                                                                                    
                            // While paused the capture replaces finalTex: finalTex is cleared, the
                            // 256-square finalTexPause is stretched across it with the no-bloom
                            // tone map, and the pause menu is drawn on top. PostBloom fills
                            // finalTexPause only on the first paused frame, so the image stays
                            // frozen for the whole pause.
                            if (EngineGame.m_Players[i].m_IsPaused)
                            {
                                tmpDrawDevice.SetRenderTarget(0, finalTex);
                                tmpDrawDevice.DepthStencilBuffer = renderDepth;
                                tmpDrawDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, tmpClearColor, 1.0f, 0);

                                tmpDrawDevice.RenderState.CullMode = CullMode.None;
                                tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
                                tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

                                EngineGame.m_EffectParams.matWorld.SetValue(matHDR);
                                EngineGame.m_EffectParams.Texture0.SetValue(finalTexPause.GetTexture());
                                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_HDRToneMapNoBloom;
                                EngineGame.m_Effect.Begin();
                                for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
                                {
                                    tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                                    tmpPass.Begin();
                                    tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                                    tmpPass.End();
                                }
                                EngineGame.m_Effect.End();

                                EngineGame.m_Players[i].pauseMenu.Draw(gameTime, EngineGame.m_Players[i]);
                            }

                            // Drawn once per connected player, each time with the same
                            // gamerTagMat.
                            DrawGamerTag();

                        }

                    }
                }

                // TickCount milliseconds; a start of 5000 and an end of 5017 record 17 for this
                // slot.
                int endOfDrawMS = System.Environment.TickCount;
                currentDrawTime[dataQueueRender] = endOfDrawMS - startOfDrawMS;

                // Marks the slot consumed so the update thread may refill it; the index advance
                // below wraps 0, 1, 0 under the mutex.
                EngineGame.m_DataQueue[EngineGame.m_DataQueueRender].status = 0;

                EngineGame.m_UpdateMutex.WaitOne();
                EngineGame.m_DataQueueRender++;
                if(EngineGame.m_DataQueueRender >= 2 )
                    EngineGame.m_DataQueueRender = 0;
                EngineGame.m_UpdateMutex.ReleaseMutex();                
                
            }

            // Statistics and overlays draw to the full default viewport.
            Menu.game.GraphicsDevice.Viewport = EngineGame.m_DefaultViewport;

            #region game statistics
            if (networkSession != null)
            {
                string playerCount = "Players: " + networkSession.AllGamers.Count;
                Vector2 pos = new Vector2(100, 480);
                spriteBatch.DrawString(font, playerCount, pos,Color.White);
            }



            // Update corner FPS display.
            updateTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

            // Each timer adds this frame's seconds and, once past 1, drops 1 and publishes its
            // count, so the value shown is how many passes happened in roughly the last second. At
            // 60 frames per second drawFPS reads about 60. All three timers use Draw's clock, not
            // the worker threads' own timing.
            if (updateTime > 1)
            {
                updateTime -= 1;
                updateFPS = updateCount;
                updateCount = 0;
            }

            drawTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

            if (drawTime > 1)
            {
                drawTime -= 1;
                drawFPS = drawCount;
                drawCount = 0;
            }            

            physicsTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

            if (physicsTime > 1)
            {
                physicsTime -= 1;
                physicsFPS = physicsCount;
                physicsCount = 0;
            }
            #endregion

            UnloackMachanic.DrawUnlockCamera();

            // Draw Player death and mission completed message .. 
            WaveMachanic.DrawPlayerDead();

            DrawDisplayMessages();

            // Fade the screen
            if (TransitionPosition > 0)
            {
                // Fades toward black during screen transitions, using 255 minus TransitionAlpha.
                MenuMgr.FadeBackBufferToBlack(255 - TransitionAlpha);
            }

            // Every path that reaches this point presents finalTex, including the one where the
            // update thread is not running.
            PresentBackBuffer();
        }

        /// <summary>
        /// Copies finalTex to the back buffer as a full-screen quad: unbinds render targets,
        /// restores the original depth buffer, clears and draws with T_PresentBackBuffer. Draw
        /// calls it after a rendered frame and also when no new slot is ready, so the screen keeps
        /// showing the last finished frame.
        /// </summary>
        public void PresentBackBuffer()
        {

            tmpDrawDevice = EngineGame.GetDevice();
            
            //  Final pass to main screen with shadows post effect
            tmpDrawDevice.SetRenderTarget(0, null);
            tmpDrawDevice.DepthStencilBuffer = OldDepthBuffer;

            tmpDrawDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, tmpClearBlack, 1.0f, 0);

            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

            EngineGame.m_EffectParams.matWorld.SetValue(tmpMatFullScreenQuad);
            EngineGame.m_EffectParams.Texture0.SetValue(finalTex.GetTexture());
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_PresentBackBuffer;
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

        }

        /// <summary>
        /// Draws every local player's shadow view into the currently bound shadow target, choosing
        /// players the same way Draw does for network and local play.
        /// </summary>
        private void DrawShadowPass( GameTime gameTime, int qIndex, RenderPass pass)
        {
            if (networkSession != null)
            {
                foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                {
                    // Get the player instance associated with this gamer.
                    player aPlayer = gamer.Tag as player;
                    PlayerDrawShadow(aPlayer, gameTime, qIndex, pass);
                }
            }
            else
            {
                for (int i = 0; i < Network.MaxLocalGamers; i++)
                {
                    if (EngineGame.m_Players[i].m_IsConnected)
                    {
                        PlayerDrawShadow(EngineGame.m_Players[i], gameTime, qIndex, pass);
                    }
                }
            }
        }       
        
        /// <summary>
        /// Draws a texture into PIPViewport with SpriteBatch and no blending; PIPViewport is set in
        /// StartGame, so calls belong after it.
        /// </summary>
        public void DrawSecondViewport(Texture2D sprite)
        {
            Rectangle rec = new Rectangle(PIPViewport.X, PIPViewport.Y, PIPViewport.Width, PIPViewport.Height);
            spriteBatch.Begin(SpriteBlendMode.None);

            spriteBatch.Draw(sprite, rec, Color.White);


            spriteBatch.End();            
        }


        /// <summary>
        /// Builds the bloom and tone-mapped frame from renderTex1: downsample into bloomTex[0],
        /// horizontal blur into bloomTex[1], then tone map renderTex1 with the blur and the damage
        /// overlay into finalTex, or into finalTexPause when renderToPause is set.
        /// </summary>
        public void PostBloom(bool renderToPause)
        {
            // no bloom 
            if (EnablePost == false)
            {
                return;
            }

            // Allow one frame to draw to the pause window to reset everything due to a possible resolution change--
            if (renderToPause)
            {
                // newPauseGrab lets only the first paused call through and is re-armed by any
                // unpaused call, so a pause captures a single frame into finalTexPause and later
                // paused frames skip all bloom work.
                if (newPauseGrab)
                {
                     newPauseGrab = false;
                }
                else
                {
                    return;
                }
            }
            else
            {
                newPauseGrab = true;
            }

            tmpDrawDevice = EngineGame.GetDevice();

            // The blur step is 1.25 texels in texture space: with a 256 bloom size, 1.25 / 256 ≈
            // 0.00488.
            EngineGame.m_EffectParams.hGaussianScale.SetValue(1.25f / BloomTextureSize);
            EngineGame.m_EffectParams.vGaussianScale.SetValue(1.25f / BloomTextureSize);
            EngineGame.m_EffectParams.fBloomThresh.SetValue(0.75f);
            EngineGame.m_EffectParams.fBloomIntensity.SetValue(0.4f);
            EngineGame.m_EffectParams.fBaseIntensity.SetValue(1.0f);
            EngineGame.m_EffectParams.fBloomSaturation.SetValue(0.75f);
            EngineGame.m_EffectParams.fBaseSaturation.SetValue(1.0f);

            // bloomDepth matches the bloom size and stays bound for the blur pass that follows.
            tmpDrawDevice.SetRenderTarget(0, bloomTex[0]);
            tmpDrawDevice.DepthStencilBuffer = bloomDepth;
            tmpDrawDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, tmpClearColor, 1.0f, 0);

            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

            EngineGame.m_EffectParams.matWorld.SetValue(matHDR);
            EngineGame.m_EffectParams.Texture0.SetValue(renderTex1.GetTexture());
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_HDRDownSample;
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

            // The downsampled image in bloomTex[0] is read while bloomTex[1] is the target.
            tmpDrawDevice.SetRenderTarget(0, bloomTex[1]);
            EngineGame.m_EffectParams.Texture0.SetValue(bloomTex[0].GetTexture());
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_HDRGaussianBlurHorz;
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

            // Each output target is paired with the depth buffer of its own size.
            if (renderToPause)
            {
                tmpDrawDevice.SetRenderTarget(0, finalTexPause);
                tmpDrawDevice.DepthStencilBuffer = renderDepthPause;
            }
            else
            {
                tmpDrawDevice.SetRenderTarget(0, finalTex);
                tmpDrawDevice.DepthStencilBuffer = renderDepth;
            }

            EngineGame.m_EffectParams.Texture0.SetValue(renderTex1.GetTexture());
            EngineGame.m_EffectParams.Texture1.SetValue(bloomTex[1].GetTexture());
            EngineGame.m_EffectParams.Texture2.SetValue(damageTexture);
            // The damage overlay strength comes from the controlling player's healthMeter, so
            // every viewport shows that one player's value.
            EngineGame.m_EffectParams.fDamage.SetValue(EngineGame.m_Players[(int)EngineGame.controllingPlayer].healthMeter);
            // Editor mode switches to the tone map variant without fog.
            if (!currentLevel.IsEditorMode)
            {
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_HDRToneMap;
            }
            else
            {
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_HDRToneMapNoFog;
            }
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

        }

        /// <summary>
        /// Per-player step called from ThreadUpdate. A paused player only drives the pause menu,
        /// forced into TransitionOn each tick; remote players stop after their own Update; local
        /// players also update unlocks, terrain and their particles.
        /// </summary>
        public void PlayerUpdate(player playerRef, GameTime gameTime, int qIndex)
        {
            float deltaTime = (float) gameTime.ElapsedGameTime.TotalMilliseconds;

            if (playerRef.m_IsPaused)
            {
                playerRef.pauseMenu.AccMenuState = MenuState.TransitionOn;
                playerRef.pauseMenu.Update(EngineGame.m_CurrentGameTime);
                playerRef.pauseMenu.HandleInput(MenuMgr.inputState, gameTime);                
                return;
            }

            playerRef.Update(gameTime, qIndex);

            if (!playerRef.m_IsLocal)
                return;
            
            UnloackMachanic.Update(gameTime, playerRef, qIndex);


            
            EngineGame.Terrain.Update(deltaTime,playerRef, qIndex);


            EngineGame.m_Particles.UpdatePlayer(playerRef,qIndex);
            
        }

        
        /// <summary>
        /// Clears only this player's viewport area of the current target to CornflowerBlue.
        /// </summary>
        public void ClearPlayerViewPort(player playerRef)           
        {
            tmpDrawDevice = EngineGame.m_Graphics.GraphicsDevice;
            tmpDrawDevice.Viewport = playerRef.m_Viewport;
            tmpDrawDevice.Clear(tmpClearColor);
        }
        
        /// <summary>
        /// Sets one player's camera and both light matrix pairs on the effects and draws the level
        /// for the given shadow pass. The player's viewport is set first and then replaced by a
        /// shadow-map-sized one at the origin, so the pass covers the whole shadow texture whatever
        /// the player's screen area.
        /// </summary>
        public void PlayerDrawShadow(player playerRef, GameTime gameTime, int qIndex, RenderPass pass)
        {
            tmpDrawDevice = EngineGame.m_Graphics.GraphicsDevice;
            tmpDrawDevice.Viewport = playerRef.m_Viewport;

            tmpViewPort.MaxDepth = 1.0f;
            tmpViewPort.MinDepth = 0.0f;
            tmpViewPort.Width = EngineGame.GameSettings.ShadowTextureSize;
            tmpViewPort.Height = EngineGame.GameSettings.ShadowTextureSize;
            tmpViewPort.X = 0;
            tmpViewPort.Y = 0;

            tmpDrawDevice.Viewport = tmpViewPort;

            // Clears to white inside that viewport; the earlier black clear in Draw covered the
            // whole target.
            tmpDrawDevice.Clear(tmpClearWhite);

            tmpView = playerRef.qBuffer[qIndex].view;
            tmpProjection = playerRef.m_Projection;
            Matrix.Multiply(ref tmpView, ref tmpProjection, out tmpViewProj);

            EngineGame.m_EffectParams.vecEyePosition.SetValue(playerRef.m_Pos);
            EngineGame.m_EffectParams.vecViewDirection.SetValue(playerRef.m_Dir);

            EngineGame.m_EffectParams.matView.SetValue(tmpView);
            EngineGame.m_EffectParams.matProj.SetValue(tmpProjection);
            EngineGame.m_EffectParams.matViewProj.SetValue(tmpViewProj);

            // Light view times light projection gives the light's clip space, and multiplying by
            // matTextureProj turns it into shadow-map texture coordinates. Both lights go to the
            // material effect, only the first to the main effect.
            tmpLightView = playerRef.qBuffer[qIndex].lightView * playerRef.qBuffer[qIndex].lightProjection;
            tmpTexProj = tmpLightView * matTextureProj;

            tmpLightView2 = playerRef.qBuffer[qIndex].lightView2 * playerRef.qBuffer[qIndex].lightProjection2;
            tmpTexProj2 = tmpLightView2 * matTextureProj;

            EngineGame.m_EffectParams.matLightViewProj.SetValue(tmpLightView);
            EngineGame.m_EffectParams.matTexProj.SetValue(tmpTexProj);

            EngineGame.MaterialParams.vecEyePosition.SetValue(playerRef.m_Pos);
            EngineGame.MaterialParams.vecViewDirection.SetValue(playerRef.m_Dir);

            EngineGame.MaterialParams.matView.SetValue(tmpView);
            EngineGame.MaterialParams.matProj.SetValue(tmpProjection);
            EngineGame.MaterialParams.matViewProj.SetValue(tmpViewProj);
            EngineGame.MaterialParams.fReflectiveness.SetValue(0.2f);
            EngineGame.MaterialParams.matLightViewProj.SetValue(tmpLightView);
            EngineGame.MaterialParams.matTexProj.SetValue(tmpTexProj);
            EngineGame.MaterialParams.matLightViewProj2.SetValue(tmpLightView2);
            EngineGame.MaterialParams.matTexProj2.SetValue(tmpTexProj2);


            currentLevel.Draw(gameTime, playerRef, qIndex, pass);
        }
        /// <summary>
        /// Draws one player's scene into that player's viewport of the bound target: sets camera
        /// and light matrices on both effects, draws level, terrain, decals, sky, stickers and
        /// physics geometry, and ends by restoring common render states.
        /// </summary>
        public void PlayerDraw(player playerRef, GameTime gameTime, int qIndex)
        {
            tmpDrawDevice = EngineGame.m_Graphics.GraphicsDevice;
            int pIndex = playerRef.m_PlayerIndex;
            tmpDrawDevice.Viewport = playerRef.m_Viewport;
            
            tmpDrawDevice.Clear(tmpClearBlack);

            tmpView = playerRef.qBuffer[qIndex].view;
            tmpProjection = playerRef.m_Projection;
            Matrix.Multiply(ref tmpView, ref tmpProjection, out tmpViewProj);

            // While paused, slot 0 is used for the light matrices and all drawing below; the view
            // matrix above was already taken from the slot passed in.
            if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_IsPaused)
            {
                qIndex = 0;             
            }

            EngineGame.m_EffectParams.vecEyePosition.SetValue(playerRef.m_Pos);
            EngineGame.m_EffectParams.vecViewDirection.SetValue(playerRef.m_Dir);

            EngineGame.m_EffectParams.matView.SetValue(tmpView);
            EngineGame.m_EffectParams.matProj.SetValue(tmpProjection);
            EngineGame.m_EffectParams.matViewProj.SetValue(tmpViewProj);
            EngineGame.m_EffectParams.fReflectiveness.SetValue(0.2f);

            tmpLightView = playerRef.qBuffer[qIndex].lightView * playerRef.qBuffer[qIndex].lightProjection;
            tmpTexProj = playerRef.qBuffer[qIndex].lightView * playerRef.qBuffer[qIndex].lightProjection * matTextureProj;

            tmpLightView2 = playerRef.qBuffer[qIndex].lightView2 * playerRef.qBuffer[qIndex].lightProjection2;
            tmpTexProj2 = playerRef.qBuffer[qIndex].lightView2 * playerRef.qBuffer[qIndex].lightProjection2 * matTextureProj;
 
            EngineGame.m_EffectParams.matLightViewProj.SetValue(tmpLightView);
            EngineGame.m_EffectParams.matTexProj.SetValue(tmpTexProj);

            // In draw-unlock mode the material effect's eye position follows the unlock camera,
            // while its matrices still come from the player.
            if (UnloackMachanic.IsDrawUnlockMode())
            {
                EngineGame.MaterialParams.vecEyePosition.SetValue(UnloackMachanic.unlockCamera.cameraPosition);
            }
            else
            {
                EngineGame.MaterialParams.vecEyePosition.SetValue(playerRef.m_Pos);
            }
            
            EngineGame.MaterialParams.vecViewDirection.SetValue(playerRef.m_Dir);

            EngineGame.MaterialParams.matView.SetValue(tmpView);
            EngineGame.MaterialParams.matProj.SetValue(tmpProjection);
            EngineGame.MaterialParams.matViewProj.SetValue(tmpViewProj);
            EngineGame.MaterialParams.fReflectiveness.SetValue(0.2f);
            EngineGame.MaterialParams.matLightViewProj.SetValue(tmpLightView);
            EngineGame.MaterialParams.matTexProj.SetValue(tmpTexProj);
            EngineGame.MaterialParams.matLightViewProj2.SetValue(tmpLightView2);
            EngineGame.MaterialParams.matTexProj2.SetValue(tmpTexProj2);


            // Order depends on the mode: outside the editor the level's normal pass comes before
            // the terrain and its decal pass after; in editor mode the terrain comes first and
            // both level passes follow.
            if (!currentLevel.IsEditorMode)
            {
                currentLevel.Draw(gameTime, playerRef, qIndex, RenderPass.Normal);
            }
            // Terrain

            EngineGame.Terrain.Draw(pIndex, qIndex);


            if (!currentLevel.IsEditorMode)
            {
                currentLevel.Draw(gameTime, playerRef, qIndex, RenderPass.Decal);
            }

                       
            if (currentLevel.IsEditorMode)
            {
                currentLevel.Draw(gameTime, playerRef, qIndex, RenderPass.Normal);
                currentLevel.Draw(gameTime, playerRef, qIndex, RenderPass.Decal);
            }
            
            // The sky is centred on the position stored in the queue slot rather than on the live
            // player position.
            skydome.Draw(gameTime, playerRef.qBuffer[qIndex].pos, 0);

            // Rendering doesn't work correct for editor mode after Draw2D called
            if (!currentLevel.IsEditorMode)
            {
                EngineGame.Stickers.Draw(playerRef, qIndex);
                
                // Physics world drawing 
                PhysicsWorldXBox.Draw(playerRef, qIndex);

            }



            // Restores depth testing and writing, turns off blending and alpha test and sets
            // counter-clockwise culling, so the next player's pass and the weapon pass start from
            // the same state.
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.AlphaTestEnable = false;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            EngineGame.m_Graphics.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

        }
        /// <summary>
        /// Draws the rotating map in the top right, then enemy markers, life icons, the four-digit
        /// score, the four-digit high score and a label, each as a scaled copy of the post quad in
        /// clip space. Static, and leaves T_DrawScore as the current technique.
        /// </summary>
        public static void DrawMap(Texture2D t,player playerRef)
        {
            // Same offset rule as in Draw: (x - 12288) / 12288 - 0.5 on X and Z, with Y zeroed.
            tmpPosition = playerRef.m_Pos;
            tmpPosition.X = playerRef.m_Pos.X - 12.0f * 1024.0f;
            tmpPosition.Z = playerRef.m_Pos.Z - 12.0f * 1024.0f;
            tmpPosition.Y = 0;
            tmpPosition.X *= 1.0f / (12.0f * 1024.0f);
            tmpPosition.Z *= 1.0f / (12.0f * 1024.0f);
            tmpPosition.X -= 0.5f;
            tmpPosition.Z -= 0.5f;

            EngineGame.m_EffectParams.vecMapOffset.SetValue(tmpPosition);

            tmpMapMat = tmpMapMatScale;
            // Rotates the map by the player's yaw negated plus a half turn, then places it at
            // tmpMapPos, (0.7, 0.525).
            tmpMapMat = Matrix.CreateRotationZ(-MathHelper.ToRadians(playerRef.m_Angles.X) - MathHelper.Pi) * tmpMapMat;
            tmpMapMat.Translation = tmpMapPos;

            tmpDrawDevice = EngineGame.GetDevice();

            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

            EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
            EngineGame.m_EffectParams.Texture0.SetValue(t);
            EngineGame.m_EffectParams.Texture1.SetValue(mapMarkerTex);
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawMap;
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

            // Mutants on map
            
            if (!currentLevel.IsEditorMode)
            {
                tmpMapMat = tmpMapMatScale;
                tmpMapMat = Matrix.CreateRotationZ(-MathHelper.ToRadians(playerRef.m_Angles.X) - MathHelper.Pi) * tmpMapMat;
                
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawMapMarker;
                EngineGame.m_Effect.Begin();
                // All markers share one Begin and End; CommitChanges after each matWorld change
                // sends the new value while the effect is already begun.
                for (int i = 0; i < BotGroup.MAXBOT_IN_GROUP; i++)
                {
                    tmpBot = LevelObject.mutantGroup.GetBot(i);
                    // Only active bots with health above 0 get a marker.
                    if (tmpBot.Active && tmpBot.Health > 0)
                    {
                        tmpPosition.X = tmpBot.vecToPlayer.X;
                        tmpPosition.Y = tmpBot.vecToPlayer.Z;
                        tmpPosition.Z = 0;

                        // Bots farther than 770 are pulled in along their direction until they sit
                        // at 770, given that the XZ vector and disSqr agree. For vecToPlayer
                        // (1000, 0) with disSqr 1,000,000, realDist is -230 and the position
                        // becomes (770, 0).
                        if (tmpBot.disSqr > 592900)   // 770 * 770
                        {
                            // Find actual distance
                            float realDist = 0 - (float)Math.Sqrt(tmpBot.disSqr) + 770;
                            
                            tmpVector.X = tmpPosition.X;
                            tmpVector.Y = tmpPosition.Y;
                            tmpVector.Z = 0;
                            tmpVector.Normalize();
                            tmpPosition.X = tmpPosition.X + tmpVector.X * realDist;
                            tmpPosition.Y = tmpPosition.Y + tmpVector.Y * realDist;
                        }

                        // Scaled by 0.05 with Y flipped, so (770, 0) becomes (38.5, 0); after the
                        // yaw rotation and the 0.0045 marker scale that is about 0.173 in clip
                        // units, added to the map centre.
                        tmpPosition.X *= 0.05f;
                        tmpPosition.Y *= -0.05f;

                        tmpMapMat = Matrix.Identity;
                        tmpMapMat.Translation = tmpPosition;
                        tmpMapMat *= Matrix.CreateRotationZ(-MathHelper.ToRadians(playerRef.m_Angles.X));
                        tmpMapMat *= tmpMapMarkerScale;
                        
                        tmpMapMat.Translation += tmpMapPos;

                        EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
                        EngineGame.m_Effect.CommitChanges();
                        for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
                        {
                            tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                            tmpPass.Begin();
                            tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                            tmpPass.End();
                        }
                    }
                }            
                EngineGame.m_Effect.End();
            }


            // Draw Health on Map
            tmpUVOffset.X = 1.0f;
            tmpUVOffset.Y = 1.0f;
            tmpUVOffset.Z = 0.0f;
            tmpUVOffset.W = 0.0f;



            // Life icons, one per numOfLives, step 0.05 to the right from x = -0.825 at y = 0.65;
            // three lives give -0.825, -0.775 and -0.725. Their UV offset is (1, 1, 0, 0).
            tmpMapMat = Matrix.CreateScale(0.030f, 0.106662f, 0.0f);

            EngineGame.m_EffectParams.iconAlphaBlend.SetValue(0.75f);
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawScore;
            for (float j = 0; j < playerRef.numOfLives; j++)
            {
                tmpMapMat.Translation = new Vector3(-0.825f + (j * 0.05f), 0.650f, 0.0f);
                EngineGame.m_Effect.Begin();
                EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                EngineGame.m_EffectParams.Texture0.SetValue(lifeTex);
                EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
                EngineGame.m_Effect.CommitChanges();
                for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
                {
                    tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                    tmpPass.Begin();
                    tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    tmpPass.End();
                }
                EngineGame.m_Effect.End();
            }


            tmpUVOffset.X = 0.05f;
            tmpUVOffset.Y = 0.25f;
            tmpUVOffset.Z = 0.0f;
            tmpUVOffset.W = 0.75f;

            // The score is split into four decimal digits: 1234 gives 1, 2, 3, 4 and 57 gives 0,
            // 0, 5, 7. A score of 10000 or more leaves the first entry above 9, as 12345 gives 12.
            int number = playerRef.score;

            scoreDigits[0] = number / 1000; number %= 1000;     // Thousands
            scoreDigits[1]  = number / 100; number %= 100;      // Hundreds
            scoreDigits[2] = number / 10; number %= 10;         // Tens
            scoreDigits[3] = number;                              // Base

            tmpMapMat = Matrix.CreateScale(0.030f, 0.0568864f, 0.0f);

            for (float j = 0; j < 4; j++)
            {
                // Digits step 0.04 to the right from x = -0.835 at y = 0.51.
                tmpMapMat.Translation = new Vector3(-0.835f + j * 0.04f, 0.51f, 0.0f);
                // Each digit moves the UV Z offset by 0.05 per unit, so digit 7 gives 0.35, while
                // X, Y and W stay 0.05, 0.25 and 0.75.
                tmpUVOffset.Z = scoreDigits[(int)j] * 0.05f;

                EngineGame.m_Effect.Begin();
                EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
                EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
                EngineGame.m_Effect.CommitChanges();
                for (int i = 0; i < EngineGame.m_Effect.CurrentTechnique.Passes.Count; i++)
                {
                    tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[i];
                    tmpPass.Begin();
                    tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    tmpPass.End();
                }
                EngineGame.m_Effect.End();
            }



            // High Score Mode Only ------
            tmpUVOffset.X = 0.05f;
            tmpUVOffset.Y = 0.25f;
            tmpUVOffset.Z = 0.0f;
            tmpUVOffset.W = 0.75f;

            // The displayed high score is the larger of the stored top entry and the controlling
            // player's current score.
            number = HighScoreMenu.GetScoreFromString(EngineGame.highScoreNum[0]);

            if (EngineGame.m_Players[(int)EngineGame.controllingPlayer].score > number)
            {
                number = EngineGame.m_Players[(int)EngineGame.controllingPlayer].score;
            }
            
            scoreDigits[0] = number / 1000;
            number %= 1000;     // Thousands
            scoreDigits[1] = number / 100;
            number %= 100;      // Hundreds
            scoreDigits[2] = number / 10;
            number %= 10;         // Tens
            scoreDigits[3] = number;                              // Base

            tmpMapMat = Matrix.CreateScale(0.030f, 0.0568864f, 0.0f);

            for (float j = 0; j < 4; j++)
            {
                // High-score digits sit at y = 0.8, starting from x = 0.07.
                tmpMapMat.Translation = new Vector3(0.070f + j * 0.04f, 0.8f, 0.0f);
                tmpUVOffset.Z = scoreDigits[(int)j] * 0.05f;

                EngineGame.m_Effect.Begin();
                EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
                EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
                EngineGame.m_Effect.CommitChanges();
                for (int i = 0; i < EngineGame.m_Effect.CurrentTechnique.Passes.Count; i++)
                {
                    tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[i];
                    tmpPass.Begin();
                    tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    tmpPass.End();
                }
                EngineGame.m_Effect.End();
            }

            // A last, wider quad at (-0.1, 0.81) shows another region of Weapons.textureUI chosen
            // by the UV offset (0.1855, 0.25, 0, 0.5).
            tmpMapMat = Matrix.CreateScale(0.15f, 0.071108f, 0.0f);

            tmpMapMat.Translation = new Vector3(-0.1f, 0.81f, 0.0f);

            tmpUVOffset.X = 0.1855f;
            tmpUVOffset.Y = 0.25f;
            tmpUVOffset.Z = 0.0f;
            tmpUVOffset.W = 0.50f;

            EngineGame.m_Effect.Begin();
            EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
            EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
            EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
            EngineGame.m_Effect.CommitChanges();
            for (int i = 0; i < EngineGame.m_Effect.CurrentTechnique.Passes.Count; i++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[i];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();

        }

        /// <summary>
        /// Draws a four-digit number with T_DrawScore at the same place and size as the score
        /// digits in DrawMap, splitting it through the shared scoreDigits buffer; 250 draws 0, 2,
        /// 5, 0.
        /// </summary>
        public static void DrawHealthDepoAmmount(int ammount)
        {
            tmpDrawDevice = EngineGame.GetDevice();

            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

            EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
            EngineGame.m_EffectParams.Texture1.SetValue(mapMarkerTex);


            tmpMapMat = Matrix.CreateScale(0.030f, 0.106662f, 0.0f);

            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawScore;

            tmpUVOffset.X = 0.05f;
            tmpUVOffset.Y = 0.25f;
            tmpUVOffset.Z = 0.0f;
            tmpUVOffset.W = 0.75f;

            int number = ammount;

            scoreDigits[0] = number / 1000; number %= 1000;     // Thousands
            scoreDigits[1] = number / 100; number %= 100;      // Hundreds
            scoreDigits[2] = number / 10; number %= 10;         // Tens
            scoreDigits[3] = number;                              // Base

            tmpMapMat = Matrix.CreateScale(0.030f, 0.0568864f, 0.0f);

            for (float j = 0; j < 4; j++)
            {
                tmpMapMat.Translation = new Vector3(-0.835f + j * 0.04f, 0.51f, 0.0f);
                tmpUVOffset.Z = scoreDigits[(int)j] * 0.05f;

                EngineGame.m_Effect.Begin();
                EngineGame.m_EffectParams.vecScoreUVOffset.SetValue(tmpUVOffset);
                EngineGame.m_EffectParams.Texture0.SetValue(Weapons.textureUI);
                EngineGame.m_EffectParams.matWorld.SetValue(tmpMapMat);
                EngineGame.m_Effect.CommitChanges();
                for (int i = 0; i < EngineGame.m_Effect.CurrentTechnique.Passes.Count; i++)
                {
                    tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[i];
                    tmpPass.Begin();
                    tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                    tmpPass.End();
                }
                EngineGame.m_Effect.End();
            }
        }

        /// <summary>
        /// Draws texture t on the post quad transformed by m. With icon true it blends by
        /// alphaBlend through T_Draw2DIcon; otherwise T_Draw2DAlphaTest is used and alphaBlend is
        /// ignored. Since the quad spans -1 to 1, a 0.1 scale in m gives a quad 0.2 wide in clip
        /// space.
        /// </summary>
        public static void Draw2D(Texture2D t, ref Matrix m,bool icon,float alphaBlend)
        {
            tmpDrawDevice = EngineGame.GetDevice();

            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = postVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(postVertexBuff, 0, VERT_POS_TEX.SizeInBytes);

            EngineGame.m_EffectParams.matWorld.SetValue(m);
            EngineGame.m_EffectParams.Texture0.SetValue(t);

            if(icon)
            {
                EngineGame.m_EffectParams.iconAlphaBlend.SetValue(alphaBlend);
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_Draw2DIcon;
            }
            else 
            {
                EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_Draw2DAlphaTest;
            }

            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();
        }
    

        /// <summary>
        /// Builds the reticle strip once: two horizontal bars (x ±1, y ±0.2) for arms 0 and 1 and
        /// two vertical bars (x ±0.2, y ±1) for arms 2 and 3, joined by repeated vertices into a
        /// single strip.
        /// </summary>
        private void SetupReticle()
        {


            GraphicsDevice device = EngineGame.m_Graphics.GraphicsDevice;
            reticleVertexDeclaration = new VertexDeclaration(device, VERT_POS_TEX_INDEX.VertexElements);

            // Each corner is doubled, so (-0.5, 0.1) becomes (-1, 0.2).
            Vector3 topLeftPosition = new Vector3(-0.5f, 0.1f, 0.0f) * 2;
            Vector3 topRightPosition = new Vector3(0.5f, 0.1f, 0.0f) * 2;
            Vector3 bottomLeftPosition = new Vector3(-0.5f, -0.1f, 0.0f) * 2;
            Vector3 bottomRightPosition = new Vector3(0.5f, -0.1f, 0.0f) * 2;

            Vector3 left1Position = new Vector3(-0.1f, 0.5f, 0.0f) * 2;
            Vector3 right1Position = new Vector3(0.1f, 0.5f, 0.0f) * 2;
            Vector3 left2Position = new Vector3(-0.1f, -0.5f, 0.0f) * 2;
            Vector3 right2Position = new Vector3(0.1f, -0.5f, 0.0f) * 2;

            Vector2 uvTopLeft = new Vector2(0.0f, 0.0f);
            Vector2 uvTopRight = new Vector2(1.0f, 0.0f);
            Vector2 uvBottomLeft = new Vector2(0.0f, 1.0f);
            Vector2 uvBottomRight = new Vector2(1.0f, 1.0f);

            // These writes change only the CPU array; postVertexBuff was filled in LoadContent
            // before this runs, so the uploaded full-screen quad stays as it was.
            postVertices[0] = new VERT_POS_TEX(topLeftPosition, 0, 0);
            postVertices[1] = new VERT_POS_TEX(topRightPosition, 1, 0);
            postVertices[2] = new VERT_POS_TEX(bottomLeftPosition, 0, 1);
            postVertices[3] = new VERT_POS_TEX(bottomRightPosition, 1, 1);

            // 22 vertices: four quads of four plus repeated vertices between them, which form
            // zero-area triangles joining the quads in one strip; DrawReticle draws 20 primitives,
            // 22 minus 2.
            reticleVertices = new VERT_POS_TEX_INDEX[22];
            // The second constructor argument, 0 to 3, selects which entry of reticlePosition
            // (reticleArmPosition) offsets this arm in the shader.
            reticleVertices[0] = new VERT_POS_TEX_INDEX(topLeftPosition, 0, uvTopLeft);
            reticleVertices[1] = new VERT_POS_TEX_INDEX(topRightPosition, 0, uvTopRight);
            reticleVertices[2] = new VERT_POS_TEX_INDEX(bottomLeftPosition, 0, uvBottomLeft);
            reticleVertices[3] = new VERT_POS_TEX_INDEX(bottomRightPosition, 0, uvBottomRight);
            reticleVertices[4] = new VERT_POS_TEX_INDEX(bottomRightPosition, 0, uvBottomRight);		// degenerate vertices 

            reticleVertices[5] = new VERT_POS_TEX_INDEX(topLeftPosition, 1, uvTopLeft);			//degenerate
            reticleVertices[6] = new VERT_POS_TEX_INDEX(topLeftPosition, 1, uvTopLeft);
            reticleVertices[7] = new VERT_POS_TEX_INDEX(topRightPosition, 1, uvTopRight);
            reticleVertices[8] = new VERT_POS_TEX_INDEX(bottomLeftPosition, 1, uvBottomLeft);
            reticleVertices[9] = new VERT_POS_TEX_INDEX(bottomRightPosition, 1, uvBottomRight);
            reticleVertices[10] = new VERT_POS_TEX_INDEX(bottomRightPosition, 1, uvBottomRight);		// degenerate triangle


            reticleVertices[11] = new VERT_POS_TEX_INDEX(left1Position, 2, uvTopLeft);			//degenerate
            reticleVertices[12] = new VERT_POS_TEX_INDEX(left1Position, 2, uvTopLeft);
            reticleVertices[13] = new VERT_POS_TEX_INDEX(right1Position, 2, uvTopRight);
            reticleVertices[14] = new VERT_POS_TEX_INDEX(left2Position, 2, uvBottomLeft);
            reticleVertices[15] = new VERT_POS_TEX_INDEX(right2Position, 2, uvBottomRight);
            reticleVertices[16] = new VERT_POS_TEX_INDEX(right2Position, 2, uvBottomRight);		// degenerate triangle

            reticleVertices[17] = new VERT_POS_TEX_INDEX(left1Position, 3, uvTopLeft);			//degenerate
            reticleVertices[18] = new VERT_POS_TEX_INDEX(left1Position, 3, uvTopLeft);
            reticleVertices[19] = new VERT_POS_TEX_INDEX(right1Position, 3, uvTopRight);
            reticleVertices[20] = new VERT_POS_TEX_INDEX(left2Position, 3, uvBottomLeft);
            reticleVertices[21] = new VERT_POS_TEX_INDEX(right2Position, 3, uvBottomRight);


            reticleVertexBuff = new VertexBuffer(device, reticleVertices.Length * VERT_POS_TEX_INDEX.SizeInBytes, BufferUsage.None);
            reticleVertexBuff.SetData(reticleVertices);
        }

        /// <summary>
        /// Scales the reticle by 0.015, with Y also scaled by aspect ratio, pushes each arm outward
        /// by movement and weapon inaccuracy, and draws all arms in one strip with the material
        /// effect.
        /// </summary>
        private void DrawReticle(float aspecRatio, player playerRef)
        {
            tmpDrawDevice = EngineGame.GetDevice();

            // Multiplying the Y scale by the viewport's width-to-height ratio evens out the two
            // axes; an aspect of 1.78 gives about 0.0267.
            reticleMat.M22 = aspecRatio * 0.015f;


            // Speed 4 gives walkExpan 1, which moves arm 0 a further -6.
            float walkExpan = playerRef.m_Speed * 0.25f;
            float accExpan = 1.0f;

            // accExpan is 1 minus the smaller of accuracy and reticle stance; accuracy 0.7 with
            // stance 0.4 gives 0.6.
            if(playerRef.fpsWeapon.wepAccuracy < playerRef.fpsWeapon.wepReticleStance)
            {
                accExpan -= playerRef.fpsWeapon.wepAccuracy;
            }
            else
            {
                accExpan -= playerRef.fpsWeapon.wepReticleStance;
            }


            // Each arm sits at its base offset pushed outward along its spread direction by
            // movement and inaccuracy. With speed 0, accuracy 0.2 and stance 0.5, accExpan = 0.8,
            // so arm 0 moves to -2 + (-6 × 0.8) = -6.8.
            reticleArmPosition[0] = reticleArmBase[0] + reticleArmSpread[0] * walkExpan + reticleArmSpread[0] * accExpan; 
            reticleArmPosition[1] = reticleArmBase[1] + reticleArmSpread[1] * walkExpan + reticleArmSpread[1] * accExpan; 
            reticleArmPosition[2] = reticleArmBase[2] + reticleArmSpread[2] * walkExpan + reticleArmSpread[2] * accExpan; 
            reticleArmPosition[3] = reticleArmBase[3] + reticleArmSpread[3] * walkExpan + reticleArmSpread[3] * accExpan; 


            // The reticle uses its own vertex declaration, buffer and the material effect, with
            // reticlePosition carrying the four arm offsets that each vertex picks by its index.
            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = reticleVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(reticleVertexBuff, 0, VERT_POS_TEX_INDEX.SizeInBytes);

            EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_DrawReticle;
            EngineGame.MaterialParams.matWorld.SetValue(reticleMat);
			EngineGame.MaterialParams.reticlePosition.SetValue(reticleArmPosition);
            EngineGame.MaterialEffect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.MaterialParams.T_DrawReticle.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.MaterialParams.T_DrawReticle.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 20);
                tmpPass.End();
            }
            EngineGame.MaterialEffect.End();
        }
        

        
        /// <summary>
        /// A second full-screen quad, in the index-carrying vertex format, for the gamer picture.
        /// </summary>
        private void SetupGamerTagDraw()
        {
            GraphicsDevice device = EngineGame.m_Graphics.GraphicsDevice;
            gamerTagVertexDeclaration = new VertexDeclaration(device, VERT_POS_TEX_INDEX.VertexElements);

            Vector3 topLeftPosition = new Vector3(-1.0f, 1.0f, 0.0f);
            Vector3 topRightPosition = new Vector3(1.0f, 1.0f, 0.0f);
            Vector3 bottomLeftPosition = new Vector3(-1.0f, -1.0f, 0.0f);
            Vector3 bottomRightPosition = new Vector3(1.0f, -1.0f, 0.0f);

            Vector2 uvTopLeft = new Vector2(0.0f, 0.0f);
            Vector2 uvTopRight = new Vector2(1.0f, 0.0f);
            Vector2 uvBottomLeft = new Vector2(0.0f, 1.0f);
            Vector2 uvBottomRight = new Vector2(1.0f, 1.0f);

            gamerTagVertices = new VERT_POS_TEX_INDEX[4];
            gamerTagVertices[0] = new VERT_POS_TEX_INDEX(topLeftPosition, 0, uvTopLeft);
            gamerTagVertices[1] = new VERT_POS_TEX_INDEX(topRightPosition, 0, uvTopRight);
            gamerTagVertices[2] = new VERT_POS_TEX_INDEX(bottomLeftPosition, 0, uvBottomLeft);
            gamerTagVertices[3] = new VERT_POS_TEX_INDEX(bottomRightPosition, 0, uvBottomRight);

            gamerTagVertexBuff = new VertexBuffer(device, gamerTagVertices.Length * VERT_POS_TEX_INDEX.SizeInBytes, BufferUsage.None);
            gamerTagVertexBuff.SetData(gamerTagVertices);
        }

        /// <summary>
        /// Sets the shared gamerTagMat from the given aspect ratio and the controlling player's
        /// viewport aspect: aspect 1 with a 1.78 viewport gives a Y scale of 0.178 against 0.1 in
        /// X, placed at (-0.75, 0.8).
        /// </summary>
        public static void SetGamerMatrice(float aspectRatio)
        {
            float splitScreenAspectRatio = EngineGame.m_Players[(int)EngineGame.controllingPlayer].m_AspectRatio;
            gamerTagMat = Matrix.CreateScale(0.100f, aspectRatio * 0.100f * splitScreenAspectRatio, 0.100f);

            gamerTagMat.Translation = new Vector3(-0.75f, 0.8f, 0.0f);

        }
        /// <summary>
        /// Draws EngineGame.gamerPicture on the gamer-tag quad using gamerTagMat as last set by
        /// SetGamerMatrice.
        /// </summary>
        private void DrawGamerTag()
        {
            tmpDrawDevice = EngineGame.GetDevice();
            
            
            tmpDrawDevice.RenderState.CullMode = CullMode.None;
            tmpDrawDevice.VertexDeclaration = gamerTagVertexDeclaration;
            tmpDrawDevice.Vertices[0].SetSource(gamerTagVertexBuff, 0, VERT_POS_TEX_INDEX.SizeInBytes);
            
            
            EngineGame.m_EffectParams.matWorld.SetValue(gamerTagMat);
            EngineGame.m_EffectParams.Texture0.SetValue(EngineGame.gamerPicture);
            EngineGame.m_Effect.CurrentTechnique = EngineGame.m_EffectParams.T_DrawGamerTag;
            EngineGame.m_Effect.Begin();
            for (int pass2 = 0; pass2 < EngineGame.m_Effect.CurrentTechnique.Passes.Count; pass2++)
            {
                tmpPass = EngineGame.m_Effect.CurrentTechnique.Passes[pass2];
                tmpPass.Begin();
                tmpDrawDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
                tmpPass.End();
            }
            EngineGame.m_Effect.End();
            
        }

        /// <summary>
        /// Written by ThreadUpdate when it starts; ThreadPhysics declares a local with the same
        /// name.
        /// </summary>
        private static int currentMillisecounds = 0;

        #endregion
        
        #region Beep Boop

        /// <summary>
        /// Static scratch values shared by all draw helpers and every instance; a value set in one
        /// method holds only until the next helper overwrites it.
        /// </summary>
        static Matrix tmpView = Matrix.Identity;
        static Matrix tmpProjection = Matrix.Identity;
        static Matrix tmpViewProj = Matrix.Identity;


        /// <summary>
        /// True when the next paused PostBloom call may capture into finalTexPause.
        /// </summary>
        private static bool newPauseGrab = true;
        private static Matrix tmpMatFullScreenQuad = Matrix.CreateScale(1, 1, 1);
        private static Color tmpClearColor = Color.CornflowerBlue;

        static EffectPass tmpPass;

        /// <summary>
        /// Unit-scale world matrix for full-screen quads, so the post quad covers the whole
        /// viewport.
        /// </summary>
        private static Matrix matHDR = Matrix.CreateScale(1,1,1);

        private static GraphicsDevice tmpDevice;

        private static GraphicsDevice tmpDrawDevice = null;
        /// <summary>
        /// Reused by PlayerDrawShadow to set a shadow-sized viewport at the origin.
        /// </summary>
        private static Viewport tmpViewPort = new Viewport();


        float angle;

        private static Matrix tmpLightView = Matrix.Identity;
        private static Matrix tmpTexProj = Matrix.Identity;
        private static Matrix tmpLightView2 = Matrix.Identity;
        private static Matrix tmpTexProj2 = Matrix.Identity;

        private static Color tmpClearWhite = Color.White;

        static string tmpMessage = "";
        static Vector2 tmpMsgPos = Vector2.Zero;
        static Rectangle tmpRec = Rectangle.Empty;


        private static Color tmpClearBlack = Color.Black;

        static Bot tmpBot = null;
        static Matrix tmpMapMat = Matrix.Identity;
        static Color tmpWhiteSmoke = Color.WhiteSmoke;

        static Vector4 tmpUVOffset = Vector4.Zero;

        /// <summary>
        /// Map centre in clip space and the map scale; 0.35554 / 0.2 ≈ 1.78, the same Y-to-X ratio
        /// as the marker scale, 0.007999649 / 0.0045.
        /// </summary>
        private static Vector3 tmpMapPos = new Vector3(0.7f, 0.525f, 0.0f);
        private static Matrix tmpMapMatScale = Matrix.CreateScale(0.200f, 0.35554f, 0.0f);
        private static Matrix tmpMapMarkerScale = Matrix.CreateScale(0.0045f, 0.007999649f, 0.0f);
        
        private static Vector3 tmpPosition = Vector3.Zero;
        private static Vector3 tmpVector = Vector3.Zero;

        /// <summary>
        /// Base reticle scale; DrawReticle overwrites M22 each call with aspect ratio times 0.015.
        /// </summary>
        private static Matrix reticleMat = Matrix.CreateScale(0.015f, 0.015f, 0.015f);
		/// <summary>
		/// Resting offset of each arm, 2 units along -x, +x, -y and +y, in the reticle's own space
		/// before reticleMat scaling.
		/// </summary>
		static Vector2[] reticleArmBase = new Vector2[] 
		{
			new Vector2( -2.0f,  0.0f),
			new Vector2(  2.0f,  0.0f),
			new Vector2(  0.0f, -2.0f),
			new Vector2(  0.0f,  2.0f)
		};

		/// <summary>
		/// Outward direction and rate of each arm: 6 units per unit of expansion along the same
		/// axis as its base offset.
		/// </summary>
		static Vector2[] reticleArmSpread = new Vector2[]
		{
			new Vector2( -6.0f,  0.0f),
			new Vector2(  6.0f,  0.0f),
			new Vector2(  0.0f, -6.0f),
			new Vector2(  0.0f,  6.0f)
		};

        /// <summary>
        /// Recomputed on every DrawReticle call and sent to the shader as reticlePosition.
        /// </summary>
        static Vector2[] reticleArmPosition = new Vector2[4];

        /// <summary>
        /// A uniform 0.1 scale at the origin until SetGamerMatrice overwrites it.
        /// </summary>
        static Matrix gamerTagMat = Matrix.CreateScale(0.100f, 0.100f, 0.100f);


        #endregion
        
    }

}
