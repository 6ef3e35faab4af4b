/*
 * Draws a texture either whole or as a nine-slice. SetSourceBounds splits the image around an
 * inner rectangle into nine source pieces. Draw then scales the corners by the scale factor and
 * stretches the edges and centre to fill Width by Height times that factor. Until SetSourceBounds
 * is called, Draw places the plain image at Location.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens
{
    public class ScaleImage
    {
        public Texture2D Image { get; private set; }

        private Rectangle[] _sourceBounds;

        /// <summary>
        /// Border thicknesses in texture pixels: left and top from the inner rectangle's position,
        /// right and bottom from its distance to the texture edges.
        /// </summary>
        private int _left;
        private int _right;
        private int _top;
        private int _bottom;

        /// <summary>
        /// Target size before scaling; starts at the texture size and can be changed to stretch the
        /// middle pieces.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        public Vector2 Location { get; set; }

        public ScaleImage( Texture2D image )
        {
            Image = image;
            Width = Image.Width;
            Height = Image.Height;
        }

        public void SetSourceBounds( Rectangle innerBounds )
        {
            // Location becomes the inner rectangle's corner, which also moves where the segments
            // are drawn.
            Location = new Vector2( innerBounds.X, innerBounds.Y );

            _left = innerBounds.X;
            _top = innerBounds.Y;
            // E.g. a 100 by 60 texture with inner bounds (10, 8, 80, 44) gives right = 100 - 90 =
            // 10 and bottom = 60 - 52 = 8.
            _right = Image.Width - innerBounds.Right;
            _bottom = Image.Height - innerBounds.Bottom;

            // Pieces are stored row by row from the top left: 0-2 top row, 3-5 middle row with 4
            // the inner rectangle itself, 6-8 bottom row.
            _sourceBounds = new Rectangle[9];
            _sourceBounds[0] = new Rectangle( 0, 0, innerBounds.X, innerBounds.Y );
            _sourceBounds[1] = new Rectangle( innerBounds.X, 0, innerBounds.Width, innerBounds.Y );
            _sourceBounds[2] = new Rectangle( innerBounds.Right, 0, _right, innerBounds.Y );
            _sourceBounds[3] = new Rectangle( 0, innerBounds.Y, innerBounds.X, innerBounds.Height );
            _sourceBounds[4] = innerBounds;
            _sourceBounds[5] = new Rectangle( innerBounds.Right, innerBounds.Y, _right, innerBounds.Height );
            _sourceBounds[6] = new Rectangle( 0, innerBounds.Bottom, innerBounds.X, _bottom );
            _sourceBounds[7] = new Rectangle( innerBounds.X, innerBounds.Bottom, innerBounds.Width, _bottom );
            _sourceBounds[8] = new Rectangle( innerBounds.Right, innerBounds.Bottom, _right, _bottom );
        }

        public void Draw( SpriteBatch spriteBatch, float scale, Color color )
        {
            if ( _sourceBounds == null )
            {
                // Without a nine-slice, the whole image is drawn at Location.
                spriteBatch.Draw( Image, Location, scale, color );

                return;
            }

            DrawSegments( spriteBatch, scale, color );
        }

        private void DrawSegments( SpriteBatch spriteBatch, float scale, Color color )
        {
            // Borders are scaled and truncated to whole pixels and the middle takes what remains,
            // e.g. Width 200, scale 1.5 and borders of 10 give left = right = 15 and middleWidth
            // 300 - 30 = 270.
            int left = (int) ( _left * scale );
            int right = (int) ( _right * scale );
            int top = (int) ( _top * scale );
            int bottom = (int) ( _bottom * scale );
            
            int middleWidth = (int) ( Width * scale ) - ( left + right );
            int middleHeight = (int) ( Height * scale ) - ( top + bottom );

            // The draw position is scaled along with the size.
            int x = (int) ( Location.X * scale );
            int y = (int) ( Location.Y * scale );

            spriteBatch.Draw( Image, new Rectangle( x, y, left, top ), _sourceBounds[0], color );
            spriteBatch.Draw( Image, new Rectangle( x + left, y, middleWidth, top ), _sourceBounds[1], color );
            spriteBatch.Draw( Image, new Rectangle( x + left + middleWidth, y, right, top ), _sourceBounds[2], color );
            // Each row moves y down by the height of the row just drawn.
            y += top;

            spriteBatch.Draw( Image, new Rectangle( x, y, left, middleHeight ), _sourceBounds[3], color );
            spriteBatch.Draw( Image, new Rectangle( x + left, y, middleWidth, middleHeight ), _sourceBounds[4], color );
            spriteBatch.Draw( Image, new Rectangle( x + left + middleWidth, y, right, middleHeight ), _sourceBounds[5], color );
            y += middleHeight;

            spriteBatch.Draw( Image, new Rectangle( x, y, left, bottom ), _sourceBounds[6], color );
            spriteBatch.Draw( Image, new Rectangle( x + left, y, middleWidth, bottom ), _sourceBounds[7], color );
            spriteBatch.Draw( Image, new Rectangle( x + left + middleWidth, y, right, bottom ), _sourceBounds[8], color );
        }
    }
}
