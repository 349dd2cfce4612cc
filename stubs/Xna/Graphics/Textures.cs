// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.Texture, Texture2D, TextureCube, RenderTarget2D
// and DepthStencilBuffer (headless; written from the game's calls). Textures keep their texels as bytes.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Base of the textures.</summary>
    public abstract class Texture
    {
    }

    /// <summary>A 2D texture whose mip levels keep their bytes (4 per texel: every format the game uses is 32-bit).</summary>
    public class Texture2D : Texture
    {
        private readonly byte[][] m_Levels;

        /// <summary>A blank texture; 0 levels means the whole mip chain (3.1 form).</summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage,
            SurfaceFormat format)
        {
            Width = width;
            Height = height;
            if (numberLevels <= 0)
            {
                for (int size = Math.Max(width, height); size > 0; size >>= 1)
                {
                    numberLevels++;
                }
            }
            m_Levels = new byte[numberLevels][];
            for (int i = 0; i < numberLevels; i++)
            {
                m_Levels[i] = new byte[LevelWidth(i) * Math.Max(1, height >> i) * 4];
            }
        }

        /// <summary>Width of level 0.</summary>
        public int Width { get; private set; }

        /// <summary>Height of level 0.</summary>
        public int Height { get; private set; }

        /// <summary>Number of mip levels.</summary>
        public int LevelCount { get { return m_Levels.Length; } }

        /// <summary>Reads level 0 into the array.</summary>
        public void GetData<T>(T[] data) where T : struct
        {
            GraphicsData.Read(m_Levels[0], 0, data, 0, data.Length);
        }

        /// <summary>Writes count elements from start into a level, or into a rectangle of it, row by row (3.1 form).</summary>
        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount, SetDataOptions options)
            where T : struct
        {
            if (rect == null)
            {
                GraphicsData.Write(m_Levels[level], 0, data, startIndex, elementCount);
                return;
            }
            Rectangle r = rect.Value;
            int perRow = elementCount / r.Height;
            for (int y = 0; y < r.Height; y++)
            {
                GraphicsData.Write(m_Levels[level], ((r.Y + y) * LevelWidth(level) + r.X) * 4, data, startIndex + y * perRow, perRow);
            }
        }

        private int LevelWidth(int level)
        {
            return Math.Max(1, Width >> level);
        }
    }

    /// <summary>A cube texture (no texels).</summary>
    public class TextureCube : Texture
    {
        /// <summary>A blank cube of that edge size (3.1 form).</summary>
        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            Size = size;
        }

        /// <summary>Edge size in texels.</summary>
        public int Size { get; private set; }
    }

    /// <summary>A 2D render target (3.1): drawn into through the device, read through GetTexture.</summary>
    public class RenderTarget2D
    {
        private readonly Texture2D m_Texture;

        /// <summary>A target of that size (3.1 form).</summary>
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format,
            RenderTargetUsage usage)
        {
            m_Texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }

        /// <summary>Width in pixels.</summary>
        public int Width { get { return m_Texture.Width; } }

        /// <summary>Height in pixels.</summary>
        public int Height { get { return m_Texture.Height; } }

        /// <summary>The target's contents as a texture of its size (3.1).</summary>
        public Texture2D GetTexture()
        {
            return m_Texture;
        }
    }

    /// <summary>A depth buffer (3.1); holds nothing.</summary>
    public class DepthStencilBuffer
    {
        /// <summary>A depth buffer of that size and format.</summary>
        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
        }
    }
}
