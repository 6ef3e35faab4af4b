/*
 * Packs a voxel position into a nine-byte message and unpacks it on receipt; both methods must
 * keep the X, Y, Z order, with Y carried as one byte.
 */
using Prilerel.Network;
using Prilerel.IO;
using Prilerel.Primitive;
using Microsoft.Xna.Framework;

namespace Prilerel.Networking.NetMessages
{
    /// <summary>
    /// Message for removing extra shapes when fired by host (ie Generator used)
    /// </summary>
    public class RemoveVoxelMessage_REWIND
    {
        /// <summary>
        /// Position only: X int, Y byte, Z int.
        /// </summary>
        public const int MSGPackLength = 4 + 1 + 4;

        public Vector3i Position
        { get; private set; }

        public static NetworkMessage PackMessage(Vector3i position)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write(position.X);
            // Only the low byte of Y is sent, so a height of 300 arrives as 44.
            buffer.Write((byte)position.Y);
            buffer.Write(position.Z);
            
            return new NetworkMessage()
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.REMOVE_VOXEL_REWIND
            };
        }

        public static RemoveVoxelMessage_REWIND UnPackMessage(NetworkMessage msg)
        {
            var buffer = msg.Buffer;
            // Reads swap bytes only when the sender's byte order differs from this machine's.
            bool bigEndian = (msg.BigEndian != NetworkMessage.EndianNess);

            Vector3i position;
            position.X = buffer.ReadInt32(bigEndian);
            // Y comes back as an unsigned byte, so it always lands in 0..255.
            position.Y = buffer.ReadByte();
            position.Z = buffer.ReadInt32(bigEndian);

            return new RemoveVoxelMessage_REWIND() { Position = position };
        }
    }
}
