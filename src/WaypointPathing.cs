/*
 * Builds a waypoint routing table and answers next-hop queries for bots. SetWaypointGraph gathers
 * all waypoints and runs A* between every pair. For each link it stores the ids of the ends that
 * link leads toward, then sorts those id lists. Waypoints are also bucketed into an 8 by 8 grid
 * over their padded X-Z bounds. GetNextWaypoint finds the waypoints nearest the bot and its target
 * within their grid cells, then looks up the link whose id list holds the target's waypoint. All
 * state is static and shared, and the graph must be built before any query.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Engine
{
    public class WaypointPathing
    {
        /// <summary>
        /// PlotRoute marks each node in its single list as FLG_OPEN or FLG_CLOSED.
        /// </summary>
        private const byte FLG_CLEAR = 0;
        private const byte FLG_WALKABLE = 1;
        private const byte FLG_OPEN = 3;
        private const byte FLG_CLOSED = 5;
        /// <summary>
        /// 8 by 8 grid; GetNextWaypoint clamps cell coordinates to 0..7, which matches these sizes
        /// only while both stay 8.
        /// </summary>
        private static int dimXGrid = 8;
        private static int dimZGrid = 8;
        /// <summary>
        /// Cell width on X and Z, recomputed from the waypoint bounds by SetWaypointList.
        /// </summary>
        private static float xGridSize = 1.0f;
        private static float zGridSize = 1.0f;
        /// <summary>
        /// 64 cells, null until SetWaypointList fills them; GetNextWaypoint reads gridList[0], so
        /// it must not run first.
        /// </summary>
        private static GridNode[] gridList = new GridNode[dimXGrid * dimZGrid];

        private static List<WayPointObject> waypointList = new List<WayPointObject>();
        /// <summary>
        /// Static scratch shared by every call, so calls must not overlap.
        /// </summary>
        private static bool tmpHaveStart = false;
        private static bool tmpHaveEnd = false;
        private static WayPointObject tmpStart = null;
        private static WayPointObject tmpEnd = null;
        private static WayPointObject tmpCurObj = null;
        private static DestinationLinks tmpDstLinks = null;
        private static Vector3 tmpWaypoint = Vector3.Zero;
        /// <summary>
        /// Only waypoint objects have their link ids shifted by baseId; other objects are left
        /// alone.
        /// </summary>
        public static void AdjustObjectIdByBaseId(WorldObject obj, int baseId)
        {
            if (obj.Type == WorldObject.ObjectType.Waypoint)
                (obj as WayPointObject).AdjustLinkIdByBase(baseId);
        }

        /// <summary>
        /// Rebuilds the static waypoint list from every world object group and optionally empties
        /// each link's destination ids. It then lets each waypoint set its links against the full
        /// list, sorts every id list in ascending order and rebuilds the grid.
        /// </summary>
        public static void SetWaypointList(bool clear)
        {
            waypointList.Clear();
            foreach (WorldObject.GroupList itg in WorldObject.WorldObjectGroupList)
                foreach (WorldObject wo in itg.objs)
                    if (wo.Type == WorldObject.ObjectType.Waypoint)
                    {
                        WayPointObject wpo = wo as WayPointObject;

                        if (clear)
                            foreach (DestinationLinks dl in wpo.WaypointLinks)
                                dl.destId.Clear();

                        waypointList.Add(wpo);
                    }

            for (int i = 0; i < waypointList.Count; i++)
            {
                WayPointObject wpo = waypointList[i];

                wpo.SetNextLinks(waypointList);

                for (int j = 0; j < wpo.WaypointLinks.Count; j++)
                {

                    tmpDstLinks = wpo.WaypointLinks[j];

                    // A selection sort puts destId in ascending order, which GetNextWaypoint's
                    // range check and halving need. Example: [9, 2, 5] becomes [2, 9, 5] at k=0,
                    // then [2, 5, 9] at k=1.
                    for (int k = 0; k < tmpDstLinks.destId.Count; k++)
                    {
                        int lowest = tmpDstLinks.destId[k];

                        for (int m = k + 1; m < tmpDstLinks.destId.Count; m++)
                        {
                            if (tmpDstLinks.destId[m] < lowest)
                            {
                                tmpDstLinks.destId[k] = tmpDstLinks.destId[m];
                                tmpDstLinks.destId[m] = lowest;

                                lowest = tmpDstLinks.destId[k];
                            }
                        }
                    }
                }
            }

            // Start from extreme bounds so the first waypoint always replaces them; with no
            // waypoints the bounds stay inverted and the grid cells stay empty.
            Vector3 minDim = new Vector3(64000.0f, 64000.0f, 64000.0f);
            Vector3 maxDim = new Vector3(-64000.0f, -64000.0f, -64000.0f);
            foreach (WayPointObject wpo in waypointList)
            {
                if (minDim.X > wpo.translation.X)
                    minDim.X = wpo.translation.X;
                if (minDim.Y > wpo.translation.Y)
                    minDim.Y = wpo.translation.Y;
                if (minDim.Z > wpo.translation.Z)
                    minDim.Z = wpo.translation.Z;

                if (maxDim.X < wpo.translation.X)
                    maxDim.X = wpo.translation.X;
                if (maxDim.Y < wpo.translation.Y)
                    maxDim.Y = wpo.translation.Y;
                if (maxDim.Z < wpo.translation.Z)
                    maxDim.Z = wpo.translation.Z;
            }

            // 500 units of padding on every side keep each waypoint strictly inside the grid,
            // which the strict lower-edge test below needs.
            minDim -= new Vector3(500.0f, 500.0f, 500.0f);
            maxDim += new Vector3(500.0f, 500.0f, 500.0f);

            // Example: waypoints from X = 0 to 1000 give padded bounds of -500..1500 and cells 250
            // wide.
            xGridSize = (maxDim.X - minDim.X) / dimXGrid;
            zGridSize = (maxDim.Z - minDim.Z) / dimZGrid;

            int curGrid = 0;
            // Exactly 64 cells are built, counted rather than stepped in floats, whose rounding
            // can add or drop a column. Cells are stored X-major, as index x*8+z.
            for (int x = 0; x < dimXGrid; x++)
            {
                for (int z = 0; z < dimZGrid; z++)
                {
                    float cellMinX = minDim.X + x * xGridSize, cellMinZ = minDim.Z + z * zGridSize;
                    gridList[curGrid] = new GridNode();
                    gridList[curGrid].min.X = cellMinX;
                    // Y spans a fixed -1000..32000; the membership test below checks only X and Z.
                    gridList[curGrid].min.Y = -1000.0f;
                    gridList[curGrid].min.Z = cellMinZ;
                    gridList[curGrid].max.X = cellMinX + xGridSize;
                    gridList[curGrid].max.Y = 32000.0f;
                    gridList[curGrid].max.Z = cellMinZ + zGridSize;

                    foreach (WayPointObject wpo in waypointList)
                    {
                        // The lower edge is exclusive and the upper inclusive, so a waypoint on a
                        // shared edge joins only the cell whose upper edge it lies on.
                        if (wpo.translation.X > gridList[curGrid].min.X && wpo.translation.X <= gridList[curGrid].max.X)
                            if (wpo.translation.Z > gridList[curGrid].min.Z && wpo.translation.Z <= gridList[curGrid].max.Z)
                                gridList[curGrid].nodes.Add(wpo);
                    }

                    curGrid++;
                }
            }
        }

        /// <summary>
        /// Runs A* for every ordered pair of waypoints, which is O(n^2) searches; each search
        /// records the first hop toward its end in the link tables, which are sorted again after.
        /// </summary>
        public static void SetWaypointGraph(bool clearWaypointPathing)
        {
            // Old destination ids are cleared only when asked, so routes can be recorded afresh.
            SetWaypointList(clearWaypointPathing);

            foreach (WayPointObject wp1 in waypointList)
                foreach (WayPointObject wp2 in waypointList)
                    if (wp1 != wp2)
                        PlotRoute(wp1, wp2);

            // Runs again without clearing, to sort the ids PlotRoute appended and rebuild the
            // grid.
            SetWaypointList(false);
        }

        public void Update(GameTime gameTime, int qIndex)
        {
        }

        public void Draw(int qIndex)
        {
        }

        /// <summary>
        /// Sets bot.WaypointPosition. If both cells have waypoints and the two nearest differ, the
        /// start's link whose sorted ids hold the end's id gives the next hop, jittered on X and Z.
        /// If either cell is empty, the two match, or no link holds the id, the bot heads straight
        /// for TargetPosition.
        /// </summary>
        public static void GetNextWaypoint(IBotGroup bot)
        {
            // Cell coordinate is the offset from the grid's minimum corner divided by the cell
            // size, truncated, then clamped to 0..7. Example: min X -500, cells 250 wide, X 300
            // gives 800/250 = 3.2, so column 3.
            int SP_X = (int)((bot.Position.X - gridList[0].min.X) / xGridSize);
            int SP_Z = (int)((bot.Position.Z - gridList[0].min.Z) / zGridSize);
            int DT_X = (int)((bot.TargetPosition.X - gridList[0].min.X) / xGridSize);
            int DT_Z = (int)((bot.TargetPosition.Z - gridList[0].min.Z) / zGridSize);

            if (SP_X > 7)
                SP_X = 7;
            else if (SP_X < 0)
                SP_X = 0;
            if (SP_Z > 7)
                SP_Z = 7;
            else if (SP_Z < 0)
                SP_Z = 0;
            if (DT_X > 7)
                DT_X = 7;
            else if (DT_X < 0)
                DT_X = 0;
            if (DT_Z > 7)
                DT_Z = 7;
            else if (DT_Z < 0)
                DT_Z = 0;

            // The same X-major index as the grid build: x*8+z.
            int S_Grid_ID = SP_X * (dimXGrid) + SP_Z;
            int D_Grid_ID = DT_X * (dimZGrid) + DT_Z;

            tmpHaveStart = false;

            // Squared distances; only waypoints closer than 10000 units (100000000 squared) can be
            // picked.
            float dist = 100000000.0f;
            for (int i = 0; i < gridList[S_Grid_ID].nodes.Count; i++)
            {
                tmpCurObj = gridList[S_Grid_ID].nodes[i];

                float tmpDist = (tmpCurObj.translation - bot.Position).LengthSquared();

                if (tmpDist < dist)
                {
                    dist = tmpDist;
                    tmpStart = tmpCurObj;

                    tmpHaveStart = true;
                }

            }

            dist = 100000000.0f;
            tmpHaveEnd = false;
            for (int i = 0; i < gridList[D_Grid_ID].nodes.Count; i++)
            {
                tmpCurObj = gridList[D_Grid_ID].nodes[i];

                float tmpDist = (tmpCurObj.translation - bot.TargetPosition).LengthSquared();

                if (tmpDist < dist)
                {
                    dist = tmpDist;
                    tmpEnd = tmpCurObj;

                    tmpHaveEnd = true;
                }

            }

            if (tmpHaveStart && tmpHaveEnd)
            {
                // Bot and target share a nearest waypoint, so the bot goes straight to the target.
                if (tmpStart == tmpEnd)
                {
                    bot.WaypointPosition = bot.TargetPosition;
                    return;
                }

                for (int i = 0; i < tmpStart.WaypointLinks.Count; i++)
                {
                    tmpDstLinks = tmpStart.WaypointLinks[i];
                    int dstCount = tmpDstLinks.destId.Count;

                    // destId is sorted ascending, so an end id outside first..last cannot be on
                    // this link, nor on one that lies on no route and holds no ids.
                    if (dstCount == 0 || tmpEnd.Id < tmpDstLinks.destId[0]
                    || tmpEnd.Id > tmpDstLinks.destId[dstCount - 1])
                        continue;

                    // Halving: scan the upper half if the end id is at least the middle entry,
                    // else the lower half. Example: ids [2, 5, 9, 14] with end 9: index 2 holds 9,
                    // so indices 2..3 are scanned; end 5 scans 0..1.
                    int rs = 0, re = dstCount / 2;

                    if (tmpEnd.Id >= tmpDstLinks.destId[re])
                    {
                        rs = re;
                        re = dstCount;
                    }

                    for (int j = rs; j < re; j++)
                    {
                        int id = tmpDstLinks.destId[j];

                        if (id == tmpEnd.Id)
                        {
                            tmpWaypoint = tmpDstLinks.next.translation;

                            // A random offset in -50..50 on X and Z spreads out bots that share a
                            // hop.
                            tmpWaypoint.X += ((float)EngineGame.randNum.NextDouble() - 0.5f) * 100.0f;
                            tmpWaypoint.Z += ((float)EngineGame.randNum.NextDouble() - 0.5f) * 100.0f;

                            bot.WaypointPosition = tmpWaypoint;

                            return;
                        }
                    }
                }
            }

            // Fallback for empty cells, or for a target that no recorded link reaches.
            bot.WaypointPosition = bot.TargetPosition;
        }

        /// <summary>
        /// A* from start to end over waypoint links, with straight-line distances as costs. One
        /// list holds every node, flagged open or closed, and the start is closed from the outset.
        /// On reaching end, it walks the parent chain back and adds end.Id to the link each
        /// waypoint on the path uses toward the next. Every waypoint along the route learns the
        /// hop, not only start, and an id already present is not added twice.
        /// </summary>
        public static void PlotRoute(WayPointObject start, WayPointObject end)
        {
            bool notDone = true;
            ArrayList openList = new ArrayList();

            OpenListNode rootNode = new OpenListNode();
            rootNode.flag = FLG_CLOSED;
            rootNode.parent = null;
            rootNode.gCost = 0.0f;
            rootNode.fCost = 0.0f;
            rootNode.hCost = 0.0f;
            rootNode.waypoint = start;

            openList.Add(rootNode);

            WayPointObject curWaypointNode = start;

            while (notDone)
            {
                // Expands the node just closed; rootNode is its list entry and curWaypointNode its
                // waypoint.
                foreach (DestinationLinks dl in curWaypointNode.WaypointLinks)
                {
                    WayPointObject nextWaypoint = dl.next as WayPointObject;

                    bool processedWaypoint = false;
                    foreach (OpenListNode oln in openList)
                    {
                        // Already listed: a closed node is skipped, and an open one may be relaxed
                        // below.
                        if (oln.waypoint == nextWaypoint)
                        {
                            processedWaypoint = true;

                            // already open... check whether reaching it through the current node is cheaper
                            if (oln.flag == FLG_OPEN)
                            {
                                //find g cost
                                float gCost = (nextWaypoint.translation - curWaypointNode.translation).Length() + rootNode.gCost;

                                if (gCost < oln.gCost)
                                {
                                    oln.parent = rootNode;
                                    oln.gCost = gCost;
                                    oln.fCost = gCost + oln.hCost;
                                }
                            }

                            break;
                        }
                    }

                    // New node: h is the straight-line distance to end, and g is the parent's g
                    // plus the edge length.
                    if (!processedWaypoint)
                    {
                        OpenListNode oln = new OpenListNode();
                        oln.flag = FLG_OPEN;
                        oln.parent = rootNode;
                        oln.waypoint = nextWaypoint;
                        // Calculate costs
                        float hCost = (nextWaypoint.translation - end.translation).Length();

                        oln.gCost = (nextWaypoint.translation - curWaypointNode.translation).Length() + rootNode.gCost;
                        oln.fCost = oln.gCost + hCost;
                        oln.hCost = hCost;

                        openList.Add(oln);
                    }
                }

                // Picks the open node with the lowest f. A node with f of 1000000 or more is never
                // chosen, so the search then stops as if end were unreachable.
                float minCost = 1000000.0f;
                OpenListNode minNode = null;
                foreach (OpenListNode oln in openList)
                {
                    if (oln.flag == FLG_OPEN)
                    {
                        if (oln.fCost < minCost)
                        {
                            minCost = oln.fCost;
                            minNode = oln;
                        }
                    }
                }

                if (minNode != null)
                {
                    if (minNode.waypoint == end)
                    {
                        // Done
                        notDone = false;

                        rootNode = minNode.parent;
                        WayPointObject child = minNode.waypoint;

                        // Walks back toward start; for each ancestor it finds the link to child
                        // and appends end.Id unless it is already there.
                        while (rootNode != null)
                        {
                            curWaypointNode = rootNode.waypoint;

                            foreach (DestinationLinks dl in curWaypointNode.WaypointLinks)
                            {
                                if ((WayPointObject)dl.next == child)
                                {
                                    bool pthExist = false;
                                    for (int i = 0; i < dl.destId.Count; i++)
                                    {
                                        if (dl.destId[i] == end.Id)
                                        {
                                            pthExist = true;
                                            break;
                                        }
                                    }

                                    if (pthExist)
                                        break;

                                    dl.destId.Add(end.Id);

                                    break;
                                }
                            }

                            child = rootNode.waypoint;
                            rootNode = rootNode.parent;
                        }
                    }
                    else
                    {
                        // Not the end: close this node and expand it in the next round.
                        minNode.flag = FLG_CLOSED;
                        rootNode = minNode;
                        curWaypointNode = minNode.waypoint;
                    }
                }
                else
                {
                    // No open node is left, so end is unreachable and no ids are recorded.
                    notDone = false;
                }


            }
        }


    }
}
