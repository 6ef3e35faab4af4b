/*
 * Sends the three delivery-class queues over an XNA network session and reads incoming packets
 * into the shared inbox. WriteOutgoingPackets is shared by the three overrides, each passing its
 * own queue and SendDataOptions. Each queue is sent in two passes: first one broadcast packet for
 * all messages without a single recipient, then one packet per addressed gamer.
 * ReadIncomingPackets drains every local gamer's received data and splits each packet back into
 * messages. The one PacketWriter and PacketReader are reused for every packet, so the handler must
 * be an NetworkHandler_XNA and Dispose must not run while Update does.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Prilerel.Network.XNA;
using Prilerel.IO;
using Microsoft.Xna.Framework.GamerServices;

namespace Prilerel.Network
{
    public class PacketManager_XNA : PrilerelPacketManager
    {
        /// <summary>
        /// Reused for every packet; messages accumulate in it until SendData is called.
        /// </summary>
        PacketWriter _packetWriter = new PacketWriter();
        PacketReader _packetReader = new PacketReader();
        /// <summary>
        /// Scratch list of messages written into the current packet, so they can be removed from
        /// the queue after sending without changing the queue while it is being looped over.
        /// </summary>
        List<NetworkMessage> _msgsSent = new List<NetworkMessage>();

        public PacketManager_XNA() : base() { }

        void WriteOutgoingPackets(PrilerelNetworkHandler handler, List<NetworkMessage> queue, SendDataOptions deliveryMethod)
        {
            NetworkHandler_XNA nHandler = handler as NetworkHandler_XNA;

            // Sent messages are removed from the queue, so only the first local gamer that finds
            // messages sends them; later local gamers see an empty queue.
            foreach (LocalNetworkGamer a in nHandler.Session.LocalGamers)
            {
                _msgsSent.Clear();

                // First pass: every broadcast or unaddressed message is packed into one packet
                // sent to the whole session.
                for (int i = 0; i < queue.Count; i++)
                    if (queue[i].Broadcast || queue[i].Gamer_To == null)
                    {
                        queue[i].WriteData(_packetWriter);
                        _msgsSent.Add(queue[i]);
                    }

                if (_msgsSent.Count != 0)
                {
                    a.SendData(_packetWriter, deliveryMethod);
                    foreach (NetworkMessage msg in _msgsSent)
                        queue.Remove(msg);
                    _msgsSent.Clear();
                }

                // Second pass: every remaining message has a recipient, so each round takes the
                // recipient of the first message and packs all messages for that gamer into one
                // packet. For example, a queue addressed A, B, A becomes a packet of two for A,
                // then a packet of one for B.
                while (queue.Count > 0)
                {
                    PrilerelNetworkGamer onGamer = queue[0].Gamer_To;
                    NetworkGamer otherGamer = null;

                    if (onGamer != null)
                        otherGamer = (onGamer as NetworkGamer_XNA).XNAGamer as NetworkGamer;

                    for (int o = 0; o < queue.Count; o++)
                        if (queue[o].Gamer_To == onGamer)
                        {
                            if (!otherGamer.HasLeftSession)
                                queue[o].WriteData(_packetWriter);
                            // Added even when the gamer has left, so messages for a departed gamer
                            // are dropped from the queue rather than retried.
                            _msgsSent.Add(queue[o]);
                        }


                    // The writer is only filled for a gamer still in the session, so when this
                    // check skips the send, no data is left behind in the writer.
                    if (!otherGamer.HasLeftSession)
                        a.SendData(_packetWriter, deliveryMethod, otherGamer);

                    foreach (NetworkMessage msg in _msgsSent)
                        queue.Remove(msg);
                    _msgsSent.Clear();
                }
            }
        }

        protected override void WriteOutgoingPacketsRIO(PrilerelNetworkHandler handler)
        {
            WriteOutgoingPackets(handler, ReliableInOrderQueue, SendDataOptions.ReliableInOrder);
        }

        protected override void WriteOutgoingPacketsIO(PrilerelNetworkHandler handler)
        {
            WriteOutgoingPackets(handler, InOrderQueue, SendDataOptions.InOrder);
        }

        protected override void WriteOutgoingPacketsR(PrilerelNetworkHandler handler)
        {
            WriteOutgoingPackets(handler, ReliableQueue, SendDataOptions.Reliable);
        }

        protected override void ReadIncomingPackets(PrilerelNetworkHandler handler)
        {
            NetworkHandler_XNA nHandler = handler as NetworkHandler_XNA;

            foreach (LocalNetworkGamer nlGamer in nHandler.Session.LocalGamers)
                while (nlGamer.IsDataAvailable)
                {
                    NetworkGamer dataSender;
                    // The sender is filled in by ReceiveData; packets with no sender or from a
                    // gamertag the handler does not know are skipped.
                    nlGamer.ReceiveData(_packetReader, out dataSender);

                    if (dataSender == null)
                        continue;

                    PrilerelNetworkGamer gamer = handler._networkGamers.FindGamer(dataSender.Gamertag);

                    if (gamer == null)
                        continue;

                    if (dataSender.IsLocal && !AllowLocalMessages)
                        continue;

                    // A packet can hold several messages back to back, so reading stops only when
                    // the reader reaches the end.
                    while (_packetReader.Position != _packetReader.Length)
                    {
                        NetworkMessage message = NetworkMessage.ReadMessage(_packetReader, gamer);

                        // This code is handled at once by the handler and never reaches the inbox.
                        if (message.Code == NetCode.XNA_SOUND_OFF)
                            handler.HandleSoundOff(message);
                        else if (dataSender != nlGamer || AllowLocalMessages)
                            Inbox.Enqueue(message);
                    }
                }
        }

        public override void Dispose()
        {
            // The base class is disposed first, then the reader and writer are closed and
            // released; the manager cannot be used after this.
            base.Dispose();
            _packetReader.Close();
            _packetReader.Dispose();
            _packetReader = null;
            _packetWriter.Close();
            _packetWriter.Dispose();
            _packetWriter = null;
        }
    }
}
