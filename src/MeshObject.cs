/*
 * Stores a mesh as an array of triangles, each with a unit plane normal and a plane offset,
 * together with a bounding sphere. It also tests spheres and rays against that mesh. SetFromMesh
 * has to run first, because it sets the triangle count, the triangles and the sphere that both
 * tests read. Both tests write their per-triangle hits into one static scratch array that every
 * MeshObject shares, then merge those hits into the caller's CollisionStruct.
 */
using System; 
using Microsoft.Xna.Framework; 

namespace Engine 
{ 
	public struct MeshObject 
	{ 
		private int numPrim; 
		private int numVert; 

		public MeshTriangles[] meshTris; 

		public BoundingSphere boundingSphere;

		/// <summary>
		/// This scratch array is shared by every instance and holds six slots. The sphere test
		/// fills up to six of them and the ray test up to three.
		/// </summary>
		private static CollisionStruct[] collision = new CollisionStruct[6]; 

		public struct MeshTriangles
		{
			public Vector3[] p;
			public Vector3 n;
			public float offset;
		}
		
		/// <summary>
		/// Each primitive reads three consecutive shorts, so indexBuff needs at least 3 * nprim
		/// entries. Every index must also fall inside vertxBuff.
		/// </summary>
		public void SetFromMesh(ref VertexFormat[] vertxBuff, ref short[] indexBuff, int nvert, int nprim)  
		{ 
			numPrim = nprim; 
			numVert = nvert; 

		meshTris = new MeshTriangles[numPrim]; 

		math.ComputeBoundingShere(ref vertxBuff, nvert, ref boundingSphere); 

		int index = 0; 
		int triNum = 0;
		for (int i = 0; i < numPrim; i++)
		{
			int i0 = indexBuff[index++];
			int i1 = indexBuff[index++];
			int i2 = indexBuff[index++];

			Vector3 v0 = vertxBuff[i0].pos;
			Vector3 v1 = vertxBuff[i1].pos;
			Vector3 v2 = vertxBuff[i2].pos;

			meshTris[triNum].p = new Vector3[3];
			meshTris[triNum].p[0] = v0;
			meshTris[triNum].p[1] = v1;
			meshTris[triNum].p[2] = v2;

			Vector3 edge0 = v1 - v0;
			Vector3 edge1 = v2 - v0;
			// The operand order sets which way the normal faces. With v0=(0,0,0), v1=(1,0,0) and
			// v2=(0,0,1), the product (0,0,1)x(1,0,0) gives (0,1,0), which points up.
			Vector3.Cross(ref edge1, ref edge0, out meshTris[triNum].n);
			meshTris[triNum].n.Normalize();

			Vector3.Dot(ref meshTris[triNum].n, ref v0, out meshTris[triNum].offset);
			// The offset is -n.v0, so n.p + offset is zero for every point p on the plane. With
			// n=(0,1,0) and v0=(0,5,0), the offset is -5.
			meshTris[triNum].offset = meshTris[triNum].offset * (-1.0f); 

			triNum++;
		}
        } 
         
          
        public bool CollisionSphere(ref BoundingSphere sphere, ref CollisionStruct collStruct, ref Matrix matWorldRotation)                 { 
		int numCollisions = 0; 
		float sqdistance = 0.0f;
		Vector3 vec = boundingSphere.Center - sphere.Center;
		Vector3.Dot(ref vec, ref vec, out sqdistance);
		float sumRadius = (boundingSphere.Radius + sphere.Radius);
		// Comparing squared values means no square root is needed. For radii 10 and 20 with
		// centers 40 apart, 1600 > 900, so the test returns false before touching any triangle.
		if (sqdistance > sumRadius * sumRadius)
		{
			return false;
		}

		for (int i = 0; i < numPrim; i++)
		{
			// A triangle that misses leaves its slot unclaimed, and the next triangle overwrites
			// it, because numCollisions only grows on a hit.
			math.ClosestPointOnTriangle(ref meshTris[i], ref sphere, ref collision[numCollisions]);
			// This vector runs from the closest point to the sphere center and is then rotated
			// into world orientation.
			collision[numCollisions].normal = sphere.Center - collision[numCollisions].hitPoint;
			Vector3.Transform(ref collision[numCollisions].normal, ref matWorldRotation, out collision[numCollisions].normal);
						// Distance over radius, so below 1 means the closest point lies inside the
						// sphere.
						float dist = collision[numCollisions].normal.Length() / sphere.Radius;  
			
			if (dist < 1.0f)
			{
				// Radius 10 and a point 5 away gives ratio 0.5 and depth 5.
				collision[numCollisions].depth = sphere.Radius - dist * sphere.Radius;
				numCollisions++;
				// The loop stops once six hits are stored, which fills the six-slot scratch array.
				if (numCollisions > 5)
				{
					break;
				}
			}
		}

		if (numCollisions > 0)
		{
			float depth = 0.0f;
			Vector3 normal = Vector3.Zero;
			for (int i = 0; i < numCollisions; i++)
			{
				depth += collision[i].depth;
				normal += collision[i].normal;
			}
			// The depth is the average over all hits. The normal is the raw sum without
			// normalizing, so its length grows with the number of hits.
			collStruct.depth = depth / numCollisions;
			collStruct.normal = normal;
			return true;
		}

		return false; 
		}

		public bool CollisionRay(ref Ray ray, ref CollisionStruct collStruct)         
		{         
			int numCollisions = 0;

			for (int i = 0; i < numPrim; i++)
			{
				if (math.IntersectRayTriangle(ref meshTris[i], ref ray, ref collision[numCollisions]))
				{
					numCollisions++;
					// The loop stops after three hits.
					if (numCollisions > 2)
					{
						break;
					}
				}
			}

			if (numCollisions > 0)
			{
				// The nearest hit is the smallest lineParameter. For hits at 50, 12 and 80 the
				// result is 12.
				float closestDist = 32000.0f;
				for (int i = 0; i < numCollisions; i++)
				{
					if (collision[i].lineParameter < closestDist)
					{
						closestDist = collision[i].lineParameter;
					}
				}

				collStruct.lineParameter = closestDist;
				return true;
			}

			return false; 
		}


	} 
} 
