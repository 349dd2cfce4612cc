namespace Engine
{
    /// <summary>
    /// One waypoint on the open or closed list of the waypoint route search (WaypointPathing). A
    /// class: nodes point to their parents and are changed while the list is walked.
    /// </summary>
    public class OpenListNode
    {
        /// <summary>Open or closed (WaypointPathing's FLG_ values).</summary>
        public byte flag;
        public OpenListNode parent;
        public float gCost;
        public float fCost;
        public float hCost;
        public WayPointObject waypoint;
    }
}
