// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.GraphicsDevice, RenderState and the vertex
// streams (headless; written from the game's calls). The device draws no pixels; Present prints the frame's texts.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// A device without pixels, usable from any thread. Draw calls and states are accepted and kept;
    /// Present prints to standard output the texts that SpriteBatch.DrawString drew in the frame.
    /// </summary>
    public class GraphicsDevice
    {
        // One lock for the frame's texts and the printed line: the loading thread also presents.
        private static readonly object s_Lock = new object();
        private readonly List<string> m_Texts = new List<string>();
        private string m_PreviousLine = "";
        private readonly PresentationParameters m_Parameters;
        private readonly VertexStreamCollection m_Vertices = new VertexStreamCollection();
        private readonly RenderState m_RenderState = new RenderState();

        /// <summary>The last line printed by Present.</summary>
        public static string LastScreen { get; private set; }

        /// <summary>Creates the device with a back buffer and depth buffer as the parameters say.</summary>
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle,
            PresentationParameters presentationParameters)
        {
            m_Parameters = presentationParameters;
            DepthStencilBuffer = new DepthStencilBuffer(this, m_Parameters.BackBufferWidth,
                m_Parameters.BackBufferHeight, m_Parameters.AutoDepthStencilFormat);
            SetRenderTarget(0, null);
        }

        /// <summary>The parameters the device was created with.</summary>
        public PresentationParameters PresentationParameters { get { return m_Parameters; } }

        /// <summary>The area drawn to; reset to the whole target by SetRenderTarget.</summary>
        public Viewport Viewport { get; set; }

        /// <summary>The render states (3.1).</summary>
        public RenderState RenderState { get { return m_RenderState; } }

        /// <summary>The depth buffer in use (3.1).</summary>
        public DepthStencilBuffer DepthStencilBuffer { get; set; }

        /// <summary>The vertex layout of the next draw (3.1).</summary>
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>The index buffer of the next indexed draw.</summary>
        public IndexBuffer Indices { get; set; }

        /// <summary>The vertex streams (3.1).</summary>
        public VertexStreamCollection Vertices { get { return m_Vertices; } }

        /// <summary>False: this device is never disposed.</summary>
        public bool IsDisposed { get { return false; } }

        /// <summary>Clears the target (nothing to clear here).</summary>
        public void Clear(Color color)
        {
        }

        /// <summary>Clears the chosen buffers (nothing to clear here).</summary>
        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        /// <summary>Draws into the target (3.1), or into the back buffer when it is null; the viewport becomes the whole target.</summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            Viewport v = new Viewport();
            v.Width = renderTarget == null ? m_Parameters.BackBufferWidth : renderTarget.Width;
            v.Height = renderTarget == null ? m_Parameters.BackBufferHeight : renderTarget.Height;
            v.MaxDepth = 1;
            Viewport = v;
        }

        /// <summary>Draws primitives from the vertex stream (no pixels).</summary>
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        /// <summary>Draws indexed primitives (no pixels).</summary>
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        /// <summary>Draws primitives from an array (no pixels).</summary>
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// Ends the frame: its texts, joined by " | ", are printed when the line differs from the last
        /// printed one and the previous frame drew the same line (so passing fades are not printed).
        /// </summary>
        public void Present()
        {
            lock (s_Lock)
            {
                string line = string.Join(" | ", m_Texts);
                m_Texts.Clear();
                bool stable = line == m_PreviousLine;
                m_PreviousLine = line;
                if (stable && line != LastScreen)
                {
                    LastScreen = line;
                    Console.Out.WriteLine(line);
                    Console.Out.Flush();
                }
            }
        }

        /// <summary>Keeps a text that SpriteBatch drew: trimmed, black left out, other colours than white named.</summary>
        internal void AddText(string text, Color color)
        {
            text = text.Trim();
            if (text.Length == 0 || (color.R == 0 && color.G == 0 && color.B == 0))
            {
                return;
            }
            if (color.R != 255 || color.G != 255 || color.B != 255)
            {
                text += string.Format(" #{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
            }
            lock (s_Lock)
            {
                m_Texts.Add(text);
            }
        }
    }

    /// <summary>The device's render states (3.1); stored only.</summary>
    public class RenderState
    {
        /// <summary>Triangles culled.</summary>
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;

        /// <summary>Depth test.</summary>
        public bool DepthBufferEnable { get; set; } = true;

        /// <summary>Depth writes.</summary>
        public bool DepthBufferWriteEnable { get; set; } = true;

        /// <summary>Alpha blending.</summary>
        public bool AlphaBlendEnable { get; set; }

        /// <summary>Alpha test.</summary>
        public bool AlphaTestEnable { get; set; }

        /// <summary>Point sprite size.</summary>
        public float PointSize { get; set; } = 1;
    }

    /// <summary>The device's vertex streams (3.1).</summary>
    public class VertexStreamCollection
    {
        private readonly VertexStream[] m_Streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };

        /// <summary>The stream of that index.</summary>
        public VertexStream this[int index] { get { return m_Streams[index]; } }
    }

    /// <summary>One vertex stream (3.1).</summary>
    public class VertexStream
    {
        /// <summary>Binds a vertex buffer to the stream (nothing is drawn from it here).</summary>
        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
        }
    }
}
