/*
 * Serializes a voxel placement for the host: voxel type, position, a tool-tip vector, weapon and
 * bullet ids, and, for item voxel types, the item's own packed data after the fixed fields.
 * Unpacking reads the fields back in write order and uses IsItem on the received type to decide
 * whether item data follows, so both ends must classify that type alike.
 */
using System;

using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.IO;

using Microsoft.Xna.Framework;

namespace Prilerel.Networking.NetMessages
{
    /// <summary>
    /// Messages typically for projectiles removing voxels, however works for any voxel removal from the chara
    /// </summary>
    public class SetVoxelMessage
    {
        /// <summary>
        /// Fixed part only: type 1, X 4, Y 1, Z 4, half-precision vector 6, two ids of 2 each, 20
        /// bytes in all; item bytes are not counted.
        /// </summary>
        public const int MSGPackLength = 1 + 4 + 1 + 4 + 6 + 2 + 2;

        public byte VoxelType
        { get; set; }

        public Vector3i Position
        { get; set; }

        public BaseItem item
        { get; set; }

        public Vector3 ToolTip
        { get; set; }

        public int BulletID
        { get; set; }

        public int WeaponID
        { get; set; }

        public static NetworkMessage PackMessage(SetVoxelCommand svc, BaseItem bi, Vector3 toolTip, int weaponID, int bulletID)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(MSGPackLength);

            buffer.Write(svc.VType);

            buffer.Write(svc.Position.X);
            buffer.Write((byte)svc.Position.Y);
            buffer.Write(svc.Position.Z);

            buffer.Write_HalfSingleVector3(toolTip);
            // Both ids are narrowed to ushort, so only values 0 to 65535 survive the trip; the
            // reader widens them back to int.
            buffer.Write((ushort) weaponID);
            buffer.Write((ushort) bulletID);
            
            if (bi != null && IsItem(svc.VType))
            {
                // The item is given the voxel's position before it packs itself.
                bi.Position = svc.Position;
                bi.Pack(buffer);
            }

            return new NetworkMessage()
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.SETVOXEL,
                Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host
            };
        }

        public static SetVoxelMessage UnPackMessage(NetworkMessage msg)
        {
            var buffer = msg.Buffer;
            // True only when sender and receiver byte orders differ; passed to every multi-byte
            // read.
            bool bigEndian = (msg.BigEndian != NetworkMessage.EndianNess);

            byte vType = buffer.ReadByte();

            Vector3i position;
            position.X = buffer.ReadInt32(bigEndian);
            position.Y = buffer.ReadByte();
            position.Z = buffer.ReadInt32(bigEndian);

            Vector3 ToolTip = buffer.Read_HalfSingleVector3(bigEndian);
            int weaponID = buffer.ReadUshort(bigEndian);
            int bulletID = buffer.ReadUshort(bigEndian);

            var bi = IsItem(vType) ? ItemFactory.Unpack(buffer, bigEndian) : null;

            return new SetVoxelMessage()
            {
                VoxelType = vType,
                Position = position,
                item = bi,
                WeaponID = weaponID,
                BulletID = bulletID,
                ToolTip = ToolTip
            };
        }

        public static bool IsItem(byte voxelType)
        {
            // A type counts as an item when the voxel codex marks it as a model or it is the
            // generator type; the byte indexes IsModel directly.
            return Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.IsModel[voxelType]
                    || voxelType == (byte)PrilerelContentProcesser.VoxelType.Generator;
        }
    }
}
