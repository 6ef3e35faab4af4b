/*
 * Extends the player character with an equipment load-out, which Initialize takes from an
 * XSCharacterSetup and which Save and Load write and read in binary. Save writes five Int32 item
 * ids (primary, secondary, helmet, armor, miscellaneous) followed by two option lists, each as a
 * count then type and item id pairs. Load reads exactly the same sequence, so the two methods must
 * change together or saved data will be misread. A character counts as valid only once its class
 * is assigned.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Prilerel.ClassSystem;
using XenoSquad.GameWorld;

namespace XenoSquad.ClassSystem
{
    public class XSPlayerCharacter : PlayerCharacter
    {
        public LoadOut PlayerLoadOut { get; private set; }

        public XSPlayerCharacter()
        {
            SkillCount = 42;
            PlayerLoadOut = new LoadOut();
        }

        public override void Initialize(CharacterSetup setup)
        {
            base.Initialize(setup);

            // Any other setup type leaves the load-out from the constructor in place.
            var xsSetup = setup as XSCharacterSetup;
            if (xsSetup != null)
            {
                PlayerLoadOut = xsSetup.PlayerLoadOut;
            }
        }

        public override bool IsValid
        {
            get
            {
                return (Class != CharacterClass.Unassigned);
            }
        }

        protected override void Load(BinaryReader reader)
        {
            // Writes into the existing PlayerLoadOut object rather than creating a new one.
            PlayerLoadOut.PrimaryWeapon = reader.ReadInt32();
            PlayerLoadOut.SecondaryWeapon = reader.ReadInt32();

            PlayerLoadOut.Helmet = reader.ReadInt32();
            PlayerLoadOut.Armor = reader.ReadInt32();

            PlayerLoadOut.Miscellaneous = reader.ReadInt32();

            PlayerLoadOut.Auxilary = LoadOptions(reader);
            PlayerLoadOut.Boosts = LoadOptions(reader);
        }

        protected override void Save(BinaryWriter writer)
        {
            writer.Write(PlayerLoadOut.PrimaryWeapon);
            writer.Write(PlayerLoadOut.SecondaryWeapon);

            writer.Write(PlayerLoadOut.Helmet);
            writer.Write(PlayerLoadOut.Armor);

            writer.Write(PlayerLoadOut.Miscellaneous);
            SaveOptions(PlayerLoadOut.Auxilary, writer);
            SaveOptions(PlayerLoadOut.Boosts, writer);
        }

        protected Options LoadOptions(BinaryReader reader)
        {
            // The count prefix sets both the Options size and how many pairs follow, so a count of
            // 0 yields an empty list and reads nothing more.
            var count = reader.ReadInt32();

            var opt = new Options(count);

            for (var i = 0; i < count; i++)
            {
                // Each option consumes two Int32 values, type first and then item id, for 8 bytes
                // per entry.
                opt[i] = new Option
                {
                    Type = (OptionType)reader.ReadInt32(),
                    ItemId = reader.ReadInt32(),
                };
            }

            return opt;
        }

        protected void SaveOptions(Options options, BinaryWriter writer)
        {
            // Mirrors LoadOptions: e.g. two options write 4 + 2 × 8 = 20 bytes.
            writer.Write(options.Length);
            for (int i = 0; i < options.Length; i++)
            {
                writer.Write((int)options[i].Type);
                writer.Write(options[i].ItemId);
            }
        }
    }
}
