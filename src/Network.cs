using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using BEPUphysics;

namespace Engine
{
    /// <summary>
    /// Owns one session at a time; Update must be called every frame, since async create or find
    /// results are only collected there.
    /// </summary>
    public class Network
    {
        //Members
        #region Fields
        // Maximum numbers of people who can play in one session.
        public const int MaxGamers = 16;
        /// <summary>
        /// Slots below this index are kept for local players; GamerJoined puts remote players from
        /// this index up to MaxGamers.
        /// </summary>
        public const int MaxLocalGamers = 4;
        public const int MaxPrivateGamers = 4;

        // Constants controlling the appearance of the multiplayer menus.
        public const int MaxSessionResults = 16;

        // Optional notification mechanism lets us display a message whenever a
        // player joins or leaves the game.
        IMessageDisplay messageDisplay;
        /// <summary>
        /// Nothing in this class sets this to true, so join and leave messages stay off unless it
        /// is changed here.
        /// </summary>
        bool notifyWhenPlayersJoinOrLeave = false;

        // Reusable packet writer/reader instances, to avoid unnecessary garbage collections.
        PacketWriter packetWriter = new PacketWriter();
        PacketReader packetReader = new PacketReader();

        // Custom session properties our game uses to tweak the session matching
        // behavior. Used to specify what type of game options to show in the lobby.
        enum GameMode
        {
            Practice,
            Timed,
            CaptureTheFlag
        }
        enum SessionProperty
        {
            GameMode,
            SkillLevel,
            ScoreToWin
        }
        enum SkillLevel
        {
            Beginner,
            Intermediate,
            Advanced
        }
        /// <summary>
        /// Filled in by the constructor, but CreateSession and FindSessions pass null properties,
        /// so neither set reaches matchmaking.
        /// </summary>
        NetworkSessionProperties sessionProperties = new NetworkSessionProperties();
        NetworkSessionProperties searchProperties = new NetworkSessionProperties();

        // String shown when the host terminates the session, or a network operation fails; Update
        // shows it once no session is left.
        string sessionEndMessage;

        // Selected session type.
        NetworkSessionType sessionType;

        // The current session.
        NetworkSession networkSession;
        public NetworkSession Session
        {
            get { return networkSession; }
        }
        public NetworkSessionType SessionType
        {
            get { return sessionType; }
            set { sessionType = value; }
        }

        // Whether or not this instance is a host.
        bool isHosting;
        public bool IsHosting
        {
            get { return isHosting; }
            set { isHosting = value; }
        }

        // currently available sessions
        AvailableNetworkSessionCollection availableSessions;
        public AvailableNetworkSessionCollection AvailNetSessions
        {
            get { return availableSessions; }
        }

        // Asynchronous operation.
        IAsyncResult asyncResult;

        // Whether the pending asynchronous operation creates a session.
        bool createingSession;

        // Reference to the Game instance associated with this network
        private Game networkGame;
        public Game NetworkGame
        {
            get { return networkGame; }
            internal set { networkGame = value; }
        }
        #endregion

        #region Methods
        public Network()
        {
            // Tell the session what game mode we are playing.
            sessionProperties[(int)SessionProperty.GameMode] = (int)GameMode.Practice;
            sessionProperties[(int)SessionProperty.SkillLevel] = (int)SkillLevel.Beginner;
            sessionProperties[(int)SessionProperty.ScoreToWin] = 100;

            searchProperties[(int)SessionProperty.GameMode] = (int)GameMode.Practice;
            searchProperties[(int)SessionProperty.SkillLevel] = (int)SkillLevel.Beginner;
        }

