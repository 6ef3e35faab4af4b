/*
 * Counts frames drawn and, once more than a second of game time has built up in Update, rebuilds
 * an "FPS: n" label and centers it on Position. Draw bumps the count and renders the label,
 * followed by the logging strings while the full view is on.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;

namespace Prilerel {
	public class FrameRateCounter : DrawableGameComponent {
		private readonly SpriteFont _font;    
		private bool _drawFull = true;
		private StringBuilder _frameRate = new StringBuilder(10);
		private TimeSpan _elapsedTime = TimeSpan.Zero;
		private Vector2 _offset;
		private int _frameCounter;

		public Vector2 Position { get; set; }
		public Color Color { get; set; }

		public FrameRateCounter(Game game, SpriteFont font) : base(game) {
			_font = font;
		}

		public override void Update(GameTime gameTime) {
			if(!Enabled) return;
			
			_elapsedTime += gameTime.ElapsedGameTime;

			if(_elapsedTime > TimeSpan.FromSeconds(1)) {
				// Subtracting one second instead of zeroing keeps the overshoot, so 1.016 s leaves
				// 0.016 s toward the next second.
				_elapsedTime -= TimeSpan.FromSeconds(1);
				_frameRate.Set("FPS: ");
				_frameRate.Append(_frameCounter);
				_offset = _font.MeasureString(_frameRate) / 2;
				_frameCounter = 0;
			}
		}

		public void Draw(GameTime gameTime, SpriteBatch spriteBatch) {
			if(!Enabled) return;
			
			_frameCounter++;
			spriteBatch.DrawShadowString(_font, _frameRate, Position - _offset, Color);
			
			if (_drawFull) Prilerel.IO.Logging.RenderStrings(spriteBatch,
			                              _font, Position, Color);
		}

		/// <summary>
		/// Cycles three states: full (label plus log), then label only, then disabled, then back to
		/// full.
		/// </summary>
		public void Toggle() {
			if (_drawFull) _drawFull = false;
			else if(Enabled) {
				Enabled = false;
			} else Enabled = _drawFull = true;
		}
	}
}
