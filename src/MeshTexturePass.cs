namespace Engine
{
    /// <summary>
    /// Which texture slot of the prop shader a mesh uses. A new MeshTag must be in neither pass,
    /// so None comes first.
    /// </summary>
    public enum MeshTexturePass
    {
        None,
        TexturePass1,
        TexturePass2
    }
}
