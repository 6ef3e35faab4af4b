/*
 * Serializes a player-damage event into a 17-byte message and back: shooter id, hit player id, 17
 * per-location HUD damage values stored at four bits each in 9 bytes, a kill flag, the hit
 * location and the bullet id. Both methods must keep the same field order, because reads consume
 * the buffer in sequence.
 */
using System;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Primitive.Animated;
using XenoSquad.GameObjects;

namespace Prilerel.Network.NetworkMessages
{
    public class Message_DamagePlayer
    {
        /// <summary>
        /// Shared by every PackMessage call, which overwrites it and then writes it into its own
        /// buffer.
        /// </summary>
        static byte[] _compact = new byte[9];

        public int ShooterID;
        public int HitPlayerID;
        public float[] LocationDamages;
        public bool KillShot;
        public BoneIntersectSphere.HitLocation HitLocation;
        public int BulletID;

        public static NetworkMessage PackMessage(XenoSquadPlayer hitPlayer, int shooterID, bool killShot, BoneIntersectSphere.HitLocation hitLocation, int bulletID)
        {
            {
                int frac1 = 0;
                int frac2 = 0;
                for (int i = 0; i < 17; i += 2)
                {
                    // Two values share one byte, with the even index in the high nibble. Each
                    // value is scaled by 15 and truncated, so 0.5 becomes 7 and reads back as
                    // 7/15. A product of 16 or more keeps only its low four bits.
                    frac1 = (int)(hitPlayer.LocationDamage_HUD[i] * 15);

                    // On the last pass i is 16, so this is skipped and frac2 keeps its previous
                    // value; the reader ignores that nibble.
                    if (i + 1 < 17)
                    {
                        frac2 = (int)(hitPlayer.LocationDamage_HUD[i + 1] * 15);
                    }

                    _compact[i / 2] = (byte)((frac1 & 0xf) << 4 | ((frac2 & 0xf)));
                }
            }

            DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(2 + 2 + 9 + 1 + 1 + 2);

            buffer.Write((ushort)shooterID);
            buffer.Write((ushort)hitPlayer.UniqueId);
            buffer.Write(_compact);
            buffer.Write((byte)(killShot ? 0x01 : 0x0));
            buffer.Write((byte)hitLocation);
            buffer.Write((ushort)bulletID);

            return new NetworkMessage
            {
                Buffer = buffer,
                Code = NetCode.DAMAGE_PLAYER,
                BigEndian = NetworkMessage.EndianNess,
                Gamer_To = null
            };
        }

        public static Message_DamagePlayer UnPackMessage(NetworkMessage msg)
        {
            DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // True when the sender's byte order differs from this machine's, so multi-byte reads
            // swap their bytes.
            bool ne = msg.BigEndian != NetworkMessage.EndianNess;
            int shooterId = buffer.ReadUshort(ne);
            int hitPlayerId = buffer.ReadUshort(ne);
            byte[] compact = buffer.ReadBytes(9);
            byte killShot = buffer.ReadByte();
            byte hitLocation = buffer.ReadByte();
            float[] damages = new float[17];

            for (int i = 0; i < 17; i += 2)
            {
                damages[i] = (compact[i / 2] >> 4) / 15.0f;

                if (i + 1 < 17)
                {
                    damages[i + 1] = (compact[i / 2] & 0xf) / 15.0f;
                }

            }

            int bulletId = buffer.ReadUshort(ne);
            return new Message_DamagePlayer
            {
                ShooterID = shooterId,
                HitPlayerID = hitPlayerId,
                LocationDamages = damages,
                KillShot = killShot == 0x01,
                HitLocation = (BoneIntersectSphere.HitLocation)hitLocation,
                BulletID = bulletId
            };
        }
    }
}
