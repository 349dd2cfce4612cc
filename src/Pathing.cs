using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
	// Simple Path Finding
	// Notes:
	// This is a best first search pathing scheme.
	// It's really not all that fast. We need to implement a few things to increase speed.
	// Also, for better performance, limit the number of nodes examined with a distance test.
	// You don't want to evaluate a path to a node that is on the opposite side of the map.

	public struct NodeVector
	{
		/// <summary>
		/// The grid is indexed as x * size + z, so x is the major axis.
		/// </summary>
		public int x;	// North/South
		public int z;	// Up/Down;

		public NodeVector(int ex, int ez) { x = ex; z = ez; }
		public int Index(int size) { return x * size + z; }
	}

	public class Pathing
	{
		/// <summary>
		/// Values are distinct so one byte holds both terrain and search state per node; anything
		/// other than zero is walkable terrain.
		/// </summary>
		const byte FLG_CLEAR = 0;		// Cannot traverse
		const byte FLG_WALKABLE = 1;	// Free to traverse
		const byte FLG_OPEN = 3;		// On the open list
		const byte FLG_CLOSED = 5;	// Already traversed - no need to process again

		/// <summary>
		/// The world covered is 256 nodes of 128 units, 32768 units per axis.
		/// </summary>
		const int nodeSize = 128;
		const int sizeX = 256;
		const int sizeZ = 256;

		/// <summary>
		/// Caps every node ever opened, not just the final route length.
		/// </summary>
		const int maxOpenList = 1024;		// Maximum path length

		static NodeVector[] neighborList = new NodeVector[8]
		{
              new NodeVector(-1, -1),  // South West
              new NodeVector(0 , -1),  //      West
              new NodeVector(1 , -1),  // North West

              new NodeVector(-1,  0),  // South
              new NodeVector(1 ,  0),  // North

              new NodeVector(-1,  1),  // South East
              new NodeVector(0,   1),  //      East
              new NodeVector(1,   1)   // North East
		};

		/// <summary>
		/// Orthogonal steps cost 10 and diagonals 14, about 10 times the square root of 2; order
		/// must match neighborList.
		/// </summary>
		static int[] NodeCost = new int[8] { 14, 10, 14, 10, 10, 14, 10, 14 };

		static byte[] pData;
		static OpenList[] openList;

		static NodeVector startXZ = new NodeVector();
		static NodeVector destXZ = new NodeVector();
		static NodeVector curXZ = new NodeVector();
		static NodeVector neighborXZ = new NodeVector();

		public static void Initialize()
		{
			Vector3 normal = Vector3.UnitY;
			Vector3 pnt = Vector3.Zero;

			openList = new OpenList[maxOpenList];

			//
			// Pathing Mask
			//
			// pData : Flag Set for each node
			//      CLEAR = 0;
			//	    WALKABLE = 1;
			//      OPEN = 3;
			//      CLOSED = 5;
			//
			// The size of the array is (sizeX * sizeZ)
			//

			pData = new byte[sizeX * sizeZ];

			// clear this puppy out
			for (int i = 0; i < (sizeX * sizeZ); i++)
				pData[i] = FLG_CLEAR;

			// Load the pathing mask
			// mark anything that is flat as walkable
			for (int x = 0; x < sizeX; x++)
				for (int z = 0; z < sizeZ; z++)
				{
					pnt.X = x * nodeSize;
					pnt.Y = 0.0f;
					pnt.Z = z * nodeSize;
					// Only the returned normal is used; a node counts as walkable when its slope
					// is under roughly 26 degrees from vertical.
					heightmap.GetHeight(ref pnt, out normal);

					if (Vector3.Dot(normal, Vector3.UnitY) > 0.9f)
					{
						int pos = x * sizeX + z;
						pData[pos] = FLG_WALKABLE;
					}
				}
		}

		public void Update(GameTime gameTime, int qIndex)
		{
		}

		public void Draw(int qIndex)
		{
		}

		// Best first (A* style) pathing algo
		public static int GetPath(ref Vector3 start, ref Vector3 dest, Vector3[] route)
		{
			bool search = true;
			int v = 0;

			// convert the start and destinations to node indicies
			startXZ.x = (int)start.X / nodeSize;
			startXZ.z = (int)start.Z / nodeSize;
			int startIndex = (startXZ.x * sizeX) + (startXZ.z);

			destXZ.x = (int)dest.X / nodeSize;
			destXZ.z = (int)dest.Z / nodeSize;
			int destIndex = (destXZ.x * sizeX) + (destXZ.z);

			// if either the start or destination are not walkable, fail te path now
			if ((pData[startIndex] == FLG_CLEAR) || (pData[destIndex] == FLG_CLEAR)) return 0;

			// Add the starting point to the openlist;
			pData[startIndex] = FLG_CLOSED;

			openList[v].index = startIndex;
			openList[v].parent = 0;
			openList[v].n.x = startXZ.x;
			openList[v].n.z = startXZ.z;
			openList[v].gCost = 0;
			openList[v].fCost = 0;
			openList[v].hCost = 0;

			int prev = v;
			v++;
			int cur	= startIndex;

			curXZ.x = startXZ.x;
			curXZ.z = startXZ.z;

			while (search)
			{
				for (int i = 0; i < 8; i++)	// N S E W NE NW SE SW
				{
					neighborXZ.x = curXZ.x + neighborList[i].x;
					neighborXZ.z = curXZ.z + neighborList[i].z;
					int neighbor = neighborXZ.Index(sizeX);

					// Is this point inside the grid come on?
					if ((neighborXZ.x < 0) || (neighborXZ.x >= sizeX) || (neighborXZ.z < 0) || (neighborXZ.z >= sizeZ)) continue;

					if (pData[neighbor] == FLG_WALKABLE)
					{
						pData[neighbor] = FLG_OPEN;

						openList[v].index = neighbor;
						openList[v].parent = prev;
						openList[v].n = neighborXZ;

						// calcualte F/G/H values
						int hCost = 0;
						int nx = Math.Abs(neighborXZ.x - destXZ.x);
						// The heuristic is the diagonal distance from the neighbour to the
						// destination, in the step costs.
						int nz = Math.Abs(neighborXZ.z - destXZ.z);
						if (nx > nz) hCost = ((14 * nz) + (10 * (nx - nz)));	// diag + leftover
						else hCost = (14 * nx) + (10 * (nz - nx));				// diag + leftover


						openList[v].gCost = NodeCost[i] + openList[prev].gCost;	// g cost cost of node plus parents cost
						openList[v].fCost = openList[v].gCost + hCost;			// f is cost of this node and heuristic
						openList[v].hCost = hCost;								// h is the heuristic

						v = (v+1);

						// if we filled up the list, end the search
						if (v >= maxOpenList)
						{
							search = false;
							break;
						}
					}

					if (pData[neighbor] == FLG_OPEN)
					{
						// check to see if we have a better path to this node
						for (int j = 0; j < v; j++)
						{
							if (openList[j].index == neighbor)
							{
								int g = NodeCost[i] + openList[prev].gCost;
								if (g < openList[j].gCost)
								{
									// change parent
									openList[j].parent = prev;

									// recalculate G H F;
									openList[j].gCost = g;
									openList[j].fCost = g + openList[j].hCost;
									break;
								}

							}
						}
					}
				}

				// Find the open node with the smallest F and close it out
				int F = 14 * sizeX * sizeZ;
				int index = -1;
				for (int i = 0; i < v; i++)
				{
					int idx = openList[i].index;
					if (pData[idx] == FLG_OPEN)
					{
						if (openList[i].fCost < F)
						{
							index = i;
							F = openList[i].fCost;
						}
					}
				}

				if (index > -1)
				{
					int next = openList[index].index;
					pData[next] = FLG_CLOSED;
					prev = index;
					cur = next;
					curXZ = openList[index].n;
					if (cur == destIndex) search = false;
				}
				else
				{
					search = false;
				}
			}

			// evaluate the list backwards and fill up the route
			int count = 0;

			if (cur == destIndex)
			{
				int i = prev;
				// Entry 0 is the start, so the walk stops before adding it. The route comes out
				// destination first and route must hold up to maxOpenList entries.
				while (i > 0)
				{
					route[count].X = openList[i].n.x * nodeSize;
					route[count].Z = openList[i].n.z * nodeSize;
					route[count].Y = 0.0f;
					count++;
					i = openList[i].parent;
				}
			}

			// clean out the pathing mask for the next call
			for (int i = 0; i < v; i++)
			{
				int idx = openList[i].index;
				pData[idx] = FLG_WALKABLE;
			}
			return count;
		}
	}
}
