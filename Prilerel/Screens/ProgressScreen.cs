using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Prilerel.MiniMapBase;

namespace Prilerel.Screens
{
    public class ProgressScreen : GameScreen
    {
        /// <summary>
        /// Milliseconds between steps of the dot animation.
        /// </summary>
        private const int DelayTime = 500;

        public ProgressMonitor Monitor { get; private set; }
        protected Vector2 Position { get; set; }

        private readonly Texture2D _background = PrilerelResources.Background;
        private readonly Texture2D _copyright = PrilerelResources.TitleCopyright;

        /// <summary>
        /// Reused every frame so the status text is rebuilt without allocating new strings.
        /// </summary>
        private readonly StringBuilder _loadingText = new StringBuilder(15);

        /// <summary>
        /// Starts at the full delay, so the first non-percent update shows the text at once instead
        /// of after half a second.
        /// </summary>
        private int _delay = DelayTime;
        private bool _startMonitor;
        private Vector2 _textOffset;

        /// <summary>
        /// Set once in Draw; until then Update returns before touching the monitor.
        /// </summary>
        private bool _otherScreensAreGone;

        private int _dots;
        /// <summary>
        /// Null means no mode has been displayed yet; true and false record whether the last update
        /// showed percent or dots.
        /// </summary>
        private bool? _percentDisplay;


        public ProgressScreen(ProgressMonitor monitor, bool startMonitor)
        {
            Monitor = monitor;
            _startMonitor = startMonitor;

            // Transition-in lasts half a second.
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            ProgressColor = new Color(12, 144, 246);
            Font = GameFonts.SmallFont;
        }

        public Color ProgressColor { get; set; }

        public override void LoadContent()
        {
            base.LoadContent();
            // The monitor is started only when asked to, after the base content has loaded.
            if(_startMonitor)
                Monitor.Start();
        }

        private void UpdateDisplay()
        {
            // Measures a widest-case sample ("00%" or "...") instead of the live text, so the
            // centring offset does not shift as digits or dots change.
            var largestText = string.Format(Monitor.HasPercent ? "{0} 00%" : "{0}...", Monitor.DisplayText);
            _textOffset = Font.MeasureString(largestText)/2f*Scale;
            // Position is the viewport centre; Draw subtracts half the text size from it to centre
            // the string.
            Position = new Vector2(Viewport.Width, Viewport.Height) / 2f;
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if(!_otherScreensAreGone)
                return;
            UpdateScreen(gameTime);
        }

        protected virtual void UpdateScreen(GameTime gameTime)
        {
            // Once complete, OnComplete is called on every update that reaches here, and the text
            // is left as it was.
            if(Monitor.IsComplete)
            {
                Monitor.OnComplete();
                return;
            }

            var reload = false;
            if(Monitor.HasPercent)
            {
                // On the first percent update _percentDisplay is still null, so reload is false.
                // From the next percent update on it is true, and UpdateDisplay runs again each
                // time.
                reload = _percentDisplay == true;
                _percentDisplay = true;
                _loadingText.Set(Monitor.DisplayText);
                _loadingText.Append(" ");
                _loadingText.Append(Monitor.Percent);
                _loadingText.Append("%");
            }
            else
            {
                reload = _percentDisplay == false;
                _percentDisplay = false;
                // The remainder above DelayTime is kept by subtracting rather than resetting, so
                // dot timing does not drift with frame length.
                _delay += gameTime.ElapsedGameTime.Milliseconds;
                if(_delay > DelayTime)
                {
                    _loadingText.Set(Monitor.DisplayText);
                    _delay -= DelayTime;
                    _loadingText.Append('.', _dots);
                    // Post-increment then compare, so the appended counts cycle 0, 1, 2, 3, 4, 0.
                    // At _dots = 4 the test 4 > 3 resets it to 0.
                    if(_dots++ > 3)
                        _dots = 0;
                }
            }
            if(reload)
                UpdateDisplay();
        }

        public override void Draw(GameTime gameTime)
        {
            // This is what lets Update start working; it depends on the screen having reached the
            // Active state.
            if(ScreenState == ScreenState.Active && ScreenManager.HasScreens())
                _otherScreensAreGone = true;

            // Layout is done in a fixed 1280x720 space, and Scale maps it to the real viewport.
            Rectangle bounds = new Rectangle(0,0,1280, 720);
            //draw background
            SpriteBatch.Begin();
            SpriteBatch.Draw(_background, bounds, Scale, Color.White);
            SpriteBatch.Draw(_copyright, new Vector2(bounds.Width / 2f, 550f) * Scale, null, Color.White, 0f, new Vector2((_copyright.Width/2), (_copyright.Height/2)), Scale, SpriteEffects.None, 0f);
            DrawProgressMarker(SpriteBatch, gameTime, bounds);
            // Uses TransitionAlpha so the text fades in with the screen.
            SpriteBatch.DrawShadowString(Font, _loadingText, Position - _textOffset, Scale, Color.White, TransitionAlpha);
            SpriteBatch.End();
        }
        /// <summary>
        /// Empty hook for subclasses to draw a progress indicator inside the same SpriteBatch
        /// Begin/End pair.
        /// </summary>
        protected virtual void DrawProgressMarker(SpriteBatch spriteBatch, GameTime gameTime, Rectangle bounds)
        {
        }
    }
}
