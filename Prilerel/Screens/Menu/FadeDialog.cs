/*
 * A scrolling text panel. AddText stacks FadeText entries downward from a start line, adding up
 * their total height. Scroll moves every entry by a pixel amount and keeps the total scroll
 * between 0 and the text height. In AutoScroll mode the text starts at the bottom edge and moves
 * up continuously while the screen is active, starting over once it has all passed. In manual
 * mode, up/down input or clicks on the arrows scroll at double speed, and scrolling down stops
 * once the last text reaches the unfaded middle band. SetLimits must run after InnerBounds is
 * known and before any AddText.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.Screens.Menu
{
    public class FadeDialog : ScrollDialog
    {
        #region Properties

        protected bool AutoScroll { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Fractions of the inner height given over to fading at the top and bottom. The default is
        /// 0.2 each, and both are passed to each FadeText.
        /// </summary>
        private readonly float _fadeTop;
        private readonly float _fadeBottom;

        private float _textHeight;
        private float _textPosition;

        /// <summary>
        /// Pixels scrolled so far, kept within 0 to _textHeight.
        /// </summary>
        private float _totalScroll;
        /// <summary>
        /// Height of the unfaded middle band. Example: an inner height of 500 with 0.2 and 0.2
        /// gives 300, so manual scrolling down stops at _textHeight-300.
        /// </summary>
        private float _manualLimit;

        #endregion

        public FadeDialog(string title)
            : this(title, .2f, .2f)
        {

        }

        public FadeDialog(string title, float top, float bottom)
            : base(title)
        {
            _fadeTop = top;
            _fadeBottom = bottom;
        }

        public override void LoadContent()
        {
            base.LoadContent();

            SetLimits();
        }

        protected void SetLimits()
        {
            // Example: InnerBounds top 100 and height 500 with _fadeTop 0.2 put manual text at
            // 200. Auto-scrolled text starts at the bottom edge instead.
            _textPosition = AutoScroll ? InnerBounds.Bottom : InnerBounds.Top + (InnerBounds.Height * _fadeTop);
            _manualLimit = InnerBounds.Height * (1 - (_fadeBottom + _fadeTop));
        }

        protected void AddText(string text, bool header)
        {
            FadeText entry = new FadeText(Font, text, header, _fadeTop, _fadeBottom);
            // The Y is the start line plus the heights already added, so each entry goes right
            // below the previous one. Entries keep this position if SetLimits runs again later.
            entry.Position = new Vector2(CenterHorizontal(Font, text), _textPosition + _textHeight);
            MenuEntries.Add(entry);

            _textHeight += entry.Height;
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            var mousePosition = input.GetMousePosition();
            PlayerIndex playerIndex;
            // Cancel exits in both modes. The playerIndex this call produces is reused by the
            // up/down checks below.
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }

            if (AutoScroll)
            {
                return;
            }

            bool mouseClicked = input.IsMouseButtonLeftPressed();
            if (IsMenuUp(input, playerIndex) || (mouseClicked && UpRect.Contains(mousePosition)))
            {
                Scroll(true, gameTime, 2.0f);
            }
            if (IsMenuDown(input, playerIndex) || (mouseClicked && DownRect.Contains(mousePosition)))
            {
                // Scrolling down stops at the limit here. Scrolling up needs no check because
                // Scroll clamps at 0.
                if (_totalScroll < _textHeight - _manualLimit)
                {
                    Scroll(false, gameTime, 2.0f);
                }
            }
        }

        private bool IsMenuUp(InputState input, PlayerIndex playerIndex)
        {
            return input.IsKeyDown(Keys.Up, playerIndex) ||
                    input.IsButtonDown(Buttons.DPadUp, playerIndex) ||
                    input.IsButtonDown(Buttons.LeftThumbstickUp, playerIndex);
        }

        private bool IsMenuDown(InputState input, PlayerIndex playerIndex)
        {
            return input.IsKeyDown(Keys.Down, playerIndex) ||
                    input.IsButtonDown(Buttons.DPadDown, playerIndex) ||
                    input.IsButtonDown(Buttons.LeftThumbstickDown, playerIndex);
        }

        private bool _firstUpdate = true;
        protected override void UpdateMenu(GameTime gameTime)
        {
            if (!AutoScroll)
            {
                // Scrolling by a multiplier of 0 moves nothing but runs each entry's Update once,
                // so the entries have state before the first draw. After that, manual mode updates
                // entries only while scrolling.
                if (_firstUpdate)
                {
                    Scroll(false, gameTime, 0);
                    _firstUpdate = false;
                }
                return;
            }

            // Nothing moves during transitions, only while the screen is active.
            if (ScreenState == ScreenState.Active)
            {
                Scroll(false, gameTime, 1);
            }
        }

        private void Scroll(bool up, GameTime gameTime, float mult)
        {
            // Example: a 16 ms frame at multiplier 1 gives 0.8 pixels, and the manual multiplier
            // of 2 gives 1.6.
            float value = gameTime.ElapsedGameTime.Milliseconds * .05f * mult;

            if (up)
            {
                value = -value;
            }

            _totalScroll += value;
            // Once all the text has scrolled past, the entries move back down by _textHeight, so
            // the loop starts over near the start line.
            if (_totalScroll > _textHeight)
            {
                _totalScroll = 0;
                value = -_textHeight;
            }
            else if (_totalScroll < 0)
            {
                // Cuts off the overshoot past 0. Example: a total of 1 and a value of -1.6 give a
                // total of -0.6, so the value becomes -1.0 and the total 0.
                value -= _totalScroll;
                _totalScroll = 0;
            }

            // A positive value moves the entries up the screen.
            Vector2 vec = new Vector2(0, -value);
            foreach (var e in MenuEntries)
            {
                e.Position += vec;

                e.Update(this, false, gameTime);
            }
        }

        protected override void DrawScroll()
        {
            if (AutoScroll)
            {
                return;
            }

            // Each arrow is drawn and clickable only when scrolling in its direction is possible.
            // Otherwise its rectangle is emptied so clicks in that spot do nothing.
            if (_totalScroll > 0)
            {
                SpriteBatch.Draw(Up, UpPosition, Color.White * TransitionAlpha);
                UpRect = new Rectangle((int)UpPosition.X, (int)UpPosition.Y, Up.Width, Up.Height);
            }
            else
            {
                UpRect = Rectangle.Empty;
            }

            if (_totalScroll < _textHeight - _manualLimit)
            {
                SpriteBatch.Draw(Down, DownPosition, Color.White * TransitionAlpha);
                DownRect = new Rectangle((int)DownPosition.X, (int)DownPosition.Y, Down.Width, Down.Height);
            }
            else
            {
                DownRect = Rectangle.Empty;
            }
        }

        protected override void DrawMenu(GameTime gameTime)
        {
            // Draws every entry, not a window of them as ScrollDialog does.
            foreach (MenuEntry entry in MenuEntries)
            {
                entry.Draw(this, gameTime);
            }
        }
    }
}
