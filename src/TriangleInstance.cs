/*
 * Holds a triangle mesh's index and vertex arrays with primitive and vertex counts; the counts
 * start at zero and the arrays start null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Engine
{
    public class TriangleInstance
    {
        public int numPrim = 0;
        public int numVert = 0;
        public int[] indices;
        public Vector3[] vertices;
    }
}
