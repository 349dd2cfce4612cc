using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// One buffered frame of a player's camera, light and visibility state (player.qBuffer holds
    /// two, indexed by the data queue slot): the update thread writes one while the draw thread
    /// reads the other. Fields, because callers write them in place and pass them by ref.
    /// </summary>
    public struct PlayerDataBuffer
    {
        // Camera
        public Vector3 pos;
        public Vector3 dir;
        public Vector3 angles;
        public Vector3 newPos;
        public Matrix view;
        public Matrix weapon;
        public Matrix uiViewProjection;
        public BoundingFrustum frustum;

        // The two shadow-casting lights
        public Vector3 lightPos;
        public Matrix lightView;
        public Matrix lightProjection;
        public Matrix lightView2;
        public Matrix lightProjection2;
        public BoundingFrustum lightFrustum;
        public BoundingFrustum lightFrustum2;

        // The props inside the view and the two light frustums, and how many of each
        public XBoxPropObject[] ViewFrustumList;
        public XBoxPropObject[] LightFrustumList;
        public XBoxPropObject[] LightFrustumList2;
        public int numViewList;
        public int numShadowList;
        public int numShadowList2;
    }
}
