/*
 * Keeps a static 1024x1024 grid of terrain heights, one sample per 32 world units, covering 32768
 * units per side. It also keeps a 32x32 array of boxes, each bounding 32x32 samples. Initialize
 * must run before Set, because Set only fills the arrays Initialize allocates. Until Set marks the
 * map as set, GetHeight reports flat ground at 0 with an up normal, and Intersect returns 0.
 * GetHeight blends the four corner heights of a cell and takes the normal from one of the cell's
 * two triangles. Intersect steps along a ray and tests both triangles of each cell it reaches.
 */
using System;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics; 
using BEPUphysics;

namespace Engine
{
    public class heightmap
    {
        public const int HM_SIZE_X = 1024;
        public const int HM_SIZE_Z = 1024;
        public const int HM_SCALE = 32;

        public const int HM_AABB_SCALE = 32;
        public const int HM_AABB_SIZE_X = 32;
        public const int HM_AABB_SIZE_Z = 32;

        public const int HM_EXTENT_X = 32768;
        public const int HM_EXTENT_Z = 32768;
        
        /// <summary>
        /// Indexed [x, z] in sample units.
        /// </summary>
        private static float[,] m_Heightmap;
        private static BoundingBox[,] m_HeightmapAABB;
        private static bool m_IsSet = false;

        private static Vector3 posSave = Vector3.Zero;
        /// <summary>
        /// Static scratch for the current marching point in Intersect.
        /// </summary>
        private static Vector3 pos = Vector3.Zero;  

        public static void Initialize()
        {
            m_Heightmap = new float[HM_SIZE_X, HM_SIZE_Z];
            m_HeightmapAABB = new BoundingBox[HM_AABB_SIZE_X, HM_AABB_SIZE_Z];
        }

        public static float GetHeight(ref Vector3 position, out Vector3 normal)                       
        {
            if (!m_IsSet)
            {
                normal = Vector3.UnitY;
                return 0.0f;            
            }    
                    
            int x, y;
            // The float is truncated to an int before dividing, and negatives are clamped to 0
            // below.
            x = (int)position.X / HM_SCALE;
            y = (int)position.Z / HM_SCALE;
            x = (x < 0 ? 0 : x);
            y = (y < 0 ? 0 : y);
            // Clamped so that x + 1 stays inside the grid. X=40000 gives 1250, which becomes 1022.
            x = (x + 1 >= HM_SIZE_X ? HM_SIZE_X - 2 : x);
            y = (y + 1 >= HM_SIZE_Z ? HM_SIZE_Z - 2 : y);

            // The position within the cell, from 0 to 1. X=100 gives 100 % 32 = 4, so fx is 0.125.
            float fx = ((position.X % HM_SCALE) / HM_SCALE);
            float fz = ((position.Z % HM_SCALE) / HM_SCALE);

            // Blends along X on rows y and y+1, and the return line then blends those two by fz.
            // With corners 0, 10, 20 and 30, fx=0.5 and fz=0.5, h0=5, h1=25, and the result is 15.
            float h0 = MathHelper.Lerp(m_Heightmap[x, y], m_Heightmap[x + 1, y], fx);
            float h1 = MathHelper.Lerp(m_Heightmap[x, y + 1], m_Heightmap[x + 1, y + 1], fx);

            Vector3 p0 = Vector3.Zero;
            Vector3 p1 = Vector3.Zero;
            Vector3 p2 = Vector3.Zero;

            // The diagonal from (x+1,y) to (x,y+1) splits the cell. When fx + fz >= 1, the point
            // is on the far triangle, and that triangle gives the normal. The height stays the
            // bilinear blend.
            if (fx + fz >= 1.0f)
            {
                p0.X = x * HM_SCALE + HM_SCALE;
                p0.Y = m_Heightmap[x + 1, y];
                p0.Z = y * HM_SCALE;

                p1.X = x * HM_SCALE;
                p1.Y = m_Heightmap[x, y + 1];
                p1.Z = y * HM_SCALE + HM_SCALE;

                p2.X = x * HM_SCALE + HM_SCALE;
                p2.Y = m_Heightmap[x + 1, y+1];
                p2.Z = y * HM_SCALE + HM_SCALE;
            }
            else
            {
                p0.X = x * HM_SCALE;
                p0.Y = m_Heightmap[x, y];
                p0.Z = y * HM_SCALE;

                p1.X = x * HM_SCALE;
                p1.Y = m_Heightmap[x, y + 1];
                p1.Z = y * HM_SCALE + HM_SCALE;

                p2.X = x * HM_SCALE + HM_SCALE;
                p2.Y = m_Heightmap[x + 1, y];
                p2.Z = y * HM_SCALE;
            }

            Vector3 edge0 = p1 - p0;
            Vector3 edge1 = p2 - p0;
            // On flat ground in the near triangle, edge0=(0,0,32) and edge1=(32,0,0), whose cross
            // product is (0,1024,0), so the normal points up.
            Vector3.Cross(ref edge0, ref edge1, out normal);
            normal.Normalize();

            return MathHelper.Lerp(h0, h1, fz);
        }


