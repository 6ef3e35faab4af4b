/*
 * HUD widget that shows the player's primary and secondary grenades with their remaining counts.
 * Update compares the player's current grenades and clip ammo with cached copies and sets
 * updateRenderTarget when anything has changed. DrawToRenderTargets repaints a 120 by 50 render
 * target only while that flag is set, then clears the flag. Draw maps the finished texture onto a
 * quad in a 1280 by 720 orthographic view every frame. While an energy weapon is held, the widget
 * neither repaints nor draws.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Text;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.Items;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameWorld;

#endregion Using Statements

namespace XenoSquad.Screens.Hud
{
	class GrenadeWidget : DefaultHudItem
	{
		#region Fields
		/// <summary>
		/// Starts true so that the first DrawToRenderTargets call paints the target.
		/// </summary>
		private bool updateRenderTarget = true;

		private CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();
		private bool _render = true;

		/// <summary>
		/// Cached from the last Update; compared by ItemId to detect a swapped grenade, and read
		/// again when painting.
		/// </summary>
		private RangeWeapon _primaryGrenade = null;
		private RangeWeapon _altGrenade = null;
		private int _primaryCount = 0;
		private int _altCount = 0;

		RenderTarget2D _grenadeRenderTarget = null;

		private float _width = 0;
		private float _height = 0;
		private int _grenadeIconWidth = 0;
		private int _grenadeIconHeight = 0;

		private StringBuilder _sbPrimaryAmmo = new StringBuilder();
		private StringBuilder _sbAltAmmo = new StringBuilder();
		#endregion Fields

		#region Public Methods
		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
		}

		public override void InitializeResources()
		{
			_width = 120;
			_height = 50;
			// The target is a fixed 120 by 50; the icon and slot positions in DrawToRenderTargets
			// are hard-coded pixel offsets inside it.
			_grenadeRenderTarget = new RenderTarget2D(GameManager.Game.GraphicsDevice, (int)_width, (int)_height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

			_grenadeIconWidth = PrilerelResources.GrenadeWidgetResource.GrenadeIcon.Width;
			_grenadeIconHeight = PrilerelResources.GrenadeWidgetResource.GrenadeIcon.Height;
		}

		public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
		{
			XenoSquadPlayer p = screen.Player;
			EnergyWeapon ew = p.GetTool() as EnergyWeapon;

			//hack to not show grenades if energy weapon active
			if (ew != null)
			{
				_render = false;
				return;
			}

			_render = true;

			RangeWeapon prim = p.GetPrimaryGrenade();
			RangeWeapon alt = p.GetSecondaryGrenade();

			if (prim != null)
			{
				AmmoClip c = prim.Clip;
				// A change in ammo count and a different grenade item both force a repaint.
				if (_primaryCount != c.ClipAmmo)
				{
					_primaryCount = c.ClipAmmo;
					updateRenderTarget = true;
				}
				if (_primaryGrenade == null || prim.ItemId != _primaryGrenade.ItemId)
				{
					updateRenderTarget = true;
				}
				_primaryGrenade = prim;
			}

			if (alt != null)
			{
				AmmoClip c = alt.Clip;
				if (_altCount != c.ClipAmmo)
				{
					_altCount = c.ClipAmmo;
					updateRenderTarget = true;
				}
				if (_altGrenade == null || alt.ItemId != _altGrenade.ItemId)
				{
					updateRenderTarget = true;
				}
				_altGrenade = alt;
			}

			// A grenade that has gone away also needs a repaint, and clearing the cache lets Draw
			// stop showing the widget once the primary is gone.
			if (prim == null && _primaryGrenade != null)
			{
				_primaryGrenade = null;
				updateRenderTarget = true;
			}

			if (alt == null && _altGrenade != null)
			{
				_altGrenade = null;
				updateRenderTarget = true;
			}
		}

		public override void DrawToRenderTargets(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (updateRenderTarget && _render)
			{
				GameManager.Game.GraphicsDevice.SetRenderTarget(_grenadeRenderTarget);
				GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1, 0);

				spriteBatch.Begin();

				Rectangle source = new Rectangle(0, 0, 1, 1);
				// A strip one pixel high stretched across the full width; the same rectangle is
				// moved to the bottom row to draw the second line.
				Rectangle destination = new Rectangle(0, 0, (int)_width, 1);

				//top line
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, destination, source, PrilerelResources.PassiveColor);

				//bottom line
				destination.Y = (int)_height - 1;
				spriteBatch.Draw(PrilerelResources.ClipResource.LinePixel, destination, source, PrilerelResources.PassiveColor);

				//grenade icon
				Rectangle gIcon = new Rectangle(0, 0, _grenadeIconWidth, _grenadeIconHeight);
				spriteBatch.Draw(PrilerelResources.GrenadeWidgetResource.GrenadeIcon, new Vector2(96, 10), gIcon, Color.White);

				RangeWeapon lGren = null;
				RangeWeapon rGren = null;

				// The grenade with the lower GrenadeIndex goes in the left slot. Example: primary
				// index 1 and alt index 0 put the alt on the left at x 14 and the primary on the
				// right at x 60. With no alt, the primary sits alone on the left. Without a
				// primary, neither slot is drawn.
				if (_primaryGrenade != null)
				{
					if (_altGrenade != null)
					{
						if (_altGrenade.GrenadeIndex < _primaryGrenade.GrenadeIndex)
						{
							lGren = _altGrenade; rGren = _primaryGrenade;
						}
						else
						{
							rGren = _altGrenade; lGren = _primaryGrenade;
						}
					}
					else
					{
						lGren = _primaryGrenade;
					}
				}

				if (lGren != null)
				{
					source.Width = 32;
					source.Height = 32;

					destination.X = 14;
					destination.Y = 6;
					destination.Width = 32;
					destination.Height = 32;

					Bullet b = ItemFactory.Factory.GetItem_ReadOnly(lGren.GetBulletId()) as Bullet;
					// Selector icons sit in rows 32 pixels high, chosen by the bullet's
					// SelectorIcon. The primary uses the column at x 32 with its count in
					// ActiveColor; the alternate uses the column at x 0 with its count in
					// PassiveColor.
					source.Y = 32 * b.SelectorIcon;

					if (lGren.GrenadeIndex == _primaryGrenade.GrenadeIndex)
					{
						source.X = 32;
						_sbPrimaryAmmo.Set(string.Empty);
						_sbPrimaryAmmo.AppendNumber(_primaryGrenade.Clip.ClipAmmo);
						spriteBatch.DrawShadowString(GameFonts.SmallFont, _sbPrimaryAmmo, new Vector2(0, 12), PrilerelResources.ActiveColor);
					}
					else
					{
						source.X = 0;
						_sbAltAmmo.Set(string.Empty);
						_sbAltAmmo.AppendNumber(_altGrenade.Clip.ClipAmmo);
						spriteBatch.DrawShadowString(GameFonts.SmallFont, _sbAltAmmo, new Vector2(0, 12), PrilerelResources.PassiveColor);
					}

					spriteBatch.Draw(PrilerelResources.ClipResource.SelectorIcons, destination, source, Color.White);
				}

				if (rGren != null)
				{
					source.Width = 32;
					source.Height = 32;

					destination.X = 60;
					destination.Y = 6;
					destination.Width = 32;
					destination.Height = 32;

					Bullet b = ItemFactory.Factory.GetItem_ReadOnly(rGren.GetBulletId()) as Bullet;
					source.Y = 32 * b.SelectorIcon;

					// Same choice as for the left slot, with the count drawn 50 pixels further
					// right.
					if (rGren.GrenadeIndex == _primaryGrenade.GrenadeIndex)
					{
						source.X = 32;
						_sbPrimaryAmmo.Set(string.Empty);
						_sbPrimaryAmmo.AppendNumber(_primaryGrenade.Clip.ClipAmmo);
						spriteBatch.DrawShadowString(GameFonts.SmallFont, _sbPrimaryAmmo, new Vector2(50, 12), PrilerelResources.ActiveColor);
					}
					else
					{
						source.X = 0;
						_sbAltAmmo.Set(string.Empty);
						_sbAltAmmo.AppendNumber(_altGrenade.Clip.ClipAmmo);
						spriteBatch.DrawShadowString(GameFonts.SmallFont, _sbAltAmmo, new Vector2(50, 12), PrilerelResources.PassiveColor);
					}

					spriteBatch.Draw(PrilerelResources.ClipResource.SelectorIcons, destination, source, Color.White);
				}

				spriteBatch.End();
				// Restoring the back buffer and the default depth-stencil state leaves later
				// drawing unaffected; clearing the flag stops repainting until Update sees another
				// change.
				GameManager.Game.GraphicsDevice.SetRenderTarget(null);
				GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				updateRenderTarget = false;
			}
		}

		public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (_primaryGrenade == null || !_render)
				return;
			
			float sX = _width * (1f);
			float sY = _height * (1f);

			// Example: sX 120 and sY 50 give a translation of (-640 + 60 + 50, -25) = (-530, -25)
			// in the 1280 by 720 orthographic space.
			Vector3 pos = new Vector3(-640 + sX / 2 + 50, 0 - sY / 2, -250);
			Matrix worldMatrix = Matrix.CreateScale(sX / 2, sY / 2, 1) * Matrix.CreateTranslation(pos);

			orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);
			Matrix viewMatrix = orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

			PrilerelResources.ClipResource.Clip_Effect.WorldViewProjection = worldMatrix * viewMatrix;
			// The half-texel offset of 0.5 / width and 0.5 / height lines texture samples up with
			// the render target's pixels.
			PrilerelResources.ClipResource.Clip_Effect.SetOffsetScale(new Vector2(0.5f / _width, 0.5f / _height), Vector2.One);
			PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique = PrilerelResources.ClipResource.Clip_Effect.Techniques["TechniqueTextured"];
			PrilerelResources.ClipResource.Clip_Effect.TextureLinear = _grenadeRenderTarget;

			foreach (EffectPass pass in PrilerelResources.ClipResource.Clip_Effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				Prilerel.Primitive.RenderRect.Draw(GameManager.Game.GraphicsDevice);
			}
		}
		#endregion Public Methods

		public override void Dispose()
		{
			// Releases the render target created in InitializeResources.
			if (_grenadeRenderTarget != null)
				_grenadeRenderTarget.Dispose();
		}
	}
}
