using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// One cell of WaypointPathing's grid: its bounds and the waypoints inside it.
    /// </summary>
    public class GridNode
    {
        public Vector3 min;
        public Vector3 max;
        public List<WayPointObject> nodes = new List<WayPointObject>();
    }
}
