/*
 * Serializes an explosion hit on a player into a 15-byte message and back: hit player id, signed
 * damage, bullet and weapon ids, hit location, and a push vector counted as 6 bytes.
 */
using Microsoft.Xna.Framework;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive.Animated;

namespace Prilerel.Network.NetworkMessages
{
    public class Message_ExplosionHit_Player
    {
        public int HitPlayerID;
        public short Damage;
        public int BulletID;
        public int WeaponID;
        public BoneIntersectSphere.HitLocation HitLocation;
        public Vector3 ExplodePush;

        public static NetworkMessage PackMessage(
            int hitPlayerID,
            short damage,
            int bulletID,
            int weaponID,
            BoneIntersectSphere.HitLocation hitLocation,
            Vector3 explodePush)
        {
            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(2 + 2 + 2 + 2 + 1 + 6);

            buffer.Write((ushort) hitPlayerID);
            // Damage is written as a signed short and read back with ReadShort, so negative values
            // survive. The ids are cast to ushort, so each keeps only the range 0 to 65535.
            buffer.Write(damage);
            buffer.Write((ushort) bulletID);
            buffer.Write((ushort) weaponID);
            buffer.Write((byte) hitLocation);
            buffer.Write_HalfSingleVector3(explodePush);

            return new NetworkMessage
            {
                Buffer = buffer,
                BigEndian = NetworkMessage.EndianNess,
                Code = NetCode.EXPLOSION_HIT_PLAYER,
                Gamer_To = null
            };
        }

        public static Message_ExplosionHit_Player UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            bool ne = msg.BigEndian != NetworkMessage.EndianNess;

            // Object initializer members are evaluated in the order written, so these reads
            // consume the buffer in the order PackMessage wrote it. ne swaps byte order only for
            // the multi-byte fields.
            return new Message_ExplosionHit_Player
            {
                HitPlayerID = buffer.ReadUshort(ne),
                Damage = buffer.ReadShort(ne),
                BulletID = buffer.ReadUshort(ne),
                WeaponID = buffer.ReadUshort(ne),
                HitLocation = (BoneIntersectSphere.HitLocation) buffer.ReadByte(),
                ExplodePush = buffer.Read_HalfSingleVector3(ne)
            };
        }
    }
}
