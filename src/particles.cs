using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Engine.Obj;

namespace Engine
{
    /// <summary>
    /// The particle system of the weapon effects: muzzle flashes, tracers and bullet hits. The
    /// static Spawn calls (from any thread) put particles into one shared pool; the instance
    /// (EngineGame.m_Particles) moves and ages them on the update thread, builds each player's
    /// camera-facing quads into the data-queue slot being written, and draws the slot being
    /// rendered in the decal pass.
    /// </summary>
    public class particles
    {
        #region Fields

        const int MaxParticles = 1024;
        const int MaxPlayers = 16;
        const int VertsPerParticle = 6;

        struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float age;
            public float life;
            public float size;
            public float gravity;
            public Color color;
        }

        /// <summary>
        /// One kind of effect. Times are in the units Update is given (the game passes
        /// milliseconds * 0.0025, so one unit is 400 ms), speeds in world units per such unit.
        /// </summary>
        struct Emitter
        {
            public int count;
            public float speed, spread, life, size, gravity;
            public Color color;

            public Emitter(int count, float speed, float spread, float life, float size, float gravity, Color color)
            {
                this.count = count;
                this.speed = speed;
                this.spread = spread;
                this.life = life;
                this.size = size;
                this.gravity = gravity;
                this.color = color;
            }
        }

        static readonly Emitter MuzzleFlash = new Emitter(3, 40, 0.3f, 0.12f, 6, 0, new Color(255, 220, 120));
        static readonly Emitter MuzzleFlashShotty = new Emitter(6, 60, 0.5f, 0.15f, 9, 0, new Color(255, 200, 100));
        static readonly Emitter Tracer = new Emitter(1, 6000, 0, 0.25f, 2, 0, new Color(255, 240, 160));
        static readonly Emitter Smoke = new Emitter(2, 30, 0.5f, 1.5f, 8, -20, new Color(90, 90, 90));
        static readonly Emitter HitMutant = new Emitter(8, 200, 0.8f, 0.5f, 4, 400, new Color(150, 10, 10));
        static readonly Emitter HitDirt = new Emitter(8, 150, 0.6f, 0.8f, 5, 300, new Color(110, 90, 60));
        static readonly Emitter HitMetal = new Emitter(10, 400, 0.9f, 0.3f, 1.5f, 600, new Color(255, 230, 150));
        static readonly Emitter HitRock = new Emitter(8, 200, 0.7f, 0.6f, 3, 500, new Color(140, 140, 130));
        static readonly Emitter HitWood = new Emitter(6, 180, 0.7f, 0.6f, 3, 500, new Color(120, 80, 40));

        /// <summary>
        /// The live particles, shared by the spawning threads and the update thread.
        /// </summary>
        static readonly Particle[] m_Pool = new Particle[MaxParticles];
        static int m_NumParticles = 0;
        static readonly object m_Lock = new object();
        static readonly Random m_Random = new Random();

        /// <summary>
        /// What Update left alive, per data-queue slot, for UpdatePlayer to build quads from.
        /// </summary>
        readonly Particle[][] m_Snapshot = { new Particle[MaxParticles], new Particle[MaxParticles] };
        readonly int[] m_NumSnapshot = new int[2];

        /// <summary>
        /// Quads per player and data-queue slot, so the draw reads one slot while the update
        /// thread fills the other.
        /// </summary>
        readonly VertexPositionColor[][][] m_Quads = new VertexPositionColor[MaxPlayers][][];
        readonly int[,] m_NumQuadVerts = new int[MaxPlayers, 2];

        /// <summary>
        /// Vertex-colour effect shared with the stickers and the terrain; made on first draw,
        /// once the device exists.
        /// </summary>
        static BasicEffect m_ColorEffect;
        static VertexDeclaration m_ColorDeclaration;

        #endregion

        #region Spawning

        /// <summary>
        /// Flash at a rifle or pistol muzzle; smoke adds a puff.
        /// </summary>
        public static void SpawnMuzzleFlash(ref Vector3 position, ref Vector3 direction, bool smoke)
        {
            Emit(MuzzleFlash, ref position, ref direction);
            if (smoke)
                Emit(Smoke, ref position, ref direction);
        }

