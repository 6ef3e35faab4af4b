/*
 * Draws a HUD strip, centered across a 1280-pixel width, that shows the voxel types in the
 * player's energy weapon storage as small 3D cubes. The currently selected slot is drawn larger
 * and spinning. Update caches the tool as an EnergyWeapon each frame, and Draw does nothing when
 * the player holds anything else. Draw first fills and outlines a background with the sprite
 * batch, then restarts the batch and renders each cube through the voxel effects helper with an
 * orthographic camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PrilerelContentProcesser;
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using Prilerel.TerrainSystem;
using Prilerel.World;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens.Hud
{
	/// <summary>
	/// EnergyWeaponStorage
	/// </summary>
	public class BlockDisplay : DefaultHudItem
	{
		private static readonly Matrix RotX = Matrix.CreateRotationX(MathHelper.ToRadians(20));
		private static readonly Matrix DefaultRot = Matrix.CreateRotationY(MathHelper.ToRadians(30)) * RotX;

		private Camera orthoCamera = new CameraOrthoGraphic();
		private EnergyWeapon _energyWeapon;


		#region Initialization
		public override void LoadContent(ContentManager contentManager, SpriteFont font)
		{
		}

		#endregion

		#region Update & Draw
		public override void Update(HudScreen<XenoSquadWorld, XenoSquadPlayer> screen, GameTime gameTime)
		{
			_energyWeapon = screen.Player.GetTool() as EnergyWeapon;
		}

		public override void Draw(SpriteBatch spriteBatch, GameTime gameTime)
		{
			if (_energyWeapon == null)
				return;
			Matrix rotation = DefaultRot;
			float pulse = 0;
			const float scale = 22;
			EnergyWeaponStorage storage = _energyWeapon.Storage;

			var items = storage.Items;
			var single = items.Length == 1;
			// Example: 4 slots give width 240 and x 520, so the background spans x 500–780 and y
			// 610–690.
			int width = single ? 40 : (items.Length * 60);
			int x = (1280 - width) / 2;
			const int y = 660;
			
			var recatngle = new Rectangle(x - 20, y - 50, width + 40, 80);
			spriteBatch.FillRect(PrilerelResources.Blank, recatngle, 1f, Color.Black * 0.7f);
			spriteBatch.DrawRect(recatngle, 2, 1f, Color.Black * 0.8f);

			if (!single)
				recatngle.Width = (storage.DefaultCount + 1)*40 + 40;
			spriteBatch.DrawRect(recatngle, 2, 1f, Color.Red * 0.5f);

			// Ending and restarting the batch flushes the queued rectangles before the cubes are
			// rendered.
			spriteBatch.End();
			spriteBatch.Begin();

			for (int i = 0; i < items.Length; i++)
			{
				VoxelType voxelType = items[i];
				// The first empty slot ends the whole draw, so no later slots are shown.
				if (voxelType == VoxelType.None)
					return;

				// Adds a 20-pixel gap between the first DefaultCount slots and the rest.
				if (i == storage.DefaultCount)
					x += 20;


				Matrix world;
				if (i == storage.CurrentIndex)
				{
					pulse = (float)gameTime.TotalGameTime.TotalSeconds * 2;
					rotation = GetRotation(scale * 1.5f, pulse);
					// Screen pixels become camera space centered on (640, 360) with y flipped. For
					// example, x 520 becomes -120 and y 660 becomes -300.
					world = Matrix.CreateScale(scale * 1.5f)
					      * rotation
					        * Matrix.CreateTranslation(x - 640f, -(y - 360f), 50);
				}
				else
				{
					world = Matrix.CreateScale(scale)
							* DefaultRot
							* Matrix.CreateTranslation(x - 640f, -(y - 360f), 50);
					pulse = 0;
				}

				byte vox = (byte)voxelType;
				if (EffectVoxMap.EffectsHelper != null)
				{
					// Translucent voxel types go through the glass cube renderer; all others use
					// the solid one.
					if (VET_TerrainSystem._voxelCodex.Translucent[vox])
						EffectVoxMap.EffectsHelper.RenderVoxelCubeGlass(orthoCamera, world, vox, pulse);
					else
						EffectVoxMap.EffectsHelper.RenderVoxelCube(orthoCamera, world, vox, pulse);
				}
				x += 60;
			}
		}

		/// <summary>
		/// After an extra 1.2 scale, this shifts by -w (w = scale·1.2/2, e.g. 19.8 for scale 33),
		/// turns about Y, then shifts back by +w. The turn therefore pivots about x = z = w instead
		/// of the origin. The shared 20° tilt is applied last, and the two y shifts of 1 add up to
		/// 2.
		/// </summary>
		private static Matrix GetRotation(float scale, float rotation)
		{
			const float s = 1.2f;
			Matrix rot = Matrix.CreateScale(s);
			float w = scale * s / 2f;
			rot *= Matrix.CreateTranslation(-w, 1, -w);
			rot *= Matrix.CreateRotationY(rotation);
			rot *= Matrix.CreateTranslation(w, 1, w);
			rot *= RotX;
			return rot;
		} 
		#endregion
	}
}
