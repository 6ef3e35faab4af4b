/*
 * Wraps one texture as a background whose only slice is the center, covering the whole texture. As
 * a result SetBounds yields zero-width borders and Draw stretches the texture across Bounds.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public class ScreenBackground : BaseBackground
    {
        public ScreenBackground(Texture2D screen)
            : base(screen)
        {
            SetSourceBounds(new Rectangle[]
            {
                Rectangle.Empty, Rectangle.Empty, Rectangle.Empty,
                Rectangle.Empty, new Rectangle(0,0,screen.Width,screen.Height), Rectangle.Empty,
                Rectangle.Empty, Rectangle.Empty, Rectangle.Empty
            });
        }

        public override BaseBackground Clone()
        {
            return new ScreenBackground(Backplate);
        }
    }
}
