using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network
{
    /// <summary>
    /// Holds outgoing messages in three queues, one per delivery class, and received messages in
    /// Inbox. Game code fills the queues through the QueueMessage methods, and the handler calls
    /// Update once per pass. Update reads incoming packets first, then writes the in-order,
    /// reliable and reliable-in-order queues in that order. The base class does no network work;
    /// subclasses override the read and write methods.
    /// </summary>
    public class PrilerelPacketManager
    {
        protected List<NetworkMessage> ReliableInOrderQueue = new List<NetworkMessage>();
        protected List<NetworkMessage> InOrderQueue = new List<NetworkMessage>();
        protected List<NetworkMessage> ReliableQueue = new List<NetworkMessage>();

        public Queue<NetworkMessage> Inbox = new Queue<NetworkMessage>();

        /// <summary>
        /// Static, so the setting is shared by every packet manager.
        /// </summary>
        public static bool AllowLocalMessages { get; set; }

        public PrilerelPacketManager() { }

        public void QueueMessageRIO(NetworkMessage msg)
        {
            ReliableInOrderQueue.Add(msg);
        }

        public void QueueMessageIO(NetworkMessage msg)
        {
            InOrderQueue.Add(msg);
        }

        public void QueueMessageR(NetworkMessage msg)
        {
            ReliableQueue.Add(msg);
        }

        public void Update(PrilerelNetworkHandler handler)
        {
            ReadIncomingPackets(handler);
            WriteOutgoingPacketsIO(handler);
            WriteOutgoingPacketsR(handler);
            WriteOutgoingPacketsRIO(handler);
        }

        protected virtual void WriteOutgoingPacketsRIO(PrilerelNetworkHandler handler) { }
        protected virtual void WriteOutgoingPacketsIO(PrilerelNetworkHandler handler) { }
        protected virtual void WriteOutgoingPacketsR(PrilerelNetworkHandler handler) { }

        protected virtual void ReadIncomingPackets(PrilerelNetworkHandler handler) { }

        public virtual void Dispose() { }
    }
}
