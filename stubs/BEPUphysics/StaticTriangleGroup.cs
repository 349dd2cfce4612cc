// Stand-in for BEPUphysics 0.x: BEPUphysics.StaticTriangleGroup (headless; written from the game's calls).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;

namespace BEPUphysics
{
    /// <summary>Static triangle geometry placed in the world by worldMatrix.</summary>
    public class StaticTriangleGroup
    {
        /// <summary>A vertex of the mesh.</summary>
        public struct StaticTriangleGroupVertex
        {
            internal readonly Vector3 m_Position;

            /// <summary>A vertex at a position; the two material values are not used by the stand-in.</summary>
            public StaticTriangleGroupVertex(Vector3 position, float friction, float bounciness)
            {
                m_Position = position;
            }
        }

        /// <summary>Places the mesh in the world; may change at any time (doors move theirs).</summary>
        public Matrix worldMatrix = Matrix.Identity;
        /// <summary>Stored.</summary>
        public float allowedPenetration;

        private readonly TriangleMesh m_Mesh;

        /// <summary>Creates a group over a mesh.</summary>
        public StaticTriangleGroup(TriangleMesh mesh)
        {
            m_Mesh = mesh;
        }

        /// <summary>
        /// Tests the ray against every triangle, both faces, through the current worldMatrix. For each
        /// hit at a time t (in lengths of direction) from 0 to maximumLength it appends the world
        /// location, the unit world normal facing the ray, and t. A static group is no entity, so
        /// hitEntities gets nothing. Returns whether anything was hit.
        /// </summary>
        public bool rayCast(Vector3 origin, Vector3 direction, float maximumLength, List<Entity> hitEntities,
            List<Vector3> hitLocations, List<Vector3> hitNormals, List<float> hitTimes)
        {
            // An affine map keeps the ray parameter, so the test runs in mesh space.
            Matrix world = worldMatrix;
            Matrix toLocal = Matrix.Invert(world);
            Vector3 o = Vector3.Transform(origin, toLocal);
            Vector3 d = Vector3.Transform(origin + direction, toLocal) - o;
            StaticTriangleGroupVertex[] v = m_Mesh.m_Vertices;
            int[] index = m_Mesh.m_Indices;
            bool hit = false;
            for (int i = 0; i + 2 < index.Length; i += 3)
            {
                Vector3 a = v[index[i]].m_Position;
                Vector3 e1 = v[index[i + 1]].m_Position - a;
                Vector3 e2 = v[index[i + 2]].m_Position - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f)
                {
                    continue;
                }
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0f || u > 1f)
                {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) / det;
                float t = Vector3.Dot(e2, q) / det;
                if (w < 0f || u + w > 1f || t < 0f || t > maximumLength)
                {
                    continue;
                }
                Vector3 wa = Vector3.Transform(a, world);
                Vector3 normal = Vector3.Normalize(Vector3.Cross(Vector3.Transform(a + e1, world) - wa,
                    Vector3.Transform(a + e2, world) - wa));
                if (Vector3.Dot(normal, direction) > 0f)
                {
                    normal = -normal;
                }
                hitLocations.Add(origin + direction * t);
                hitNormals.Add(normal);
                hitTimes.Add(t);
                hit = true;
            }
            return hit;
        }
    }
}
