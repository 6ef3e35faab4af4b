/*
 * Serializes a single shot (weapon, bullet, fire and eye positions, direction and a network id)
 * into a FIRE_ONCE message and decodes it on receipt. The read order in UnPackMessage mirrors the
 * write order in PackMessage, so any field change must be made in both.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;
using Microsoft.Xna.Framework;

namespace Prilerel.Network.NetworkMessages
{
    /// <summary>
    /// BigEndian
    /// </summary>
    public class FireBulletMessage
    {
        /// <summary>
        /// Defaulted to BigEndian
        /// </summary>
        public static NetworkMessage PackMessage(int weaponID, int bulletID, Vector3 firePosition, Vector3 eyePosition, Vector3 direction, int bulletNetworkID)
        {
            // 2 + 2 + 18 + 4 = 26 bytes: two ushort ids, three vectors at two bytes per component,
            // and one int.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer( 2 + 2 + (3 * 2 * 3) + 4);
            buffer.Write((ushort)weaponID);
            buffer.Write((ushort)bulletID);
            buffer.Write_HalfSingleVector3(firePosition); // 3 * 2
            buffer.Write_HalfSingleVector3(eyePosition); // 3 * 2
            buffer.Write_HalfSingleVector3(direction); // 3 * 2
            // The network id goes out as a full 32-bit int, unlike the two ushort-truncated ids
            // written before it.
            buffer.Write(bulletNetworkID);            
            return new NetworkMessage() { Buffer = buffer, Code = NetCode.FIRE_ONCE, BigEndian = NetworkMessage.EndianNess, Gamer_To = null };
        }

        /// <summary>
        /// Defaulted to BigEndian
        /// </summary>
        public static FireBulletMessage UnPackMessage(NetworkMessage msg)
        {
            // Multi-byte reads are byte-swapped only when the message's endianness flag differs
            // from this machine's.
            bool reverseEnds = msg.BigEndian != NetworkMessage.EndianNess;
            DynamicCustomBinaryBuffer buffer = msg.Buffer;

            return new FireBulletMessage()
            {
                weaponID = buffer.ReadUshort(reverseEnds),
                bulletID = buffer.ReadUshort(reverseEnds),
                FirePosition = buffer.Read_HalfSingleVector3(reverseEnds),
                EyePosition = buffer.Read_HalfSingleVector3(reverseEnds),
                Direction = buffer.Read_HalfSingleVector3(reverseEnds),
                BulletNetworkID = buffer.ReadInt32(reverseEnds)
            };
        }
        public int weaponID;
        public int bulletID;
        public Vector3 FirePosition;
        public Vector3 EyePosition;
        public Vector3 Direction;
        public int BulletNetworkID;        
    }
}
