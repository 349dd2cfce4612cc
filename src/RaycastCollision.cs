/*
 * Plain result record for a ray test, holding hit flags, squared hit distance, force, axis,
 * position, normal, material, and the bone and bot struck. The three flags start false.
 */
using Microsoft.Xna.Framework;

namespace Engine
{
    public class RaycastCollision
    {
        public bool haveHit = false;
	    public bool hitOnBot = false;
        public bool hitBoundingShpere = false;
	    public float hitDstSqr;
        public float hitForce;
        public Vector3 hitAxis;
        public Vector3 hitPosition;
        public Vector3 hitNormal;
        public MaterialType material;
        public PhysicsBoneMap hitBone;
        public Bot hitBot;
    }
}
