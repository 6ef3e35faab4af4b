/*
 * Packs a player's position, view angles, down direction, status flags, loadout and weapon and
 * bullet IDs into a broadcast network message, and unpacks such a message into a read-only
 * snapshot. PackMessage and UnPackMessage must write and read the same fields in the same order
 * and widths. The receiver compares the sender's endianness flag with its own to decide whether
 * multi-byte fields are byte-swapped.
 */
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using Prilerel.Helpers;
using Prilerel.IO;

namespace Prilerel.Network.NetMessages
{
    public class PositionAndFiringMessage
    {
        /// <summary>
        /// Read through Gamer_From, so it is only available once UnPackMessage has set the sender.
        /// </summary>
        public int PlayerUniqueId { get { return Gamer_From.UniqueID; } }
        public Vector3 Position { get; private set; }
        public float RightLeftRotation { get; private set; }
        public float UpDownRotation { get; private set; }
        public DirectionCode Down { get; private set; }
        /// <summary>
        /// Set from the receiving side's total game time in milliseconds at unpack, not from
        /// anything carried in the message.
        /// </summary>
        public float ElaspedGameTime { get; private set; }

        public bool Firing { get; private set; }
        public long EquipmentID { get; private set; }
        public int BulletID { get; private set; }
        public int WeaponID { get; private set; }

        public bool Dead { get; private set; }
        public bool JetPacking { get; private set; }
        public bool NoShowOnMiniMap { get; private set; }

        public PrilerelNetworkGamer Gamer_From { get; private set; }

        #region Prerequysites
        /// <summary>
        /// Returns null when there is no player, the player has no Gamer, or the current tool is
        /// not a Weapon, so callers must check before sending.
        /// </summary>
        public static NetworkMessage PackMessage( XenoSquadPlayer player )
        {
            if (player == null)
            {
                return null;
            }

            var weapon = player.GetTool() as Weapon;
            if (player.Gamer == null || weapon == null)
            {
                return null;
            }
            
            // Flag byte: 1 = continuous firing, 2 = dead, 4 = jetpacking, 8 = NoShowRadar skill
            // rank above zero; UnPackMessage tests the same bits.
            byte bits = 0;
            // A fixed default bullet ID is sent unless the weapon is continuously firing, in which
            // case the weapon's current bullet ID replaces it.
            ushort bullet = 5040;
            // IDs are narrowed to 16 bits, so an ItemId above 65535 would wrap on the wire.
            ushort weaponID = (ushort)weapon.ItemId;

            if (weapon.ContinuousFiring)
            {
                bits |= 1;
                bullet = (ushort)weapon.GetBulletId();
            }

            if (player.Dead)
            {
                bits |= 2;
            }

            if (player.IsJetPacking)
            {
                bits |= 4;
            }

            if (player.GetSkillRank( (int)XenoSquad.ClassSystem.SkillSystem.XSStaticSkillTable.NoShowRadar ) > 0)
            {
                bits |= 8;
            }

            var buffer = new DynamicCustomBinaryBuffer( 27 );
            buffer.Write( player.Position );
            buffer.Write_HalfSingle( player.Camera.RightLeftRotation );
            buffer.Write_HalfSingle( player.Camera.UpDownRotation );
            buffer.Write( (byte)DirectionCodeDecoder.GetDirForVector3( player.Down ) );
            buffer.Write( bits );
            // Read back with ReadLong as EquipmentID, between the flag byte and the two ushort
            // IDs.
            buffer.Write( player.CurrentNetworkLoadOut );
            buffer.Write( bullet ); //ID of Bullet created
            buffer.Write( weaponID ); //ID of weapon creating bullet

            return new NetworkMessage
            {
                Code = SquadNetCode.UPDATE_POSITON_AND_FIRING,
                BigEndian = NetworkMessage.EndianNess,
                Buffer = buffer,
                Broadcast = true, //Always Broadcast to ALL
                Gamer_To = null, //particulars, used for point to point        
                Gamer_From = player.Gamer
            };
        }

        public static PositionAndFiringMessage UnPackMessage( NetworkMessage msg, GameTime gameTime )
        {
            // Byte order is swapped only when sender and receiver endianness differ; the two
            // single bytes are read without it.
            bool change = (msg.BigEndian != NetworkMessage.EndianNess);
            var buffer = msg.Buffer;


            var position = buffer.ReadVector3( change );
            float RLRot = buffer.Read_HalfSingle( change );
            float UDRot = buffer.Read_HalfSingle( change );
            DirectionCode down = (DirectionCode)buffer.ReadByte();
            byte bits = buffer.ReadByte();
            long equipmentID = buffer.ReadLong( change );
            int bulletID = buffer.ReadUshort( change );
            int weaponID = buffer.ReadUshort( change );

            return new PositionAndFiringMessage
            {
                Position = position,
                RightLeftRotation = RLRot,
                UpDownRotation = UDRot,
                Down = down,
                Firing = (bits & 1) != 0,
                Dead = (bits & 2) != 0,
                JetPacking = (bits & 4) != 0,
                NoShowOnMiniMap = (bits & 8) != 0,
                EquipmentID = equipmentID,
                BulletID = bulletID,
                WeaponID = weaponID,
                Gamer_From = msg.Gamer_From,
                ElaspedGameTime = (float)gameTime.TotalGameTime.TotalMilliseconds
            };
        }
        #endregion Prerequysites
    }
}
