using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using System.Xml.Serialization;
using PrilerelContentProcessor;

namespace Prilerel.GameObjects
{
    /// <summary>
    /// Armour item definition; the jetpack flag is read from EquipmentCode rather than stored on
    /// its own.
    /// </summary>
    public class ArmorSetup : ItemSetup
    {
        /// <summary>
        /// Bit mask, not an index: value 2 is the second-lowest bit of EquipmentCode. Other bits
        /// share the same field, so a changed value must not collide with them.
        /// </summary>
        private const int JetpackCode = 2;
        /// <summary>
        /// Represents the current equipment state as a flickable array of bits. This collection has the following members:
        /// <list type="bullet">
        /// <item>Jetpack (bit value 2) - Whether or not the player has a Jetpack.</item>
        /// </list>
        /// </summary>
        public long EquipmentCode { get; set; }

        /// <summary>
        /// The EquipmentType of this equipment piece.
        /// </summary>
        public ItemSetup.EquipmentType EquipType { get; set; }

        /// <summary>
        /// Indicates what equipment-class the character must be in order to use this item.
        /// </summary>
        public int ClassCode { get; set; }

        /// <summary>
        /// Indicates the level the character must be in order to use this item.
        /// </summary>
        public int XPLevel { get; set; }

        /// <summary>
        /// Gets or sets the damage resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage is
        /// subsequently nullified due to the gear.
        /// </summary>
        public float DamageResistance{get;set;}
        /// <summary>
        /// Gets or sets the chemical resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (chemical) is subsequently nullified due to the gear.
        /// </summary>
        public float ChemicalResistance { get; set; }
        /// <summary>
        /// Gets or sets the concussive resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (concussive) is subsequently nullified due to the gear.
        /// </summary>
        public float ConcussiveResistance { get; set; }
        /// <summary>
        /// Gets or sets the EMP resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage (EMP) is
        /// subsequently nullified due to the gear.
        /// </summary>
        public float EMPResistance { get; set; }
        /// <summary>
        /// Gets or sets the explosive resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (explosive) is subsequently nullified due to the gear.
        /// </summary>
        public float ExplosiveResistance { get; set; }
        /// <summary>
        /// Gets or sets the incendiary resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (incendiary) is subsequently nullified due to the gear.
        /// </summary>
        public float IncendiaryResistance { get; set; }
        /// <summary>
        /// Gets or sets the plasma resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (plasma) is subsequently nullified due to the gear.
        /// </summary>
        public float PlasmaResistance { get; set; }
        /// <summary>
        /// Gets or sets the piercing resistance percentage. For instance, a setting of 0.9 would indicate that 90% of all incoming damage
        /// (piercing) is subsequently nullified due to the gear.
        /// </summary>
        public float PiercingResistance { get; set; }
        /// <summary>
        /// Gets or sets the base armor value (before damage/resistance calculations prompted by the resistance properties).
        /// </summary>
        public int BaseArmorValue { get; set;}
        /// <summary>
        /// Whether or not the player is wielding this armor setup in jetpack configuration.
        /// </summary>
        public bool HasJetpack
        {
            get
            {
                // Only the jetpack bit is tested; any other set bits are ignored. For example,
                // EquipmentCode 3 or 6 gives true, and 1 or 4 gives false.
                return (EquipmentCode & JetpackCode) != 0;
            }
        }

    }
}
