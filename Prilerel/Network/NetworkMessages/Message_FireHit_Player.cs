/*
 * Encodes a hit on a player into a 9-byte FIRE_HIT_PLAYER message and decodes it again. Both
 * methods walk the same field order, and the receiver reverses byte order only when the sender's
 * endianness flag differs from its own.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive.Animated;

namespace Prilerel.Network.NetworkMessages
{
    /// <summary>
    /// Send this when a bullet (or whatever damage) hits a player
    /// </summary>
    public class Message_FireHit_Player
    {
        /// <summary>
        /// Format: PlayerID(ushort), Damage(Half Float), BulletID(ushort), WeaponID(ushort), HitLocation(byte)
        /// </summary>
        public static NetworkMessage PackMessage(int hitPlayerID, float damage, int bulletID, int weaponID, BoneIntersectSphere.HitLocation hitLocation)
        {
            // Four two-byte values (player id, half-float damage, bullet id, weapon id) plus one
            // byte for the hit location.
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(2 + 2 + 2 + 2 + 1);
            buffer.Write((ushort)hitPlayerID);
            // Damage travels as a two-byte half float, so it arrives rounded rather than exact.
            buffer.Write_HalfSingle(damage);
            buffer.Write((ushort)bulletID);
            buffer.Write((ushort)weaponID);
            // The enum is sent as a single byte, so only its low eight bits survive.
            buffer.Write((byte)hitLocation);
            return new NetworkMessage() { Buffer = buffer, BigEndian = NetworkMessage.EndianNess, Code = NetCode.FIRE_HIT_PLAYER , Gamer_To = null}; 
        }
        /// <summary>
        /// Format: PlayerID(ushort), Damage(Half Float), BulletID(ushort), WeaponID(ushort), HitLocation(byte)
        /// </summary>
        public static Message_FireHit_Player UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            bool reverseEnds = msg.BigEndian != NetworkMessage.EndianNess;
            return new Message_FireHit_Player()
            {
                HitPlayerID = buffer.ReadUshort(reverseEnds),
                Damage = buffer.Read_HalfSingle(reverseEnds),
                BulletID = buffer.ReadUshort(reverseEnds),
                WeaponID = buffer.ReadUshort(reverseEnds),
                HitLocation = (BoneIntersectSphere.HitLocation)buffer.ReadByte()
            };
        }

        public int HitPlayerID;
        public float Damage;
        public int BulletID;
        public int WeaponID;
        public BoneIntersectSphere.HitLocation HitLocation;
    }
}
