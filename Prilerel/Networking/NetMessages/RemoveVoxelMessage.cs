/*
 * Packs and unpacks a fixed ten-byte request to remove one voxel, addressed to the host: X, a
 * one-byte Y, Z, then the removal type, read back in exactly that order.
 */
using Prilerel.GameObjects;
using Prilerel.Network;
using Prilerel.IO;
using Prilerel.Primitive;

namespace Prilerel.Networking.NetMessages
{
    /// <summary>
    /// Messages typically for projectiles removing voxels, however works for any voxel removal from the chara
    /// </summary>
    public class RemoveVoxelMessage
    {
        /// <summary>
        /// Four bytes for X, one for Y, four for Z and one for the type; this is the buffer's
        /// starting size.
        /// </summary>
        public const int MSGPackLength = 4 + 1 + 4 + 1;

        public Vector3i Position { get; set; }

        public byte RemoveVoxType { get; set; }

        public static NetworkMessage PackMessage(Vector3i Position, byte removeVoxType)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write(Position.X);
            // Only the low eight bits of Y are sent, so a Y outside 0 to 255 does not come back
            // unchanged.
            buffer.Write((byte)Position.Y);
            buffer.Write(Position.Z);
            buffer.Write(removeVoxType);
            
            return new NetworkMessage() { Buffer = buffer, BigEndian = NetworkMessage.EndianNess, Code = NetCode.REMOVE_VOXEL,
                Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host};
        }

        public static RemoveVoxelMessage UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // True only when the sender's byte order differs from this machine's; passed to each
            // multi-byte read.
            bool bigEndian = !(msg.BigEndian == NetworkMessage.EndianNess);

            Vector3i position;
            position.X = buffer.ReadInt32(bigEndian);
            position.Y = buffer.ReadByte();
            position.Z = buffer.ReadInt32(bigEndian);

            byte removeVoxType = buffer.ReadByte();

            return new RemoveVoxelMessage() { Position = position, RemoveVoxType = removeVoxType };
        }
    }
}
