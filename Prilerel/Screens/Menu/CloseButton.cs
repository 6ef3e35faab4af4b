/*
 * A menu button with no font or text, drawn with the close-button images and the hover image in
 * one slot. Selecting it closes the given screen's menu, and it registers itself for that screen's
 * mouse input when it is built.
 */
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public class CloseButton : Button
    {
        public CloseButton(MenuScreen screen)
            : base(null, string.Empty,
                LookAndFeel.CloseButton, LookAndFeel.CloseButton,
                LookAndFeel.CloseButtonHover, LookAndFeel.CloseButton)
        {
            OnSelected += (s, e) =>
            {
                screen.CloseMenu();
            };
            screen.AddMouseEntry(this);
        }

        public void SetPosition(Vector2 position)
        {
            base.Position = position;
        }
    }
}
