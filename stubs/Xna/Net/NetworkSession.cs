// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net.NetworkSession (headless: sessions of this
// machine only; written from the game's calls).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A session of the signed-in local gamers, hosted by this machine. Its events wait for Update.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        // Events raised by the next Update, as XNA does.
        private readonly Queue<Action> m_Pending = new Queue<Action>();

        private NetworkSession(int maxLocalGamers)
        {
            List<LocalNetworkGamer> locals = new List<LocalNetworkGamer>();
            foreach (SignedInGamer signedIn in Gamer.SignedInGamers)
            {
                if (locals.Count < maxLocalGamers)
                {
                    LocalNetworkGamer gamer = new LocalNetworkGamer(this, signedIn, (byte)locals.Count);
                    locals.Add(gamer);
                    m_Pending.Enqueue(delegate { Raise(GamerJoined, new GamerJoinedEventArgs(gamer)); });
                }
            }
            LocalGamers = new GamerCollection<LocalNetworkGamer>(locals);
            AllGamers = new GamerCollection<NetworkGamer>(locals.ConvertAll(g => (NetworkGamer)g));
            Host = locals.Count > 0 ? locals[0] : null;
            SessionState = NetworkSessionState.Lobby;
        }

        /// <summary>Raised by Update for each gamer that joined.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
#pragma warning disable CS0067 // Nobody leaves a session of this machine, and nothing ends it from outside.
        /// <summary>Raised when a gamer leaves.</summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        /// <summary>Raised when the session ends.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
#pragma warning restore CS0067
        /// <summary>Raised by Update after StartGame.</summary>
        public event EventHandler<GameStartedEventArgs> GameStarted;
        /// <summary>Raised by Update after EndGame.</summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>Whether another machine may take over as host (stored only).</summary>
        public bool AllowHostMigration { get; set; }

        /// <summary>Whether gamers may join during play (stored only).</summary>
        public bool AllowJoinInProgress { get; set; }

        /// <summary>Lobby, Playing or Ended.</summary>
        public NetworkSessionState SessionState { get; private set; }

        /// <summary>The gamers of this machine in the session.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>Every gamer in the session (all of them local).</summary>
        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        /// <summary>The host: the first local gamer.</summary>
        public NetworkGamer Host { get; private set; }

        /// <summary>Whether this machine hosts the session; always.</summary>
        public bool IsHost
        {
            get { return true; }
        }

        /// <summary>Creates a session of the signed-in local gamers; finished at once, callback included.</summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(new NetworkSession(maxLocalGamers), callback, asyncState);
        }

        /// <summary>Gives the session made by BeginCreate.</summary>
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((CompletedAsyncResult)result).Result;
        }

        /// <summary>Looks for sessions of other machines; finds none, at once.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Complete(new AvailableNetworkSessionCollection(), callback, asyncState);
        }

        /// <summary>Gives the sessions found by BeginFind (none).</summary>
        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedAsyncResult)result).Result;
        }

        /// <summary>Raises the pending events.</summary>
        public void Update()
        {
            while (m_Pending.Count > 0)
            {
                m_Pending.Dequeue()();
            }
        }

        /// <summary>Starts play; GameStarted follows at Update.</summary>
        public void StartGame()
        {
            SessionState = NetworkSessionState.Playing;
            m_Pending.Enqueue(delegate { Raise(GameStarted, new GameStartedEventArgs()); });
        }

        /// <summary>Returns to the lobby; GameEnded follows at Update.</summary>
        public void EndGame()
        {
            SessionState = NetworkSessionState.Lobby;
            m_Pending.Enqueue(delegate { Raise(GameEnded, new GameEndedEventArgs()); });
        }

        /// <summary>Leaves the session: it has ended, and its pending events are dropped.</summary>
        public void Dispose()
        {
            m_Pending.Clear();
            SessionState = NetworkSessionState.Ended;
        }

        /// <summary>The gamer of the given id, or null.</summary>
        public NetworkGamer FindGamerById(byte gamerId)
        {
            foreach (NetworkGamer gamer in AllGamers)
            {
                if (gamer.Id == gamerId)
                {
                    return gamer;
                }
            }
            return null;
        }

        private void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
