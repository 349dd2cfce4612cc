/*
 * Loads a texture and builds its full mip chain by hand. Each level takes a point sample of the
 * full-resolution source at a stride that doubles per level. When blur is set, levels with a
 * stride of 4 or more replace each sample with an average of nearby source pixels. Two buffers are
 * used: index flip always holds the original pixels and index flop receives each new level.
 * Because they are never swapped, every level samples the source image, not the previous level.
 * Initialize does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BEPUphysics;

namespace Engine
{
	public class MyTexture
	{
        public static void Initialize()
        {
        }

        public static Texture2D Load(string n, ContentManager cm, bool blur)
        {
			// Load from disk.
			Texture2D surface = cm.Load<Texture2D>(n);
			// New surface.
			Texture2D mipmap = new Texture2D(EngineGame.GetDevice(), surface.Width, surface.Height, 0, TextureUsage.None, SurfaceFormat.Color);
			
			int flip = 0, flop = 1;
            uint[][] mipLevels = new uint[2][];

            // Both buffers are sized for level 0. Smaller levels reuse the start of flop, and only
            // the first index entries are uploaded.
            mipLevels[0] = new uint[surface.Width * surface.Height];
            mipLevels[1] = new uint[surface.Width * surface.Height];
            
            // Each source pixel is read as one packed 32-bit value; the shifts below split it into
            // four 8-bit channels.
            surface.GetData<uint>(mipLevels[flip]);

			// The stride doubles per level: 1, 2, 4, and so on. Level 2 samples every 4th pixel
			// starting at offset 2, or at the last pixel of a side shorter than that.
			int stepSize = 1;
			int texWidth = surface.Width;
			int texHeight = surface.Height;

            // For example, a 256x256 texture has 9 levels with strides 1 to 256. At stride 4 the
            // samples are x = 2, 6, ..., 254, which gives 64 per row and matches that level's
            // width.
            for (int mips = 0; mips < mipmap.LevelCount; ++mips)
			{					
				int index = 0;
				
				for (int y = Math.Min(stepSize / 2, texHeight - 1); y < texHeight; y += stepSize)
				{
					for (int x = Math.Min(stepSize / 2, texWidth - 1); x < texWidth; x += stepSize)
					{						
						// Cleared because the blur path ORs the channels into this slot.
						mipLevels[flop][index] = 0;
	                    
                        // The blur averages a vertical and a horizontal run of stepSize pixels
                        // through the sample point, per byte channel. At stepSize 4 that is rows
                        // y-2 to y+1 in column x, kept inside the texture.
                        if (blur && stepSize > 2)
                        {
                            // Level 1 (stride 2) never enters this branch and always takes a plain
                            // point sample.
                            uint samp0 = 0;
                            uint samp1 = 0;
                            uint samp2 = 0;
                            uint samp3 = 0;

                            for (int sampleY = y - stepSize / 2; sampleY < (y + stepSize / 2); sampleY++)
                            {
                                int destIndex = x + Math.Min(Math.Max(sampleY, 0), texHeight - 1) * texWidth;
                                uint argb = mipLevels[flip][destIndex];
                                samp0 += (argb >> 24) & 0xFF;
                                samp1 += (argb >> 16) & 0xFF;
                                samp2 += (argb >> 8) & 0xFF;
                                samp3 += (argb >> 0) & 0xFF;
                            }

                            // A channel sum is at most 255 times stepSize, so dividing brings it
                            // back to 0 to 255.
                            samp0 /= (uint)stepSize;
                            samp1 /= (uint)stepSize;
                            samp2 /= (uint)stepSize;
                            samp3 /= (uint)stepSize;

                            uint d0 = 0;
                            uint d1 = 0;
                            uint d2 = 0;
                            uint d3 = 0;

                            for (int sampleX = x - stepSize / 2; sampleX < (x + stepSize / 2); sampleX++)
                            {
                                int destIndex = y * texWidth + Math.Min(Math.Max(sampleX, 0), texWidth - 1);
                                uint argb = mipLevels[flip][destIndex];
                                d0 += (argb >> 24) & 0xFF;
                                d1 += (argb >> 16) & 0xFF;
                                d2 += (argb >> 8) & 0xFF;
                                d3 += (argb >> 0) & 0xFF;
                            }
						
                            d0 /= (uint)stepSize;
                            d1 /= (uint)stepSize;
                            d2 /= (uint)stepSize;
                            d3 /= (uint)stepSize;

                            // Averaging the vertical and horizontal results keeps each channel
                            // within a byte, so the shifts below cannot overlap.
                            samp0 = (samp0 + d0) / 2;
                            samp1 = (samp1 + d1) / 2;
                            samp2 = (samp2 + d2) / 2;
                            samp3 = (samp3 + d3) / 2;

                            // The channels are put back in the same bit positions they were read
                            // from.
                            mipLevels[flop][index] |= (samp0 << 24);
                            mipLevels[flop][index] |= (samp1 << 16);
                            mipLevels[flop][index] |= (samp2 << 8);
                            mipLevels[flop][index] |= (samp3 << 0);

                            index++;
                        }
                        else
                        {
                            // Level 0 always comes through here, copying every pixel unchanged.
                            int destIndex = y * texWidth + x;
                            mipLevels[flop][index++] = mipLevels[flip][destIndex];
                        }
                    }
				}

				// A null rectangle writes the whole level; index equals the number of samples
				// taken for that level.
				mipmap.SetData<uint>(mips, null, mipLevels[flop], 0, index, SetDataOptions.None);

				// Doubling the stride halves the sampled width and height for the next level.
				stepSize <<= 1;
			}
			
			return mipmap;
		}
	}
}
