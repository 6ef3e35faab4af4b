/*
 * Draws a layered reticle for energy weapons: three ring textures and a text panel, plus four
 * readouts for player elevation, target elevation, target distance and target voxel name. Each
 * piece is drawn twice, first as a faint black shadow two pixels down and right, then in the
 * weapon's reticle color. Update reads the EnergyWeapon the player holds, sets the outer ring
 * angles from its jitter and refills the readout StringBuilders in place. Draw only renders that
 * state. When no voxel is targeted the target readouts are blanked after a short delay, so a
 * momentary loss of target keeps the last values.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PrilerelContentProcesser;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.World;
using Prilerel.Items;
using Prilerel.Items.Tools;
using static Prilerel.GlobalHelpers;

namespace XenoSquad.GameObjects.Items
{
	/// <summary>
	/// EnergyCrosshairs
	/// </summary>
	public class EnergyCrosshairs : Crosshairs
	{
		public const string Blank = "--";
		private const int SEALEVEL = 0;
		private const float OUTERSPEED = 12;
		private readonly StringBuilder _playerElev = new StringBuilder(5);
		private readonly StringBuilder _targetElev = new StringBuilder(5);
		private readonly StringBuilder _targetDist = new StringBuilder(8);
		private readonly StringBuilder _voxelType = new StringBuilder(20);
		private readonly Random _rand = new Random();
		private SpriteFont _font;
		private Texture2D _innerRing;
		private Texture2D _outerRing1;
		private Texture2D _outerRing2;
		private Texture2D _textPanels;
		private Vector2 _origin;
		private Vector2 _origin2;
		private float _outer1Rot;
		private float _outer2Rot;
		/// <summary>
		/// Seconds the same voxel name has stayed targeted. The real name is shown only once this
		/// exceeds 0.3.
		/// </summary>
		private float _textUpdateSpeed;
		private Vector2 _playerElevPos;
		private Vector2 _targetElevPos;
		private Vector2 _targetDistPos;
		private Vector2 _voxelTypePos;
		private string _lastName = "";
		/// <summary>
		/// Seconds since a voxel was last targeted. SetVoxelType resets it, and Clear waits for it
		/// to reach 0.1 before blanking.
		/// </summary>
		private double _delay;


		#region Initialization
		public EnergyCrosshairs()
		{
			_font = GameFonts.SmallFont;
			_innerRing = PrilerelResources.CrossHairResource.InnerRings;
			_outerRing1 = PrilerelResources.CrossHairResource.OuterRings;
			_outerRing2 = PrilerelResources.CrossHairResource.OuterRings2;
			_textPanels = PrilerelResources.CrossHairResource.TextPanels;
			// Both outer rings rotate about the pivot computed from the inner ring's size. The
			// text panel uses its own pivot.
			_origin = new Vector2(_innerRing.Width/2f, _innerRing.Height/2f);
			_origin2 = new Vector2(_textPanels.Width/2f, _textPanels.Height/2f);
			// Fixed readout anchors in the same screen space as Center. Distance and target
			// elevation sit left of center and are right-aligned in Draw. The other two sit right
			// of center and are left-aligned.
			_playerElevPos = new Vector2(716, 428);
			_targetElevPos = new Vector2(556, 432);
			_targetDistPos = new Vector2(563, 292);
			_voxelTypePos = new Vector2(726, 291);
		}

		#endregion
		#region Update

		public override void Update(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime)
		{
			var energy = player.GetTool() as EnergyWeapon;
			// With any other tool nothing is updated, and rings and readouts keep their last
			// state.
			if (energy == null)
				return;
			SetJitter(energy);
			Vector3i? targetPosition = energy.CurrentTargetVoxel;
			if (targetPosition != null)
			{
				SetTargetElevation(targetPosition.Value.Y);
				Vector3 dif = (player.Position - targetPosition.Value.asVector3());
				// The distance is rounded to one decimal, then the int cast truncates. For
				// example, 7.96 becomes 8.0 and then 8, while 7.94 becomes 7.9 and then 7.
				SetTargetDistance((int)Math.Round(dif.Length(), 1));
				SetVoxelType(energy.CurrentVoxType, gameTime);
			}
			else
			{
				Clear();
			}
			_reticleColor = energy.GetReticleColor();
			SetPlayerElevation((int)player.Position.Y);
			// Accumulated every frame. Only SetVoxelType resets it, so it measures time since a
			// target was last seen.
			_delay += gameTime.ElapsedGameTime.TotalSeconds;
		}

		/// <summary>
		/// Ring angles are recomputed each frame, not accumulated. Outer ring 1 turns adj·12π,
		/// capped at 0.625π: adj 0.02 gives 0.24π, and adj 0.1 hits the cap. Outer ring 2 turns
		/// (adj + noise)·0.625π, with noise in [-0.05, 0.05), so it wobbles while the weapon
		/// jitters. When adj is 0.001 or less, both rings return to 0.
		/// </summary>
		private void SetJitter(EnergyWeapon tool)
		{
			float adj = tool.GetToolJitter();
			if (adj > 0.001f)
			{
				float speedChange = (float)((_rand.NextDouble() - 0.5)/10.0);
				_outer1Rot = Math.Min( adj * (float)Math.PI * OUTERSPEED, 0.625f* (float)Math.PI);
				_outer2Rot = (adj + speedChange) * (0.625f * (float)Math.PI);
			}
			else
			{
				_outer1Rot = _outer2Rot = 0;
			}
		}

		/// <summary>
		/// Blanks the target readouts only after 0.1 s without a target, so brief gaps keep the
		/// last values on screen.
		/// </summary>
		private void Clear()
		{
			// Delay for a tenth of a second
			if (_delay < 10.0f / 100.0f)
				return;
			Clear(Blank);
		}

		private void Clear(string blank)
		{
			SetText(_voxelType, blank);
			SetText(_targetDist, blank);
			SetText(_targetElev, blank);
		}

		public void SetPlayerElevation(int elevation)
		{
			SetNumber(_playerElev, elevation);
		}

		public void SetVoxelType(VoxelType voxelType, GameTime gameTime)
		{
			// A voxel type with no matching item gives an empty name.
			var item = ItemFactory.GetItem(voxelType);
			string name = item != null ? item.Name : string.Empty;
			_delay = 0;
			// A new name restarts the timer. Until the same name has been held for more than 0.3
			// s, the readout shows ten random lowercase letters that change every frame, so the
			// name appears to scramble before settling.
			if (_lastName != name)
			{
				_textUpdateSpeed = 0;
			}
			else
			{
				_textUpdateSpeed += (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
			if (_textUpdateSpeed > 0.3f)
			{
				_voxelType.Length = 0;
				_voxelType.Append(name);
			}
			else
			{
				SetRandomString();
			}
			_lastName = name;
		}

		private void SetRandomString()
		{
			_voxelType.Length = 0;
			for (int i = 0; i < 10; i++)
			{
				int rnd = GlobalRandom.Next(0, 26); // zero to 25
				char rndLetter = (char)( 'a' + rnd);
				_voxelType.Append(rndLetter);
			}
		}

		public void SetTargetElevation(int elevation)
		{
			SetNumber(_targetElev, elevation);
		}

		public void SetTargetDistance(int distance)
		{
			SetNumber(_targetDist, distance);
		}

		#endregion
		#region Shortcuts

		/// <summary>
		/// Clearing Length and appending reuses the same builder every frame instead of creating
		/// new text.
		/// </summary>
		private void SetNumber(StringBuilder text, int value)
		{
			text.Length = 0;
			text.AppendNumber(value);
		}

		private void SetText(StringBuilder text, string value)
		{
			text.Length = 0;
			text.Append(value);
		}
		#endregion
		#region Draw

		/// <summary>
		/// The whole shadow pass is issued before the colored pass, so in submission order each
		/// colored sprite lands over its shadow.
		/// </summary>
		public override void Draw(SpriteBatch spriteBatch)
		{
			Color shadowColor = Color.Black;
			shadowColor.A = 70;

			spriteBatch.Draw(_innerRing,
					Center + Vector2.One*2,
					null,
					shadowColor,
					0,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_outerRing1,
					Center + Vector2.One*2,
					null,
					shadowColor,
					_outer1Rot,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_outerRing2,
					Center + Vector2.One*2,
					null,
					shadowColor,
					_outer2Rot,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_textPanels,
					Center + Vector2.One*2,
					null,
					shadowColor,
					0,
					_origin2,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_innerRing,
					Center,
					null,
					_reticleColor,
					0,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_outerRing1,
					Center,
					null,
					_reticleColor,
					_outer1Rot,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_outerRing2,
					Center,
					null,
					_reticleColor,
					_outer2Rot,
					_origin,
					1,
					SpriteEffects.None,
					0);

			spriteBatch.Draw(_textPanels,
					Center,
					null,
					_reticleColor,
					0,
					_origin2,
					1,
					SpriteEffects.None,
					0);

			try
			{
				// Origin (0, half height) left-aligns the player elevation and voxel name and
				// centers them vertically on their anchors.
				Vector2 origin = new Vector2(0, _font.MeasureString(_playerElev).Y / 2f);
				spriteBatch.DrawString(_font, _playerElev, _playerElevPos + Vector2.One * 2, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
				spriteBatch.DrawString(_font, _playerElev, _playerElevPos, _reticleColor, 0, origin, 1, SpriteEffects.None, 0);

				// Using the text width as the origin's x right-aligns the distance and target
				// elevation so they end at their anchors.
				origin = new Vector2(_font.MeasureString(_targetDist).X, _font.MeasureString(_targetDist).Y / 2f);
				spriteBatch.DrawString(_font, _targetDist, _targetDistPos + Vector2.One * 2, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
				spriteBatch.DrawString(_font, _targetDist, _targetDistPos, _reticleColor, 0, origin, 1, SpriteEffects.None, 0);

				origin = new Vector2(_font.MeasureString(_targetElev).X, _font.MeasureString(_targetElev).Y / 2f);
				spriteBatch.DrawString(_font, _targetElev, _targetElevPos + Vector2.One * 2, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
				spriteBatch.DrawString(_font, _targetElev, _targetElevPos, _reticleColor, 0, origin, 1, SpriteEffects.None, 0);

				origin = new Vector2(0, _font.MeasureString(_voxelType).Y / 2f);
				spriteBatch.DrawString(_font, _voxelType, _voxelTypePos + Vector2.One * 2, Color.Black, 0, origin, 1, SpriteEffects.None, 0);
				spriteBatch.DrawString(_font, _voxelType, _voxelTypePos, _reticleColor, 0, origin, 1, SpriteEffects.None, 0);
			}
			catch( Exception ex)
			{
				// Any text drawing failure is logged and swallowed; the rings are already
				// submitted and the frame carries on.
				Logger.Log(ex);
			}
		}
		#endregion
	}
}
