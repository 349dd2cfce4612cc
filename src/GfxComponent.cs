/*
 * Configures the graphics device in two stages. The constructor copies the back buffer size and
 * vsync flag from EngineGame.GameSettings, requires shader model 3.0, and subscribes to
 * PreparingDeviceSettings. The handler runs each time the GraphicsDeviceManager prepares to create
 * or reset the device. It overwrites the presentation parameters: a fixed Bgr32 back buffer, a
 * 24-bit depth and 8-bit stencil buffer, and the highest multisampling the adapter reports, from
 * 4x down to none.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{	
    class GfxComponent: GameComponent
	{   
		public GfxComponent(Game game, GraphicsDeviceManager m_Graphics) : base(game)
        {
            // Set some parameters.
            m_Graphics.PreferredBackBufferHeight = EngineGame.GameSettings.BackBufferSizeY;
            m_Graphics.PreferredBackBufferWidth = EngineGame.GameSettings.BackBufferSizeX;

            // Set the device profiles.
            m_Graphics.MinimumPixelShaderProfile = ShaderProfile.PS_3_0;
            m_Graphics.MinimumVertexShaderProfile = ShaderProfile.VS_3_0;

            // Set Vsync.
            m_Graphics.SynchronizeWithVerticalRetrace = EngineGame.GameSettings.VerticalSync;

            // Add to this component's preparing event the device settings.
            m_Graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(m_Graphics_PreparingDeviceSettings);
        }
         
        /// <summary>
        /// Runs before the device is built, so every value set on e.GraphicsDeviceInformation here
        /// becomes part of the created device.
        /// </summary>
        void m_Graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            int qualityLevels;
            GraphicsAdapter adapter;
            SurfaceFormat format;
            // Multisample and depth support are queried against the adapter's current display mode
            // format, not against the Bgr32 format chosen for the back buffer.
            adapter = e.GraphicsDeviceInformation.Adapter;
            format = adapter.CurrentDisplayMode.Format;

            // Defaults to no multisampling; the checks below raise it only when the adapter
            // reports support.
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.None;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = EngineGame.GameSettings.BackBufferSizeX;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = EngineGame.GameSettings.BackBufferSizeY;  
            // Discard lets the back buffer contents be undefined after each present, which
            // Direct3D 9 requires whenever multisampling is enabled.
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = SurfaceFormat.Bgr32;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferCount = 1;
            e.GraphicsDeviceInformation.PresentationParameters.SwapEffect = SwapEffect.Discard;
            e.GraphicsDeviceInformation.PresentationParameters.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8Single;
            e.GraphicsDeviceInformation.PresentationParameters.EnableAutoDepthStencil = true;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = EngineGame.GameSettings.BackBufferSizeX;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = EngineGame.GameSettings.BackBufferSizeY;

            // Four samples are tried first and two only as a fallback; with neither supported, the
            // None set above stays in place. The false argument asks about windowed mode.
            if (adapter.CheckDeviceMultiSampleType(DeviceType.Hardware, format, false, MultiSampleType.FourSamples, out qualityLevels))
            {
                // Quality zero is always valid for a supported sample type.
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.FourSamples;
            }
            else if (adapter.CheckDeviceMultiSampleType(DeviceType.Hardware, format, false, MultiSampleType.TwoSamples, out qualityLevels))
            {
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
                e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.TwoSamples;
            }

            // Checks the adapter can use the combined depth/stencil format with a render target in
            // the display format; on success the same format and automatic depth-stencil are
            // applied.
            if (adapter.CheckDeviceFormat(DeviceType.Hardware, adapter.CurrentDisplayMode.Format, TextureUsage.None, QueryUsages.None, ResourceType.RenderTarget, DepthFormat.Depth24Stencil8Single))
            {
                e.GraphicsDeviceInformation.PresentationParameters.AutoDepthStencilFormat = DepthFormat.Depth24Stencil8Single;
                e.GraphicsDeviceInformation.PresentationParameters.EnableAutoDepthStencil = true;
            }
        }
    }
}
