/*
 * Holds an axis-aligned box together with a bounding sphere, both built from mesh vertex
 * positions, and tests rays, spheres and swept spheres against them. SetFromMesh or SetFromModel
 * must run first, because every collision test reads the stored box and the sphere. The sphere and
 * capsule tests reject early on sphere distance, clamp the sphere centre onto the box through
 * ClosestPoint, and report depth and hit point in a CollisionStruct. CollisionRay fills its normal
 * through GetNormalFromPoint. Scratch vectors are static, so each instance shares them and every
 * call overwrites them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
	/// <summary>
	/// As a struct, each copy carries its own box and sphere, so calling SetFromMesh on a copy
	/// leaves the original unchanged.
	/// </summary>
	public struct AABB
	{
		public Vector3 Extents;
		
		private BoundingBox aabb;
		private BoundingSphere boundingSphere;

		/// <summary>
		/// Replaces the box with a default BoundingBox, whose Min and Max are zero; Extents and the
		/// sphere keep their old values.
		/// </summary>
		public void Initiaialize()
		{
			aabb = new BoundingBox();
		}

		public Vector3 Min
		{
			get { return aabb.Min; }
			set { aabb.Min = value; }
		}
		public Vector3 Max
		{
			get { return aabb.Max; }
			set { aabb.Max = value; }
		}

		public void SetFromMesh(ref VertexSkinnedFormat[] vertxBuff, int numVert)
		{
			// Only positions are copied across; every other field of the temporary vertices stays
			// at its default.
			VertexFormat[] tempVertxBuff = new VertexFormat[numVert];
			for (int i=0; i<numVert; i++) tempVertxBuff[i].pos = vertxBuff[i].pos;
			SetFromMesh(ref tempVertxBuff, numVert);
		}

		public void SetFromMesh(ref VertexFormat[] vertxBuff, int numVert)
		{
			// The sphere passed here by reference is the one that CollisionSphere and
			// CollisionCapsule use for their early rejection.
			math.ComputeBoundingShere(ref vertxBuff, numVert, ref boundingSphere);
			Vector3 min = Vector3.Zero;
			Vector3 max = Vector3.Zero;

			// The bounds start inverted, so with zero vertices Min stays at 1000000, Max at
			// -1000000 and Extents ends at -1000000 on each axis.
			min.X = 1000000.0f;
			min.Y = 1000000.0f;
			min.Z = 1000000.0f;
			max.X = -1000000.0f;
			max.Y = -1000000.0f;
			max.Z = -1000000.0f;

			for (int i = 0; i < numVert; i++)
			{
				min.X = vertxBuff[i].pos.X > min.X ? min.X : vertxBuff[i].pos.X;
				min.Y = vertxBuff[i].pos.Y > min.Y ? min.Y : vertxBuff[i].pos.Y;
				min.Z = vertxBuff[i].pos.Z > min.Z ? min.Z : vertxBuff[i].pos.Z;
				max.X = vertxBuff[i].pos.X < max.X ? max.X : vertxBuff[i].pos.X;
				max.Y = vertxBuff[i].pos.Y < max.Y ? max.Y : vertxBuff[i].pos.Y;
				max.Z = vertxBuff[i].pos.Z < max.Z ? max.Z : vertxBuff[i].pos.Z;
			}

			aabb.Min = min;
			aabb.Max = max;

			// Half-size per axis: for example, min (-1,0,-2) and max (3,4,2) give Extents (2,2,2).
			Extents = (max - min) * 0.5f;
		}

		static Vector3 centerOffset = Vector3.Zero;
		static Vector3 closestPoint = Vector3.Zero;

		static Ray		tmpSweptSphere = new Ray();
		static AABB		tmpExpandedAABB = new AABB();
		static Vector3	radiusExtents = Vector3.Zero;

		
		public void SetFromModel(Model m)
		{
			int	numPrim;
			int numVert;
			short[] indexBuff;
			VertexFormat[] vertxBuff;
			List<VertexFormat> allVertx = new List<VertexFormat>();

			// The vertices of every mesh, all parts of its buffer, are gathered and the bounds are
			// taken once over them all. The index data is read but not used.
			foreach (ModelMesh mesh in m.Meshes)
			{
				numPrim = mesh.MeshParts[0].PrimitiveCount;
				// The vertex count is the whole buffer size over the first part's stride, for
				// example 3200 bytes / 32 = 100 vertices.
				numVert = mesh.VertexBuffer.SizeInBytes / mesh.MeshParts[0].VertexStride;

				indexBuff = new short[numPrim * 3];
				vertxBuff = new VertexFormat[numVert];

				mesh.IndexBuffer.GetData(indexBuff);
				mesh.VertexBuffer.GetData(vertxBuff);

				allVertx.AddRange(vertxBuff);
			}
			vertxBuff = allVertx.ToArray();
			SetFromMesh(ref vertxBuff, vertxBuff.Length);
		}

		public bool CollisionRay(ref Ray e, ref CollisionStruct c)
		{
			float? result;
			aabb.Intersects(ref e, out result);

			if (result!=null)
			{
				// The hit point is Position + Direction * t, so depth is in units of the ray's
				// direction length and not in world units unless Direction is normalised.
				c.hitPoint = e.Position + e.Direction * (float)result;
				c.normal = GetNormalFromPoint(c.hitPoint);
				c.depth = (float)result;
				return true;
			}
			return false;
		}

		public bool CollisionSphere(ref BoundingSphere e, ref CollisionStruct c, ref Matrix matWorldRotation)
		{
			float distSq = 0;
			centerOffset.X = boundingSphere.Center.X - e.Center.X;
			centerOffset.Y = boundingSphere.Center.Y - e.Center.Y;
			centerOffset.Z = boundingSphere.Center.Z - e.Center.Z;
			Vector3.Dot(ref centerOffset, ref centerOffset, out distSq);
			float maxDist = boundingSphere.Radius + e.Radius;

			// Equality also rejects: centres 5 apart with radii 2 and 3 give 25 >= 25 and return
			// false.
			if (distSq >= (maxDist * maxDist)) return false;

			// If the sphere centre lies inside the box, the closest point is the centre itself, so
			// the normal is zero and depth becomes the full radius.
			ClosestPoint(ref e, out closestPoint);

			c.normal.X = e.Center.X - closestPoint.X;
			c.normal.Y = e.Center.Y - closestPoint.Y;
			c.normal.Z = e.Center.Z - closestPoint.Z;
			
			// The normal is rotated but not normalised, so its length is still the gap used for
			// the depth.
			Vector3.Transform(ref c.normal, ref matWorldRotation, out c.normal);

			// Distance over radius, e.g. a gap of 1 with radius 2 gives 0.5, so depth is
			// 2 - 1 = 1. The ratio is measured on the rotated normal.
			float result = c.normal.Length() / e.Radius;

			if (result < 1.0f)
			{
				c.depth = e.Radius - (result * e.Radius);
				c.hitPoint.X = closestPoint.X;
				c.hitPoint.Y = closestPoint.Y;
				c.hitPoint.Z = closestPoint.Z;
				return true;
			}
			return false;
		}

		// See if Sphere (e) intersects the bounding box by sweeping the 
		// Sphere non-uniformly scaled, along its velocity vector (d).
		public bool CollisionCapsule(ref BoundingSphere e, ref Vector3 d, ref CollisionStruct c, ref Matrix matWorldRotation)
		{
			// Get where the 2 extremities of the capsule might collide with the box
			radiusExtents.X = e.Radius; radiusExtents.Y = e.Radius; radiusExtents.Z = e.Radius;
			// The box grows by the radius on every side: (0,0,0)-(10,10,10) with radius 2 becomes
			// (-2,-2,-2)-(12,12,12), so a ray from the centre that hits it marks where the sphere
			// could touch.
			tmpExpandedAABB.Min = aabb.Min - radiusExtents;
			tmpExpandedAABB.Max = aabb.Max + radiusExtents;
			tmpSweptSphere.Position = e.Center;
			tmpSweptSphere.Direction = d;

			// After a ray hit, c already holds that ray's point, normal and depth; if a later step
			// returns false, those values remain in c.
			if (!tmpExpandedAABB.CollisionRay(ref tmpSweptSphere, ref c)) return false;

			int outcode1 = 0;
			int outcode2 = 0;

			// Work out if the hit position is within the x/y/z slab
			if (c.hitPoint.X < tmpExpandedAABB.Min.X) outcode1 |= 0x01;
			if (c.hitPoint.X > tmpExpandedAABB.Max.X) outcode2 |= 0x01;
			if (c.hitPoint.Y < tmpExpandedAABB.Min.Y) outcode1 |= 0x02;
			if (c.hitPoint.Y > tmpExpandedAABB.Max.Y) outcode2 |= 0x02;
			if (c.hitPoint.Z < tmpExpandedAABB.Min.Z) outcode1 |= 0x04;
			if (c.hitPoint.Z > tmpExpandedAABB.Max.Z) outcode2 |= 0x04;

			// The order is important here !!! AABB must be tested fist!!!

			float distSq = 0;
			centerOffset = boundingSphere.Center - e.Center;
			Vector3.Dot(ref centerOffset, ref centerOffset, out distSq);
			float maxDist = boundingSphere.Radius + e.Radius;

			// This check is strict, so spheres exactly touching pass here, while CollisionSphere
			// rejects them.
			if (distSq > (maxDist * maxDist)) return false;

			ClosestPoint(ref e, out closestPoint);
			c.normal = e.Center - closestPoint;
			Vector3.Transform(ref c.normal, ref matWorldRotation, out c.normal);
		
			float result = c.normal.Length() / e.Radius;

			if (result < 1.0f)
			{
				c.depth = e.Radius - (result * e.Radius);
				c.hitPoint= closestPoint;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each coordinate of the centre is clamped into the box on its own axis, so the order of
		/// the three axes does not change the result.
		/// </summary>
		public void ClosestPoint (ref BoundingSphere e, out Vector3 c)
		{
			c = e.Center;

			if (e.Center.X < aabb.Min.X)
				c.X = aabb.Min.X;
			else if (e.Center.X > aabb.Max.X)
				c.X = aabb.Max.X;

			if (e.Center.Z < aabb.Min.Z)
				c.Z = aabb.Min.Z;
			else if (e.Center.Z > aabb.Max.Z)
				c.Z = aabb.Max.Z;

			if (e.Center.Y < aabb.Min.Y)
				c.Y = aabb.Min.Y;
			else if (e.Center.Y > aabb.Max.Y)
				c.Y = aabb.Max.Y;
		}

		/// <summary>
		/// These statics are shared scratch space; GetNormalFromPoint returns normal as a Vector3
		/// value, so the caller gets a copy that later calls don't overwrite.
		/// </summary>
		static Vector3 normal = Vector3.Zero;
		static Vector3 extents = Vector3.Zero;
		static Vector3 center = Vector3.Zero;

		/// <summary>
		/// Picks the axis whose extent is closest to the point's coordinate relative to the box
		/// centre. Ties keep the earlier axis in X, Y, Z order.
		/// </summary>
		public Vector3 GetNormalFromPoint(Vector3 point)
		{
			float minBoxDist = float.MaxValue;
			normal.X = 0.0f; normal.Y = 0.0f; normal.Z = 0.0f;
			
			// calculate sides
			extents.X = (aabb.Max.X - aabb.Min.X) * 0.5f;
			extents.Y = (aabb.Max.Y - aabb.Min.Y) * 0.5f;
			extents.Z = (aabb.Max.Z - aabb.Min.Z) * 0.5f;
			center.X = aabb.Min.X + extents.X;
			center.Y = aabb.Min.Y + extents.Y;
			center.Z = aabb.Min.Z + extents.Z;
			// For box (0,0,0)-(10,10,10) and point (10,5,3), the relative point is (5,0,-2); the
			// distances are X 0, Y 5 and Z 3, so (1,0,0) comes back.
			point -= center;

			// back face
			float boxDist = Math.Abs(extents.X - Math.Abs(point.X));
			if (boxDist < minBoxDist)
			{
				minBoxDist = boxDist;
				// Math.Sign gives 0 when the relative coordinate is 0, so the chosen axis can
				// yield a zero normal.
				normal = Math.Sign(point.X) * Vector3.UnitX;
			}

			// closest to vertical
			boxDist = Math.Abs(extents.Y - Math.Abs(point.Y));
			if (boxDist < minBoxDist)
			{
				minBoxDist = boxDist;
				normal = Math.Sign(point.Y) * Vector3.UnitY;
			}

			// closest to side
			boxDist = Math.Abs(extents.Z - Math.Abs(point.Z));
			if (boxDist < minBoxDist)
			{
				minBoxDist = boxDist;
				normal = Math.Sign(point.Z) * Vector3.UnitZ;
			}
			return normal;
		}

	}
}
