// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkGamer, LocalNetworkGamer,
// NetworkMachine and GamerCollection. Every gamer of a session in this process is a local gamer
// of the signed-in gamer; a packet sent to a gamer waits in its queue until ReceiveData.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, string gamertag, byte id, bool isHost) : base(gamertag)
        {
            Session = session;
            Id = id;
            IsHost = isHost;
            Machine = new NetworkMachine(this);
        }

        internal NetworkSession Session { get; private set; }
        public byte Id { get; private set; }
        public bool IsHost { get; internal set; }
        public virtual bool IsLocal { get { return false; } }
        public bool HasLeftSession { get; internal set; }
        public NetworkMachine Machine { get; private set; }

        /// <summary>No time on the wire: the session is in this process.</summary>
        public TimeSpan RoundtripTime { get { return TimeSpan.Zero; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<NetworkGamer, byte[]>> _packets = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id, bool isHost)
            : base(session, signedInGamer.Gamertag, id, isHost)
        {
            SignedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get; private set; }
        public override bool IsLocal { get { return true; } }
        public bool IsReady { get; set; }

        public bool IsDataAvailable
        {
            get { lock (_packets) return _packets.Count > 0; }
        }

        /// <summary>Sends the writer's packet to every gamer in the session, this one included, and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.TakeData();
            foreach (LocalNetworkGamer gamer in Session.GamersNow())
                gamer.Queue(this, packet);
        }

        /// <summary>Sends the writer's packet to one gamer and empties the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            ((LocalNetworkGamer)recipient).Queue(this, data.TakeData());
        }

        /// <summary>Fills the reader with the oldest packet waiting for this gamer; returns its length.</summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet;
            lock (_packets) packet = _packets.Dequeue();
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }

        // There is no voice chat here: nothing to switch on or off.
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable) { }

        void Queue(NetworkGamer sender, byte[] packet)
        {
            if (HasLeftSession) return;
            lock (_packets) _packets.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
        }
    }

    public class NetworkMachine
    {
        readonly NetworkGamer _gamer;

        internal NetworkMachine(NetworkGamer gamer) { _gamer = gamer; }

        /// <summary>Takes the machine's gamer out of its session.</summary>
        public void RemoveFromSession()
        {
            _gamer.Session.RemoveGamer(_gamer);
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : NetworkGamer
    {
        internal GamerCollection(IList<T> gamers) : base(gamers) { }
    }
}