        /// <summary>
        /// Only the three session types listed have a title; any other type throws
        /// NotSupportedException.
        /// </summary>
        static string GetMenuTitle(NetworkSessionType sessionType)
        {
            switch (sessionType)
            {
                case NetworkSessionType.PlayerMatch:
                    return Resources.PlayerMatch;

                case NetworkSessionType.SystemLink:
                    return Resources.SystemLink;

                case NetworkSessionType.Local:
                    return Resources.Local;

                default:
                    throw new NotSupportedException();
            }
        }
        public void CreateSession(PlayerIndex pIndex)
        {
            // Cleared first so a failed BeginCreate leaves no stale result for Update to complete.
            asyncResult = null;
            // Start an asynchronous task that creates the session.
            try
            {
                createingSession = true;
                // The gamer selection returned here is discarded; create only uses the session
                // type and limits.
                MyNetworkSessionComponent.ChooseGamers(sessionType, pIndex);
                // Up to four local gamers, and MaxGamers in total with the remote ones.
                asyncResult = NetworkSession.BeginCreate(sessionType,
                                                         MaxLocalGamers,// maxLocalGamers 
                                                         MaxGamers,// Max Players included local and remote gamers
                                                         MaxPrivateGamers,// Max private gamers
                                                         null,// Net Session Properties
                                                         null, //AsyncCallback Object
                                                         null);// stateObject);
            }
            catch (Exception)
            {
                // Told by the next Update, over the popup the caller shows after this returns.
                sessionEndMessage = Resources.ErrorNetwork;
            }
        }
        private void CreateSessionOperationCompleted()
        {
            try
            {
                // A failed EndCreate leaves networkSession null and is told to the player.
                networkSession = NetworkSession.EndCreate(asyncResult);

                // Without host migration the session cannot outlive the host leaving.
                networkSession.AllowHostMigration = false;
                networkSession.AllowJoinInProgress = true;

                // Handlers are wired only for sessions this class creates, not for joined ones.
                networkSession.GamerJoined += GamerJoined;
                networkSession.GamerLeft += GamerLeft;
                networkSession.GameStarted += GameStarted;
                networkSession.GameEnded += GameEnded;
                networkSession.SessionEnded += SessionEnded;
            }
            catch (Exception)
            {
                sessionEndMessage = Resources.ErrorNetwork;
            }
        }
        public void FindSessions(PlayerIndex pIndex)
        {
            // Start an asynchronous task that searches for sessions.
            try
            {
                // Tells Update to route the finished operation to EndFind rather than EndCreate.
                createingSession = false;
                var gamersToConsider = MyNetworkSessionComponent.ChooseGamers(sessionType, pIndex);
                asyncResult = NetworkSession.BeginFind(sessionType,
                                                      gamersToConsider,
                                                      null,//Net Session Properties
                                                      null, //AsyncCallback Object
                                                      null);// stateObject);
            }
            catch (Exception)
            {
                sessionEndMessage = Resources.ErrorNetwork;
            }
        }
        private void FindSessionsOperationCompleted()
        {
            try
            {
                // On failure the previous search results are dropped and the failure is told.
                availableSessions = NetworkSession.EndFind(asyncResult);
            }
            catch (Exception)
            {
                availableSessions = null;
                sessionEndMessage = Resources.ErrorNetwork;
            }
        }
        public void Update(GameTime gameTime)
        {
            // Long running operation has completed?
            if (asyncResult != null && asyncResult.IsCompleted)
            {
                if (createingSession)
                {
                    // The flag is read when the operation finishes, so starting another create or
                    // find before then changes where the result goes.
                    CreateSessionOperationCompleted();
                }
                else
                {
                    FindSessionsOperationCompleted();
                }

                // Cleared after completion so the same result is never ended twice.
                asyncResult = null;
            }
            // A failure or a session end is told once no session is left.
            if (networkSession == null && sessionEndMessage != null)
            {
                MenuMgr.DisplayPopupBox(sessionEndMessage, null, null, 1);
                sessionEndMessage = null;
            }
            // If we are not a part of a session, so don't have to process anything.
            if (networkSession == null)
                return;

            // While in the lobby, only pump the session.
            if (networkSession.SessionState == NetworkSessionState.Lobby)
            {
                // No state is exchanged in the lobby; packets only flow once the game has started.
                networkSession.Update();
            }
            else
            {
                try
                {
                    // Pump the underlying session object.
                    // Process any incoming network packets.
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Clients queue their own state before the pump so Update sends it this
                        // frame.
                        UpdateLocalGamer(gamer);
                    }

                    if (networkSession.IsHost)
                    {
                        // Host snapshot is written before networkSession.Update so it goes out on
                        // this pump.
                        UpdateServer();
                    }

                    networkSession.Update();

                    // Once the session has ended, it is left and nothing more is read from it.
                    if (networkSession.SessionState == NetworkSessionState.Ended)
                    {
                        LeaveSession();
                        return;
                    }

                    /// On every frame receive data from the server and read state. And also that we are not the host, because
                    /// host already receive input from all the client gamer. Otherwise there is no meaning to be both host and client!
                    /// If we are the host set the host state from the client gamers.
                    /// If we are client set the client state from the received info from the host.
                    foreach (LocalNetworkGamer gamer in networkSession.LocalGamers)
                    {
                        // Host and client packets differ in layout, so each side must use the
                        // matching reader.
                        if (gamer.IsHost)
                        {
                            ServerReadInputFromClients(gamer);
                        }
                        else
                        {
                            ClientReadGameStateFromServer(gamer);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while exchanging state ends gameplay with a network error
                    // message.
                    sessionEndMessage = Resources.ErrorNetwork;
                    LeaveSession();
                }
            }
        }
        private void UpdateLocalGamer(LocalNetworkGamer gamer)
        {
            // A gamer that found no free slot in GamerJoined has no player, and sends nothing.
            player player = gamer.Tag as player;

            // Make sure we are not hoster
            if (!networkSession.IsHost && player != null)
            {
                // Wrap up all the changes into a packet.
                packetWriter.Write(player.qBuffer[EngineGame.m_DataQueueUpdate].dir);
                // Order must match ServerReadInputFromClients: direction then position, no id.
                packetWriter.Write(player.qBuffer[EngineGame.m_DataQueueUpdate].pos);

                // Send the packet data over the network.
                gamer.SendData(packetWriter, SendDataOptions.InOrder, networkSession.Host);
            }
        }

        /// <summary>
        /// Sends one packet holding a record per gamer, host included, to everyone.
        /// </summary>
        private void UpdateServer()
        {
            // Loop over all the players writing their state into a packet.
            foreach (NetworkGamer networkGamer in networkSession.AllGamers)
            {
                player player = networkGamer.Tag as player;
                // A gamer that found no free slot has no player and no record.
                if (player == null)
                    continue;

                // Put the all data related to the player to a packet. In this case we are taking the gamer ID, 
                packetWriter.Write(networkGamer.Id);
                // Each record is id, direction, position; ClientReadGameStateFromServer reads the
                // id as one byte.
                packetWriter.Write(player.qBuffer[EngineGame.m_DataQueueUpdate].dir);
                packetWriter.Write(player.qBuffer[EngineGame.m_DataQueueUpdate].pos);
            }//endofforeach


            // Only valid on the host, where Host is the local gamer.
            LocalNetworkGamer server = (LocalNetworkGamer)networkSession.Host;
            server.SendData(packetWriter, SendDataOptions.InOrder);
        }

        private void ServerReadInputFromClients(LocalNetworkGamer gamer)
        {
            // Keep reading updates as long as they are available.
            while (gamer.IsDataAvailable)
            {
                // Read a single packet from the network.
                NetworkGamer sender;
                // A packet from a local gamer is received but ignored.
                gamer.ReceiveData(packetReader, out sender);
                // Discard packets sent by the local gamer. We already know their state!
                // A sender that found no free slot has no player to read into.
                if (!sender.IsLocal && sender.Tag != null)
                {
                    // Look up the player associated with whoever sent this packet.
                    player player = sender.Tag as player;

                    // Read the state of this player from the network packet.
                    player.qBuffer[EngineGame.m_DataQueueUpdate].dir = packetReader.ReadVector3();
                    // The last packet read this frame wins; earlier ones are overwritten.
                    player.qBuffer[EngineGame.m_DataQueueUpdate].pos = packetReader.ReadVector3();
                }//endofif IS not local
            }//endofwhile isDataAvailable
        }

        /// <summary>
        /// IS client or on the game is on remote mode., this is how the client is going to update the sate to the received state
        /// </summary>
        private void ClientReadGameStateFromServer(LocalNetworkGamer gamer)
        {
            // Keep reading updates as long as they are available.
            while (gamer.IsDataAvailable)
            {
                // Read a single packet from the network.
                NetworkGamer sender;
                // One packet can hold many player records, so it is read until exhausted.
                gamer.ReceiveData(packetReader, out sender);
                // Keep reading updates until the packet is exhausted.
                while (packetReader.Position < packetReader.Length)
                {
                    // Read the state of one player.
                    byte    gamerID = packetReader.ReadByte();
                    // Each record is 1 + 12 + 12 = 25 bytes; a shorter tail would throw inside the
                    // read loop.
                    Vector3 dir     = packetReader.ReadVector3();
                    Vector3 pos     = packetReader.ReadVector3();
                    
                    // Look up the gamer for this id.
                    NetworkGamer remoteGamer = networkSession.FindGamerById(gamerID);
                    
                    // Make sure we don't try to network "ourself"
                    if (!networkSession.IsHost && remoteGamer != null && !remoteGamer.IsLocal && remoteGamer.Tag != null)
                    {
                        // Only remote gamers with a player are applied so local input is not
                        // overwritten by its echo.
                        player player = remoteGamer.Tag as player;
                        player.qBuffer[EngineGame.m_DataQueueUpdate].dir = dir;
                        player.qBuffer[EngineGame.m_DataQueueUpdate].pos = pos;
                    }
                }//end of while keep reading sentences received from server
            }//eof while more data is comming though....
        }

        // Event handler for when a new gamer joins the session.
        void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // Display a notification message.
            if (notifyWhenPlayersJoinOrLeave)
                messageDisplay.ShowMessage(Resources.MessageGamerJoined, e.Gamer.Gamertag);

            // find an open player slot 
            int freePlayerSlot = -1;
            // Local gamers search slots 0 to 3, remote gamers 4 to 15.
            int firstSlot = 0;
            int maxPlayerInList = MaxLocalGamers;
            // Skip over the reserved/local players and only listen to the single players
            if (!e.Gamer.IsLocal)
            {
                // Remote players start after the local slots, giving 16 - 4 = 12 remote slots.
                firstSlot = MaxLocalGamers;
                // Everyone else should filled in the other 12 slots
                maxPlayerInList = MaxGamers;
            }
            for (int i = firstSlot; i < maxPlayerInList; i++)
            {
                if (!EngineGame.m_Players[i].m_IsConnected)
                {
                    freePlayerSlot = i;
                    // Set the gamer to use the player object.
                    e.Gamer.Tag = EngineGame.m_Players[i];
                    break;
                }
            }
            // With no slot free the gamer gets no player, and no other player's slot is taken.
            if (freePlayerSlot < 0)
                return;

            // Set the gamer tag to the player slot.
            // Fill in missing information
            EngineGame.m_Players[freePlayerSlot].m_IsConnected = true;
            EngineGame.m_Players[freePlayerSlot].m_IsLocal = e.Gamer.IsLocal;

            EngineGame.m_Players[freePlayerSlot].m_IsReady = false;
            EngineGame.m_Players[freePlayerSlot].m_GamerTag = e.Gamer.Gamertag;
            EngineGame.m_Players[freePlayerSlot].selectionJoin = 0;
            EngineGame.m_Players[freePlayerSlot].selectionContinue = 0;

            // Set manager index and player index
            EngineGame.m_Players[freePlayerSlot].m_PlayerIndex = freePlayerSlot;
            // Slot index is cast straight to a controller index; for remote slots 4 and up this is
            // outside the four named PlayerIndex values.
            EngineGame.m_Players[freePlayerSlot].m_ControllerIndex = (PlayerIndex)freePlayerSlot;
        }

