using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// Bullet-hole decals (EngineGame.Stickers). Spawn queues a hit from any thread; Update takes
    /// the queue in, ages the decals and builds their quads into the data-queue slot being
    /// written; Draw draws the slot being rendered.
    /// </summary>
    public class StickersClass
    {
        #region Fields

        /// <summary>
        /// A decal to place: the hit point, the surface normal and the half-size.
        /// </summary>
        public struct StickerQueue_Struct
        {
            public Vector3 position;
            public Vector3 normal;
            public float scale;
        }

        struct Sticker
        {
            public StickerQueue_Struct placement;
            public float timeLeft;
        }

        /// <summary>
        /// The oldest decal is replaced once all slots are in use.
        /// </summary>
        const int MaxStickers = 128;
        const float LifeMs = 20000.0f;
        const float FadeMs = 2000.0f;

        /// <summary>
        /// Lifts the decal off the surface so it does not flicker against it.
        /// </summary>
        const float SurfaceOffset = 0.5f;

        readonly Queue<StickerQueue_Struct> m_Queue = new Queue<StickerQueue_Struct>();
        readonly Sticker[] m_Stickers = new Sticker[MaxStickers];
        int m_Next = 0;

        readonly VertexPositionColor[][] m_Quads = { new VertexPositionColor[MaxStickers * 6], new VertexPositionColor[MaxStickers * 6] };
        readonly int[] m_NumVerts = new int[2];

        #endregion

        #region Methods

        /// <summary>
        /// Queues a bullet-hole decal; it appears on the next Update.
        /// </summary>
        public void Spawn(ref StickerQueue_Struct sticker)
        {
            lock (m_Queue)
            {
                // A burst beyond the ring's size would only replace itself.
                if (m_Queue.Count < MaxStickers)
                    m_Queue.Enqueue(sticker);
            }
        }

        /// <summary>
        /// Places the queued decals, ages all of them by deltaTime milliseconds and builds the
        /// quads of slot qIndex, fading each decal out over its last two seconds.
        /// </summary>
        public void Update(float deltaTime, int qIndex)
        {
            lock (m_Queue)
            {
                while (m_Queue.Count > 0)
                {
                    m_Stickers[m_Next].placement = m_Queue.Dequeue();
                    m_Stickers[m_Next].timeLeft = LifeMs;
                    m_Next = (m_Next + 1) % MaxStickers;
                }
            }

            VertexPositionColor[] verts = m_Quads[qIndex];
            int numVerts = 0;
            for (int i = 0; i < MaxStickers; i++)
            {
                if (m_Stickers[i].timeLeft <= 0.0f)
                    continue;
                m_Stickers[i].timeLeft -= deltaTime;

                StickerQueue_Struct s = m_Stickers[i].placement;
                Vector3 normal = s.normal;
                if (normal.LengthSquared() > 0.0f)
                    normal.Normalize();
                else
                    normal = Vector3.UnitY;

                // Any axis not along the normal gives the quad's right and up.
                Vector3 helper = Math.Abs(normal.Y) < 0.9f ? Vector3.UnitY : Vector3.UnitX;
                Vector3 right = Vector3.Cross(helper, normal);
                right.Normalize();
                Vector3 up = Vector3.Cross(normal, right);

                Color color = new Color(25, 25, 25);
                color.A = (byte)(255 * MathHelper.Clamp(m_Stickers[i].timeLeft / FadeMs, 0.0f, 1.0f));
                numVerts = particles.AddQuad(verts, numVerts, s.position + normal * SurfaceOffset, right * s.scale, up * s.scale, color);
            }
            m_NumVerts[qIndex] = numVerts;
        }

        /// <summary>
        /// Draws the decals of slot qIndex from the player's camera.
        /// </summary>
        public void Draw(player playerRef, int qIndex)
        {
            if (m_NumVerts[qIndex] > 0)
                particles.DrawColored(m_Quads[qIndex], 0, m_NumVerts[qIndex] / 3, playerRef, qIndex, true);
        }

        #endregion
    }
}
