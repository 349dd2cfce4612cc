using System;
using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// Geometry helpers shared by the collision code, the height map and the foliage and prop
    /// loaders: bounding spheres, closest points and ray to triangle tests.
    /// </summary>
    public static class math
    {
        /// <summary>
        /// Below this the ray runs parallel to the triangle's plane.
        /// </summary>
        const float ParallelEpsilon = 1e-7f;

        #region Interpolation

        /// <summary>
        /// Linear blend from a to b; t = 0 gives a and t = 1 gives b.
        /// </summary>
        public static float fltLerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Linear blend of two vectors; t = 0 gives a and t = 1 gives b.
        /// </summary>
        public static Vector3 Vec3Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Angle between two vectors in radians, 0 to Pi; 0 when either has no length.
        /// </summary>
        public static float AngleBetweenVectors(Vector3 a, Vector3 b)
        {
            float lengths = a.Length() * b.Length();
            if (lengths <= 0.0f)
                return 0.0f;

            // Rounding can push the cosine just past 1, where Acos gives NaN.
            float cosine = MathHelper.Clamp(Vector3.Dot(a, b) / lengths, -1.0f, 1.0f);
            return (float)Math.Acos(cosine);
        }

        #endregion

        #region Bounding spheres

        /// <summary>
        /// Sphere around the positions of the first numVert vertices.
        /// </summary>
        public static void ComputeBoundingShere(ref VertexFormat[] verts, int numVert, ref BoundingSphere result)
        {
            Vector3[] points = new Vector3[numVert];
            for (int i = 0; i < numVert; i++)
                points[i] = verts[i].pos;
            SphereAroundPoints(points, ref result);
        }

        /// <summary>
        /// Sphere around the positions of the first numVert foliage vertices, seeded from the two
        /// extreme points that lie farthest apart.
        /// </summary>
        public static void SphereFromDistantPoints(ref VertexFormatFoilage[] verts, int numVert, ref BoundingSphere result)
        {
            Vector3[] points = new Vector3[numVert];
            for (int i = 0; i < numVert; i++)
                points[i] = verts[i].pos;
            SphereAroundPoints(points, ref result);
        }

        /// <summary>
        /// Seeds a sphere on the most distant pair among the axis extremes, then grows it just
        /// enough to take in every point left outside. Not the smallest sphere, but close and
        /// linear in time.
        /// </summary>
        static void SphereAroundPoints(Vector3[] points, ref BoundingSphere result)
        {
            if (points.Length == 0)
            {
                result.Center = Vector3.Zero;
                result.Radius = 0.0f;
                return;
            }

            // Indices of the smallest and largest point along X, Y and Z.
            int[] min = new int[3];
            int[] max = new int[3];
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X < points[min[0]].X) min[0] = i;
                if (points[i].X > points[max[0]].X) max[0] = i;
                if (points[i].Y < points[min[1]].Y) min[1] = i;
                if (points[i].Y > points[max[1]].Y) max[1] = i;
                if (points[i].Z < points[min[2]].Z) min[2] = i;
                if (points[i].Z > points[max[2]].Z) max[2] = i;
            }

            int a = min[0], b = max[0];
            for (int axis = 1; axis < 3; axis++)
            {
                if ((points[max[axis]] - points[min[axis]]).LengthSquared() > (points[b] - points[a]).LengthSquared())
                {
                    a = min[axis];
                    b = max[axis];
                }
            }

            Vector3 center = (points[a] + points[b]) * 0.5f;
            float radius = (points[b] - points[a]).Length() * 0.5f;

            for (int i = 0; i < points.Length; i++)
            {
                Vector3 toPoint = points[i] - center;
                float distSq = toPoint.LengthSquared();
                if (distSq > radius * radius)
                {
                    // Move the centre toward the point by half the overshoot, so the far side of
                    // the old sphere stays inside.
                    float dist = (float)Math.Sqrt(distSq);
                    float newRadius = (radius + dist) * 0.5f;
                    center += toPoint * ((newRadius - radius) / dist);
                    radius = newRadius;
                }
            }

            result.Center = center;
            result.Radius = radius;
        }

        #endregion

        #region Triangles

        /// <summary>
        /// Writes into collStruct.hitPoint the point of the triangle closest to the sphere's
        /// centre, on its face, an edge or a corner.
        /// </summary>
        public static void ClosestPointOnTriangle(ref MeshObject.MeshTriangles tri, ref BoundingSphere sphere, ref CollisionStruct collStruct)
        {
            Vector3 a = tri.p[0];
            Vector3 b = tri.p[1];
            Vector3 c = tri.p[2];
            Vector3 p = sphere.Center;

            Vector3 ab = b - a;
            Vector3 ac = c - a;

            // Each test below asks in which corner or edge region of the triangle p lies, using
            // the projections of p onto the two edges from each corner.
            Vector3 ap = p - a;
            float d1 = Vector3.Dot(ab, ap);
            float d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0.0f && d2 <= 0.0f)
            {
                collStruct.hitPoint = a;
                return;
            }

            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0.0f && d4 <= d3)
            {
                collStruct.hitPoint = b;
                return;
            }

            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f)
            {
                collStruct.hitPoint = a + ab * (d1 / (d1 - d3));
                return;
            }

            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0.0f && d5 <= d6)
            {
                collStruct.hitPoint = c;
                return;
            }

            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0.0f && d2 >= 0.0f && d6 <= 0.0f)
            {
                collStruct.hitPoint = a + ac * (d2 / (d2 - d6));
                return;
            }

            float va = d3 * d6 - d5 * d4;
            if (va <= 0.0f && (d4 - d3) >= 0.0f && (d5 - d6) >= 0.0f)
            {
                collStruct.hitPoint = b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
                return;
            }

            // Inside the face: blend the corners by the barycentric weights.
            float inv = 1.0f / (va + vb + vc);
            collStruct.hitPoint = a + ab * (vb * inv) + ac * (vc * inv);
        }

        /// <summary>
        /// Ray against a collision triangle, either face. On a hit it fills lineParameter (the
        /// distance along the ray direction), hitPoint and normal.
        /// </summary>
        public static bool IntersectRayTriangle(ref MeshObject.MeshTriangles tri, ref Ray ray, ref CollisionStruct collStruct)
        {
            float t = 0.0f;
            if (!IntersectRayTriangle(ref ray.Position, ref ray.Direction, ref tri.p[0], ref tri.p[1], ref tri.p[2], ref t))
                return false;

            collStruct.lineParameter = t;
            collStruct.hitPoint = ray.Position + ray.Direction * t;
            collStruct.normal = tri.n;
            return true;
        }

        /// <summary>
        /// Ray from origin along dir against the triangle p0 p1 p2, either face. On a hit, t is the
        /// ray parameter (origin + dir * t), never negative.
        /// </summary>
        public static bool IntersectRayTriangle(ref Vector3 origin, ref Vector3 dir, ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, ref float t)
        {
            Vector3 edge1 = p1 - p0;
            Vector3 edge2 = p2 - p0;

            Vector3 pvec;
            Vector3.Cross(ref dir, ref edge2, out pvec);
            float det;
            Vector3.Dot(ref edge1, ref pvec, out det);
            // Either sign of det is accepted, so both faces are hit.
            if (det > -ParallelEpsilon && det < ParallelEpsilon)
                return false;
            float invDet = 1.0f / det;

            // Barycentric coordinates u, v of the crossing point must lie inside the triangle.
            Vector3 tvec = origin - p0;
            float u = Vector3.Dot(tvec, pvec) * invDet;
            if (u < 0.0f || u > 1.0f)
                return false;

            Vector3 qvec;
            Vector3.Cross(ref tvec, ref edge1, out qvec);
            float v = Vector3.Dot(dir, qvec) * invDet;
            if (v < 0.0f || u + v > 1.0f)
                return false;

            float dist = Vector3.Dot(edge2, qvec) * invDet;
            if (dist < 0.0f)
                return false;

            t = dist;
            return true;
        }

        #endregion
    }
}