        // Event handler for when a gamer leaves the session.
        void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            // Display a notification message.
            if (notifyWhenPlayersJoinOrLeave)
                messageDisplay.ShowMessage(Resources.MessageGamerLeft, e.Gamer.Gamertag);

            // Find out who this gamer is.
            player player = e.Gamer.Tag as player;

            // Free their player slot.
            if (player != null)
            {
                // Only the connected flag is cleared; the gamer tag and other slot data stay until
                // the slot is reused.
                player.m_IsConnected = false;
            }
        }

        // Event handler for when the host starts the game.
        void GameStarted(object sender, GameStartedEventArgs e)
        {
            NetworkSession session = (NetworkSession)sender;
        }

        // Event handler for when a game finishes, and the host returns to the lobby.
        void GameEnded(object sender, GameEndedEventArgs e)
        {
            // Returning to the lobby is handled by leaving gameplay entirely.
            GameplayScreen.EndGamePlay();
        }

        // Event handler for when the host ends the session.
        void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.ClientSignedOut:
                    // A local sign-out is not shown as an error, so no message is set.
                    sessionEndMessage = null;
                    break;

                case NetworkSessionEndReason.HostEndedSession:
                    sessionEndMessage = Resources.ErrorHostEndedSession;
                    break;

                case NetworkSessionEndReason.RemovedByHost:
                    sessionEndMessage = Resources.ErrorRemovedByHost;
                    break;

