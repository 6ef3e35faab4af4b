/*
 * A button bound to one entry of an Options collection. The constructor turns the stored option
 * into an item, either a copy from the item factory or an entry of the boost table. The Item
 * setter shows that item's name, or the default text when there is none. HandleUpdate writes the
 * chosen item back into the same options slot.
 */
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.Screens
{
    public class ProfileOptionButton : SingleLineButton
    {
        public int OptionIndex { get; private set; }
        private readonly Options _options;
        private readonly string _defaultText;

        public ProfileOptionButton(Options options, int index, string profileType, string defaultText)
        {
            OptionIndex = index;
            _options = options;
            _defaultText = defaultText;
            ProfileType = profileType;

            var option = _options[OptionIndex];

            Item = SetItem(option);
        }

        private XenoSquad.GameObjects.Items.IClassItem SetItem(Option option)
        {
            XenoSquad.GameObjects.Items.IClassItem item = null;
            // Any other option type yields no item, so the Item setter shows the default text.
            switch (option.Type)
            {
                case OptionType.Item:
                    item = XenoSquad.GameObjects.Items.XenoSquadItemFactory.GetItemCopy(option.ItemId);
                    break;
                case OptionType.Boost:
                    item = XenoSquad.ClassSystem.SkillSystem.XSStaticBoostTable.Boosts[option.ItemId];
                    break;
                default:
                    Text = _defaultText;
                    break;
            }
            return item;
        }

        public override XenoSquad.GameObjects.Items.IClassItem Item
        {
            set
            {
                base.Item = value;
                Text = value != null ? value.Name : _defaultText;
            }
        }

        /// <summary>
        /// A ModelGear update is stored as an Item and anything else as a Boost, the same two types
        /// SetItem reads back.
        /// </summary>
        protected override void HandleUpdate(IClassItem update)
        {
            base.HandleUpdate(update);
            // Replaces the slot at OptionIndex with a new Option rather than editing the old one.
            _options[OptionIndex] = new Option()
                {
                    ItemId = update.ItemId,
                    Type = update is ModelGear ? OptionType.Item : OptionType.Boost
                };
        }

    }
}
