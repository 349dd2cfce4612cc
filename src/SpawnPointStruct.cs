using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// A spawn point's precomputed route, as Bot.UpdateAStar reads it.
    /// </summary>
    public struct SpawnPointStruct
    {
        public int routeBufferCount;
        public Vector3[] routeBuffer;
    }
}
