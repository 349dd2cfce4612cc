// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Graphics.GraphicsAdapter, DisplayMode and
// PresentationParameters (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>The one display adapter; it supports whatever is asked.</summary>
    public sealed class GraphicsAdapter
    {
        private static readonly GraphicsAdapter s_Default = new GraphicsAdapter();
        private readonly DisplayMode m_Mode = new DisplayMode();

        private GraphicsAdapter()
        {
        }

        /// <summary>The default adapter.</summary>
        public static GraphicsAdapter DefaultAdapter { get { return s_Default; } }

        /// <summary>The desktop's display mode.</summary>
        public DisplayMode CurrentDisplayMode { get { return m_Mode; } }

        /// <summary>Supported, with one quality level (3.1).</summary>
        public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen,
            MultiSampleType sampleType, out int qualityLevels)
        {
            qualityLevels = 1;
            return true;
        }

        /// <summary>Supported (3.1).</summary>
        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage,
            QueryUsages queryUsages, ResourceType resourceType, DepthFormat checkFormat)
        {
            return true;
        }
    }

    /// <summary>A display mode.</summary>
    public class DisplayMode
    {
        /// <summary>Its pixel format.</summary>
        public SurfaceFormat Format { get { return SurfaceFormat.Color; } }
    }

    /// <summary>The back buffer settings of a device (3.1 layout); stored only.</summary>
    public class PresentationParameters
    {
        /// <summary>Back buffer width.</summary>
        public int BackBufferWidth { get; set; } = 800;

        /// <summary>Back buffer height.</summary>
        public int BackBufferHeight { get; set; } = 600;

        /// <summary>Back buffer format.</summary>
        public SurfaceFormat BackBufferFormat { get; set; }

        /// <summary>Number of back buffers (3.1).</summary>
        public int BackBufferCount { get; set; } = 1;

        /// <summary>Multisampling (3.1).</summary>
        public MultiSampleType MultiSampleType { get; set; }

        /// <summary>Multisampling quality.</summary>
        public int MultiSampleQuality { get; set; }

        /// <summary>Swap effect (3.1).</summary>
        public SwapEffect SwapEffect { get; set; }

        /// <summary>Format of the automatic depth buffer (3.1).</summary>
        public DepthFormat AutoDepthStencilFormat { get; set; }

        /// <summary>Whether a depth buffer is made with the device (3.1).</summary>
        public bool EnableAutoDepthStencil { get; set; } = true;
    }
}
