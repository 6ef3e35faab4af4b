/*
 * Defines the network messages for dropped items. Each class has a static PackMessage that writes
 * fields into a DynamicCustomBinaryBuffer and wraps it in a NetworkMessage tagged with a NetCode.
 * Its UnPackMessage reads the same fields back in the same order, since the wire carries no field
 * markers. On the receiving side, comparing the sender's BigEndian flag with the local EndianNess
 * decides whether each read swaps bytes. Drop carries a position, a velocity and a full item
 * payload; every other message carries an int item id, and the acknowledgment adds a player id.
 * Only Drop sets Gamer_To, to the host.
 */
using System;

using Microsoft.Xna.Framework;

using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Network;

namespace Prilerel.Networking.NetMessages
{
	/// <summary>
	/// Decoded drop; UnPackMessage fills these three fields in the order PackMessage wrote them.
	/// </summary>
	public class DropItemMessage_Drop
	{
		public Vector3 fPosition;
		public Vector3 velocity;
		public BaseItem item;

		/// <summary>
		/// Pack is called on the item without a null check, so baseItem must not be null.
		/// </summary>
		public static NetworkMessage PackMessage(BaseItem baseItem, Vector3 position, Vector3 velocity)
		{
			// 150 is only the initial capacity; the position and velocity take 24 bytes and the
			// item payload follows.
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(150);

			//fixed
			buffer.Write(position);
			// Position and velocity go out as full floats, unlike the half-precision tooltip in
			// the voxel acknowledge.
			buffer.Write(velocity);


			// ngeric
			baseItem.Pack(buffer);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_DROP,
                Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
			};
		}

		public static DropItemMessage_Drop UnPackMessage(NetworkMessage msg)
		{
			// b is true when the sender's byte order differs from ours, and it tells each
			// multi-byte read to swap.
			bool b = msg.BigEndian != NetworkMessage.EndianNess;
			DynamicCustomBinaryBuffer buffer = msg.Buffer;

			Vector3 position = buffer.ReadVector3(b);
			Vector3 veloctiy = buffer.ReadVector3(b);

			// The item reader consumes whatever BaseItem.Pack appended, so it has to run after
			// both vectors are read.
			BaseItem item = ItemFactory.Unpack(buffer, b);

			return new DropItemMessage_Drop
			{
				fPosition = position,
				velocity = veloctiy,
				item = item
			};
		}
	}

	/// <summary>
	/// Carries only the item's network id; the receiver has to resolve the item from that id.
	/// </summary>
	public class DropItemMessage_PickUp
	{
		/// <summary>
		/// Filled from the single Int32 that PackMessage writes.
		/// </summary>
		public int NetworkId;

		public static NetworkMessage PackMessage(BaseItem baseItem)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4);

			buffer.Write(baseItem.NetworkId);

			// No Gamer_To is set here, unlike the voxel and drop messages, which address the host.
			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_PICKUP
			};
		}

		public static DropItemMessage_PickUp UnPackMessage(NetworkMessage msg)
		{
			bool b = msg.BigEndian != NetworkMessage.EndianNess;
			DynamicCustomBinaryBuffer buffer = msg.Buffer;

			int item_network_id = buffer.ReadInt32(b);

			return new DropItemMessage_PickUp
			{
				NetworkId = item_network_id
			};
		}
	}

	/// <summary>
	/// Acknowledgment that pairs an item's network id with the unique id of the player it is meant
	/// for.
	/// </summary>
	public class DropItemMessage_ACK
	{
		public int NetworkId;
		public int AckToThisPlayerUniqueId;

		public static NetworkMessage PackMessage(BaseItem baseItem, int ackPlayerUniqueID)
		{
			// 8 bytes: the item network id, then the player id, read back in that order.
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4 + 4);

			// The id is written before the player id, and UnPackMessage reads them back in that
			// order; swapping either side would mix the two values.
			buffer.Write(baseItem.NetworkId); // save packet
			buffer.Write(ackPlayerUniqueID);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_ACK
			};
		}

		public static DropItemMessage_ACK UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			// A message shorter than 8 bytes cannot supply both reads.
			int network_id = buffer.ReadInt32(b);
			int ackToThisPlayer_netID = buffer.ReadInt32(b);

			return new DropItemMessage_ACK
			{
				NetworkId = network_id,
				AckToThisPlayerUniqueId = ackToThisPlayer_netID
			};
		}
	}

	/// <summary>
	/// Takes the item id directly as an int rather than from a BaseItem, so a caller can send it
	/// without holding an item object.
	/// </summary>
	public class DropItemMessage_Rewind
	{
		public int NetworkId;

		public static NetworkMessage PackMessage(int itemNetworkId)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4);
			buffer.Write(itemNetworkId);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_REWIND
			};
		}

		public static DropItemMessage_Rewind UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			int network_id = buffer.ReadInt32(b);

			return new DropItemMessage_Rewind
			{
				NetworkId = network_id
			};
		}
	}

	public class DropItemMessage_Delete
	{
		public int NetworkId;

		/// <summary>
		/// Convenience overload that packs only the item's network id.
		/// </summary>
		public static NetworkMessage PackMessage(BaseItem baseItem)
		{
			return PackMessage(baseItem.NetworkId);
		}
		/// <summary>
		/// Both overloads produce the same 4-byte message, so receivers cannot tell which overload
		/// built it.
		/// </summary>
		public static NetworkMessage PackMessage(int networkId)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4);

			buffer.Write(networkId);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_DELETE
			};
		}

		public static DropItemMessage_Delete UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			int network_id = buffer.ReadInt32(b);

			return new DropItemMessage_Delete
			{
				NetworkId = network_id
			};
		}
	}

	/// <summary>
	/// Same 4-byte id layout as PickUp, Rewind and Delete; only the NetCode tells them apart.
	/// </summary>
	public class DropItemMessage_StripAmmo
	{
		public int NetworkId;

		public static NetworkMessage PackMessage(BaseItem baseItem)
		{
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(4);

			buffer.Write(baseItem.NetworkId);

			return new NetworkMessage()
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.DROPITEM_STRIP_AMMO
			};
		}

		public static DropItemMessage_StripAmmo UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			int network_id = buffer.ReadInt32(b);

			return new DropItemMessage_StripAmmo
			{
				NetworkId = network_id
			};
		}
	}
}
