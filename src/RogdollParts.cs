/*
 * Stores one ragdoll part's dynamics handle, its translation, its local and world matrices, and
 * its up and forward vectors, and exposes them through the TransformObject members. Each property
 * reads and writes its backing field directly. Setting Translation therefore leaves the transform
 * matrix as it was, and the vector and the matrix stay independent unless callers keep them in
 * step.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BEPUphysics;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;

namespace Engine
{
	public class RogdollParts : TransformObject
	{
        public DynamicPhysics dynamics;
		public Vector3 translation = Vector3.Zero;
		public Matrix transform = Matrix.Identity;
        public Matrix worldTransform = Matrix.Identity;
        private Vector3 upVector;
        private Vector3 forwardVector;

        public Vector3 Up
        {
            get
            {
                return this.upVector;
            }
            set
            {
                this.upVector = value;
            }
        }
        public Vector3 Forward
        {
            get
            {
                return this.forwardVector;
            }
            set
            {
                this.forwardVector = value;
            }
        }

	    public Vector3 Translation
	    {
	        get { return translation; }
	        set { translation = value; }
	    }

	    public Matrix Transform
	    {
	        get { return transform; }
	        set { transform = value; }
	    }
	}
}
