/*
 * Draws a title plate texture with a shadowed title string on it, and can mirror the plate
 * horizontally. Setting Title measures the text with the medium font and stores Gap, the vertical
 * margin that centres the text in the plate. Draw and BaseLine both depend on that margin, so
 * Title must be set before either gives a useful position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

namespace XenoSquad.Screens.Backgrounds
{
    public class TitleBar
    {

        private string _title;
        private Vector2 _titleSize;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // Gap is half the height left over after the text; for example, a 60-pixel plate
                // and 24-pixel text give an 18-pixel margin above and below.
                _titleSize = _font.MeasureString(value);

                Gap = (Height - _titleSize.Y) / 2.0f;
            }
        }
        public Color TitleColor { get; set; }
        public Vector2 Position { get; set; }

        public bool FlipHorizontally { get; set; }

        public float Gap { get; private set; }

        private SpriteFont _font = GameFonts.MediumFont;
        /// <summary>
        /// The plate texture is static and shared by all title bars; Width and Height are its size
        /// times the current screen scale.
        /// </summary>
        private static Texture2D _titleBar = StaticResources.ProfileTitle;

        public TitleBar()
        {
            TitleColor = Color.White;
        }

        public float BaseLine
        {
            get
            {
                // BaseLine is the bottom of the text: the plate's bottom edge minus the lower
                // margin.
                return Position.Y + Height - Gap;
            }
        }

        public static float Width
        {
            get { return _titleBar.Width * GameScreen.Scale; }
        }
        public static float Height
        {
            get { return _titleBar.Height * GameScreen.Scale; }
        }

        public void Draw(MenuScreen screen, GameTime gameTime)
        {
            Draw(screen.SpriteBatch, gameTime, screen.TransitionAlpha);
        }

        public void Draw(SpriteBatch spriteBatch, GameTime gameTime, float transitionAlpha)
        {
            // Multiplying the colour by transitionAlpha fades the plate along with the screen
            // transition.
            Color bkdColor = Color.White * transitionAlpha;
            float scale = GameScreen.Scale;
            SpriteEffects fx = FlipHorizontally ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            spriteBatch.Draw(_titleBar,
                Position,
                null,
                bkdColor,
                0f,
                Vector2.Zero,
                scale,
                fx,
                0f);

            // The text sits 36 pixels from the left edge. When flipped, it is placed so that its
            // measured width ends 36 pixels from the right edge. The 36 is not multiplied by the
            // screen scale.
            int offset = 36;
            float x = FlipHorizontally
                ? Width - _titleSize.X - offset
                : offset;

            spriteBatch.DrawShadowString(
               _font,
               Title,
               Position + new Vector2(x, Gap),
               scale,
               TitleColor,
               transitionAlpha);
        }
    }
}
