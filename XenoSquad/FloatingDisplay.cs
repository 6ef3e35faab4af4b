/*
 * Shows a text label anchored at a world position that rises, fades and sways sideways on screen
 * over a short lifetime, then marks itself complete. Update advances a timer, derives the fade and
 * a vertical world offset, projects the point to screen coordinates and adds the sway. Draw
 * renders the text centred on that screen point. Until Update has run once, the screen position
 * stays at the offscreen sentinel and Draw renders nothing. After AnimationComplete turns true,
 * Update returns at once and the last position and fade stay frozen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Screens;

namespace XenoSquad
{
    public class FloatingDisplay : IDisplayElement
    {
        /// <summary>
        /// Sentinel screen position that Draw checks to skip drawing before the first projection.
        /// </summary>
        private static readonly Vector2 Offscreen = new Vector2(-1, -1);

        private string _display;
        private SpriteFont _font;
        private float _time;
        private Vector2 _origin;
        private float _scale;
        private float _fade;

        private float DisplayTime { get; set; }
        public Color DisplayColor { get; set; }
        public int MinDistance { get; set; }
        public int MaxDistance { get; set; }

        public bool Flutter { get; set; }

        public Vector3 WorldPosition { get; set; }
        private Vector3 _offset { get; set; }

        public bool AnimationComplete { get; private set; }

        public FloatingDisplay(int number)
            : this(number.ToString(), GameFonts.MediumFont)
        {
        }

        public FloatingDisplay(string msg)
            : this(msg, GameFonts.MediumFont)
        {

        }

        public FloatingDisplay(object value, SpriteFont font)
        {
            SetText(value, font);

            DisplayTime = 0.75f;
            DisplayColor = Color.White;
            MaxDistance = 10;
            MinDistance = 5;

            Flutter = true;
        }

        public void SetText(object value, SpriteFont font)
        {
            _display = value.ToString();
            _font = font;
            // Half the measured text size, so the string is drawn centred on the screen position.
            _origin = _font.MeasureString(_display) / 2f;
        }

        public void Update(Camera camera, GameTime gameTime)
        {
            if (AnimationComplete)
                return;

            _time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Completion is set before the fade is computed, so the frame that crosses DisplayTime
            // still moves the label. Its fade can then dip slightly below 0.2, e.g. _time 0.8
            // gives 0.2 + 0.8 × (1 - 1.067) ≈ 0.147.
            AnimationComplete = _time > DisplayTime;
            // Fades linearly from 1.0 at time 0 to 0.2 at DisplayTime, e.g. 0.375 s of 0.75 s
            // gives 0.2 + 0.8 × 0.5 = 0.6.
            _fade = 0.2f + 0.8f * (1f - (_time / DisplayTime));
            // The label rises one world unit per elapsed second.
            _offset = new Vector3(0, _time, 0);

            var displayPos = WorldPosition + _offset;

            // Projects the point relative to the camera position, with an identity world matrix.
            var pos = GameManager.ScreenManager.GraphicsDevice.Viewport.Project(displayPos - camera.position, camera.projectionMatrix, camera.viewMatrix, Matrix.Identity);
            _screenPosition = new Vector2(pos.X, pos.Y);

            if (Flutter)
            {
                // Sways ±10 pixels horizontally at 10 radians per second, about one cycle every
                // 0.63 s.
                var offset = new Vector2((float)(10 * Math.Sin(_time * 10f)), 0);
                _screenPosition += offset;
            }

            _scale = 1f;
        }

        private Vector2 _screenPosition = Offscreen;
        public void Draw(SpriteBatch spriteBatch, float transition)
        {
            if (_screenPosition != Offscreen)
            {
                // Alpha is DisplayColor scaled by both the time-based fade and the screen
                // transition.
                spriteBatch.DrawString(_font, _display, _screenPosition, DisplayColor * _fade * transition, 0, _origin, _scale, SpriteEffects.None, 0);
            }
        }
    }    
}