        /// <summary>
        /// The wider shotgun flash; smoke adds a puff.
        /// </summary>
        public static void SpawnMuzzleFlashShotty(ref Vector3 position, ref Vector3 direction, bool smoke)
        {
            Emit(MuzzleFlashShotty, ref position, ref direction);
            if (smoke)
                Emit(Smoke, ref position, ref direction);
        }

        /// <summary>
        /// A bright streak flying along the shot; smoke adds a puff at the muzzle.
        /// </summary>
        public static void SpawnTracerBullet(ref Vector3 position, ref Vector3 direction, bool smoke)
        {
            Emit(Tracer, ref position, ref direction);
            if (smoke)
                Emit(Smoke, ref position, ref direction);
        }

        /// <summary>
        /// Blood spraying along direction.
        /// </summary>
        public static void SpawnBulletHitMutant(ref Vector3 position, ref Vector3 direction)
        {
            Emit(HitMutant, ref position, ref direction);
        }

        /// <summary>
        /// Dust thrown up from the ground.
        /// </summary>
        public static void SpawnBulletHitDirt(Vector3 position)
        {
            Vector3 up = Vector3.UnitY;
            Emit(HitDirt, ref position, ref up);
        }

        /// <summary>
        /// Sparks off the surface along its normal.
        /// </summary>
        public static void SpawnBulletHitMetal(ref Vector3 position, ref Vector3 normal)
        {
            Emit(HitMetal, ref position, ref normal);
        }

        /// <summary>
        /// Stone chips off the surface along its normal.
        /// </summary>
        public static void SpawnBulletHitRock(ref Vector3 position, ref Vector3 normal)
        {
            Emit(HitRock, ref position, ref normal);
        }

        /// <summary>
        /// Splinters off the surface along its normal.
        /// </summary>
        public static void SpawnBulletHitWood(ref Vector3 position, ref Vector3 normal)
        {
            Emit(HitWood, ref position, ref normal);
        }

