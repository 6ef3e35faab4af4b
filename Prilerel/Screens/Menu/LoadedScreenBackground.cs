/*
 * Menu background that loads one texture by name and shows all of it. LoadContent must run before
 * drawing, since Backplate and the source bounds are set only there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public class LoadedScreenBackground : BaseBackground
    {
        readonly string _filename;

        public LoadedScreenBackground(string filename) : base(null)
        {
            this._filename = filename;
        }

        public override void LoadContent(ContentManager content)
        {
            Backplate = content.Load<Texture2D>(_filename);

            // Nine rectangles are passed; only the fifth, index 4, is non-empty, covering the
            // whole loaded texture.
            SetSourceBounds(new Rectangle[]{Rectangle.Empty,
                                            Rectangle.Empty,
                                            Rectangle.Empty,
                                            Rectangle.Empty,
                                            new Rectangle(0, 0, Backplate.Width, Backplate.Height),
                                            Rectangle.Empty,
                                            Rectangle.Empty,
                                            Rectangle.Empty,
                                            Rectangle.Empty});
        }

        public override BaseBackground Clone()
        {
            // The copy keeps only the filename and loads its texture again in its own LoadContent.
            return new LoadedScreenBackground(_filename);
        }
    }
}
