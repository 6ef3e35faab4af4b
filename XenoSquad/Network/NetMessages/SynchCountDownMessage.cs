/*
 * Packs and unpacks a countdown-sync network message whose payload is one byte of remaining
 * seconds.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;

namespace XenoSquad.Network.NetMessages
{
    public class SynchCountDownMessage
    {
        public int CountDownSeconds { get; set; }

        public static NetworkMessage PackMessage(int seconds)
        {
            var buffer = new DynamicCustomBinaryBuffer(1);
            // Only the low byte is kept, so values outside 0..255 wrap. For example, 300 arrives
            // as 44.
            buffer.Write((byte)seconds);

            return new NetworkMessage
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = SquadNetCode.SYNCH_COUNTDOWN
            };
        }

        public static SynchCountDownMessage UnPackMessage(NetworkMessage msg)
        {
            // Reads back the single unsigned byte written by PackMessage, so received counts are
            // always 0..255.
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            return new SynchCountDownMessage
            {
                CountDownSeconds = buffer.ReadByte()
            };
        }
    }
}
