/*
 * HUD widget that shows one of the player's boosts as two text lines inside a partial pixel frame.
 * Update maps the widget's boost index onto the perk, gear and temporary boost lists taken as one
 * sequence. When the boost type at that slot changes, it copies the boost's name and short
 * description and marks the cached image stale. DrawToRenderTargets redraws the 180x40 render
 * target only when it is marked stale, and Draw blits the cached image at a row found from the
 * index. InitializeResources must run before any drawing, since it creates the target and sets its
 * size.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
	public class PlayerStatWidget : DefaultHudItem
	{

		#region Fields
		/// <summary>
		/// Starts at byte.MaxValue so the first boost seen normally compares unequal and fills the
		/// text.
		/// </summary>
		byte _boostType = byte.MaxValue;

		RenderTarget2D _renderTarget;
		readonly StringBuilder _sbLine1 = new StringBuilder();
		readonly StringBuilder _sbLine2 = new StringBuilder();
		int _width;
		int _height;

		int _boostIndex;
		/// <summary>
		/// Set when the text changes and cleared after a redraw, so the target is rendered once per
		/// change rather than every frame.
		/// </summary>
		bool updateRenderTarget;

		#endregion Fields

		#region Properties

		public bool Active { get; set; }

		#endregion Properties

		#region public methods

		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
		}

		public override void InitializeResources()
		{
			var game = GameManager.Game;

			_width = 180;
			_height = 40;
			_renderTarget = new RenderTarget2D(game.GraphicsDevice, _width, _height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

			Active = true;
			updateRenderTarget = true;
		}

		/// <summary>
		/// Chooses which slot of the combined boost sequence this widget shows, and so also the row
		/// Draw places it in.
		/// </summary>
		public void SetBoostIndex(int boostIndex)
		{
			_boostIndex = boostIndex;
			Active = boostIndex != -1;
		}

		public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
		{
			var perkCount = screen.Player.BoostManager.Perks.Count;
			var gearCount = screen.Player.BoostManager.GearBoosts.Count;
			var tempCount = screen.Player.BoostManager.TempBoosts.Count;

			// Perks come first, then gear, then temporary boosts: with 2 perks, 1 gear and 3
			// temps, index 4 is TempBoosts[4-2-1] = TempBoosts[1], and an index of 6 or more hides
			// the widget.
			if ((perkCount + gearCount + tempCount) <= _boostIndex)
			{
				Active = false;
				return;
			}
			Active = true;

			if (_boostIndex < perkCount)
			{
				var boost = screen.Player.BoostManager.Perks[_boostIndex];
				// Only the boost type is compared, so a different boost of the same type at this
				// slot keeps the old text.
				if (boost.BoostType != _boostType)
				{
					_boostType = boost.BoostType;
					_sbLine1.Set(boost.DisplayName);
					_sbLine2.Set(boost.ShortDesc);
					updateRenderTarget = true;
				}
			}
			else if (_boostIndex < perkCount + gearCount)
			{
				var boost = screen.Player.BoostManager.GearBoosts[_boostIndex - perkCount];
				if (boost.BoostType != _boostType)
				{
					_boostType = boost.BoostType;
					_sbLine1.Set(boost.DisplayName);
					_sbLine2.Set(boost.ShortDesc);
					updateRenderTarget = true;
				}
			}
			else
			{
				var boost = screen.Player.BoostManager.TempBoosts[_boostIndex - perkCount - gearCount];
				if (boost.BoostType != _boostType)
				{
					_boostType = boost.BoostType;
					_sbLine1.Set(boost.DisplayName);
					_sbLine2.Set(boost.ShortDesc);
					updateRenderTarget = true;
				}
			}
		}

		public override void DrawToRenderTargets(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (updateRenderTarget)
			{
				GameManager.Game.GraphicsDevice.SetRenderTarget(_renderTarget);
				// Cleared to transparent so only the frame and the text cover the HUD when the
				// target is drawn.
				GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1.0f, 0);

				spriteBatch.Begin();

				var sqr = new Rectangle(0, 0, 1, 1);
				// Each edge gets a 1-pixel line three quarters long: top 0 to 135, bottom 45 to
				// 180, left y 1 to 31, right y 10 to 40, which leaves the top-right and
				// bottom-left corners open.
				var line = new Rectangle(0, 0, (int)(_width * 0.75f), 1);
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, line, sqr, PrilerelResources.PassiveColor);

				line.X = (int)(0.25f * _width);
				line.Y = _height - 1;
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, line, sqr, PrilerelResources.PassiveColor);

				line.X = 0;
				line.Y = 1;
				line.Width = 1;
				line.Height = (int)(_height * 0.75f);
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, line, sqr, PrilerelResources.PassiveColor);

				line.X = _width - 1;
				line.Y = (int)(0.25f * _height);
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, line, sqr, PrilerelResources.PassiveColor);

				// The name is drawn near the top in the weapon colour, and the description is
				// indented below it in the frame colour.
				spriteBatch.DrawString(GameFonts.TinyFont, _sbLine1, new Vector2(7, 2), PrilerelResources.WeaponColor);
				spriteBatch.DrawString(GameFonts.TinyFont, _sbLine2, new Vector2(25, 20), PrilerelResources.PassiveColor);

				spriteBatch.End();
				updateRenderTarget = false;
			}
		}

		public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
		{
			var startX = 40;
			// Rows stack down from y 84, each taking the target height plus a 3-pixel gap, so
			// index 2 lands at 84 + 2 * 43 = 170.
			var startY = 84 + _boostIndex * (_height + 3);

			if (Active)
			{
				spriteBatch.Draw(_renderTarget, new Vector2(startX, startY), Color.White);
			}
		}
		#endregion public methods

		public override void Dispose()
		{
			// The null check covers disposal before InitializeResources has created the target.
			if (_renderTarget != null)
				_renderTarget.Dispose();
		}
	}
}
