// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Content.ContentManager (headless; written from the game's
// calls). Assets are the XML placeholders that PlaceholderReader describes.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads assets from "&lt;program folder&gt;/&lt;RootDirectory&gt;/&lt;asset name, \ as /&gt;.xml" and caches them
    /// by name until Unload.
    /// </summary>
    public class ContentManager : IDisposable
    {
        private readonly IServiceProvider m_Services;
        private readonly Dictionary<string, object> m_Loaded = new Dictionary<string, object>();

        /// <summary>A manager reading from the program's folder.</summary>
        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "")
        {
        }

        /// <summary>A manager reading from that folder under the program's folder.</summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }
            m_Services = serviceProvider;
            RootDirectory = rootDirectory;
        }

        /// <summary>The content folder, relative to the program's folder.</summary>
        public string RootDirectory { get; set; }

        /// <summary>The asset of that name, read once and then given from the cache.</summary>
        public virtual T Load<T>(string assetName)
        {
            lock (m_Loaded)
            {
                object asset;
                if (!m_Loaded.TryGetValue(assetName, out asset))
                {
                    string path = Path.Combine(AppContext.BaseDirectory, RootDirectory ?? "", assetName.Replace('\\', '/') + ".xml");
                    if (!File.Exists(path))
                    {
                        throw new ContentLoadException("Asset \"" + assetName + "\" was not found.");
                    }
                    try
                    {
                        asset = PlaceholderReader.Read(path, typeof(T), GetDevice);
                    }
                    catch (Exception e) when (!(e is ContentLoadException))
                    {
                        throw new ContentLoadException("Asset \"" + assetName + "\" could not be read: " + e.Message, e);
                    }
                    m_Loaded[assetName] = asset;
                }
                if (!(asset is T))
                {
                    throw new ContentLoadException("Asset \"" + assetName + "\" is not a " + typeof(T).Name + ".");
                }
                return (T)asset;
            }
        }

        /// <summary>Forgets every loaded asset.</summary>
        public virtual void Unload()
        {
            lock (m_Loaded)
            {
                m_Loaded.Clear();
            }
        }

        /// <summary>Unloads.</summary>
        public void Dispose()
        {
            Unload();
        }

        // Graphics assets are made on the device of the game's IGraphicsDeviceService.
        private GraphicsDevice GetDevice()
        {
            IGraphicsDeviceService service = (IGraphicsDeviceService)m_Services.GetService(typeof(IGraphicsDeviceService));
            if (service == null || service.GraphicsDevice == null)
            {
                throw new InvalidOperationException("No graphics device service.");
            }
            return service.GraphicsDevice;
        }
    }
}
