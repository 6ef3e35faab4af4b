using System;
using Prilerel.IO;
using Microsoft.Xna.Framework.Net;

namespace Prilerel.Network
{
    public sealed class NetworkMessage
    {
        public const byte ENDIAN_PC = 1;
        public const byte ENDIAN_XBOX = 2;

        public static byte EndianNess
        {
            get
            {
#if XBOX
                return ENDIAN_XBOX;
#else
                return ENDIAN_PC;
#endif
            }
        }

        public PrilerelNetworkGamer Gamer_From { get; set; }
        public PrilerelNetworkGamer Gamer_To { get; set; }
        public bool Broadcast { get; set; }
        public bool IgnoreIfUnhandled { get; set; }
        public DynamicCustomBinaryBuffer Buffer { get; set; }
        public byte Code { get; set; }
        public byte BigEndian { get; set; }
        public object Object { get; set; }

        #region ReadWriter
        public void WriteData(PacketWriter writer)
        {
            int wrPosition = Buffer != null ? Buffer.Position : 0;
            writer.Write(Code);
            writer.Write(EndianNess);
            writer.Write(wrPosition);
            if (Buffer != null) writer.Write(Buffer.Data, 0, wrPosition);
        }
        public static NetworkMessage ReadMessage(PacketReader reader, PrilerelNetworkGamer gamer)
        {
            byte code = reader.ReadByte();
            byte endian = reader.ReadByte();
            int readLength = reader.ReadInt32();
            int remaining = reader.Length - reader.Position;
            if (readLength < 0) readLength = 0;
            if (readLength > remaining) readLength = remaining;
            DynamicCustomBinaryBuffer customBuffer = new DynamicCustomBinaryBuffer(reader.ReadBytes(readLength));

            return new NetworkMessage
            {
                Code = code,
                Buffer = customBuffer,
                Gamer_To = null,
                BigEndian = endian,
                Gamer_From = gamer,
                Broadcast = false,
            };
        }
#endregion
    }
}
