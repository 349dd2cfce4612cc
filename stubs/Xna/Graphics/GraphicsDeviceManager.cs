// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GraphicsDeviceManager, PreparingDeviceSettingsEventArgs,
// GraphicsDeviceInformation and Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService (headless; written from the game's calls).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>Gives the graphics device to whoever needs it (the content manager).</summary>
    public interface IGraphicsDeviceService
    {
        /// <summary>The device.</summary>
        GraphicsDevice GraphicsDevice { get; }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Creates the game's device when the game starts, after letting the PreparingDeviceSettings
    /// handlers change the settings; presents each drawn frame.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceManager, IGraphicsDeviceService
    {
        private GraphicsDevice m_Device;

        /// <summary>Registers the manager in the game's services under both of its interfaces.</summary>
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        /// <summary>Back buffer width asked for.</summary>
        public int PreferredBackBufferWidth { get; set; } = 800;

        /// <summary>Back buffer height asked for.</summary>
        public int PreferredBackBufferHeight { get; set; } = 600;

        /// <summary>Lowest pixel shader model accepted (3.1).</summary>
        public ShaderProfile MinimumPixelShaderProfile { get; set; }

        /// <summary>Lowest vertex shader model accepted (3.1).</summary>
        public ShaderProfile MinimumVertexShaderProfile { get; set; }

        /// <summary>Vsync (stored only).</summary>
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;

        /// <summary>Raised in CreateDevice before the device is made, so handlers can change its settings.</summary>
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        /// <summary>The device, null until CreateDevice.</summary>
        public GraphicsDevice GraphicsDevice { get { return m_Device; } }

        /// <summary>Prepares the settings from the preferences, lets the handlers change them, then makes the device.</summary>
        public void CreateDevice()
        {
            GraphicsDeviceInformation info = new GraphicsDeviceInformation();
            info.Adapter = GraphicsAdapter.DefaultAdapter;
            info.DeviceType = DeviceType.Hardware;
            info.PresentationParameters = new PresentationParameters();
            info.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            info.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            EventHandler<PreparingDeviceSettingsEventArgs> handler = PreparingDeviceSettings;
            if (handler != null)
            {
                handler(this, new PreparingDeviceSettingsEventArgs(info));
            }
            m_Device = new GraphicsDevice(info.Adapter, info.DeviceType, IntPtr.Zero, info.PresentationParameters);
        }

        /// <summary>True once the device exists.</summary>
        public bool BeginDraw()
        {
            return m_Device != null;
        }

        /// <summary>Presents the frame.</summary>
        public void EndDraw()
        {
            m_Device.Present();
        }
    }

    /// <summary>The settings PreparingDeviceSettings handlers may change.</summary>
    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        /// <summary>Wraps the settings about to be used.</summary>
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        /// <summary>The settings about to be used.</summary>
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    /// <summary>The adapter, device type and parameters a device is created with.</summary>
    public class GraphicsDeviceInformation
    {
        /// <summary>The adapter.</summary>
        public GraphicsAdapter Adapter { get; set; }

        /// <summary>The device type (3.1).</summary>
        public DeviceType DeviceType { get; set; }

        /// <summary>The back buffer settings.</summary>
        public PresentationParameters PresentationParameters { get; set; }
    }
}
