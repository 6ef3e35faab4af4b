/*
 * Builds and reads the messages that confirm or roll back the placement of a single voxel. Each
 * packer writes the voxel type and position, with Y as one byte. The acknowledgement also writes
 * the target player id, a tooltip vector, and weapon and bullet ids. When the voxel type counts as
 * an item, the item's own data follows. Each unpacker reads the same fields in the same order and
 * rebuilds the item through the item factory only for item types.
 */
using Microsoft.Xna.Framework;

using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Networking.NetMessages;
using Prilerel.Primitive;

namespace Prilerel.Networking.NetMessages
{
	/// <summary>
	/// this is the acknowledge the server sent back to a gamer if his request was valid.
	/// the acknowledge holds the UniqueId of the gamer who is supposed to get the reveiption of the stuff.
	/// </summary>
	public class SetVoxelMessage_ACK
	{
		/// <summary>
		/// Overall packet length is 24 bytes.
		/// </summary>
		public const int MSGPackLength = 1 + 4 + 1 + 4 + 4 + 6 + 2 + 2;

		public byte VoxelType { get; private set; }

		public Vector3i Position { get; private set; }

		public BaseItem item { get; private set; }

		public int AckTargetPlayerUniqueId { get; private set; }

		public Vector3 ToolTip { get; private set; }

		public int WeaponID { get; private set; }

		public int BulletID { get; private set; }

		/// <summary>
		/// Packing also sets the item's Position to the command's position, so the caller's item
		/// object is changed. Unpack reads item data whenever the type is an item, so an item type
		/// needs a non-null item here to keep the two sides aligned.
		/// </summary>
		public static NetworkMessage PackMessage(SetVoxelCommand svc, BaseItem bi, PrilerelNetworkGamer gamer, Vector3 tooltip, int weaponID, int bulletID)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

			buffer.Write(svc.VType);
			buffer.Write(svc.Position.X);
			buffer.Write((byte)svc.Position.Y);
			buffer.Write(svc.Position.Z);

			buffer.Write(gamer.UniqueID);

			buffer.Write_HalfSingleVector3(tooltip);

			// Both ids are cast to ushort, so only values from 0 to 65535 arrive unchanged.
			buffer.Write((ushort)weaponID);
			buffer.Write((ushort)bulletID);

			if (bi != null && SetVoxelMessage.IsItem(svc.VType))
			{
				// refresh position
				bi.Position = svc.Position;
				// pack data
				bi.Pack(buffer);
			}

			return new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = NetCode.SETVOXEL_ACK,
				Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
			};
		}

		public static SetVoxelMessage_ACK UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			byte vType = buffer.ReadByte();

			Vector3i position;
			position.X = buffer.ReadInt32(b);
			position.Y = buffer.ReadByte();
			position.Z = buffer.ReadInt32(b);

			int ackTargetPlayerID = buffer.ReadInt32(b);

			Vector3 toolTip = buffer.Read_HalfSingleVector3(b);

			int weaponID = buffer.ReadUshort(b);
			int bulletID = buffer.ReadUshort(b);

			// The item data is read last because the packer appends it after all fixed fields.
			BaseItem item = SetVoxelMessage.IsItem(vType) ? ItemFactory.Unpack(buffer, b) : null;

			return new SetVoxelMessage_ACK
			{
				VoxelType = vType,
				Position = position,
				item = item,
				AckTargetPlayerUniqueId = ackTargetPlayerID,
				ToolTip = toolTip,
				WeaponID = weaponID,
				BulletID = bulletID
			};
		}
	}

	public class SetVoxelMessage_REWIND
	{
		/// <summary>
		/// The 10 bytes are the type (1), X (4), Y (1) and Z (4), with nothing for the item data
		/// that may follow.
		/// </summary>
		public const int MSGPackLength = 1 + 4 + 1 + 4;

		public byte VoxelType { get; private set; }

		public Vector3i Position { get; private set; }

		public BaseItem item { get; private set; }

		/// <summary>
		/// As with the acknowledgement, packing an item type needs a non-null item so that the
		/// unpacker's item read finds data.
		/// </summary>
		public static NetworkMessage PackMessage(Vector3i position, byte vType, BaseItem bi)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

			buffer.Write(vType);
			buffer.Write(position.X);
			buffer.Write((byte)position.Y);
			buffer.Write(position.Z);

			if (bi != null && SetVoxelMessage.IsItem(vType))
			{
				// refresh position
				bi.Position = position;
				// pack data
				bi.Pack(buffer);
			}

			return new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = NetCode.SETVOXEL_REWIND,
				Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
			};
		}

		public static SetVoxelMessage_REWIND UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			byte vType = buffer.ReadByte();

			Vector3i position;
			position.X = buffer.ReadInt32(b);
			position.Y = buffer.ReadByte();
			position.Z = buffer.ReadInt32(b);

			BaseItem item = SetVoxelMessage.IsItem(vType) ? ItemFactory.Unpack(buffer, b) : null;
			return new SetVoxelMessage_REWIND
			{
				VoxelType = vType,
				Position = position,
				item = item
			};
		}
	}
}
