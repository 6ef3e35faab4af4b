/*
 * A radio-style selection item and the group that keeps at most one item selected. Selecting a
 * grouped button asks its ButtonGroup to switch the selection, while an ungrouped button does
 * nothing on selection.
 */
namespace Prilerel.Screens.Menu
{
    using Microsoft.Xna.Framework.Graphics;

    public class RadioButton : SelectionItem
    {
        public RadioButton(SpriteFont font, string text)
            : base(font, text, @"MenuTextures\Dialog\radiobutton")
        {
        }

        public ButtonGroup Group { get; set; }

        protected override void HandleSelection()
        {
            if (Group != null)
            {
                Group.Select(this);
            }
        }
    }

    public class ButtonGroup
    {
        public SelectionItem SelectedItem { get; private set; }

        public void Select(SelectionItem item)
        {
            // The previous item is cleared first, so re-selecting the same item still ends with it
            // selected, and passing null leaves nothing selected.
            if (SelectedItem != null)
            {
                SelectedItem.Selected = false;
            }

            SelectedItem = item;
            if (SelectedItem != null)
            {
                SelectedItem.Selected = true;
            }
        }
    }
}
