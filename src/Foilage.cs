/*
 * Batches bush and grass patch instances into a 24 by 24 grid of tiles, each with its own
 * world-space index and vertex buffer, then culls and draws those tiles per view. AddModel queues
 * instances in parallel lists, and Optimize bins them by X and Z position, merges each tile's
 * meshes whose names contain "foilage", and fills both the GPU buffers and a FoilageData copy
 * returned by GetFoilageGrid. Loadfoilage instead rebuilds the tiles from a FoilageData array
 * loaded as content. Update sets a per-view render flag from distance and frustum tests, which
 * Draw then reads, so Update must run before Draw for the same view slot.
 */
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
    /// <summary>
    /// CPU-side copy of one tile's merged geometry, with vertices already in world space, plus the
    /// bounding sphere's centre and radius; it is the type Loadfoilage reads back as content.
    /// </summary>
    public class FoilageData
    {
        public int numIndice;
        public int numVertice;
        public Int16[] indices;
        public VertexFormatFoilage[] vertices;
        public float radius;
        public Vector3 center;
        public Vector3 position;
    }

    /// <summary>
    /// GPU-side state of one tile: its buffers, counts, culling sphere and one visibility flag per
    /// view slot.
    /// </summary>
    public class FoilageGrid
    {
        /// <summary>
        /// Indexed by qIndex in Update and Draw, so only view slots 0 and 1 exist.
        /// </summary>
        public bool[] render = new bool[2];
        public int numIndice;
        public int numVertice;
        public Vector3 position;
        public IndexBuffer indiceBuffer;
        public VertexBuffer verticeBuff;
        public BoundingSphere boundingSphere;
    }

    public class Foilage
    {
        /// <summary>
        /// One entry per tile, 24 × 24 = 576, stored with X as the outer index and Z as the inner
        /// one, so tile (i, j) sits at i*zDim + j.
        /// </summary>
        private FoilageGrid[] foilageGrid = new FoilageGrid[xDim*zDim];

        private const bool UseGrid = true;
        private const int NumModels = 2;

        /// <summary>
        /// Parallel to modelTypes and models: entry i names the content model loaded into
        /// models[i].
        /// </summary>
        public static string[] modelNames = new string[]
        {
            "bush",
            "grasspatch",
        };
        private static WorldObject.ObjectType[] modelTypes = new WorldObject.ObjectType[]
        {
            WorldObject.ObjectType.Bush,
            WorldObject.ObjectType.GrassPatch,
        };
        private bool haveFoilage = false;
        /// <summary>
        /// Static, so every Foilage instance shares these loaded models; since the elements are
        /// structs, models[i].model assigns into the array element in place.
        /// </summary>
        private static ModelInstance[] models = new ModelInstance[NumModels];

        static int xDim = 24;
        static int zDim = 24;
        private bool intialized = false;
        private static bool bushInit = false;
        private static bool grassPatchInit = false;
        Texture2D texDiff;
        Texture2D texNorm;
        int numPrimitives;
        int numVertices;
        Int16[] indices;
        VertexFormatFoilage[] vertices;
        IndexBuffer indiceBuffer;
        VertexBuffer verticeBuff;
        VertexDeclaration vertexDeclaration;



        /// <summary>
        /// These lists are filled together by AddModel, so index k in each one refers to the same
        /// queued instance.
        /// </summary>
        List<Model> tmpModelList = new List<Model>();
        List<Matrix> tmpTransformList = new List<Matrix>();
        List<ModelInstance> tmpModelTypeList = new List<ModelInstance>();
        List<WorldObject.ObjectType> tmpObjectTypeList = new List<WorldObject.ObjectType>();
        private static Matrix tmpWorld = Matrix.Identity;

        FoilageData[] tmpFoilage;
        /// <summary>
        /// Returns null until Optimize has run with at least one queued instance.
        /// </summary>
        public FoilageData[] GetFoilageGrid()
        {
            return tmpFoilage;
        }

        /// <summary>
        /// Foilage
        /// </summary>
        /// <param name="e">The Foilager Object</param>

        public void AddModel(WorldObject e)
        {
            

            // The flag makes the texture and declaration load happen once per instance; the shared
            // models load again from the content cache.
            if (!intialized)
            {
                intialized = true;
                vertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VertexFormatFoilage.VertexElements);
                texDiff = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\plants");
                texNorm = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\plants_norm");
                for (int i = 0; i < NumModels; i++)
                {
                    models[i].model = EngineGame.m_LevelAsset.Load<Model>(@"models\props\" + modelNames[i]);
                    models[i].transforms = new Matrix[models[i].model.Bones.Count];
                    models[i].model.CopyAbsoluteBoneTransformsTo(models[i].transforms);

                    // Set up tags for mesh parts.
                    foreach (ModelMesh mesh in models[i].model.Meshes)
                    {
                        mesh.Tag = new MeshTag();

                        foreach (ModelMeshPart part in mesh.MeshParts)
                        {
                            part.Effect = EngineGame.MaterialEffect;
                        }
                    }
                }
            }

            // The negated OR accepts an instance only when X and Z are both within 10000 to 20000
            // and Y is within -1000 to 10000; anything else is silently dropped.
            if(!(
            e.transform.Translation.X < 10000 ||
            e.transform.Translation.Y < -1000 ||
            e.transform.Translation.Z < 10000 ||
            e.transform.Translation.X > 20000 ||
            e.transform.Translation.Y > 10000 ||
            e.transform.Translation.Z > 20000))
            {

                // Bush instances use models[0] and grass patches use models[1]; any other type is
                // ignored.
                if (e.Type == WorldObject.ObjectType.Bush)
                {
                    tmpModelList.Add(models[0].model);
                    tmpTransformList.Add(e.transform);
                    tmpObjectTypeList.Add(e.Type);
                    
                }

                if (e.Type == WorldObject.ObjectType.GrassPatch)
                {
                    tmpModelList.Add(models[1].model);
                    tmpTransformList.Add(e.transform);
                    tmpObjectTypeList.Add(e.Type);

                }
            }
            
        }

        public void Optimize()
        {
            int i, j, k;
            float x, z;

            // With nothing queued, the method returns before any tile is built, leaving
            // haveFoilage false and tmpFoilage unchanged.
            if (tmpModelList.Count > 0)
            {
                haveFoilage = true;
            }
            else
            {
                return;

            }


            numPrimitives = 0;
            numVertices = 0;
            // For each tile, the indices into the queued lists of the instances that fall inside
            // it.
            List<int>[] parts = new List<int>[xDim * zDim];

            tmpFoilage = new FoilageData[xDim * zDim];

            // minBound collects the minimum position and maxBound the maximum, starting from
            // opposite extremes.
            Vector3 minBound = new Vector3(100000, 100000, 100000);
            Vector3 maxBound = new Vector3(-100000, -100000, -100000);
            float tileLength, tileHeight, tileWidth;

            Vector3 Pos;
            

            for (i = 0; i < tmpModelList.Count; i++)
            {
                Matrix tmpW = tmpTransformList[i];
                Pos = tmpW.Translation;

                if (Pos.X < minBound.X) minBound.X = Pos.X;
                if (Pos.Y < minBound.Y) minBound.Y = Pos.Y;
                if (Pos.Z < minBound.Z) minBound.Z = Pos.Z;

                if (Pos.X > maxBound.X) maxBound.X = Pos.X;
                if (Pos.Y > maxBound.Y) maxBound.Y = Pos.Y;
                if (Pos.Z > maxBound.Z) maxBound.Z = Pos.Z;
            }

            // Widened by one unit, so the outermost objects lie inside the outer tiles and a zero
            // extent still gives tiles a size.
            minBound.X -= 1; minBound.Z -= 1;
            maxBound.X += 1; maxBound.Z += 1;

            // All three sizes are divided by xDim. With X from 10000 to 12400, each tile is about
            // 100 wide and its half width about 50.
            tileWidth = (maxBound.X - minBound.X) / xDim;
            tileHeight = (maxBound.Y - minBound.Y) / xDim;
            tileLength = (maxBound.Z - minBound.Z) / xDim;

            float width = tileWidth / 2;
            float length = tileLength / 2;
            int tileIndex = 0;

            // Tile centres sit half a tile inside the bounds. Float stepping can yield more or
            // fewer than xDim*zDim cells, and the index loops below assume exactly that many.
            for (x = minBound.X + width; x < maxBound.X; x += tileWidth)
            {
                for (z = minBound.Z + length; z < maxBound.Z; z += tileLength)
                {
                    foilageGrid[tileIndex] = new FoilageGrid();
                    foilageGrid[tileIndex].render[0] = false;
                    foilageGrid[tileIndex].render[1] = false;
                    foilageGrid[tileIndex].position.X = x;
                    foilageGrid[tileIndex].position.Y = minBound.Y;
                    foilageGrid[tileIndex].position.Z = z;


                    tmpFoilage[tileIndex] = new FoilageData();
                    tmpFoilage[tileIndex].numIndice = 0;
                    tmpFoilage[tileIndex].numVertice = 0;
                    tmpFoilage[tileIndex].position = foilageGrid[tileIndex].position;
                    tileIndex++;
                }
            }
            

            tileIndex = 0;

            // Walks the tiles in the same X-outer, Z-inner order used to create them, so tileIndex
            // stays aligned with foilageGrid.
            for (i = 0; i < xDim; i++)
            {
                for (j = 0; j < zDim; j++)
                {
                    parts[tileIndex] = new List<int>();

                    foilageGrid[tileIndex].numIndice = 0;
                    foilageGrid[tileIndex].numVertice = 0;

                    // First compute the sizes required.
                    for (k = 0; k < tmpModelList.Count; k++)
                    {
                        // The tile is found from the offset to the low bounds, so an instance on a
                        // tile edge joins exactly one tile.
                        if ((int)((tmpTransformList[k].Translation.X - minBound.X) / tileWidth) == i
                            && (int)((tmpTransformList[k].Translation.Z - minBound.Z) / tileLength) == j)
                        {


                            parts[tileIndex].Add(k);

                            for (int l = 0; l < tmpModelList[k].Meshes.Count; l++)
                            {

                                // Only meshes whose name contains "foilage" are merged; other
                                // meshes in the model contribute no geometry.
                                if (tmpModelList[k].Meshes[l].Name.Contains("foilage"))
                                {
                                    //number of indices in current mesh, as shorts
                                    foilageGrid[tileIndex].numIndice +=
                                        tmpModelList[k].Meshes[l].IndexBuffer.SizeInBytes / sizeof(Int16);

                                    // Number of vertices in current mesh.
                                    foilageGrid[tileIndex].numVertice +=
                                        tmpModelList[k].Meshes[l].MeshParts[0].NumVertices;

                                }
                            }
                        }
                    }
                    tileIndex++;
                }
            }

            tileIndex = 0;
            for (i = 0; i < xDim; i++)
            {
                for (j = 0; j < zDim; j++)
                {

                    // Tiles with fewer than two indices get no buffers or FoilageData arrays;
                    // Update skips them with the matching >= 2 test, so they are never drawn.
                    if (foilageGrid[tileIndex].numIndice < 2)
                    {
                        tileIndex++;
                        continue;
                    }


                    int index = 0;
                    int vertex = 0;


                    // These fields are overwritten for every tile; the GPU buffers receive their
                    // contents, while tmpFoilage gets separate arrays of its own.
                    indices = new Int16[foilageGrid[tileIndex].numIndice];
                    vertices = new VertexFormatFoilage[foilageGrid[tileIndex].numVertice];

                    tmpFoilage[tileIndex].numIndice = foilageGrid[tileIndex].numIndice;
                    tmpFoilage[tileIndex].numVertice = foilageGrid[tileIndex].numVertice;
                    tmpFoilage[tileIndex].indices = new Int16[foilageGrid[tileIndex].numIndice];
                    tmpFoilage[tileIndex].vertices = new VertexFormatFoilage[foilageGrid[tileIndex].numVertice];

                    // Add the verticies to the main buffer.
                    for (int currPartCount = 0; currPartCount < parts[tileIndex].Count; currPartCount++)
                    {
                        int currPartNum = parts[tileIndex][currPartCount];



                        // Absolute bone transforms are needed because each mesh's vertices are
                        // stored relative to its parent bone.
                        Matrix[] tmpTransforms = new Matrix[tmpModelList[currPartNum].Bones.Count];
                        tmpModelList[currPartNum].CopyAbsoluteBoneTransformsTo(tmpTransforms);
                        

                        // Cycle through each mesh part.
                        for (int meshNum = 0; meshNum < tmpModelList[currPartNum].Meshes.Count; meshNum++)
                        {

                            if (tmpModelList[currPartNum].Meshes[meshNum].Name.Contains("foilage"))
                            {



                                int numIndices =
                                    tmpModelList[currPartNum].Meshes[meshNum].IndexBuffer.SizeInBytes / sizeof(Int16);

                                Int16[] tmpIndices = new Int16[numIndices];
                                // The whole index buffer is read as shorts, which assumes the mesh
                                // uses 16-bit indices.
                                tmpModelList[currPartNum].Meshes[meshNum].IndexBuffer.GetData(tmpIndices);

                                for (int ind = 0; ind < numIndices; ind++)
                                {
                                    // Each index is shifted by the number of vertices already
                                    // copied for this tile: if the first mesh brought 100
                                    // vertices, the next mesh's index 0 becomes 100. The sum is
                                    // cast to Int16, so a tile must stay below 32768 vertices for
                                    // the indices to remain correct.
                                    tmpFoilage[tileIndex].indices[index] = (Int16)(tmpIndices[ind] + vertex);
                                    indices[index++] = (Int16)(tmpIndices[ind] + vertex);

                                }

                                int tmpNumVerticies = tmpModelList[currPartNum].Meshes[meshNum].MeshParts[0].NumVertices;

                                // The source buffer is read in its own vertex layout, and only
                                // position and the first texture coordinate are carried into the
                                // foliage format.
                                VertexFormatIntermediate[] tmpVertices = new VertexFormatIntermediate[tmpNumVerticies];

                                tmpModelList[currPartNum].Meshes[meshNum].VertexBuffer.GetData(tmpVertices);

                                // Retrieve the vertices into main memory, using a temporary buffer.
                                for (int tm = 0; tm < tmpNumVerticies; tm++)
                                {
                                    vertices[vertex].pos = tmpVertices[tm].pos;
                                    vertices[vertex].uv = tmpVertices[tm].uv0;

                                    // The bone transform comes first and the instance's world
                                    // matrix second, giving world-space positions; this is why
                                    // Draw can use an identity world matrix.
                                    Matrix w = tmpTransforms[tmpModelList[currPartNum].Meshes[meshNum].ParentBone.Index] *
                                        tmpTransformList[currPartNum];
                                    vertices[vertex].pos = Vector3.Transform(vertices[vertex].pos, w);

                                    tmpFoilage[tileIndex].vertices[vertex] = vertices[vertex];
                                    vertex++;


                                }
                            }
                        }

                    }

                    // Create our shared index buffer.
                    foilageGrid[tileIndex].indiceBuffer = new IndexBuffer(
                        EngineGame.GetDevice(),
                        indices.Length * sizeof(Int16),
                        BufferUsage.None,
                        IndexElementSize.SixteenBits);

                    // Create our shared vertex buffer.
                    foilageGrid[tileIndex].verticeBuff = new VertexBuffer(
                        EngineGame.GetDevice(),
                        vertices.Length * VertexFormatFoilage.SizeInBytes,
                        BufferUsage.None);

                    // Set the index buffer data.
                    foilageGrid[tileIndex].indiceBuffer.SetData(indices);

                    // Set the vertex buffer data.
                    foilageGrid[tileIndex].verticeBuff.SetData(vertices);

                    // Create the bounding sphere.
                    math.SphereFromDistantPoints(ref vertices, foilageGrid[tileIndex].numVertice, ref foilageGrid[tileIndex].boundingSphere);


                    // Centre and radius come from the sphere that math.SphereFromDistantPoints has
                    // just filled from this tile's world-space vertices, so the saved data can
                    // rebuild the same culling sphere.
                    tmpFoilage[tileIndex].radius = foilageGrid[tileIndex].boundingSphere.Radius;
                    tmpFoilage[tileIndex].center = foilageGrid[tileIndex].boundingSphere.Center;

                    tileIndex++;
                }
            }

            // Emptying the queue means a later Optimize call starts with no instances unless
            // AddModel runs again.
            tmpModelList.Clear();
            tmpTransformList.Clear();
            tmpObjectTypeList.Clear();

                        
            
        }

        public void Loadfoilage()
        {

            // Loads the same declaration and textures as the first AddModel call, because this
            // path never goes through AddModel.
            vertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VertexFormatFoilage.VertexElements);
            texDiff = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\plants");
            texNorm = EngineGame.m_LevelAsset.Load<Texture2D>(@"textures\props\plants_norm");


            // Entry n of the loaded array becomes tile n, so the array is expected to follow the
            // same tile order that Optimize produces.
            FoilageData[] inFoilage = EngineGame.m_LevelAsset.Load<FoilageData[]>(@"level\foilagedata");


            for (int n = 0; n < inFoilage.Length; ++n)
            {
                foilageGrid[n] = new FoilageGrid();
                foilageGrid[n].render[0] = false;
                foilageGrid[n].render[1] = false;
                // The position used by Update's distance test is the tile's sphere centre here,
                // not the grid cell position that Optimize stores.
                foilageGrid[n].position = inFoilage[n].center;
                foilageGrid[n].numIndice = inFoilage[n].numIndice;
                foilageGrid[n].numVertice = inFoilage[n].numVertice;

                // Tiles with no indices keep null buffers; haveFoilage becomes true as soon as any
                // tile has geometry.
                if (foilageGrid[n].numIndice > 0)
                {
                    haveFoilage = true;

                    foilageGrid[n].indiceBuffer = new IndexBuffer(
                   EngineGame.GetDevice(),
                   inFoilage[n].indices.Length * sizeof(Int16),
                   BufferUsage.None,
                   IndexElementSize.SixteenBits);

                    // Create our shared vertex buffer.
                    foilageGrid[n].verticeBuff = new VertexBuffer(
                        EngineGame.GetDevice(),
                        inFoilage[n].vertices.Length * VertexFormatFoilage.SizeInBytes,
                        BufferUsage.None);

                    // Set the index buffer data.
                    foilageGrid[n].indiceBuffer.SetData(inFoilage[n].indices);

                    // Set the vertex buffer data.
                    foilageGrid[n].verticeBuff.SetData(inFoilage[n].vertices);

                    // Create the bounding sphere.
                    foilageGrid[n].boundingSphere = new BoundingSphere(inFoilage[n].center, inFoilage[n].radius);
                }
     
                
       

            }


        }


        /// <summary>
        /// Discards all queued instances and always returns null.
        /// </summary>
        public WorldObject CreatObject(WorldObject e)
        {

            tmpModelList.Clear();
            tmpTransformList.Clear();
            tmpModelTypeList.Clear();
            tmpObjectTypeList.Clear();
            return null;
        }

        /// <summary>
        /// Adds nothing to the physics world.
        /// </summary>
        public void AddToPhysicsWorld(WorldObject e)
        {
        }

        public void Update(GameTime gameTime, player playerRef, int qIndex)
        {
            if (!haveFoilage)
                return;

            int i = 0;
            for (int x = 0; x < xDim; x++)
            {
                for (int z = 0; z < zDim; z++)
                {
                    foilageGrid[i].render[qIndex] = false;

                    // Compares squared distance against 1800² (3,240,000), avoiding a square root;
                    // tiles more than 1800 units from this view's position are never drawn.
                    float dist = (playerRef.qBuffer[qIndex].pos - foilageGrid[i].position).LengthSquared();

                    if (dist < 1800*1800 && foilageGrid[i].numIndice >= 2)
                    {
                        bool Hit = false;

                        // Only tiles that pass the distance and index checks get a frustum test,
                        // so distant tiles cost no intersection test.
                        playerRef.qBuffer[qIndex].frustum.Intersects(ref foilageGrid[i].boundingSphere, out Hit);

                        if (Hit)
                        {
                            foilageGrid[i].render[qIndex] = true;
                            
                        }


                        

                    }
                    i++;
                }

            }

        }


        public void Draw(player playerRef, int qIndex, bool editable, RenderPass pass)
        {
            if (!haveFoilage)
                return;

            // Diffuse and normal textures are bound once for every tile, because all foliage
            // shares one texture pair.
            EngineGame.MaterialParams.propDiffuse1.SetValue(texDiff);
            EngineGame.MaterialParams.propDiffuse2.SetValue(texNorm);
            // Culling is turned off, so both faces of each foliage triangle are drawn.
            EngineGame.GetDevice().RenderState.CullMode = CullMode.None;
            EngineGame.MaterialEffect.CurrentTechnique = EngineGame.MaterialParams.T_PropFoilage;
            EngineGame.MaterialEffect.Begin();

            for (int i = 0; i < EngineGame.MaterialParams.T_PropFoilage.Passes.Count; i++)
            {
                EffectPass effectPass = EngineGame.MaterialParams.T_PropFoilage.Passes[i];
                effectPass.Begin();

                // Identity, because Optimize already transformed the vertices into world space.
                EngineGame.MaterialParams.matWorld.SetValue(tmpWorld);

                int tileIndex = 0;

                for (int x = 0; x < xDim; x++)
                {
                    for (int z = 0; z < zDim; z++)
                    {

                        // Reads the flags that Update set for the same qIndex; stale flags from an
                        // earlier frame would be used if Update were skipped.
                        if (foilageGrid[tileIndex].render[qIndex])
                        {
                            EngineGame.MaterialParams.matWorld.SetValue(tmpWorld);

                            // Hook up the tile's geometry.
                            EngineGame.GetDevice().Indices =
                                foilageGrid[tileIndex].indiceBuffer;
                            EngineGame.GetDevice().VertexDeclaration =
                                vertexDeclaration;
                            EngineGame.GetDevice().Vertices[0].SetSource(
                                foilageGrid[tileIndex].verticeBuff,
                                0,
                                VertexFormatFoilage.SizeInBytes);

                            // Submit the draw call.
                            EngineGame.MaterialEffect.CommitChanges();
                            // Example: a tile with 600 indices in a triangle list is drawn as 600
                            // / 3 = 200 triangles, using vertices 0 to numVertice - 1 from the
                            // tile's own buffer.
                            EngineGame.GetDevice().DrawIndexedPrimitives(
                                PrimitiveType.TriangleList,
                                0,
                                0,
                                foilageGrid[tileIndex].numVertice,
                                0,
                                foilageGrid[tileIndex].numIndice / 3);

                        }
                        tileIndex++;

                    }
                }
                effectPass.End();
            }
            EngineGame.MaterialEffect.End();

        }




        /// <summary>
        /// Always returns true and does nothing with e.
        /// </summary>
        public bool Callback(WorldObject e)
        {
            return true;
        }

        public Model GetModel()
        {
            return null;
        }


        /// <summary>
        /// Pairs a loaded model with its absolute bone transforms.
        /// </summary>
        public struct ModelInstance
        {
            public Model model;
            public Matrix[] transforms;
            public WorldObject.ObjectType woType;
        }
    }
}
