/*
 * A menu entry that picks one of 11 tick positions (0 to 10) on a horizontal track and reports the
 * tick scaled by a tenth of the low-to-high span. Left and right menu input move the knob one tick
 * at a time. Each change rebuilds the knob rectangle, which is used both for drawing and for mouse
 * hit tests. The track, ticks, knob and centred caption are all drawn from one sprite sheet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public class Slider : MenuEntry
    {
        #region Fields

        /// <summary>
        /// Set as a side effect of Contains and read by TextColor, so the caption highlights while
        /// the pointer is over the entry.
        /// </summary>
        private bool _highlightText = false;
        private Rectangle _sliderBounds;

        private int _value;
             
        #endregion

        #region Properties
        
        /// <summary>
        /// How wide the slider track should be; the width
        /// is split into ten equal tick gaps
        /// </summary>
        public float MaxWidth
        {
            get { return Width; }
            // The track width is split into 10 gaps, and _gap spaces both the ticks and the knob
            // positions. This setter does not rebuild the knob bounds, so set it before Position
            // or Value.
            set
            {
                _gap = value / 10.0f;
                Width = _gap * 10;
                // Centres the caption horizontally over the track, 30 scaled units down; Font and
                // Text must already be set.
                _textPos = new Vector2((Width - Font.MeasureString(Text).X * MenuEntry.Scale) / 2, 30 * MenuEntry.Scale);
            }
        }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }

            set
            {
                base.Position = value;
                // Rebuilds the knob rectangle at the new position from the current tick.
                SetValue(_value);
            }
        }

        public override bool Contains(Vector2 point)
        {
            // The caption highlight follows the whole entry's bounds, but only the knob counts as
            // a hit.
            _highlightText = base.Contains(point);

            return _sliderBounds.Contains((int)point.X, (int)point.Y);
        }

        private float TickValue
        {
            get { return (_high - _low) / 10.0f; }
        }

        private readonly int _low;
        private readonly int _high;
        public float Value
        {
            // Value is the tick times TickValue and does not add low. Example: low 0 and high 100
            // give a TickValue of 10, so tick 3 reads 30, and setting 35 truncates to tick 3.
            get { return _value * TickValue; }
            set { SetValue((int)(value/TickValue)); }
        }

        private float _gap;
        private readonly Rectangle _tickSource;
        private Vector2 _textPos;
        private bool SetValue(int tickValue)
        {
            // Ticks 0 to 10 are the only positions; an out-of-range request is rejected and leaves
            // the knob where it was.
            if (tickValue < 0 || tickValue > 10)
            {
                return false;
            }

            _value = tickValue;
            // The knob is 20 scaled units wide and shifted 10 left, so it centres on its tick.
            // Example: scale 1, _gap 30 and tick 4 put the knob from 110 to 130 past Position.X.
            Vector2 sliderPosition = Position + new Vector2(_value * _gap - 10 * MenuEntry.Scale, 0);
            _sliderBounds = new Rectangle((int)sliderPosition.X, (int)sliderPosition.Y, (int)(20 * MenuEntry.Scale), (int)(34 * MenuEntry.Scale));

            return true;
        }

        private readonly Texture2D _slider = LookAndFeel.Slider;

        #endregion

        #region Initialization

        public Slider(SpriteFont font, string text, int low, int high)
            : base(font, text)
        {
            _tickSource = new Rectangle(38, 33, 2, 6);
            _low = low;
            _high = high;
        }

        #endregion

        #region Public methods
        public override void Draw(MenuScreen screen, GameTime gameTime)
        {

            SpriteBatch spriteBatch = screen.SpriteBatch;
            Color colour = Color.White * screen.TransitionAlpha;

            //draw line
            Rectangle source = new Rectangle((int)Position.X, (int)Position.Y + MenuEntry.ScaleValue(17f), (int)Width, MenuEntry.ScaleValue(4f));
            spriteBatch.Draw(_slider, source, new Rectangle(0, 36, 36, 4), colour);

            Vector2 pos = Position + new Vector2(0, 11) * MenuEntry.Scale;
            // Draws eleven ticks for ten gaps. The last tick is pinned to the track's right edge
            // instead of the position reached by adding the float gap.
            for (int i = 0; i < 11; i++)
            {
                Vector2 at = new Vector2((int)pos.X, pos.Y);
                if (i == 10)
                {
                    at.X = source.Right;
                }
                spriteBatch.Draw(_slider, at, _tickSource, colour, 0f, Vector2.Zero, Scale, SpriteEffects.None, 0f);
                pos.X += _gap;
            }

            // Focused and unfocused knobs use two 20 by 34 frames that sit side by side on the
            // sheet.
            Rectangle sliderSource = HasFocus ? new Rectangle(0, 0, 20, 34) : new Rectangle(20, 0, 20, 34);
            spriteBatch.Draw(_slider, _sliderBounds, sliderSource, colour);

            spriteBatch.DrawShadowString(Font, Text, Position + _textPos, Scale, TextColor, screen.TransitionAlpha);            
        }

        

        public override bool HandleInput(MenuScreen menuScreen, GameTime gameTime, InputState input)
        {
            // Needs a controlling player. Returns true only when the tick actually moved, and
            // false at either end of the track.
            PlayerIndex playerIndex = menuScreen.ControllingPlayer.Value;

            if (input.IsMenuLeft(playerIndex))
            {
                return SlideLeft();
            }
            else if (input.IsMenuRight(playerIndex))
            {
                return SlideRight();
            }
            return false;
        }
        #endregion

        #region Protected
        protected override Color TextColor
        {
            get
            {
                if (_highlightText)
                {
                    return LookAndFeel.Highlight;
                }

                return base.TextColor;
            }
        }

        public bool SlideRight()
        {
            return SetValue(_value + 1);
        }

        public bool SlideLeft()
        {
            return SetValue(_value - 1);
        }
        
        protected override void UpdateEntry()
        {
            // Leaves room for one text line plus the 30 scaled units that the caption is offset
            // downward.
            Height = (this.Font.LineSpacing + 30) * Scale;
        }
        #endregion     

    }
}
