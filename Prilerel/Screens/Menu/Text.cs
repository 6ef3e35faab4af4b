/*
 * Plain menu text entry drawn with a shadow, in LookAndFeel's Highlight colour when focused and
 * Normal colour otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public class Text : MenuEntry
    {
        /// <summary> Constructs a new menu entry with the specified display text. </summary>
        public Text(SpriteFont font, string text)
            : this(font, text, 0)
        { 
        }

        public Text(SpriteFont font, string text, float maxWidth) : base(font, text)
        {
            // Display the wrapped text
            if (maxWidth > 0)
                Text = WordWrapper.WrapText(font, text, maxWidth);
        }



        public override void Draw(MenuScreen screen, GameTime gameTime)
        {
            var color = HasFocus ? LookAndFeel.Highlight : LookAndFeel.Normal;
            var spriteBatch = screen.SpriteBatch;

            spriteBatch.DrawShadowString(Font, Text, Position, Scale, color, screen.TransitionAlpha);
        }
    }
}
