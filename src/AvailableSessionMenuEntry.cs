using System;
using Microsoft.Xna.Framework.Net;

namespace Engine
{
    /// <summary>
    /// A Join Session entry for one session found on the network, shown by its host's gamertag.
    /// </summary>
    public class AvailableSessionMenuEntry : MenuEntry
    {
        /// <summary>
        /// Constructs an entry for a found session.
        /// </summary>
        public AvailableSessionMenuEntry(AvailableNetworkSession session)
            : base(session.HostGamertag)
        {
        }
    }
}
