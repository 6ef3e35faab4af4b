/*
 * Packs and unpacks a forced-respawn network message whose only payload is one 32-bit player id;
 * UnPackMessage swaps the byte order when the sender's endianness flag differs from the local
 * NetworkMessage.EndianNess.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive;

namespace XenoSquad.Network.NetMessages
{
	public class ForcedRespawnMessage
	{
		public int UniqueId { get; private set; }

		public static NetworkMessage PackMessage(int playerId)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4); //4 bytes (sizeof int)

			buffer.Write(playerId);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = SquadNetCode.FORCED_RESPAWN
			};
		}

		public static ForcedRespawnMessage UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool reverseEndian = msg.BigEndian != NetworkMessage.EndianNess;

			int unqieId = buffer.ReadInt32(reverseEndian);

			return new ForcedRespawnMessage() { UniqueId = unqieId };
		}
	}
}
