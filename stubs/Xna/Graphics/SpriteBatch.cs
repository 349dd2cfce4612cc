// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.SpriteBatch and SpriteFont (headless; written
// from the game's calls). Sprites draw nothing; drawn texts go to the device, which prints them at Present.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Draws sprites and texts; the texts are kept by the device for its printed screen line.</summary>
    public class SpriteBatch
    {
        private readonly GraphicsDevice m_Device;

        /// <summary>A batch drawing on that device.</summary>
        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            m_Device = graphicsDevice;
        }

        /// <summary>Starts a batch with alpha blending.</summary>
        public void Begin()
        {
        }

        /// <summary>Starts a batch with that blending (3.1).</summary>
        public void Begin(SpriteBlendMode blendMode)
        {
        }

        /// <summary>Ends the batch.</summary>
        public void End()
        {
        }

        /// <summary>Draws a texture into a rectangle (no pixels).</summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
        }

        /// <summary>Draws a text.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            m_Device.AddText(text, color);
        }

        /// <summary>Draws a rotated, scaled text.</summary>
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation,
            Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            m_Device.AddText(text, color);
        }
    }

    /// <summary>A font whose characters all have one width.</summary>
    public class SpriteFont
    {
        private readonly int m_CharacterWidth;

        internal SpriteFont(int lineSpacing, int characterWidth)
        {
            LineSpacing = lineSpacing;
            m_CharacterWidth = characterWidth;
        }

        /// <summary>Pixels from one line to the next.</summary>
        public int LineSpacing { get; set; }

        /// <summary>Longest line times the character width, by the number of lines times the line spacing.</summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Replace("\r", "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * m_CharacterWidth, lines.Length * LineSpacing);
        }
    }
}
