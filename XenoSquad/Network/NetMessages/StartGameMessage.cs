/*
 * Sends and reads a START_GAME_READY message whose only payload is a one-byte team id. Because
 * that field is a single byte, UnPackMessage reads it without checking byte order.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;

namespace XenoSquad.Network.NetMessages
{
	public class StartGameMessage
	{
		public byte TeamId { get; private set; }

		public static NetworkMessage PackMessage(byte team)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(1);
			buffer.Write(team);

			var msg = new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = SquadNetCode.START_GAME_READY,
			};

			return msg;
		}

		public static StartGameMessage UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;

			byte team = buffer.ReadByte();

			return new StartGameMessage
			{
				TeamId = team
			};
		}

	}
}