                default:
                    sessionEndMessage = Resources.ErrorDisconnected;
                    break;
            }

            // Prevents join and leave messages as gamers drop out while the session closes.
            notifyWhenPlayersJoinOrLeave = false;

            GameplayScreen.EndGamePlay();
        }
        /// <summary>
        /// Ends gameplay, then disposes and clears the session.
        /// </summary>
        private void LeaveSession()
        {
            GameplayScreen.EndGamePlay();
            networkSession.Dispose();
            networkSession = null;
        }
        /// <summary>
        /// Marks the player ready and, once every connected local slot is ready, either starts
        /// hosting or searches for sessions.
        /// </summary>
        public void PlayerJoinMatch(int playerIndex)
        {
            // Local players may all initially be marked as ready.
            EngineGame.m_Players[playerIndex].m_IsReady = true;
            // If any connected players are not ready, we do not start the game.
            // Check if every one is ready to enter the game.
            for (int i = 0; i < MaxLocalGamers; ++i)
            {
                // Unconnected slots are skipped, so slots with nobody in them never block the
                // start.
                if (EngineGame.m_Players[i].m_IsConnected)
                {
                    if (!EngineGame.m_Players[i].m_IsReady)
                    {
                        return;
                    }
                }
            }
            
            // Reads hosting state from the shared instance, not this one's IsHosting.
            if (EngineGame.NetSession.IsHosting)
            {
                // Everyone is now ready to go - start the game!
                MenuMgr.MenuMoveTo(Menus.Loading);
                // Automatically start network system link sessions
                if (SessionType == NetworkSessionType.SystemLink)
                    networkSession.StartGame();
            }
            // search session to join
            else
            {
                // Search session to join
                FindSessions((PlayerIndex)playerIndex);
                // Search results arrive later through Update; the popup callback only changes
                // menus.
                MenuMgr.DisplayPopupBox("Finding Sessions...", (PlayerIndex)playerIndex, ConfirmSessionFound, 2);
            }
        }
        void ConfirmSessionFound(object sender, PlayerIndexEventArgs e)
        {
            MenuMgr.MenuMoveTo(Menus.Join);
        }

        /// <summary>
        /// Clears the player's playing and ready flags; when no local player is still playing,
        /// tears down gameplay and the menus.
        /// </summary>
        public void PlayerQuitMatch(int playerIndex)
        {
            EngineGame.m_Players[playerIndex].m_IsPlaying = false;
            EngineGame.m_Players[playerIndex].m_IsReady = false;
            // Check to see if any player is still playing on this screen.
            for (int i = 0; i < MaxLocalGamers; ++i)
                if (EngineGame.m_Players[i].m_IsPlaying)
                    return;

            // Turn off all the screens and go back to the StartUpPage
            GameplayScreen.EndGamePlay();
            MenuMgr.HiddenAll();
            MenuMgr.MakeActive(Menus.GamerSighIn);
            MenuMgr.SetMenuTransition(Menus.Background, MenuState.TransitionOn);

            // Pauses are cleared so the next match does not start paused.
            for (int i = 0; i < MaxLocalGamers; ++i)
                EngineGame.m_Players[i].m_IsPaused = false;

            // if Online unassign the network session; only the host of a session ends its game
            if (SessionType == NetworkSessionType.SystemLink && networkSession != null && networkSession.IsHost)
                networkSession.EndGame();

        }//endofQuit

        #endregion
    }
}
