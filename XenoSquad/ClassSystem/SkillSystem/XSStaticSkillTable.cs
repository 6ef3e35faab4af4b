/*
 * Skill codes as byte constants, one per skill, running without gaps from None = 0 to 41. Codes
 * 1–14 and 41 name weapon skills, and 15–40 name passive effects. BoostType takes several of its
 * skill-rank names straight from these values. Because they are const, callers build the values in
 * at compile time, so renumbering one means rebuilding everything that uses it.
 */
using Microsoft.Xna.Framework;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.GameObjects;
using PrilerelContentProcesser;
using XenoSquad.ClassSystem;
using XenoSquad.ClassSystem.SkillSystem;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem.SkillSystem
{
    public static class XSStaticSkillTable
    {
        /// <summary>
        /// Zero is reserved for no skill, so it matches the default of an unset byte.
        /// </summary>
        public const byte None = 0;
        public const byte Pistol = 1;
        public const byte AssaultRifle = 2;
        public const byte Machinegun = 3;
        public const byte Shotgun = 4;
        public const byte SniperRifle = 5;
        public const byte FlameThrower = 6;
        public const byte RocketLauncher = 7;
        public const byte GrenadeLauncher = 8;
        public const byte Sword = 9;
        public const byte Axe = 10;
        public const byte Hammer = 11;
        public const byte Spear = 12;
        public const byte Shield = 13;
        public const byte Fist = 14;
        /// <summary>
        /// First of the non-weapon codes, which run through Jetpack at 40.
        /// </summary>
        public const byte DamageResist = 15;
        public const byte ReviveOnDeath = 16;
        public const byte FastRegen = 17;
        public const byte NoShock = 18;
        public const byte KillDamageBonus = 19;
        public const byte DeepWoundBonus = 20;
        public const byte LessFallDamage = 21;
        public const byte HealthBonus = 22;
        public const byte AllWeaponsBonus = 23;
        public const byte PickMaterialUpgrade = 24;
        public const byte ExtraPickSlot = 25;
        public const byte DamageToBattery = 26;
        public const byte HideBuildEffect = 27;
        public const byte LessExplosionDamage = 28;
        public const byte BatteryChargeIncrease = 29;
        public const byte PickEfficiency = 30;
        public const byte DamageBonus = 31;
        public const byte ExtraStartingAmmo = 32;
        public const byte ExtraBattery = 33;
        public const byte CritChanceBonus = 34;
        public const byte NoShowRadar = 35;
        public const byte ShowAllRadar = 36;
        public const byte FireRateIncrease = 37;
        public const byte ReduceWeaponSway = 38;
        public const byte ZoomVision = 39;
        public const byte Jetpack = 40;
        /// <summary>
        /// A weapon skill placed after the passive codes, so weapon codes are not one contiguous
        /// range.
        /// </summary>
        public const byte Submachinegun = 41;
        /// <summary>
        /// Equals the highest code plus one, so a table of MAX entries has a slot for every code
        /// from 0 to 41.
        /// </summary>
        public const byte MAX = 42;

    }
}
