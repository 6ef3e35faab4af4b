/*
 * Draws a texture as a nine-slice background that scales with the game scale. SetSourceBounds cuts
 * the texture into a 3x3 grid. SetBounds lays out matching destination rectangles at the origin:
 * scaled borders and a stretched middle, plus InnerBounds for content. Offset then moves
 * everything and places the title and close position. Draw renders each slice from its source
 * region into its destination.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
namespace Prilerel.Screens.Menu
{
    public abstract class BaseBackground
    {
        protected static float Scale
        {
            get { return GlobalHelpers.GameScale; }
        }

        /// <summary>
        /// Texture regions in row order: top-left, top, top-right, left, center, right,
        /// bottom-left, bottom, bottom-right.
        /// </summary>
        private Rectangle[] _sourceBounds;

        public abstract BaseBackground Clone();

        protected Texture2D Backplate { get; set; }

        protected SpriteFont TitleFont { get; set; }
        protected Vector2 TitlePosition { get; set; }
        protected bool CenterTitle { get; set; }
        public string Title { get; set; }
        public bool ShowTitle { get; set; }

        public Vector2 ClosePosition { get; private set; }
        protected Vector2 CloseOffset { get; set; }

        public Margins InnerMargins { get; set; }
        public Rectangle InnerBounds { get; set; }
        public Rectangle Bounds { get; set; }

        /// <summary>
        /// Destination rectangles with the same indexing as _sourceBounds. SetBounds fills them and
        /// Offset shifts them.
        /// </summary>
        private readonly Rectangle[] _bounds = new Rectangle[9];

        protected BaseBackground(Texture2D backplate)
        {
            Backplate = backplate;
            TitleFont = LookAndFeel.DialogTitleFont;
            ShowTitle = true;
        }

        public virtual void LoadContent(ContentManager content)
        { }

        /// <summary>
        /// With a 100x80 backplate and inner (10,10,80,60): right = 100-90 = 10 and bottom = 80-70
        /// = 10. That gives 10x10 corners, 80x10 top and bottom strips, 10x60 side strips and an
        /// 80x60 center.
        /// </summary>
        protected void SetSourceBounds(Rectangle innerImageBounds)
        {
            int right = Backplate.Width - innerImageBounds.Right;
            int bottom = Backplate.Height - innerImageBounds.Bottom;

            _sourceBounds = new Rectangle[9];
            _sourceBounds[0] = new Rectangle(0, 0, innerImageBounds.X, innerImageBounds.Y);
            _sourceBounds[1] = new Rectangle(innerImageBounds.X, 0, innerImageBounds.Width, innerImageBounds.Y);
            _sourceBounds[2] = new Rectangle(innerImageBounds.Right, 0, right, innerImageBounds.Y);
            _sourceBounds[3] = new Rectangle(0, innerImageBounds.Y, innerImageBounds.X, innerImageBounds.Height);
            _sourceBounds[4] = innerImageBounds;
            _sourceBounds[5] = new Rectangle(innerImageBounds.Right, innerImageBounds.Y, right, innerImageBounds.Height);
            _sourceBounds[6] = new Rectangle(0, innerImageBounds.Bottom, innerImageBounds.X, bottom);
            _sourceBounds[7] = new Rectangle(innerImageBounds.X, innerImageBounds.Bottom, innerImageBounds.Width, bottom);
            _sourceBounds[8] = new Rectangle(innerImageBounds.Right, innerImageBounds.Bottom, right, bottom);
        }

        protected void SetSourceBounds(Rectangle[] source)
        {
            _sourceBounds = source;
        }

        /// <summary>
        /// The order matters because SetBounds rebuilds every rectangle at (0,0), and only then
        /// does Offset move them to bounds.X and bounds.Y.
        /// </summary>
        public void SetBounds(Rectangle bounds)
        {
            SetBounds(bounds.Width, bounds.Height);
            Offset(bounds.X, bounds.Y);
        }

        /// <summary>
        /// A zero size falls back to the backplate's size, and the result is then scaled. For
        /// example, width 0 on a 200-pixel backplate at scale 1.5 gives 300.
        /// </summary>
        protected virtual void SetDefault(ref int width, ref int height)
        {
            if (Backplate != null)
            {
                width = width == 0 ? Backplate.Width : width;
                height = height == 0 ? Backplate.Height : height;
            }

            width = ScaleValue(width);
            height = ScaleValue(height);
        }

        protected static int ScaleValue(int size)
        {
            return (int)(size * Scale);
        }

        public virtual void SetBounds(int width, int height)
        {
            SetDefault(ref width, ref height);

            Bounds = new Rectangle(0, 0, width, height);

            // With no slices, InnerBounds is simply the whole area and _bounds is not rebuilt.
            if (_sourceBounds == null)
            {
                InnerBounds = Bounds;
                return;
            }

            int x = 0;
            int y = 0;
            // Border thicknesses come from the edge slices and are scaled. What remains after
            // subtracting them is the stretched middle: width 300 with 15-pixel borders leaves
            // 270.
            int left = (int)(_sourceBounds[3].Width * Scale);
            int right = (int)(_sourceBounds[5].Width * Scale);
            int top = (int)(_sourceBounds[1].Height * Scale);
            int bottom = (int)(_sourceBounds[7].Height * Scale);

            width -= left + right;
            height -= top + bottom;

            _bounds[0] = new Rectangle(x, y, left, top);
            _bounds[1] = new Rectangle(x + left, y, width, top);
            _bounds[2] = new Rectangle(x + left + width, y, right, top);
            y += top;

            _bounds[3] = new Rectangle(x, y, left, height);
            _bounds[4] = new Rectangle(x + left, y, width, height);
            _bounds[5] = new Rectangle(x + left + width, y, right, height);
            y += height;

            _bounds[6] = new Rectangle(x, y, left, bottom);
            _bounds[7] = new Rectangle(x + left, y, width, bottom);
            _bounds[8] = new Rectangle(x + left + width, y, right, bottom);

            // InnerBounds is the center slice shrunk by the scaled InnerMargins. It is still
            // relative to the origin until Offset runs.
            Margins innerMargins = InnerMargins.Scale(Scale);
            InnerBounds = new Rectangle(left + innerMargins.Left, top + innerMargins.Top,
                width - (innerMargins.Left + innerMargins.Right),
                height - (innerMargins.Top + innerMargins.Bottom));
        }

        /// <summary>
        /// The offset is cumulative, so calling it twice moves everything twice. Rectangle is a
        /// struct, so each property is copied, shifted and assigned back.
        /// </summary>
        public void Offset(int x, int y)
        {
            for (int i = 0; i < _bounds.Length; i++)
            {
                _bounds[i].Offset(x, y);
            }

            Rectangle bounds = Bounds;
            bounds.Offset(x, y);
            Bounds = bounds;

            Rectangle innerBounds = InnerBounds;
            innerBounds.Offset(x, y);
            InnerBounds = innerBounds;

            // A centered title sits in the middle of InnerBounds horizontally and in the middle of
            // the band above it vertically. Its measured size is scaled to match the scale used in
            // Draw.
            if (CenterTitle)
            {
                if (!string.IsNullOrEmpty(Title))
                {
                    Vector2 titleDimensions = TitleFont.MeasureString(Title) * Scale;
                    TitlePosition = new Vector2(InnerBounds.X + (InnerBounds.Width - titleDimensions.X) / 2, Bounds.Y + ((InnerBounds.Y - Bounds.Y) - titleDimensions.Y) / 2);
                }
            }
            else
            {
                TitlePosition += new Vector2(x, y);
            }

            // The close position is measured from the top-right corner of Bounds.
            ClosePosition = new Vector2(Bounds.Right + CloseOffset.X, Bounds.Top + CloseOffset.Y);
        }

        public virtual void Draw(SpriteBatch spriteBatch, GameTime gameTime, Color color, float transitionAlpha)
        {
            // Multiplying by the alpha fades every component, including alpha, during transitions.
            color *= transitionAlpha;
            if (Backplate != null)
            {
                for (int i = 0; i < _bounds.Length; i++)
                {
                    spriteBatch.Draw(Backplate, _bounds[i],
                        new Nullable<Rectangle>(_sourceBounds[i]), color);
                }
            }

            if (ShowTitle && !string.IsNullOrEmpty(Title))
                spriteBatch.DrawString(TitleFont, Title, TitlePosition, color, 0, Vector2.Zero, Scale, SpriteEffects.None, 0);
        }
    }
}
