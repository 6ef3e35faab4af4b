/*
 * Settable equipment data layered on ItemSetup: a 64-bit equipment code, class code, XP level,
 * model and texture names and an equipment type.
 */
using System;
using System.Xml.Serialization;
using PrilerelContentProcesser;

namespace Prilerel.GameObjects
{
    public class EquipmentSetup : ItemSetup
    {
        public Int64 EquipmentCode { get; set; }

        public Int32 ClassCode { get; set; }

        public Int32 XpLevel { get; set; }

        public String ModelName { get; set; }

        public String TextureName { get; set; }

        public EquipmentType EquipType { get; set; }
    }
}
