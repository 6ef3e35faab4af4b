/*
 * Wraps the engine's Boost so it can be handled as an IClassItem. Name, description and class code
 * forward to the base's display name, long text and class code. The equipment code is always 0,
 * which matches no EquipmentCode bit, and the equipment type is its default. The constructor
 * narrows the BoostType to its byte code for the base and adds the minimum level and item id.
 * TempBoost instead builds a plain Boost with a duration.
 */
using System.Collections.Generic;
using Prilerel.ClassSystem.SkillSystem;
using static Prilerel.GameObjects.ItemSetup;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem.SkillSystem 
{
    public class XSBoost : Boost, IClassItem
    {
        public string Name { get { return DisplayName; } }
        public string Description { get { return LongDesc; } }
        public int XPLevel { get; private set; }
        int IClassItem.ClassCode { get { return base.ClassCode; } }
        public long EquipmentCode { get { return 0; } }
        public EquipmentType EquipmentType { get { return default(EquipmentType); } }
        public int ItemId { get; private set; }

        public XSBoost(int id, BoostType boostType, string displayName, List<Skill> skillAffects, int classCode, int minLevel, string shortDesc, string longDesc)
            : base((byte)boostType, displayName, skillAffects, classCode, shortDesc, longDesc)
        {
            XPLevel = minLevel;
            ItemId = id;
        }

        /// ------------------------------------------------
        /// Returns a boost that only stays active for a specified length of time and isn't permanent
        /// ------------------------------------------------
        public static Boost TempBoost(BoostType boostType, string name, List<Skill> skillAffects, int duration, string shortDesc, string longDesc)
        {
            // ushort.MaxValue fills the argument the constructor above fills with a class code;
            // DurationMS is set after construction by the object initializer.
            return new Boost((byte)boostType, name, skillAffects, ushort.MaxValue, shortDesc, longDesc) { DurationMS = duration };
        }
    }
}
