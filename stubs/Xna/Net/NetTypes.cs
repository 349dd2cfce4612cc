// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net enums, NetworkSessionProperties, the available
// session types and the session event arguments (headless; written from the game's calls).
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>The kind of session.</summary>
    public enum NetworkSessionType
    {
        /// <summary>This machine only (the default value).</summary>
        Local,
        /// <summary>Machines of the local network.</summary>
        SystemLink,
        /// <summary>Live, unranked.</summary>
        PlayerMatch,
        /// <summary>Live, ranked.</summary>
        Ranked
    }

    /// <summary>Where a session is in its life.</summary>
    public enum NetworkSessionState
    {
        /// <summary>Waiting for play to start.</summary>
        Lobby,
        /// <summary>In play.</summary>
        Playing,
        /// <summary>Over.</summary>
        Ended
    }

    /// <summary>Why a session ended.</summary>
    public enum NetworkSessionEndReason
    {
        /// <summary>The local gamer signed out.</summary>
        ClientSignedOut,
        /// <summary>The host ended it.</summary>
        HostEndedSession,
        /// <summary>The host removed this machine.</summary>
        RemovedByHost,
        /// <summary>The connection was lost.</summary>
        Disconnected
    }

    /// <summary>How a packet is delivered.</summary>
    [Flags]
    public enum SendDataOptions
    {
        /// <summary>No guarantee.</summary>
        None = 0,
        /// <summary>Delivered for sure.</summary>
        Reliable = 1,
        /// <summary>Delivered in order.</summary>
        InOrder = 2,
        /// <summary>Both.</summary>
        ReliableInOrder = 3
    }

    /// <summary>
    /// The game's own session values used in matchmaking (stored only).
    /// </summary>
    public class NetworkSessionProperties
    {
        private readonly int?[] m_Values = new int?[8];

        /// <summary>A value by index (0 to 7); null when unset.</summary>
        public int? this[int index]
        {
            get { return m_Values[index]; }
            set { m_Values[index] = value; }
        }
    }

    /// <summary>A session found by NetworkSession.BeginFind (none is ever found here).</summary>
    public sealed class AvailableNetworkSession
    {
        private AvailableNetworkSession()
        {
        }

        /// <summary>The gamertag of the session's host.</summary>
        public string HostGamertag { get; private set; }
    }

    /// <summary>The sessions found by NetworkSession.BeginFind.</summary>
    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection()
            : base(new AvailableNetworkSession[0])
        {
        }
    }

    /// <summary>Tells which gamer joined.</summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The gamer who joined.</summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>Tells which gamer left.</summary>
    public class GamerLeftEventArgs : EventArgs
    {
        /// <summary>The gamer who left.</summary>
        public NetworkGamer Gamer { get; private set; }
    }

    /// <summary>Sent when play starts.</summary>
    public class GameStartedEventArgs : EventArgs
    {
    }

    /// <summary>Sent when play ends.</summary>
    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>Tells why the session ended.</summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
        /// <summary>Why the session ended.</summary>
        public NetworkSessionEndReason EndReason { get; private set; }
    }
}
