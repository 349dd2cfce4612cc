using Microsoft.Xna.Framework;

namespace Engine
{
    /// <summary>
    /// One contact or ray hit. A struct of fields, because the collision code fills arrays of it
    /// in place and passes its fields by ref and out.
    /// </summary>
    public struct CollisionStruct
    {
        /// <summary>Penetration depth of a contact, or distance from the ray origin of a hit.</summary>
        public float depth;
        public Vector3 hitPoint;
        /// <summary>Where the hit lies along the ray, in ray lengths.</summary>
        public float lineParameter;
        public MaterialType materialType;
        public Vector3 normal;
        /// <summary>The collision mesh's tag that was hit.</summary>
        public MeshTag collisionObject;
        /// <summary>The world object that owns the mesh hit.</summary>
        public WorldObject physicsObject;
    }
}
