using System;
using System.Collections.Generic;
using Prilerel.Items;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem
{
    /// <summary>
    /// Gear picked by a player. ToCode turns it into the equipment bitmask that other players use.
    /// </summary>
    public class LoadOut
    {
        public int PrimaryWeapon { get; set; }
        public int SecondaryWeapon { get; set; }

        public int Helmet { get; set; }
        public int Armor { get; set; }
        public int Miscellaneous { get; set; }

		public Options Boosts { get; set; }
		public Options Auxilary { get; set; }

        /// <summary>
        /// Boosts and Auxilary always have two slots, which keeps Equals comparing arrays of the
        /// same length.
        /// </summary>
        public LoadOut()
        {
            Boosts = new Options(2);
            Auxilary = new Options(2);
        }

        private static ModelGear GetGear(int itemId)
        {
            var itemFactory = ItemFactory.Factory as XenoSquadItemFactory;
            // Throws a cast-related null error if the factory is not a XenoSquadItemFactory. A
            // null result means the id is not gear.
            return itemFactory.GetItem_ReadOnly(itemId) as ModelGear;
        }

        public static Int64 GetEquipmentCode(int itemId)
        {
            var gear = GetGear(itemId);

            if (gear == null)
                return 0;

            return gear.EquipmentCode;
        }

        /// <summary>
        /// Returns a new LoadOut with the same properties in THIS LoadOut
        /// </summary>
        /// <returns></returns>
        public LoadOut Copy()
        {
            return new LoadOut()
            {
                PrimaryWeapon = this.PrimaryWeapon,
                SecondaryWeapon = this.SecondaryWeapon,
                Helmet = this.Helmet,
                Armor = this.Armor,
                Miscellaneous = this.Miscellaneous,
                Auxilary = this.Auxilary.Copy(),
                Boosts = this.Boosts.Copy()
            };
        }

        /// <summary>
        /// Compares every field. The Options fields are compared element by element through
        /// Options.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            LoadOut oObj = obj as LoadOut;

            if (oObj == null)
                return false;

            //comparison doesn't deal with polymorphism. Could just use Copy method
            //to garentee a nieave equality check.
            return (PrimaryWeapon == oObj.PrimaryWeapon &&
                    SecondaryWeapon == oObj.SecondaryWeapon &&
                    Helmet == oObj.Helmet &&
                    Armor == oObj.Armor &&
                    Miscellaneous == oObj.Miscellaneous &&
                    Auxilary.Equals(oObj.Auxilary) &&
					Boosts.Equals(oObj.Boosts));
        }

        /// <summary>
        /// XOR of all fields, so swapping values between fields gives the same hash. It stays
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            //4 bit                 16bit on each
            //w   s   h   a   m       au         bo
            return (PrimaryWeapon ^ SecondaryWeapon ^ Helmet ^ Armor ^ Miscellaneous ^ Auxilary.GetHashCode() ^ Boosts.GetHashCode());
        }

        /// <summary>
        /// creates a bitmask based on the guns selected
        /// this is a method for two reasons:
        /// 1. On the server we don't have any idea what run the player selected. So we need a way for him to commuincate.
        /// 2. The player might have other secondary weapons selected. 
        /// </summary>
        /// <returns></returns>
        public Int64 ToCode()
        {
            return ToCode(PrimaryWeapon);
        }

        /// <summary>
        /// creates a bitmask based on the guns selected
        /// this is a method for two reasons:
        /// 1. On the server we don't have any idea what run the player selected. So we need a way for him to commuincate.
        /// 2. The player might have other secondary weapons selected. 
        /// </summary>
        /// <returns></returns>
        public Int64 ToCode(int weaponId)
        {
            // Bit 1 is always set for the body, so an empty loadout still gives 1.
            Int64 code = 1L; // emulating the body of the physical model

            //fix for using the secondary weapons as primary
            var items = new List<int>()
            {
                weaponId,
                Helmet,
                Armor,
                Miscellaneous
            };

            // An id of 0 means an empty slot. Unknown ids are logged and skipped, so one bad item
            // does not drop the rest of the code.
            foreach (var item in items)
            {
                if (item != 0)
                {
                    var gear = GetGear(item);

                    if (gear == null)
                    {
                        Prilerel.Logger.Log(String.Format("Missing Item {0}", item));
                        continue;
                    }

                    code |= gear.EquipmentCode;
                }
            }

            return code;
        }

        /// <summary>
        /// Every loadout reports a jetpack with speed 5, whatever gear it holds.
        /// </summary>
        public Boolean HasJetpack(out float speed)
        {
            speed = 5;
            return true;
        }
    }
}
