/*
 * Builds and reads network messages. Each PackMessage fills a NetworkMessage with a NetCode and
 * the local NetworkMessage.EndianNess, and the matching UnPackMessage turns a received message
 * back into a value. SyncUniqueID is the only one with a payload, a 4-byte int. SyncRequest is the
 * only one sent as a broadcast.
 */
using System;
using System.Linq;
using Prilerel.Network;
using Prilerel.IO;
using Microsoft.Xna.Framework;

namespace Prilerel.Network
{
    public class SyncRequest
    {
        public static NetworkMessage PackMessage(PrilerelNetworkGamer from)
        {
            // Broadcast with no single recipient, so Gamer_To stays null.
            return new NetworkMessage()
            {   
                Code = NetCode.SYNCREQUEST,
                BigEndian = NetworkMessage.EndianNess,
                Broadcast = true,
                Gamer_To = null,
                Gamer_From = from,
            };
        }

        public static SyncRequest UnPackMessage(NetworkMessage msg)
        {
            SyncRequest message = new SyncRequest();

            return message;
        }
    }

    public class SyncUniqueID
    {
        public const int MSGPackLength = 4;

        public int PlayerUniqueID { get; set; }

        public static NetworkMessage PackMessage(int playerUniqueId)
        {
            // The 4-byte starting size fits the single int exactly.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write(playerUniqueId);

            return new NetworkMessage()
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.SYNC_UNIQUEID
            };
        }

        public static int UnPackMessage(NetworkMessage msg)
        {
            // Swap only when the sender's byte order flag differs from the local one.
            bool EndianSwap = (msg.BigEndian != NetworkMessage.EndianNess);
            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            int uniuqeId = buffer.ReadInt32(EndianSwap);

            return uniuqeId;
        }
    }
}

namespace Prilerel.Network.NetworkMessages
{
    public class HostEndGameMessage
    {
        public static NetworkMessage PackMessage()
        {
            return new NetworkMessage()
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.HOST_ENDS_GAME
            };
        }

        public static HostEndGameMessage UnPackMessage(NetworkMessage msg)
        {
            HostEndGameMessage message = new HostEndGameMessage();

            return message;
        }
    }
}
