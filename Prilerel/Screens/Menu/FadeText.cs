/*
 * Menu text that fades out near the top and bottom edges of its container. Update computes an
 * alpha from the text's vertical position, using a dialog's inner bounds or else the screen
 * viewport. Draw multiplies that alpha by the screen's transition alpha.
 */
namespace Prilerel.Screens.Menu
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class FadeText : Text
    {
        private float _alpha;
        private readonly bool _isHeader;
        private readonly float _screenTopBound;
        private readonly float _screenBotBound;

        public FadeText(SpriteFont font, string text, bool header, float topBound, float botBound)
            : base(font, text)
        {
            _isHeader = header;
            _screenTopBound = topBound;
            _screenBotBound = botBound;
        }

        public override void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            var dialog = screen as BaseDialog;
            Rectangle bounds = dialog != null ? dialog.InnerBounds : screen.Viewport.Bounds;
            float height = bounds.Height;
            float top = bounds.Y;

            if (Position.Y < top + (height * _screenTopBound))
            {
                // The top band spans topBound × height. Example: with top 100, height 400 and
                // topBound 0.25, the band is 100-200, so Y=150 gives 0.5 and any Y above 100 gives
                // 0.
                _alpha = Position.Y < top
                             ? 0
                             : (Position.Y - top) / (height * _screenTopBound);
            }
            else
            {
                float adjustedHeight = height * _screenBotBound;
                top += height - adjustedHeight;

                if (Position.Y < top)
                {
                    _alpha = 1;
                }
                else if (Position.Y > top + adjustedHeight - Height)
                {
                    _alpha = 0;
                }
                else
                {
                    // Example for the bottom band: with height 400 and botBound 0.25 it starts at
                    // 400. Subtracting a text height of 20 makes alpha reach 0 at Y=480, so Y=440
                    // gives 0.5.
                    _alpha = 1 - ((Position.Y - top) / (adjustedHeight - Height));
                }
            }
        }

        public override void Draw(MenuScreen screen, GameTime gameTime)
        {
            Color color = _isHeader ? LookAndFeel.Highlight : LookAndFeel.Normal;
            screen.SpriteBatch.DrawShadowString(Font, Text, Position, Scale, color, _alpha * screen.TransitionAlpha);
        }
    }
}
