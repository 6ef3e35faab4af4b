/*
 * Player class codes are single bits (1, 2, 4, 8, 16), so one mask can hold several classes; for
 * example, Soldier | Medic = 9, and None = 0 is an empty mask. OptionType tags an option as a
 * boost or an item.
 */
using Prilerel.ClassSystem;
using Prilerel.ClassSystem.SkillSystem;
using static Prilerel.GameObjects.ItemSetup;
using XenoSquad.ClassSystem.SkillSystem;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem
{
    public static class XSPlayerClass
    {
        public const byte None = 0;
        public const byte Soldier = 1;
        public const byte Engineer = 2;
        public const byte Scout = 4;
        public const byte Medic = 8;
        public const byte Commander = 16;
    }

    public enum OptionType
    {
        None = 0,
        Boost,
        Item
    }
}