        /// <summary>
        /// Adds the emitter's particles around direction. When the pool is full the rest of the
        /// effect is dropped.
        /// </summary>
        static void Emit(Emitter emitter, ref Vector3 position, ref Vector3 direction)
        {
            Vector3 baseDir = direction;
            if (baseDir.LengthSquared() > 0.0f)
                baseDir.Normalize();

            lock (m_Lock)
            {
                for (int i = 0; i < emitter.count && m_NumParticles < MaxParticles; i++)
                {
                    Vector3 jitter = new Vector3((float)m_Random.NextDouble() - 0.5f,
                                                 (float)m_Random.NextDouble() - 0.5f,
                                                 (float)m_Random.NextDouble() - 0.5f);
                    Vector3 dir = baseDir + jitter * (2.0f * emitter.spread);
                    if (dir.LengthSquared() > 0.0f)
                        dir.Normalize();

                    Particle p;
                    p.position = position;
                    p.velocity = dir * (emitter.speed * (0.5f + 0.5f * (float)m_Random.NextDouble()));
                    p.age = 0.0f;
                    p.life = emitter.life * (0.75f + 0.5f * (float)m_Random.NextDouble());
                    p.size = emitter.size;
                    p.gravity = emitter.gravity;
                    p.color = emitter.color;
                    m_Pool[m_NumParticles++] = p;
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Moves and ages every particle, drops the expired ones and keeps a copy of the rest for
        /// the data-queue slot qIndex.
        /// </summary>
        public void Update(float deltaTime, int qIndex)
        {
            lock (m_Lock)
            {
                int alive = 0;
                for (int i = 0; i < m_NumParticles; i++)
                {
                    Particle p = m_Pool[i];
                    p.age += deltaTime;
                    if (p.age >= p.life)
                        continue;

                    p.velocity.Y -= p.gravity * deltaTime;
                    p.position += p.velocity * deltaTime;
                    m_Pool[alive++] = p;
                }
                m_NumParticles = alive;

                Array.Copy(m_Pool, m_Snapshot[qIndex], alive);
                m_NumSnapshot[qIndex] = alive;
            }
        }

        /// <summary>
        /// Builds the quads that face this player's camera, fading each particle over its life.
        /// </summary>
        public void UpdatePlayer(player playerRef, int qIndex)
        {
            int pIndex = playerRef.m_PlayerIndex;
            if (m_Quads[pIndex] == null)
            {
                m_Quads[pIndex] = new VertexPositionColor[][]
                {
                    new VertexPositionColor[MaxParticles * VertsPerParticle],
                    new VertexPositionColor[MaxParticles * VertsPerParticle]
                };
            }

            // The view matrix's columns hold the camera's right and up axes in world space.
            Matrix view = playerRef.qBuffer[qIndex].view;
            Vector3 right = new Vector3(view.M11, view.M21, view.M31);
            Vector3 up = new Vector3(view.M12, view.M22, view.M32);

            VertexPositionColor[] verts = m_Quads[pIndex][qIndex];
            Particle[] snapshot = m_Snapshot[qIndex];
            int numVerts = 0;
            for (int i = 0; i < m_NumSnapshot[qIndex]; i++)
            {
                Color color = snapshot[i].color;
                color.A = (byte)(255 * (1.0f - snapshot[i].age / snapshot[i].life));
                numVerts = AddQuad(verts, numVerts, snapshot[i].position, right * snapshot[i].size, up * snapshot[i].size, color);
            }
            m_NumQuadVerts[pIndex, qIndex] = numVerts;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws this player's particles of slot qIndex; only the decal pass draws them.
        /// </summary>
        public void Draw(int pass, player playerRef, int qIndex)
        {
            int pIndex = playerRef.m_PlayerIndex;
            if (pass != (int)Pass.Decal || m_Quads[pIndex] == null)
                return;

            int numVerts = m_NumQuadVerts[pIndex, qIndex];
            if (numVerts > 0)
                DrawColored(m_Quads[pIndex][qIndex], 0, numVerts / 3, playerRef, qIndex, true);
        }

        /// <summary>
        /// Writes the two triangles of a quad centred on center with half-axes right and up, and
        /// returns the next free vertex.
        /// </summary>
        internal static int AddQuad(VertexPositionColor[] verts, int index, Vector3 center, Vector3 right, Vector3 up, Color color)
        {
            Vector3 a = center - right - up;
            Vector3 b = center + right - up;
            Vector3 c = center + right + up;
            Vector3 d = center - right + up;

            verts[index].Position = a;
            verts[index + 1].Position = b;
            verts[index + 2].Position = c;
            verts[index + 3].Position = a;
            verts[index + 4].Position = c;
            verts[index + 5].Position = d;
            for (int i = index; i < index + 6; i++)
                verts[i].Color = color;
            return index + 6;
        }

        /// <summary>
        /// Draws a triangle list of coloured vertices from the player's camera of slot qIndex.
        /// Blended geometry is drawn over the scene without writing depth.
        /// </summary>
        internal static void DrawColored(VertexPositionColor[] verts, int first, int numTriangles, player playerRef, int qIndex, bool blend)
        {
            GraphicsDevice device = EngineGame.GetDevice();
            if (m_ColorEffect == null)
            {
                m_ColorEffect = new BasicEffect(device, null);
                m_ColorEffect.VertexColorEnabled = true;
                m_ColorDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
            }

            m_ColorEffect.World = Matrix.Identity;
            m_ColorEffect.View = playerRef.qBuffer[qIndex].view;
            m_ColorEffect.Projection = playerRef.m_Projection;

            device.VertexDeclaration = m_ColorDeclaration;
            device.RenderState.CullMode = CullMode.None;
            device.RenderState.AlphaBlendEnable = blend;
            device.RenderState.DepthBufferWriteEnable = !blend;

            m_ColorEffect.Begin();
            foreach (EffectPass pass in m_ColorEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                device.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, verts, first, numTriangles);
                pass.End();
            }
            m_ColorEffect.End();

            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }

        #endregion
    }
}
