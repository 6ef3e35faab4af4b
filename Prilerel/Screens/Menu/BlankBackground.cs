/*
 * Empty menu background with no image and the title hidden; Clone just returns a fresh instance.
 */
namespace Prilerel.Screens.Menu
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class BlankBackground : BaseBackground
    {
        public BlankBackground()
            : base(null)
        {
            ShowTitle = false;
        }

        public override BaseBackground Clone()
        {
            return new BlankBackground();
        }
    }
}
