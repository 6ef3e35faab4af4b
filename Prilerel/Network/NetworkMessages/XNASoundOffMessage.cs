/*
 * Builds and reads a message listing each gamer's network id and unique id. The payload is a count
 * byte followed by one entry per gamer. UnPackMessage reads each entry back as a byte id and a
 * 32-bit unique id, into a dictionary keyed by network id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.IO;
using Prilerel.Network.NetworkMessages;

namespace Prilerel.Network.NetworkMessages
{
    public class XNASoundOffMessage
    {
        public Dictionary<byte, int> PlayerIds { get; private set; }

        public static NetworkMessage PackMessage( PrilerelNetworkGamers gamers )
        {
            // Initial capacity assumes five bytes per gamer plus the count byte, e.g. 4 gamers
            // give 21.
            DynamicCustomBinaryBuffer stream = new DynamicCustomBinaryBuffer((gamers.Count * 5) + 1);

            // The gamer count travels as a single byte.
            stream.Write((byte)gamers.Count);

            foreach (PrilerelNetworkGamer vng in gamers.GetAllGamers())
            {
                stream.Write(vng.NetworkID);
                stream.Write(vng.UniqueID);
            }

            NetworkMessage msg = new NetworkMessage
            {
                Code = (int)NetworkHandler_XNA.XNANetworkRouter.XNAMessageType.SoundOff,
                BigEndian = NetworkMessage.EndianNess,
                Buffer = stream
            };

            return msg;
        }

        public static XNASoundOffMessage UnPackMessage( NetworkMessage msg )
        {
            // True when the sender's recorded byte order differs from NetworkMessage.EndianNess;
            // passed to ReadInt32 for each unique id.
            bool bigEndian = (msg.BigEndian != NetworkMessage.EndianNess);

            DynamicCustomBinaryBuffer stream = msg.Buffer;

            int numberOfPLayers = stream.ReadByte();

            Dictionary<byte,int> ids = new Dictionary<byte,int>();

            while ( numberOfPLayers-- > 0 )
            {
                // The key byte is read before the int, matching the write order, and a repeated
                // network id overwrites the earlier entry.
                ids[ stream.ReadByte() ] = stream.ReadInt32( bigEndian );
            }

            XNASoundOffMessage xsom = new XNASoundOffMessage
            {
                PlayerIds = ids
            };

            return xsom;
        }
    }

    
}
