/*
 * A spatial cell bounded by min and max corners that holds the props assigned to it; the prop list
 * starts empty.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public class PhysicsGrid
    {
        public Vector3 min;
        public Vector3 max;
        public List<XBoxPropObject> props = new List<XBoxPropObject>();
        public PhysicsGrid() { }
    }
}
