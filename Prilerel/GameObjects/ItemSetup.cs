/*
 * Describes a game item by ID, name and description. A flags enum gives the equipment categories,
 * and its values can be combined into masks. CompareTo sorts items first by the full name of their
 * runtime type and then by ID. VoxelItemSetup extends an item with a VoxelType.
 */
using PrilerelContentProcesser;
using System;

namespace Prilerel.GameObjects
{
    public class ItemSetup : IComparable<ItemSetup>
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Each base member is a distinct power of two, so a category set is a bitwise OR and
        /// membership is tested with a bitwise AND against the mask.
        /// </summary>
        [Flags]
        public enum EquipmentType : long
        {
            None = 0,
            Armor = 1,
            Helmet = 2,
            Grenade = 4,
            Pistol = 8,
            Rifle = 16,
            MachineGun = 32,
            Shotgun = 64,
            Sniper = 128,
            GrenadeLauncher = 256,
            RocketLauncher = 512,
            FlameThrower = 1024,
            Energy = 2048,
            Melee = 4096,
            Submachine = 8192,
            Miscellaneous = 16384,

            // Names the game code reads: the helmet, hand-thrown gear (grenades, chosen among the
            // miscellaneous auxiliaries) and every weapon type at once (the same set as ItemSetup.Weapon).
            HELMET = Helmet,
            HAND = Grenade | Miscellaneous,
            Weapon = Pistol | Rifle | MachineGun | Shotgun | Sniper | GrenadeLauncher | RocketLauncher
                | FlameThrower | Energy | Melee | Submachine
        }
        /// <summary>
        /// This holds the same bits as EquipmentType.Weapon, so either works as a mask: (type &amp;
        /// Weapon) != 0 is true for any weapon category.
        /// </summary>
        public const EquipmentType Weapon = EquipmentType.Pistol | EquipmentType.Rifle
            | EquipmentType.MachineGun | EquipmentType.Shotgun | EquipmentType.Sniper
            | EquipmentType.GrenadeLauncher | EquipmentType.RocketLauncher
            | EquipmentType.FlameThrower | EquipmentType.Energy | EquipmentType.Melee
            | EquipmentType.Submachine;
        /// <summary>
        /// Items of different classes never interleave. For example,
        /// "Prilerel.GameObjects.ItemSetup" sorts before "Prilerel.GameObjects.VoxelItemSetup", and
        /// IDs only break ties within one class. rhs must not be null, because rhs.GetType() is
        /// called on it.
        /// </summary>
        public int CompareTo(ItemSetup rhs)
        {
            int sort = string.Compare(this.GetType().ToString(), rhs.GetType().ToString());
            if (sort == 0) {
                sort = ID.CompareTo(rhs.ID);
            }
            return sort;
        }
    }

    public class VoxelItemSetup : ItemSetup
    {
        public VoxelType VoxelType { get; set; }
    }
}
