// Stand-in for BEPUphysics 0.x: BEPUphysics.DataStructures.TriangleMesh (headless; written from the game's calls).

namespace BEPUphysics.DataStructures
{
    /// <summary>Vertices and a triangle list of indices into them (both may be empty).</summary>
    public class TriangleMesh
    {
        internal readonly StaticTriangleGroup.StaticTriangleGroupVertex[] m_Vertices;
        internal readonly int[] m_Indices;

        /// <summary>Wraps the arrays; every three indices make a triangle.</summary>
        public TriangleMesh(StaticTriangleGroup.StaticTriangleGroupVertex[] vertices, int[] indices)
        {
            m_Vertices = vertices;
            m_Indices = indices;
        }
    }
}
