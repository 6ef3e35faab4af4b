using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.IO;
using Prilerel.Primitive;
using Microsoft.Xna.Framework;
using System;

namespace Prilerel.Networking.NetMessages
{
    /// <summary>
    /// Messages typically for projectiles removing voxels, however works for any voxel removal from the chara
    /// </summary>
    public class RemoveVoxelMessage_ACK
    {
        /// <summary>
        /// Fixed header: 4+1+4 position, 4 player id, 1 type, 14 bytes, with any item data appended
        /// after it.
        /// </summary>
        public const int MSGPackLength = 17;

        public Vector3i Position
        { get; private set; }

        public BaseItem Item
        { get; private set; }

        public byte VType
        { get; private set; }
        public int AckTargetPlayerUniqueId
        { get; private set; }

        public static NetworkMessage PackMessage(Vector3i position, BaseItem item, byte vType, int ackTargetPlayerUniqueId)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write(position.X);
            buffer.Write((byte)position.Y);
            buffer.Write(position.Z);

            buffer.Write(ackTargetPlayerUniqueId);
            buffer.Write(vType);

            // Item data is written exactly when the type is an item type, and the item's position is set to the
            // voxel first; with no item an id of 0 is written, which the reader takes as no item.
            if (SetVoxelMessage.IsItem(vType))
            {
                if (item != null)
                {
                    item.Position = position;
                    item.Pack(buffer);
                }
                else
                    buffer.Write((Int32)0);
            }

            return new NetworkMessage()
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.REMOVE_VOXEL_ACK
            };
        }

        public static RemoveVoxelMessage_ACK UnPackMessage(NetworkMessage msg)
        {
            var buffer = msg.Buffer;
            bool bigEndian = (msg.BigEndian != NetworkMessage.EndianNess);

            Vector3i position;
            position.X = buffer.ReadInt32(bigEndian);
            position.Y = buffer.ReadByte();
            position.Z = buffer.ReadInt32(bigEndian);

            int AckTargetPlayerUniqueId = buffer.ReadInt32( bigEndian );
            byte vType = buffer.ReadByte();

            // The reader decides by IsItem on the type, so the writer's item rule must agree with
            // it or the buffer is misread.
            BaseItem ackTargetPlayerItem = SetVoxelMessage.IsItem(vType) ? ItemFactory.Unpack(buffer, bigEndian) : null;

            return new RemoveVoxelMessage_ACK()
            {
                Position = position,
                AckTargetPlayerUniqueId = AckTargetPlayerUniqueId,
                Item = ackTargetPlayerItem,
                VType = vType
            };
        }
    }
}
