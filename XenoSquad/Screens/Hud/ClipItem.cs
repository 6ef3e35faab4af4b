/*
 * HUD item that shows the primary range weapon's clip, reserve count, selector icons and gun icon,
 * plus the alternate weapon's ammo when that weapon asks to be displayed. Update copies weapon
 * values into cached fields and raises updateRenderTarget on any change. DrawToRenderTargets
 * redraws a 300 by 120 offscreen target only while that flag is up, then lowers it. Draw shows the
 * target as a textured quad every frame. InitializeResources creates the target, so it must run
 * before either draw method. Update should come first in each frame so the draws see the current
 * weapons.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using ClipResource = Prilerel.PrilerelResources.ClipResource;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
	public class ClipItem : DefaultHudItem
	{

		public ClipItem()
		{
			DisplayFlag = 3;
		}

		private RangeWeapon _primaryWeapon;
		/// <summary>
		/// Index of the selected bullet as last seen; comparing it each Update catches a selector
		/// switch.
		/// </summary>
		private int _primarySelector = 0;

		private RangeWeapon _altWeapon;

		/// <summary>
		/// Cached copies of the clip values; any mismatch with the live clip triggers a redraw.
		/// </summary>
		int _reserveAmmo;
		int _clipAmmo;
		int _clipSize;

		int _altClipAmmo;
		int _altReserveAmmo;

		CameraOrthoGraphic orthoCamera = new CameraOrthoGraphic();

		RenderTarget2D _clipRenderTarget;
		/// <summary>
		/// Update raises this flag, and it is lowered only after a redraw, which needs a primary
		/// weapon. A change seen while there is no primary weapon therefore waits until one exists.
		/// </summary>
		bool updateRenderTarget;

		float _width;
		float _height;
		float _ammoWidth;
		float _ammoHeight;

		int _gunIconsWidth;
		int _gunIconsHeight;

		int _ammoSelectWidth;
		int _ammoSelectHeight;

		StringBuilder _sbPrimaryAmmo = new StringBuilder();
		StringBuilder _sbAltAmmo = new StringBuilder();

		float smallScale = 0.75f;


		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
			ClipResource.Clip_Effect.BarBorderColor = PrilerelResources.PassiveColor.ToVector4();
			ClipResource.Clip_Effect.ClipBulletColor = PrilerelResources.PassiveColor.ToVector4();
		}

		public override void InitializeResources()
		{
			_width = 300;
			_height = 120;
			_ammoWidth = ClipResource.ClipTextures.Width;
			_ammoHeight = ClipResource.ClipTextures.Height;

			_gunIconsWidth = ClipResource.GunIcons.Width;
			_gunIconsHeight = ClipResource.GunIcons.Height;

			_ammoSelectWidth = ClipResource.SelectorIcons.Width;
			_ammoSelectHeight = ClipResource.SelectorIcons.Height;

			_clipRenderTarget = new RenderTarget2D(
				GameManager.Game.GraphicsDevice,
				(int)_width, (int)_height,
				false,
				SurfaceFormat.Color,
				DepthFormat.Depth24);
		}

		public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
		{
			var player = screen.Player;
			var primaryWeapon = player.GetTool() as RangeWeapon;
			var altWeapon = player.GetAltWeapon() as RangeWeapon;

			_primaryWeapon = primaryWeapon;
			_altWeapon = altWeapon;

			if (primaryWeapon != null)
			{
				if (_primaryWeapon == null)
				{
					updateRenderTarget = true;
				}


				_primaryWeapon = primaryWeapon;
				var clip = _primaryWeapon.Clip;

				if (_clipSize != clip.ClipSize)
				{
					_clipSize = clip.ClipSize;
					updateRenderTarget = true;
				}
				if (_reserveAmmo != clip.RoundsInReserve)
				{
					_reserveAmmo = clip.RoundsInReserve;
					updateRenderTarget = true;
				}

				if (_clipAmmo != clip.ClipAmmo)
				{
					_clipAmmo = clip.ClipAmmo;
					updateRenderTarget = true;
				}

				if (updateRenderTarget)
				{
					// The primary text shows only the reserve count. It is rebuilt whenever a
					// redraw is pending, including one left over from an earlier frame.
					_sbPrimaryAmmo.Set(string.Empty);
					_sbPrimaryAmmo.AppendNumber(_reserveAmmo);
				}

				if (_primarySelector != _primaryWeapon.Clip.AmmoSelector)
				{
					_primarySelector = _primaryWeapon.Clip.AmmoSelector;
					updateRenderTarget = true;
				}
			}

			if (_altWeapon != null && _altWeapon.DisplayClip)
			{
				if (_altClipAmmo != _altWeapon.Clip.ClipAmmo || _altReserveAmmo != (_altWeapon.Clip.ClipAmmo + _altWeapon.Clip.RoundsInReserve))
				{
					_altClipAmmo = _altWeapon.Clip.ClipAmmo;
					_altReserveAmmo = _altWeapon.Clip.RoundsInReserve;

					// For example, 5 rounds in the clip and 20 in reserve give "5/20".
					_sbAltAmmo.Set(string.Format("{0}/{1}", _altClipAmmo, _altReserveAmmo));
					updateRenderTarget = true;
				}
			}
		}

		public override void DrawToRenderTargets(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (updateRenderTarget && _primaryWeapon != null)
			{
				GameManager.Game.GraphicsDevice.SetRenderTarget(_clipRenderTarget);
				// Clearing to transparent leaves the undrawn parts of the target see-through when
				// the quad is shown.
				GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);

				spriteBatch.Begin();

				var sourceR = new Rectangle(0, 0, 1, 1);
				// Two lines, each 1 pixel high and 200 pixels wide, at y 31 and y 84, starting at
				// x 104.
				var destR = new Rectangle(104, 31, 200, 1);

				spriteBatch.Draw(ClipResource.LinePixel, destR, sourceR, PrilerelResources.PassiveColor);
				destR.Y = 84;
				spriteBatch.Draw(ClipResource.LinePixel, destR, sourceR, PrilerelResources.PassiveColor);

				// The selector sheet is cut into two columns and ten rows. Each bullet's
				// SelectorIcon picks the row; the selected bullet takes source x 32 and the others
				// take x 0.
				sourceR.Width = _ammoSelectWidth / 2;
				sourceR.Height = _ammoSelectHeight / 10;

				destR.X = 96;
				destR.Y = 0;
				destR.Width = 32;
				destR.Height = 32;
				int i;

				for (i = 0; i < _primaryWeapon.Clip.Bullets.Length; i++)
				{
					sourceR.Y = (_ammoSelectHeight / 10) * _primaryWeapon.Clip.Bullets[i].SelectorIcon;

					if (i == _primaryWeapon.Clip.AmmoSelector)
					{
						sourceR.X = 32;
						spriteBatch.Draw(ClipResource.SelectorIcons, destR, sourceR, PrilerelResources.WeaponColor);
					}
					else
					{
						sourceR.X = 0;
						spriteBatch.Draw(ClipResource.SelectorIcons, destR, sourceR, PrilerelResources.WeaponColor);
					}

					// Cells are 32 wide but advance by 22, so neighbouring icons overlap.
					destR.X += 22;
				}

				var iconHeight = _gunIconsHeight / 10;
				// The gun icon sheet holds ten rows, and ClipIcon picks one.
				sourceR = new Rectangle(0, _primaryWeapon.ClipIcon * iconHeight, _gunIconsWidth, iconHeight);
				destR = new Rectangle(0, 48, _gunIconsWidth, iconHeight);

				spriteBatch.Draw(ClipResource.GunIcons, destR, sourceR, PrilerelResources.WeaponColor);

				bool displayAlt = (_altWeapon != null && _altWeapon.DisplayClip);
				if (displayAlt)
				{
					destR.X = 220;
					destR.Y = 120;
					sourceR.Y = _altWeapon.ClipIcon * iconHeight;
					spriteBatch.Draw(ClipResource.GunIcons, destR, sourceR, smallScale, PrilerelResources.WeaponColor);
				}

				spriteBatch.DrawShadowString(
					GameFonts.SmallFont,
					_sbPrimaryAmmo,
					new Vector2(260, 48),
					PrilerelResources.WeaponColor);

				if (displayAlt)
				{
					spriteBatch.DrawShadowString(
					GameFonts.TinyFont,
					_sbAltAmmo,
					new Vector2(250, 90),
					PrilerelResources.WeaponColor);
				}

				spriteBatch.End();

				orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, (int)_width, (int)_height);
				var world = Matrix.CreateScale(_ammoWidth / 2f, _ammoHeight / 8f, 1) * Matrix.CreateTranslation((-(_width - _ammoWidth) * 0.5f) + 104, (_height / 2) - (_ammoHeight / 8f) - 34, 0f) * orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

				ClipResource.Clip_Effect.WorldViewProjection = world;
				ClipResource.Clip_Effect.CurrentTechnique = ClipResource.Clip_Effect.Techniques["TechniqueTextured_Ammo"];
				// The ammo technique receives the rounds left in the clip and the clip size, and
				// draws the clip bar from them.
				ClipResource.Clip_Effect.SetClipValues(_clipAmmo, _clipSize);
				ClipResource.Clip_Effect.TexturePoint = ClipResource.ClipTextures;
				ClipResource.Clip_Effect.CurrentTechnique.Passes[0].Apply();
				RenderRect.Draw(GameManager.Game.GraphicsDevice);

				// Switches back to the back buffer and restores the default depth state before any
				// later drawing.
				GameManager.Game.GraphicsDevice.SetRenderTarget(null);
				GameManager.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

				updateRenderTarget = false;
			}
		}

		public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
		{
			// Nothing is shown without a primary range weapon, or when that weapon is an
			// EnergyWeapon.
			if (_primaryWeapon == null || _primaryWeapon is EnergyWeapon)
			{
				return;
			}

			var width = _width * 1f;
			var height = _height * 1f;

			// In the 1280 by 720 camera space this gives x = 640 - 150 - 40 = 450 and y = -60 + 30
			// = -30.
			Vector3 position = new Vector3(640 - (width / 2) - 40, 0 - (height / 2) + 30, -250);

			var world = Matrix.CreateScale(width / 2f, height / 2f, 1) * Matrix.CreateTranslation(position);

			orthoCamera.InitializeOrthographic(Vector3.Zero, Vector3.Up, Vector3.Forward, Vector3.Right, 1280, 720);

			var viewProjection = orthoCamera.viewMatrix * orthoCamera.projectionMatrix;

			ClipResource.Clip_Effect.WorldViewProjection = world * viewProjection;
			// The offset is half a texel of the 300 by 120 target in each axis.
			ClipResource.Clip_Effect.SetOffsetScale(new Vector2(0.5f / _width, 0.5f / _height), Vector2.One);
			ClipResource.Clip_Effect.CurrentTechnique = ClipResource.Clip_Effect.Techniques["TechniqueTextured"];
			ClipResource.Clip_Effect.TextureLinear = _clipRenderTarget;
			ClipResource.Clip_Effect.CurrentTechnique.Passes[0].Apply();
			RenderRect.Draw(GameManager.Game.GraphicsDevice);
		}

		public override void Dispose()
		{
			// The target is created only in InitializeResources, so it can still be null here.
			if (_clipRenderTarget != null)
				_clipRenderTarget.Dispose();
		}
	}
}
