/*
 * Gives each equipment piece its own bit in a long, from Body at bit 0 to Sword at bit 29, so one
 * long can record any set of pieces. The utility masks OR a group together, and (code & mask) != 0
 * tests membership. For example, Rifle 0x80000 & WeaponEquipment is nonzero, so a rifle counts as
 * a weapon. A code of 0 falls in no group. A new piece needs the next unused bit, 0x40000000, and
 * an entry in any mask meant to contain it.
 */
namespace XenoSquad.GameObjects.Models
{
    public static class EquipmentCode
    {
        /// <summary>
        /// Body and JumpPack belong to none of the utility masks below.
        /// </summary>
        public const long Body =    0x0000000000000001;
        public const long JumpPack = 0x0000000000000002;

        public const long Helmet1 = 0x0000000000000004;
        public const long Helmet2 = 0x0000000000000008;
        public const long Helmet3 = 0x0000000000000010;

        public const long ArmorRight1 = 0x0000000000000020;
        public const long ArmorRight2 = 0x0000000000000040;
        public const long ArmorRight3 = 0x0000000000000080;

        public const long ArmorLeft1 = 0x0000000000000100;
        public const long ArmorLeft2 = 0x0000000000000200;
        public const long ArmorLeft3 = 0x0000000000000400;

        public const long Shield1 = 0x0000000000000800;
        public const long Shield2 = 0x0000000000001000;

        public const long PowerFist = 0x0000000000002000;
        public const long BattleClaw = 0x0000000000004000;
        public const long ChainSword = 0x0000000000008000;

        public const long Pistol1 = 0x0000000000010000;
        public const long Pistol2 = 0x0000000000020000;
        /// <summary>
        /// Spear sits among the firearm bits yet is still included in WeaponEquipment.
        /// </summary>
        public const long Spear =   0x0000000000040000;
        public const long Rifle =   0x0000000000080000;
        public const long MachineGun= 0x0000000000100000;
        public const long Shotgun = 0x0000000000200000;
        public const long Sniper =  0x0000000000400000;
        public const long GrenadeLauncher= 0x0000000000800000;
        public const long Flamethrower =0x0000000001000000;
        public const long RocketLauncher= 0x0000000002000000;
        public const long EnergyWeapon = 0x0000000004000000;

        public const long Hammer =  0x0000000008000000;
        public const long Axe =     0x0000000010000000;
        public const long Sword =   0x0000000020000000;

        // Utility Codes
        public const long HelmetEquipment = Helmet1 | Helmet2 | Helmet3;
        /// <summary>
        /// Covers bits 5–12, value 0x1FE0, which includes both shields along with the left and
        /// right armor.
        /// </summary>
        public const long ArmorEquipment = ArmorRight1 | ArmorRight2 | ArmorRight3 | ArmorLeft1 | ArmorLeft2 | ArmorLeft3
            | Shield1 | Shield2;
        /// <summary>
        /// Covers all 17 weapon bits, 13 through 29, giving 0x3FFFE000; listing order does not
        /// matter to the OR.
        /// </summary>
        public const long WeaponEquipment = PowerFist | BattleClaw | ChainSword
            | Pistol1 | Pistol2 | Spear | Rifle | Shotgun 
            | MachineGun | Sniper | GrenadeLauncher | Flamethrower | RocketLauncher | EnergyWeapon
            | Hammer | Axe | Sword;
    }
}
