/*
 * Extends the profile button so a ranged weapon shows an ammo selector at its right edge; the
 * selector is rebuilt every time Item is set. EquipmentButton specializes it for ModelGear items
 * under the "EquipmentType" profile type, and takes updates through its Equipment setter.
 */
using XenoSquad.GameObjects.Items;
using Prilerel.GameObjects;

namespace XenoSquad.Screens
{
	using GameObjects.Items;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Prilerel.Screens.Menu;

	public class ItemButton : ProfileButton
	{
		private AmmoSelector _ammoSelector;

		public ItemButton()
			: base(Prilerel.Screens.GameFonts.MediumFont, StaticResources.EditWeapons.Up)
		{
		}

		/// <summary>
		/// Only the setter is overridden, so reads fall through to ProfileButton.
		/// </summary>
		public override IClassItem Item
		{
            set
            {
                base.Item = value;
                var rangeWeapon = (value as RangeWeapon);
                // Any item that is not a RangeWeapon clears the selector, which makes Draw skip
                // it.
                _ammoSelector = rangeWeapon != null ? new AmmoSelector(rangeWeapon.Clip) : null;
            }
		}

		public override void Draw(MenuScreen screen, GameTime gameTime)
		{
			base.Draw(screen, gameTime);

			if (_ammoSelector != null && !IsTreeButton)
			{
                // Vertically centred and right-aligned, 11 scaled units in from the button's right
                // edge.
                var ammoOffset = new Vector2(Width - _ammoSelector.Width - 11 * MenuEntry.Scale, (Height - _ammoSelector.Height) / 2f);
                _ammoSelector.Draw(screen.SpriteBatch, Position + ammoOffset, gameTime);
			}
		}
	}

	public class EquipmentButton : ItemButton
	{
		public const string EquipmentProfileType = "EquipmentType";

		public EquipmentButton()
		{
			ProfileType = EquipmentProfileType;
		}

		public ModelGear Equipment
		{
			get { return Item as ModelGear; }
			set { Item = value; }
		}

		protected override void HandleUpdate(IClassItem update)
		{
			// An update that is not ModelGear becomes null, so the button text falls back to
			// "None".
			Equipment = update as ModelGear;
		}
	}
}
