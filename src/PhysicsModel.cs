/*
 * Bundles a Model with a part count and its ragdoll part array, with no logic of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
	public class PhysicsModel
	{
		public int numParts;
		public Model model;
        public RogdollParts[] ragdollParts;
	}
}
