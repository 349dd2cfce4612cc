namespace Engine
{
    /// <summary>
    /// One entry of the grid path finder's open list (Pathing). A struct, because the list is an
    /// array whose entries are written in place.
    /// </summary>
    public struct OpenList
    {
        /// <summary>The grid cell's flat index.</summary>
        public int index;
        /// <summary>The open list entry this one was reached from.</summary>
        public int parent;
        public NodeVector n;
        public int gCost;
        public int fCost;
        public int hCost;
    }
}
