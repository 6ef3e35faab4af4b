/*
 * Checks the network message layer without a second machine. SendAndRead opens a one-gamer XNA
 * session, writes messages into one PacketWriter, sends the packet from that gamer to itself and
 * reads it back with NetworkMessage.ReadMessage until the reader's position reaches its length.
 * The tests check that several messages in one packet keep their order, codes, endianness flag and
 * payloads, and that the sound-off message maps each gamer's network id to its unique id. They
 * also check that a length prefix can't read past the packet, that NetCode and SquadNetCode byte
 * codes never collide, and that session opcodes equal the MessageCode values they are paired with.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Net;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Network.NetworkMessages;
using Prilerel.Network.XNA;
using Xunit;

namespace XenoSquad.Tests
{
    public class NetworkTests
    {
        // Sends the written packet from the session's gamer to itself, as PacketManager_XNA does,
        // and reads back every message it holds, until the reader is used up.
        static List<NetworkMessage> SendAndRead(params NetworkMessage[] messages)
        {
            // One local gamer and room for two; the session is disposed in the finally block even
            // when a write or read throws.
            NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2);
            try
            {
                LocalNetworkGamer gamer = session.LocalGamers[0];
                PacketWriter writer = new PacketWriter();
                foreach (NetworkMessage message in messages)
                    message.WriteData(writer);
                // ReliableInOrder keeps the whole packet intact so the read loop sees the messages
                // in the order they were written.
                gamer.SendData(writer, SendDataOptions.ReliableInOrder);

                PacketReader reader = new PacketReader();
                NetworkGamer sender;
                // The sender comes back through the out parameter but only the packet body is
                // used.
                gamer.ReceiveData(reader, out sender);
                List<NetworkMessage> read = new List<NetworkMessage>();
                // Each ReadMessage must consume its whole message, header and payload, or the loop
                // would stop early or throw past the end.
                while (reader.Position != reader.Length)
                    read.Add(NetworkMessage.ReadMessage(reader, null));
                return read;
            }
            finally
            {
                session.Dispose();
            }
        }

        [Fact]
        public void Packet_CarriesSeveralMessagesInOrder()
        {
            // The same message kind is sent twice with different values (123456789 and -7) so that
            // each copy must keep its own payload.
            List<NetworkMessage> read = SendAndRead(SyncUniqueID.PackMessage(123456789),
                HostEndGameMessage.PackMessage(), MapPointSyncMessage.PackMessage(), SyncUniqueID.PackMessage(-7));

            Assert.Equal(new byte[] { NetCode.SYNC_UNIQUEID, NetCode.HOST_ENDS_GAME, NetCode.MAPPOINT_SYNC, NetCode.SYNC_UNIQUEID },
                read.Select(m => m.Code).ToArray());
            // Every read message must carry the same endianness flag as NetworkMessage.EndianNess.
            Assert.All(read, m => Assert.Equal(NetworkMessage.EndianNess, m.BigEndian));
            Assert.Equal(123456789, SyncUniqueID.UnPackMessage(read[0]));
            Assert.Equal(-7, SyncUniqueID.UnPackMessage(read[3]));
        }

        [Fact]
        public void SoundOff_MapsEachGamersNetworkIdToItsUniqueId()
        {
            NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 4);
            try
            {
                // After this join the session's LocalGamers holds two gamers, which the lookups at
                // index 0 and 1 below rely on.
                NetworkSession.Join(NetworkSession.Find(NetworkSessionType.PlayerMatch, 1, null).Single(s => s.CurrentGamerCount == 1));
                PrilerelNetworkGamers gamers = new PrilerelNetworkGamers();
                gamers.AddGamer(new NetworkGamer_XNA(session.LocalGamers[0], 1001));
                gamers.AddGamer(new NetworkGamer_XNA(session.LocalGamers[1], 1002));

                NetworkMessage read = SendAndRead(XNASoundOffMessage.PackMessage(gamers)).Single();

                // PacketManager_XNA hands code 9 straight to the handler's HandleSoundOff.
                Assert.Equal(9, read.Code);
                // Keys are the byte network ids of the session gamers; values are the unique ids
                // given to NetworkGamer_XNA, 1001 and 1002.
                Dictionary<byte, int> ids = XNASoundOffMessage.UnPackMessage(read).PlayerIds;
                Assert.Equal(2, ids.Count);
                Assert.Equal(1001, ids[session.LocalGamers[0].Id]);
                Assert.Equal(1002, ids[session.LocalGamers[1].Id]);
            }
            finally
            {
                session.Dispose();
            }
        }

        [Fact]
        public void ReadMessage_TakesNoMoreThanThePacketHolds()
        {
            // A message that claims 100 payload bytes while 3 follow, then one that claims -5.
            byte[] packet = { NetCode.TIMEOFDAY, NetworkMessage.ENDIAN_PC, 100, 0, 0, 0, 1, 2, 3 };
            PacketReader reader = new PacketReader();
            // The packet is written straight into the reader's stream and rewound, so no session
            // is needed for this test.
            reader.BaseStream.Write(packet, 0, packet.Length);
            reader.BaseStream.Position = 0;

            // The length prefix asks for 100 bytes but only 3 remain, so the payload is cut to
            // those 3 bytes and the reader ends at the stream's length.
            NetworkMessage message = NetworkMessage.ReadMessage(reader, null);
            Assert.Equal(NetCode.TIMEOFDAY, message.Code);
            Assert.Equal(new byte[] { 1, 2, 3 }, message.Buffer.Data);
            Assert.Equal(reader.Length, reader.Position);

            byte[] negative = { NetCode.FIRE_STOP, NetworkMessage.ENDIAN_PC, 0xFB, 0xFF, 0xFF, 0xFF, 9 };
            // SetLength(0) drops the first packet's bytes so the reader sees only the new one.
            reader.BaseStream.SetLength(0);
            reader.BaseStream.Write(negative, 0, negative.Length);
            reader.BaseStream.Position = 0;
            Assert.Empty(NetworkMessage.ReadMessage(reader, null).Buffer.Data);
            // Position 6 is the code byte, the endian byte and the 4-byte length; a negative
            // length reads no payload, so the trailing 9 stays unread.
            Assert.Equal(6, reader.Position);
        }

        /// <summary>
        /// Collects the values of public static const fields of type byte; IsLiteral skips static
        /// readonly fields, and constants of other types are ignored.
        /// </summary>
        static List<byte> Codes(System.Type codes)
        {
            return codes.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.FieldType == typeof(byte)).Select(f => (byte)f.GetValue(null)).ToList();
        }

        [Fact]
        public void MessageCodes_AreUniqueAcrossNetCodeAndSquadNetCode()
        {
            List<byte> net = Codes(typeof(NetCode));
            List<byte> squad = Codes(typeof(SquadNetCode));
            List<byte> all = net.Concat(squad).ToList();

            // If any code appeared in both classes, or twice in one, Distinct would shrink the
            // count.
            Assert.Equal(all.Count, all.Distinct().Count());
            // NetCode runs 0..52 with no gaps; OVERRIDE is one past its last code, where SquadNetCode begins.
            Assert.Equal(Enumerable.Range(0, NetCode.OVERRIDE).Select(i => (byte)i), net.OrderBy(c => c));
            // SquadNetCode values must lie from NetCode.OVERRIDE up to one below
            // SquadNetCode.OVERRIDE, inclusive.
            Assert.All(squad, c => Assert.InRange(c, NetCode.OVERRIDE, SquadNetCode.OVERRIDE - 1));
        }

        [Fact]
        public void SessionEventsQueuedByTheHandler_AreTheCodesGameControllerHandles()
        {
            // Each pair compares two constants by value, so renumbering either side alone fails
            // here; the last two take their codes from PackMessage.
            Assert.Equal(MessageCode.Game_Start_Session, NetworkOpcode.Request);
            Assert.Equal(MessageCode.Game_Join, NetworkOpcode.GamerConnected);
            Assert.Equal(MessageCode.Game_PlayerDisconnect, NetworkOpcode.GamerDisconnect);
            Assert.Equal(MessageCode.Game_Start, NetworkOpcode.MapPullAndClose);
            Assert.Equal(MessageCode.Game_Return_To_Lobby, NetworkOpcode.Disconnect);
            Assert.Equal(MessageCode.Game_PlayerSynch, SyncUniqueID.PackMessage(1).Code);
            Assert.Equal(MessageCode.Game_Return_To_Lobby, HostEndGameMessage.PackMessage().Code);
        }
    }
}
