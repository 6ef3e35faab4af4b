/*
 * A base for HUD meters that loads a frame texture and a fill texture and sets a default blue
 * tint. Subclasses can shade the meter from red toward that tint as its value rises.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Prilerel.Screens.Hud;

namespace XenoSquad.Screens.Hud
{
	public abstract class VitalsMeter : DefaultHudItem
	{
		public Color Color { get; set; }

		protected Texture2D MeterGlow { get; private set; }

		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
			base.SetBackground(contentManager.Load("Individual_Meter_Frame"));
			MeterGlow = contentManager.Load("Individual_Meter_Fill");
			// This runs after loading, so it overwrites any Color set before LoadContent.
			Color = new Color(12, 144, 246);
		}

		protected virtual Color GetColor(GameTime gameTime)
		{
			// Value is divided by 100, so 0 gives pure red, 100 gives Color, and 25 gives a point
			// a quarter of the way from red to Color.
			return Color.Lerp(Color.Red, Color, Value / 100f);
		}
	}
}
