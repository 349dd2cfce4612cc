// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Net NetworkGamer, LocalNetworkGamer and
// GamerCollection (headless: every gamer is on this machine; written from the game's calls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A read-only list of the gamers of a session.
    /// </summary>
    public sealed class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    /// <summary>
    /// A gamer in a session.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        private readonly NetworkSession m_Session;

        internal NetworkGamer(NetworkSession session, string gamertag, byte id)
            : base(gamertag)
        {
            m_Session = session;
            Id = id;
        }

        /// <summary>The gamer's id within the session.</summary>
        public byte Id { get; private set; }

        /// <summary>Whether the gamer plays on this machine.</summary>
        public bool IsLocal
        {
            get { return this is LocalNetworkGamer; }
        }

        /// <summary>Whether the gamer hosts the session.</summary>
        public bool IsHost
        {
            get { return m_Session.Host == this; }
        }

        internal NetworkSession Session
        {
            get { return m_Session; }
        }
    }

    /// <summary>
    /// A gamer of this machine: sends packets, and receives those sent to it (a queue per gamer).
    /// </summary>
    public sealed class LocalNetworkGamer : NetworkGamer
    {
        // Packets waiting to be read, with their senders; filled from whichever thread sends.
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> m_Inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id)
            : base(session, signedInGamer.Gamertag, id)
        {
            SignedInGamer = signedInGamer;
        }

        /// <summary>The profile this gamer plays as.</summary>
        public SignedInGamer SignedInGamer { get; private set; }

        /// <summary>Whether a packet waits to be read.</summary>
        public bool IsDataAvailable
        {
            get { lock (m_Inbox) { return m_Inbox.Count > 0; } }
        }

        /// <summary>Sends the writer's data to every gamer in the session (the sender too), then empties it.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.TakeData();
            foreach (LocalNetworkGamer gamer in Session.LocalGamers)
            {
                gamer.Deliver(this, packet);
            }
        }

        /// <summary>Sends the writer's data to one gamer, then empties it.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] packet = data.TakeData();
            LocalNetworkGamer local = recipient as LocalNetworkGamer;
            if (local != null)
            {
                local.Deliver(this, packet);
            }
        }

        /// <summary>Reads the oldest waiting packet into the reader; gives its size in bytes.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet;
            lock (m_Inbox)
            {
                packet = m_Inbox.Dequeue();
            }
            sender = packet.Key;
            data.Load(packet.Value);
            return packet.Value.Length;
        }

        private void Deliver(NetworkGamer sender, byte[] packet)
        {
            lock (m_Inbox)
            {
                m_Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
            }
        }
    }
}
