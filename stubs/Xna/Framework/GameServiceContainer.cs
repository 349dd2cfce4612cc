// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.GameServiceContainer (headless; written from the game's calls).
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>Services of a game, by type.</summary>
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>Adds a service; a type can be added once.</summary>
        public void AddService(Type serviceType, object provider)
        {
            services.Add(serviceType, provider);
        }

        /// <summary>The service of that type, or null.</summary>
        public object GetService(Type serviceType)
        {
            object provider;
            services.TryGetValue(serviceType, out provider);
            return provider;
        }
    }
}
