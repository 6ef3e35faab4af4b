/*
 * HUD panel that groups a battery meter, a health meter and six stat widgets for boost indices 0
 * to 5, and forwards each lifecycle call to them in that order. LoadContent fills the list, so it
 * must be called first; a second call appends another full set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens.Hud;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
	public class PlayerInformation : DefaultHudItem
	{
		private List<DefaultHudItem> _items = new List<DefaultHudItem>();

		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
			// The panel's size is fixed at 400 by 200 before the children load.
			this.Width = 400;
			this.Height = 200;

			var battery = new BatteryMeter();
			battery.LoadContent(contentManager, font);
			_items.Add(battery);

			var health = new HealthMeter();
			health.LoadContent(contentManager, font);
			_items.Add(health);

			for (int i = 0; i < 6; i++)
			{
				var statEffect = new PlayerStatWidget();
				statEffect.SetBoostIndex(i);
				statEffect.LoadContent(contentManager, font);

				_items.Add(statEffect);
			}
		}

		public override void InitializeResources()
		{
			foreach (var hudItem in _items)
			{
				hudItem.InitializeResources();
			}
		}

		public override void Update(Prilerel.Screens.Hud.HudScreen<XenoSquadWorld, GameObjects.XenoSquadPlayer> screen, Microsoft.Xna.Framework.GameTime gameTime)
		{
			foreach (var hudItem in _items)
			{
				// Each child receives the panel's current position before its own Update, so it
				// can place itself relative to the panel.
				hudItem.ParentPosition = Position;
				hudItem.Update(screen, gameTime);
			}
		}

		public override void DrawToRenderTargets(Prilerel.Screens.Hud.HudScreen<XenoSquadWorld, GameObjects.XenoSquadPlayer> screen, Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.GameTime gameTime)
		{

			foreach (var hudItem in _items)
			{
				hudItem.DrawToRenderTargets(screen, spriteBatch, gameTime);
			}
		}

		public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.GameTime gameTime)
		{
			foreach (var hudItem in _items)
			{
				hudItem.Draw(spriteBatch, gameTime);
			}
		}
	}
}
