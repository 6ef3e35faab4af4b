/*
 * Menu text entry that, when focused, fills its bounds with black and draws its text in TextColor;
 * unfocused, the text is black with no fill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Prilerel.Screens.Menu.MenuItems
{
    public class ContextEntry : Text
    {
        Vector2 _textOffset;

        public ContextEntry(SpriteFont font, string text) : base(font, text)
        {
            // The 5-unit indent is scaled once here, so later changes to Scale do not move the
            // text.
            _textOffset = new Vector2(5 * Scale, 0);
        }

        public void SetWidth(int width)
        {
            // Width sets the width of the focus rectangle.
            Width = width;
        }

        public override void Draw(MenuScreen screen, GameTime gameTime)
        {
            var spriteBatch = screen.SpriteBatch;

            if (HasFocus)
                spriteBatch.Draw(PrilerelResources.Blank,
                                 new Rectangle((int) Position.X, (int) Position.Y, (int) Width, (int) Height),
                                 null, 1f,
                                 Color.Black*screen.TransitionAlpha);

            spriteBatch.DrawShadowString(Font, Text, Position + _textOffset, Scale, HasFocus ? TextColor : Color.Black, screen.TransitionAlpha);
        }
    }
}
