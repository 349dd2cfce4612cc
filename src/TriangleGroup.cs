/*
 * A BEPUphysics static triangle group that carries a MaterialType alongside the triangle mesh
 * passed to the base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using BEPUphysics.DataStructures;
using BEPUphysics;

namespace Engine
{
    public class TriangleGroup : StaticTriangleGroup
    {
        public MaterialType materialType;
        public TriangleGroup( TriangleMesh e, MaterialType t) : base(e)
        {
            materialType = t;
        }
        
    }
}
