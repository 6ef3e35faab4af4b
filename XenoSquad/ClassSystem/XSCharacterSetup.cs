/*
 * Equips a new character with the item factory's default primary and secondary weapons for its
 * class, plus the default helmet and armor. These are held in a loadout that anyone can read but
 * that is set only in the constructor.
 */
using Prilerel.ClassSystem;
using Prilerel.Items;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem
{
    public class XSCharacterSetup : CharacterSetup
    {
        public LoadOut PlayerLoadOut { get; private set; }

        public XSCharacterSetup(string name, byte playerClass)
            : base(name, playerClass)
        {
            XenoSquadItemFactory factory = ItemFactory.Factory as XenoSquadItemFactory;

            PlayerLoadOut = new LoadOut
            {
                PrimaryWeapon = factory.GetDefaultPrimary(playerClass),
                SecondaryWeapon = factory.GetDefaultSecondary(playerClass),
                Helmet = factory.DefaultHelmet,
                Armor = factory.DefaultArmor,
            };
        }
    }
}
