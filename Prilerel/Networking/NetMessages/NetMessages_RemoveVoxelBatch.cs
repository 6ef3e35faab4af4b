/*
 * Builds and reads network messages that carry a batch of voxel positions to remove, as a plain
 * request and as an acknowledgement that adds a target player id. Both packers find the per-axis
 * minimum of the batch and write it once as an anchor, then write each position as three
 * single-byte offsets from that anchor. The unpackers read the fields in the same order and add
 * the offsets back. Each packer and its unpacker must agree field by field, because nothing in the
 * buffer marks where a field begins.
 */
using System;
using System.Collections.Generic;

using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive;

namespace Prilerel.Networking.NetMessages
{
	public class RemoveVoxelBatchMessage
	{
		public List<Vector3i> Positions
		{
			get;
			set;
		}

		/// <summary>
		/// The list must hold at least one position, since the minimum starts from the first
		/// element. Each offset is cast to byte, so a position comes back correctly only when it
		/// lies 0 to 255 above the minimum on every axis. For example, (10,5,20) and (12,7,20) give
		/// the anchor (10,5,20) and the offsets (0,0,0) and (2,2,0).
		/// </summary>
		public static NetworkMessage PackMessage(List<Vector3i> positions)
		{
			Vector3i min = positions[0];
			for (int i = 1; i < positions.Count; i++)
			{
				min.X = Math.Min(min.X, positions[i].X);
				min.Y = Math.Min(min.Y, positions[i].Y);
				min.Z = Math.Min(min.Z, positions[i].Z);
			}

			// The initial size is 11 header bytes (X as 4, Y as 1, Z as 4, count as 2) plus 3
			// bytes per position.
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(11 + positions.Count * 3);

			buffer.Write(min.X);
			// Y is sent as a single byte, so anchor heights are limited to 0..255.
			buffer.Write((byte)min.Y);
			buffer.Write(min.Z);
			// The count is sent as a ushort, so a batch holds at most 65535 positions.
			buffer.Write((ushort)positions.Count);

			for (int i = 0; i < positions.Count; i++)
			{
				buffer.Write((byte)(positions[i].X - min.X));
				buffer.Write((byte)(positions[i].Y - min.Y));
				buffer.Write((byte)(positions[i].Z - min.Z));
			}

			return new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = NetCode.REMOVE_VOXEL_BATCH,
                Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
			};
		}

		public static RemoveVoxelBatchMessage UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			// b is true when the sender's byte order differs from the local one, and it tells the
			// multi-byte reads to swap.
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			Vector3i min;
			min.X = buffer.ReadInt32(b);
			min.Y = buffer.ReadByte();
			min.Z = buffer.ReadInt32(b);

			int length = buffer.ReadUshort(b);

			List<Vector3i> positions = new List<Vector3i>(length);
			for (int i = 0; i < length; i++)
			{
				Vector3i p;
				p.X = buffer.ReadByte() + min.X;
				p.Y = buffer.ReadByte() + min.Y;
				p.Z = buffer.ReadByte() + min.Z;

				positions.Add(p);
			}

			return new RemoveVoxelBatchMessage
			{
				Positions = positions
			};
		}
	}

	public class RemoveVoxelBatchMessage_ACK
	{
		public List<Vector3i> Positions
		{
			get;
			set;
		}

		public int AckTargetPlayerUniqueId
		{
			get;
			private set;
		}

		/// <summary>
		/// Uses the same anchor and offset scheme as the plain batch. The header grows to 15 bytes
		/// because the 4-byte target player id sits between the count and the offsets.
		/// </summary>
		public static NetworkMessage PackMessage(List<Vector3i> positions, int ackTargetPlayerUniqueId)
		{
			Vector3i min = positions[0];
			for (int i = 1; i < positions.Count; i++)
			{
				min.X = Math.Min(min.X, positions[i].X);
				min.Y = Math.Min(min.Y, positions[i].Y);
				min.Z = Math.Min(min.Z, positions[i].Z);
			}
			DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(15 + positions.Count * 3);

			buffer.Write(min.X);
			buffer.Write((byte)min.Y);
			buffer.Write(min.Z);
			buffer.Write((ushort)positions.Count);

			buffer.Write(ackTargetPlayerUniqueId);

			for (int i = 0; i < positions.Count; i++)
			{
				buffer.Write((byte)(positions[i].X - min.X));
				buffer.Write((byte)(positions[i].Y - min.Y));
				buffer.Write((byte)(positions[i].Z - min.Z));
			}

			return new NetworkMessage
			{
				Buffer = buffer,
				BigEndian = NetworkMessage.EndianNess,
				Code = NetCode.REMOVE_VOXEL_BATCH_ACK,
                Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
			};
		}

		public static RemoveVoxelBatchMessage_ACK UnPackMessage(NetworkMessage msg)
		{
			DynamicCustomBinaryBuffer buffer = msg.Buffer;
			bool b = msg.BigEndian != NetworkMessage.EndianNess;

			Vector3i min;
			min.X = buffer.ReadInt32(b);
			min.Y = buffer.ReadByte();
			min.Z = buffer.ReadInt32(b);

			int length = buffer.ReadUshort(b);

			// The id must be read here, after the count and before the offsets, to match the order
			// in which the packer writes it.
			int ackTargetPlayerUniqueId = buffer.ReadInt32(b);

			List<Vector3i> positions = new List<Vector3i>(length);
			for (int i = 0; i < length; i++)
			{
				Vector3i p;
				p.X = buffer.ReadByte() + min.X;
				p.Y = buffer.ReadByte() + min.Y;
				p.Z = buffer.ReadByte() + min.Z;

				positions.Add(p);
			}

			return new RemoveVoxelBatchMessage_ACK
			{
				Positions = positions,
				AckTargetPlayerUniqueId = ackTargetPlayerUniqueId
			};
		}
	}
}
