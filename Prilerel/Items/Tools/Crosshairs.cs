/*
 * Draws an aiming reticle at the fixed point (640, 360), either as a centered texture or, with no
 * texture, as a small plus of two rectangles. Update takes the scale and color from the player's
 * current tool, so it must run before Draw for the reticle to match that tool.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using Prilerel.Screens;
using Prilerel.World;

namespace Prilerel.Items.Tools
{
	/// <summary>
	/// Crosshairs
	/// </summary>
	public class Crosshairs
	{
		public Vector2 Center { get; private set; }
		protected Color _reticleColor;
		public float _currentAdjust { get; private set; } 
		private readonly Texture2D _image;


		#region Initialization
		public Crosshairs()
			: this(null)
		{
		}

		public Crosshairs(Texture2D image)
		{
			Center = new Vector2(640f, 360f);
			_image = image;
			_reticleColor = Color.Red * 0.5f;
			_currentAdjust = 1;
		}

		/// <summary>
		/// The copy keeps the texture and color, but its scale starts again at 1.
		/// </summary>
		public virtual Crosshairs Clone()
		{
			return new Crosshairs(_image)
				       {
					       _reticleColor = _reticleColor
				       };
		}
		#endregion
		#region Update

		public virtual void Update(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime)
		{
			IToolBase item = player.GetTool();
			if (item != null)
			{
				// Each call closes 20% of the remaining gap, so the reticle eases toward the
				// tool's accuracy instead of jumping. Example going from 1 toward 2: it reads 1.2,
				// then 1.36.
				_currentAdjust = MathHelper.Lerp(_currentAdjust, item.AccuracyAdjustment, 0.2f);
				_reticleColor = item.GetReticleColor();
			}
		}

		#endregion

		#region Draw
		public virtual void Draw(SpriteBatch spriteBatch)
		{
			if (_image == null)
			{
				DrawDefault(spriteBatch);
				return;
			}
			spriteBatch.Draw(_image, 
				Center, 
				null,
				_reticleColor, 
				0f, 
				new Vector2(_image.Width, _image.Height)/2f, 
				_currentAdjust, 
				SpriteEffects.None,
				0);
		}

		/// <summary>
		/// The fallback plus is a 2×10 and a 10×2 rectangle centered on Center, drawn at a fixed
		/// size whatever _currentAdjust is.
		/// </summary>
		private void DrawDefault(SpriteBatch spriteBatch)
		{

			spriteBatch.FillRect(PrilerelResources.Blank,
				new Rectangle((int) Center.X - 1, (int) Center.Y - 5, 2, 10),
				1f,
				_reticleColor);

			spriteBatch.FillRect(PrilerelResources.Blank,
				new Rectangle((int) Center.X - 5, (int) Center.Y - 1, 10, 2),
				1f,
				_reticleColor);
		} 

		#endregion
	}
}
