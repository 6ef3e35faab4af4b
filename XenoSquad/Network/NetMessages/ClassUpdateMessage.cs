/*
 * Packs and unpacks the network message that reports this gamer's class experience and class type.
 * PackMessage writes the local gamer's unique id, the experience cast to int and the class byte,
 * then tags the buffer with this machine's byte order. UnPackMessage must read the same three
 * fields in that order, swapping bytes when the sender's order differs.
 */
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Network.NetMessages;

namespace XenoSquad.Network.NetMessages
{
	public class ClassUpdateMessage
	{
		#region Properties

		public int UniqueId { get; private set; }

		public long Experience { get; private set; }

		public byte ClassType { get; private set; }

		#endregion

		public static NetworkMessage PackMessage(long experience, byte classType)
		{
			// Initial capacity of 9 fits the fields written below: two 4-byte integers and one
			// byte.
			var buffer = new DynamicCustomBinaryBuffer(9);

			buffer.Write(PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID);
			buffer.Write((int)experience);
			buffer.Write(classType);

			return new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = SquadNetCode.CLASS_UPDATE
			};
		}

		public static ClassUpdateMessage UnPackMessage(NetworkMessage msg)
		{
			var buffer = msg.Buffer;
			// True when the sender's byte order differs from this machine's, which tells the Int32
			// reads to swap bytes.
			var commonEndian = msg.BigEndian != NetworkMessage.EndianNess;

			return new ClassUpdateMessage
			{
				UniqueId = buffer.ReadInt32(commonEndian),
				Experience = buffer.ReadInt32(commonEndian),
				ClassType = buffer.ReadByte()
			};
		}
	}
}
