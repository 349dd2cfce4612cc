/*
 * One cell of the level's prop grid: an axis-aligned box plus the props that touch it. The list is
 * created empty so the level loader can add props straight away.
 */
using System.Collections.Generic; 
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Graphics; 
using BEPUphysics;
using System.Collections.Generic;
using Microsoft.Xna.Framework; 
using Microsoft.Xna.Framework.Content; 
using Microsoft.Xna.Framework.Graphics; 
using BEPUphysics; 
using BEPUphysics.DataStructures;

namespace Engine 
{ 
	public class ObjectGridCls 
	{ 
		public BoundingBox bBox; 
		public List<XBoxPropObject> props;

        public ObjectGridCls()
        {
            props = new List<XBoxPropObject>();            
        }   
	} 
} 