        public static float Intersect(ref Ray ray, ref CollisionStruct collStruct)
        {
            if (!m_IsSet)
            {
                return 0.0f;
            }
            
            Vector3 origin = ray.Position;

            // Marching starts 10.56 along the ray and moves 24 per step up to 16000. Those are
            // distances only when the direction has unit length.
            collStruct.lineParameter = 10.56f;
            while (collStruct.lineParameter < 16000.0f)
            {
                pos = origin + ray.Direction * collStruct.lineParameter;
                int x = (int)pos.X / HM_SCALE;
                int y = (int)pos.Z / HM_SCALE;
                // Within two cells of any edge the method gives up and returns 0, with
                // collStruct.lineParameter left at the marched value.
                if (x < 2 || y < 2 || x > HM_SIZE_X - 2 || y > HM_SIZE_Z - 2)
                {
                    return 0.0f;
                }

                float fx = ((pos.X % HM_SCALE) / HM_SCALE);
                float fz = ((pos.Z % HM_SCALE) / HM_SCALE);

                float h0 = MathHelper.Lerp(m_Heightmap[x, y], m_Heightmap[x + 1, y], fx);
                float h1 = MathHelper.Lerp(m_Heightmap[x, y + 1], m_Heightmap[x + 1, y + 1], fx);
                float h2 = MathHelper.Lerp(h0, h1, fz);

                Vector3 p0 = Vector3.Zero;
                Vector3 p1 = Vector3.Zero;
                Vector3 p2 = Vector3.Zero;

                // The near triangle uses corners (x,y), (x+1,y) and (x,y+1). The second test
                // reuses p1 and p2 with p0 moved to (x+1,y+1).
                p0.X = x * HM_SCALE;
                p0.Y = m_Heightmap[x, y];
                p0.Z = y * HM_SCALE;

                p1.X = (x+1) * HM_SCALE;
                p1.Y = m_Heightmap[x+1, y];
                p1.Z = y * HM_SCALE;

                p2.X = x * HM_SCALE;
                p2.Y = m_Heightmap[x, y + 1];
                p2.Z = (y + 1) * HM_SCALE;

                float lineParam = 0.0f;

                if (math.IntersectRayTriangle(ref ray.Position, ref ray.Direction, ref p0, ref p1, ref p2, ref lineParam))
                {
                    // For a flat cell, (0,0,32)x(32,0,0) = (0,1024,0), so the stored normal points
                    // up.
                    collStruct.normal = Vector3.Normalize(Vector3.Cross(p2 - p0, p1 - p0));
                    collStruct.lineParameter = lineParam;
                    collStruct.hitPoint = ray.Position + ray.Direction * lineParam;
                    // The result is the triangle test's own parameter, not the marching distance.
                    return lineParam;
                }

                p0.X = (x + 1) * HM_SCALE;
                p0.Y = m_Heightmap[x + 1, y + 1];
                p0.Z = (y + 1) * HM_SCALE;

                if (math.IntersectRayTriangle(ref ray.Position, ref ray.Direction, ref p2, ref p1, ref p0, ref lineParam))
                {
                    // For the far triangle of a flat cell, (0,0,-32)x(-32,0,0) = (0,1024,0), which
                    // again points up.
                    collStruct.normal = Vector3.Normalize(Vector3.Cross(p1 - p0, p2 - p0));
                    collStruct.lineParameter = lineParam;
                    collStruct.hitPoint = ray.Position + ray.Direction * lineParam;
                    return lineParam;
                }

                collStruct.lineParameter += 24.0f;

            }

            // A miss within 16000 returns the map extent.
            return HM_EXTENT_X;
        }

        public static void Set(float[] hdata, int heightScale, int seaDepth)
        {
        	int i,j,index;
            for (i = 0; i < HM_SIZE_X; i++)
            {
                for (j = 0; j < HM_SIZE_Z; j++)
                {
                	// hdata is laid out with X varying fastest and needs 1024*1024 entries. A
                	// sample of 0.5 with heightScale 1000 and seaDepth 100 gives 400.
                	index = i + j * HM_SIZE_X;
                    m_Heightmap[i,j] = hdata[index] * heightScale - seaDepth;
                }
            }

            Vector3 min = Vector3.Zero;
            Vector3 max = Vector3.Zero;

            for (int i2 = 0; i2 < HM_AABB_SIZE_X; i2++)
            {
                for (int j2 = 0; j2 < HM_AABB_SIZE_Z; j2++)
                {
                    min.X = i2 * HM_AABB_SCALE * HM_SCALE;
                    min.Z = j2 * HM_AABB_SCALE * HM_SCALE;

                    max.X = min.X + HM_AABB_SCALE * HM_SCALE;
                    max.Z = min.Z + HM_AABB_SCALE * HM_SCALE;

                    // The Y range starts inverted, so the first sample sets both min.Y and max.Y.
                    min.Y = 1000000;
                    max.Y = -1000000;

                    // Box (i2, j2) spans 32 samples, 1024 world units, from sample i2 * 32.
                    for (int x = i2 * HM_AABB_SCALE; x < (i2 + 1) * HM_AABB_SCALE; x++)
                    {
                        for (int y = j2 * HM_AABB_SCALE; y < (j2 + 1) * HM_AABB_SCALE; y++)
                        {
                            if (m_Heightmap[x, y] < min.Y) min.Y = m_Heightmap[x, y];
                            if (m_Heightmap[x, y] > max.Y) max.Y = m_Heightmap[x, y];
                        }
                    }
                    m_HeightmapAABB[i2, j2] = new BoundingBox(min, max);
                }
            }

            // The flag is set only after both arrays are filled.
            m_IsSet = true;
        }
        
        public void Update(float eTime)
        {
            
        }

    }
}
