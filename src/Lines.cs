/*
 * Queues coloured line segments and draws them in screen space. Vertices go into two independent
 * queues chosen by qIndex (0 or 1), each holding up to 256 lines. Draw renders a queue as a line
 * list and then empties it. The static effect and vertex declaration are built from
 * EngineGame.GetDevice() when the class is first touched, so the device must exist by then.
 * Initialize must run before Add, because it allocates the vertex arrays.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;

namespace Engine
{
    public class Lines
    {
        /// <summary>
        /// Per queue; each line takes two vertices, so each array holds 512 entries.
        /// </summary>
        public const int MAX_LINES = 256;

        /// <summary>
        /// Number of lines currently queued, one counter per qIndex.
        /// </summary>
        private static int[] numLines = new int[2];
        private static VertexPositionColor[][] pointList = new VertexPositionColor[2][];
        private static BasicEffect effect = new BasicEffect(EngineGame.GetDevice(), null);
        private static VertexDeclaration vertexDeclaration = new VertexDeclaration(EngineGame.GetDevice(), VertexPositionColor.VertexElements);
        private static Vector3 tmpVec0 = Vector3.Zero;
        private static Vector3 tmpVec1 = Vector3.Zero;

        public static void Initialize()
        {
            effect.World = Matrix.Identity;
            effect.View = Matrix.Identity;
            // Top is 0 and bottom is the viewport height, so positions are in pixels with y
            // growing downward, sized to the viewport at the time Initialize runs.
            effect.Projection = Matrix.CreateOrthographicOffCenter(0, EngineGame.GetDevice().Viewport.Width,
                EngineGame.GetDevice().Viewport.Height, 0, 0, 1);
            effect.VertexColorEnabled = true;

            numLines[0] = 0;
            numLines[1] = 0;

            pointList[0] = new VertexPositionColor[MAX_LINES * 2];
            pointList[1] = new VertexPositionColor[MAX_LINES * 2];

            // Covers the first MAX_LINES vertices; Add writes both position and colour for every
            // vertex it uses, so these are only starting values.
            for (int j = 0; j < MAX_LINES; ++j)
            {
                pointList[0][j].Position = new Vector3(0, 0, 0);
                pointList[1][j].Position = new Vector3(0, 0, 0);

                pointList[0][j].Color = Color.Red;
                pointList[1][j].Color = Color.Red;
            }
        }

        /// <summary>
        /// Line n occupies vertices 2n and 2n+1; for example, the third line (n = 2) fills slots 4
        /// and 5. Once a queue holds 256 lines, further calls are ignored until Draw clears it. Any
        /// qIndex other than 0 or 1 throws IndexOutOfRangeException.
        /// </summary>
        public static void Add(ref Vector3 p0, ref Vector3 p1, int qIndex)
        {
            if (numLines[qIndex] < MAX_LINES)
            {
                int i = numLines[qIndex] * 2;
                pointList[qIndex][i].Position = p0;
                pointList[qIndex][i + 1].Position = p1;

                // A purple start and a red end make the vertex colours blend along each segment.
                pointList[qIndex][i].Color = Color.Purple;
                pointList[qIndex][i + 1].Color = Color.Red;

                ++numLines[qIndex];
            }
        }

        /// <summary>
        /// The primitive count passed is the number of lines, not vertices. The counter is reset
        /// only after a non-empty draw, so each batch is drawn once.
        /// </summary>
        public static void Draw(GameTime gameTime, Vector3 eyePos, int qIndex)
        {
            if (numLines[qIndex] > 0)
            {
                EngineGame.GetDevice().VertexDeclaration = vertexDeclaration;
                EngineGame.GetDevice().RenderState.PointSize = 100;

                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    EngineGame.GetDevice().DrawUserPrimitives<VertexPositionColor>
                        (PrimitiveType.LineList, pointList[qIndex], 0, numLines[qIndex]);
                    pass.End();
                }
                effect.End();

                numLines[qIndex] = 0;
            }
        }
	}
}
