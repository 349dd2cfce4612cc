namespace Engine
{
    /// <summary>
    /// How a model mesh is drawn, found from its name. The values index the render type name
    /// tables of WorldObject and XBoxPropObject ("norenderable", "physics", "normal", "cutout",
    /// "foilage", "decal", "_bb_", "phys"), so the order must stay.
    /// </summary>
    public enum MeshRenderType
    {
        NonRenderable,
        Physics,
        Normal,
        Cutout,
        Foilage,
        Decal,
        /// <summary>Billboard ("_bb_"); SetMeshRenderType turns it into Cutout.</summary>
        Billboard,
        PhysProp
    }
}
