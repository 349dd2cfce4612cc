using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// The level's ground (EngineGame.Terrain). LoadTerrain reads the level's height map into
    /// heightmap, which the physics, bots and shots query, and builds a coarse mesh in square
    /// patches; Update culls the patches against each player's view and Draw draws the visible
    /// ones. It also keeps the list of terrain levels.
    /// </summary>
    public class Terrain
    {
        #region Fields

        /// <summary>
        /// Height of a full-red texel; height = red / 255 * HeightScale - SeaDepth, so a blank
        /// map gives flat ground at 0.
        /// </summary>
        const int HeightScale = 2048;
        const int SeaDepth = 0;

        /// <summary>
        /// Height-map samples between two mesh vertices (512 world units), cells per patch side
        /// and patches per terrain side.
        /// </summary>
        const int GridStep = 16;
        const int PatchCells = 8;
        const int PatchesPerSide = heightmap.HM_SIZE_X / GridStep / PatchCells;
        const int NumPatches = PatchesPerSide * PatchesPerSide;
        const int VertsPerPatch = PatchCells * PatchCells * 6;
        const int MaxPlayers = 16;

        volatile bool m_TerrainLoaded = false;
        volatile bool m_IsLoading = false;

        string[] m_LevelNames;

        /// <summary>
        /// The mesh as a triangle list, patch after patch, and each patch's bounds.
        /// </summary>
        VertexPositionColor[] m_Verts;
        BoundingSphere[] m_PatchSpheres;

        /// <summary>
        /// Per player and data-queue slot, which patches are in view.
        /// </summary>
        readonly bool[,,] m_Visible = new bool[MaxPlayers, 2, NumPatches];

        #endregion

        #region Properties

        /// <summary>
        /// True once a level's terrain is loaded; cleared when gameplay ends.
        /// </summary>
        public bool TerrainLoaded
        {
            get { return m_TerrainLoaded; }
            set { m_TerrainLoaded = value; }
        }

        /// <summary>
        /// True while LoadTerrain runs.
        /// </summary>
        public bool IsLoading
        {
            get { return m_IsLoading; }
            set { m_IsLoading = value; }
        }

        #endregion

        #region Loading

        /// <summary>
        /// The terrain levels, one per level file, read from the list terrain\levels (a string
        /// array) on first use.
        /// </summary>
        public void GetTerrianLevels(out TerainLevelPacket[] levels)
        {
            if (m_LevelNames == null)
                m_LevelNames = EngineGame.m_Content.Load<string[]>(@"terrain\levels");

            levels = new TerainLevelPacket[m_LevelNames.Length];
            for (int i = 0; i < m_LevelNames.Length; i++)
            {
                TerainLevelPacket packet = new TerainLevelPacket();
                packet.name = m_LevelNames[i];
                levels[i] = packet;
            }
        }

        /// <summary>
        /// Loads the level's height map into heightmap and builds the mesh, then sets
        /// TerrainLoaded. Runs to the end on the calling thread.
        /// </summary>
        public void LoadTerrain(string levelName)
        {
            m_IsLoading = true;

            // Asset terrain\<level>_height: a Texture2D of any size, read with GetData<Color>;
            // texel (x, z) is column x, row z, and its red channel is the height.
            Texture2D heights = EngineGame.m_Content.Load<Texture2D>(@"terrain\" + levelName + "_height");
            int width = heights.Width;
            int height = heights.Height;
            Color[] texels = new Color[width * height];
            heights.GetData(texels);

            // heightmap wants 1024 x 1024 samples, so other sizes are stretched to fit.
            float[] hdata = new float[heightmap.HM_SIZE_X * heightmap.HM_SIZE_Z];
            for (int z = 0; z < heightmap.HM_SIZE_Z; z++)
            {
                int row = z * height / heightmap.HM_SIZE_Z * width;
                for (int x = 0; x < heightmap.HM_SIZE_X; x++)
                {
                    hdata[x + z * heightmap.HM_SIZE_X] = texels[row + x * width / heightmap.HM_SIZE_X].R / 255.0f;
                }
            }

            heightmap.Initialize();
            heightmap.Set(hdata, HeightScale, SeaDepth);
            BuildMesh();

            m_IsLoading = false;
            m_TerrainLoaded = true;
        }

        /// <summary>
        /// Samples the height map every GridStep samples into shaded triangles, grouped by patch,
        /// with a bounding sphere per patch for culling.
        /// </summary>
        void BuildMesh()
        {
            const float cellSize = GridStep * heightmap.HM_SCALE;
            Vector3[,] corners = new Vector3[PatchCells + 1, PatchCells + 1];
            Color[,] shades = new Color[PatchCells + 1, PatchCells + 1];

            m_Verts = new VertexPositionColor[NumPatches * VertsPerPatch];
            m_PatchSpheres = new BoundingSphere[NumPatches];

            int v = 0;
            for (int pz = 0; pz < PatchesPerSide; pz++)
            {
                for (int px = 0; px < PatchesPerSide; px++)
                {
                    float minY = float.MaxValue, maxY = float.MinValue;
                    for (int cz = 0; cz <= PatchCells; cz++)
                    {
                        for (int cx = 0; cx <= PatchCells; cx++)
                        {
                            Vector3 p = new Vector3((px * PatchCells + cx) * cellSize, 0, (pz * PatchCells + cz) * cellSize);
                            Vector3 normal;
                            p.Y = heightmap.GetHeight(ref p, out normal);
                            corners[cx, cz] = p;
                            minY = Math.Min(minY, p.Y);
                            maxY = Math.Max(maxY, p.Y);

                            // Sand lit from above: slopes turn darker.
                            float light = 0.3f + 0.7f * Math.Abs(normal.Y);
                            shades[cx, cz] = new Color(0.8f * light, 0.7f * light, 0.5f * light);
                        }
                    }

                    for (int cz = 0; cz < PatchCells; cz++)
                    {
                        for (int cx = 0; cx < PatchCells; cx++)
                        {
                            v = AddVertex(v, corners, shades, cx, cz);
                            v = AddVertex(v, corners, shades, cx + 1, cz);
                            v = AddVertex(v, corners, shades, cx + 1, cz + 1);
                            v = AddVertex(v, corners, shades, cx, cz);
                            v = AddVertex(v, corners, shades, cx + 1, cz + 1);
                            v = AddVertex(v, corners, shades, cx, cz + 1);
                        }
                    }

                    Vector3 min = new Vector3(corners[0, 0].X, minY, corners[0, 0].Z);
                    Vector3 max = new Vector3(corners[PatchCells, PatchCells].X, maxY, corners[PatchCells, PatchCells].Z);
                    m_PatchSpheres[px + pz * PatchesPerSide] = new BoundingSphere((min + max) * 0.5f, (max - min).Length() * 0.5f);
                }
            }
        }

        int AddVertex(int index, Vector3[,] corners, Color[,] shades, int cx, int cz)
        {
            m_Verts[index].Position = corners[cx, cz];
            m_Verts[index].Color = shades[cx, cz];
            return index + 1;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Marks the patches inside the player's view frustum of slot qIndex.
        /// </summary>
        public void Update(float deltaTime, player playerRef, int qIndex)
        {
            if (!m_TerrainLoaded)
                return;

            int pIndex = playerRef.m_PlayerIndex;
            for (int i = 0; i < NumPatches; i++)
            {
                bool inView;
                playerRef.qBuffer[qIndex].frustum.Intersects(ref m_PatchSpheres[i], out inView);
                m_Visible[pIndex, qIndex, i] = inView;
            }
        }

        /// <summary>
        /// Draws the patches the player saw in slot qIndex.
        /// </summary>
        public void Draw(int playerIndex, int qIndex)
        {
            if (!m_TerrainLoaded)
                return;

            player playerRef = EngineGame.m_Players[playerIndex];
            for (int i = 0; i < NumPatches; i++)
            {
                if (m_Visible[playerIndex, qIndex, i])
                    particles.DrawColored(m_Verts, i * VertsPerPatch, VertsPerPatch / 3, playerRef, qIndex, false);
            }
        }

        #endregion
    }
}
