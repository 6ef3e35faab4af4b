/*
 * Draws a grid of ammo icons, one cell for each set bit among the low 15 bits of an AmmoType mask;
 * bit n takes the n-th square of the selector sheet's left column. The mask comes either from the
 * clip's bullet icons or is given directly. RowSize sets how many cells go in a row, and Width and
 * Height follow from that.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.Screens;
using ClipResource = Prilerel.PrilerelResources.ClipResource;

namespace XenoSquad.GameObjects.Items
{
	public class AmmoSelector
	{
		private static Texture2D _ammoSelector = ClipResource.SelectorIcons;

		private int _rows;
		private int _rowSize;
		private readonly int _bulletCount;

		public AmmoType Ammo { get; set; }
		public Vector2 Size { get; set; }
		public int Gap { get; set; }
		public Color? Background { get; set; }
		public Color Foreground { get; set; }
		public Color AmmoColor { get; set; }

		public float Scale { get; set; }

		public int RowSize
		{
			get
			{
				return _rowSize;
			}
			set
			{
				_rowSize = value;
				// Reads _bulletCount, so both constructors set RowSize only after counting; for
				// example, 5 cells at 3 per row give ceil(5/3) = 2 rows.
				_rows = (int)Math.Ceiling((double)_bulletCount / (double)_rowSize);
			}
		}


		public float Height
		{
			get
			{
				// With the defaults, 2 rows of 15-pixel cells and a gap of 2 give (17 * 2 - 2) * 1
				// = 32.
				return ((Size.Y + Gap) * _rows - Gap) * Scale;
			}
		}


		public float Width
		{
			get
			{
				return ((Size.X + Gap) * _rowSize - Gap) * Scale;
			}
		}

		public AmmoSelector(AmmoClip clip)
		{
			Size = new Vector2(15, 15);
			Background = Color.White * (0.5f);
			AmmoColor = Color.Red;
			Gap = 2;
			Scale = 1f;

			int ammotypes = 0;
			foreach (var bullet in clip.Bullets)
			{
				// Bullets that share an icon set one bit and draw one cell, though _bulletCount
				// counts each of them.
				ammotypes = ammotypes | (1 << bullet.SelectorIcon);
			}

			_bulletCount = clip.Bullets.Length;

			RowSize = 3;
			Ammo = (AmmoType)ammotypes;
		}

		public AmmoSelector(AmmoType ammo, float size)
		{
			Size = new Vector2(size, size);
			Background = Color.White * (0.5f);
			AmmoColor = Color.Red;
			Gap = 2;
			Scale = 1f;

			// _bulletCount is the number of mask bits that Draw shows, one cell for each.
			for (int m = (int)ammo & 0x7FFF; m != 0; m &= m - 1)
			{
				_bulletCount++;
			}
			RowSize = 1;
			Ammo = ammo;
		}

		public void Draw(SpriteBatch spriteBatch, Vector2 position, GameTime gameTime)
		{
			int x = (int)position.X;
			int y = (int)position.Y;
			int width = (int)Size.X;
			int height = (int)Size.Y;

			int mask = 1;
			int ammomask = (int)Ammo;

			int texturePos = 0;
			// Icons are squares whose side is half the sheet width. texturePos advances one square
			// for every bit, set or not, which keeps the bit index and the icon row aligned.
			int texture = _ammoSelector.Width / 2;
			int gap = (int)(Gap * Scale);
			int bulletCount = 0;
			while (mask < 32768)
			{
				{
					if ((ammomask & mask) != 0)
					{
						var r = new Rectangle(x, y, width, height);

						if (Background.HasValue)
						{
							spriteBatch.FillRect(r, Scale, Background.Value);
						}

						spriteBatch.Draw(_ammoSelector, r, new Rectangle(0, texturePos, texture, texture), AmmoColor);

						spriteBatch.DrawRect(r, 1, Scale, Foreground);

						if ((++bulletCount % _rowSize) == 0)
						{
							x = (int)position.X;
							y += height + gap;
						}
						else
						{
							x += width + gap;
						}
					}
				}
				mask <<= 1;
				texturePos += texture;
			}
		}
	}
}
