/*
 * Lets the player edit the current profile's loadout. A left list shows the primary, secondary,
 * helmet and armor slots, one button per boost and auxiliary slot, and a Save entry. Clicking a
 * slot opens a right-hand list of candidate items, filtered by class, slot, level and items
 * already used in option slots. While that list is open, the highlighted item is previewed on a
 * copy of the loadout; choosing an item writes its id into the real loadout, and only Save
 * persists the profile. A stack of clicked buttons lets cancel reopen the parent list, and each
 * update refreshes the preview, the wrapped description and an ammo display for ranged weapons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.GameObjects;
using static Prilerel.GameObjects.ItemSetup;
using Prilerel.Helpers;
using Prilerel.Network;
using Prilerel.Network.NetMessages;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Items;
using Option = XenoSquad.ClassSystem.Option;

namespace XenoSquad.Screens
{
	public class EditEquipmentScreen : EditProfileScreen
	{
		#region Constants

		/// <summary>
		/// The header strings also identify slots: ShowOptions compares button headers with Primary
		/// and Secondary to decide whether the list holds main weapons.
		/// </summary>
		const string Primary = "PRIMARY:";
		const string Secondary = "SECONDARY:";
		const string Helmet = "HELMET:";
		const string Armor = "ARMOR:";
		/// <summary>
		/// HandleClick recognises the save entry by comparing button text with this value.
		/// </summary>
		const string Save = "Save";
		/// <summary>
		/// Matched against ProfileButton.ProfileType in GetItems to choose where candidate items
		/// come from.
		/// </summary>
		const string BoostProfileType = "BoostType";
		const string AuxilaryProfileType = "AuxilaryType";

		#endregion

		#region Fields
		XSPlayerCharacter _currentProfile;
		LoadOut _playerLoadOut;

		ButtonEntryList _equippedList;
		ScrollEntryList _itemList;
		/// <summary>
		/// Equipped-list index last recorded while no item list was open. UpdateEquipment compares
		/// against it to skip redundant refreshes, and UpdatePreviewEquipment uses it to pick the
		/// slot: 0 primary, 1 secondary, 2 helmet, 3 armor.
		/// </summary>
		int _equipmentIndex;

		/// <summary>
		/// Cast with as, so this is null if the global factory is some other type.
		/// </summary>
		readonly XenoSquadItemFactory _factory = Prilerel.Items.ItemFactory.Factory as XenoSquadItemFactory;
		readonly GearStatsDisplay _statsDisplay;

		AmmoSelector _ammoDisplay;
		Vector2 _ammoPosition;

		/// <summary>
		/// Id of the item whose description was last built, or 0 when nothing is highlighted, so
		/// UpdateItem rewraps text only when the highlight changes.
		/// </summary>
		int _currentItemId;
		String _description;
		Rectangle _descriptionBounds;
		Vector2 _descriptionPosition;

		/// <summary>
		/// Each clicked button is pushed. OnCancel pops two to reopen the parent list, and a
		/// finished selection clears the stack.
		/// </summary>
		Stack<ProfileButton> _actionStack = new Stack<ProfileButton>();
		/// <summary>
		/// The button that first opened the item list; it becomes every candidate's UpdateButton,
		/// including in nested lists.
		/// </summary>
		ProfileButton _selectionButton;
		#endregion

		#region Constructors

		public EditEquipmentScreen(XSProfileData profile)
			: base(profile, string.Format("ExoDrone: {0}", profile.CurrentProfile().Name))
		{
			// Zero transition times make the screen appear and disappear at once.
			TransitionOnTime = TransitionOffTime = TimeSpan.Zero;

			_statsDisplay = new GearStatsDisplay { Position = new Vector2(530f, 530f) };
		}

		#endregion

		#region Methods

		protected override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager content)
		{
			base.LoadContent(content);

			_currentProfile = PlayerProfile.CurrentProfile();
			// Edits go directly into the profile's own loadout object; nothing is written to
			// storage until Save is clicked.
			_playerLoadOut = _currentProfile.PlayerLoadOut;

			ProfileDisplay.SetEquipment(_playerLoadOut);

			var bounds = new Rectangle(InnerBounds.X + Gap, InnerBounds.Y, BoxWidth, InnerBounds.Height);

			_equippedList = new ButtonEntryList(Font) { RetainMouseIndex = true, Bounds = bounds };

			// The order of these four buttons defines the indices 0 to 3 that IsSecondarySelected
			// and UpdatePreviewEquipment rely on.
			_equippedList.AddButton(GetEquipmentButton(_playerLoadOut.PrimaryWeapon, Primary, EquipmentType.Weapon));
			_equippedList.AddButton(GetEquipmentButton(_playerLoadOut.SecondaryWeapon, Secondary, EquipmentType.Weapon));
			_equippedList.AddButton(GetEquipmentButton(_playerLoadOut.Helmet, Helmet, EquipmentType.Helmet));
			_equippedList.AddButton(GetEquipmentButton(_playerLoadOut.Armor, Armor, EquipmentType.Armor));

			// Option buttons come after the four gear buttons, one per slot, so they sit at index
			// 4 and above.
			AddOptions(_playerLoadOut.Boosts, BoostProfileType, "Perks: None");
			AddOptions(_playerLoadOut.Auxilary, AuxilaryProfileType, "Auxiliary: None");

			_equippedList.AddButton(new SingleLineButton { Text = Save });
			_equippedList.RefreshList();

			// Seeds the last-seen index so the first UpdateEquipment(false) call returns early
			// instead of refreshing.
			_equipmentIndex = _equippedList.MenuIndex;

			AddList(_equippedList);

			var left = InnerBounds.X + BoxWidth + Gap * 3;

			// The box starts right of the equipped list and ends one Gap short of where
			// ShowOptions places the item list (InnerBounds.Right - BoxWidth - Gap). Its height is
			// 100 units scaled.
			_descriptionBounds = new Rectangle(left, InnerBounds.Y + Gap / 2, InnerBounds.Right - BoxWidth - Gap * 2 - left, (int)(100 * Scale));
			_descriptionPosition = new Vector2(_descriptionBounds.X + Gap, _descriptionBounds.Y + Gap / 2);
		}

		ProfileButton GetEquipmentButton(int equipmentId, string header, EquipmentType equipmentType)
		{
			// Looks the id up through the factory's read-only accessor; a result that is not
			// ModelGear becomes null equipment.
			return GetEquipmentButton(_factory.GetItem_ReadOnly(equipmentId) as ModelGear, header, equipmentType);
		}

		ProfileButton GetEquipmentButton(ModelGear equipment, string header, EquipmentType equipmentType)
		{
			var button = new EquipmentButton { Equipment = equipment, EquipmentType = equipmentType };
			button.SetHeader(GameFonts.SmallFont, header);

			return button;
		}

		void AddOptions(Options options, string profileType, string defaultText)
		{
			// options.Length sets the count, so a loadout with zero slots adds no buttons.
			for (int i = 0; i < options.Length; ++i)
				_equippedList.AddButton(new ProfileOptionButton(options, i, profileType, defaultText));
		}

		protected override void AddLayoutButtons(Microsoft.Xna.Framework.Content.ContentManager content)
		{
			AddDisplayButton(XboxButtonType.A_xX, "select");
			AddDisplayButton(XboxButtonType.B_yO, "back");
			AddDisplayButton(XboxButtonType.X_xS, "ammo");
		}

		public override void HandleInput(GameTime gameTime, InputState input)
		{
			base.HandleInput(gameTime, input);

			// Both the Y button and the Tab key push the ammo description screen on top of this
			// one.
			if (input.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Y, ControllingPlayer.Value))
				AddScreen(new AmmoDescriptionScreen());
			if (input.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Tab, ControllingPlayer.Value))
				AddScreen(new AmmoDescriptionScreen());
		}

		bool IsSecondarySelected()
		{
			// Relies on the secondary weapon button sitting at index 1 of the equipped list.
			return _equippedList.MenuIndex == 1;
		}

		public override void HandleClick(Button button)
		{
			if (button.Text == Save)
			{
				PlayerProfile.Save();
				ExitScreen();
				return;
			}

			var profileButton = button as ProfileButton;

			_actionStack.Push(profileButton);

			// Parsed as (list open and clicked entry not a tree button) or ShowOptions found
			// nothing. A non-tree candidate commits at once. A slot or tree button instead opens
			// or refills the list, and commits only when that list comes out empty; the empty list
			// is then removed by CloseItems.
			if (_itemList != null && !profileButton.IsTreeButton || !ShowOptions(profileButton))
			{
				// SetEquipment acts only on ModelGear, so for other items this call is the only
				// update made here.
				profileButton.HandleUpdate();

				SetEquipment(profileButton.Item);

				// Passing true empties the action stack, which ends this selection chain.
				CloseItems(true);
			}
		}

		bool ShowOptions(ProfileButton button)
		{
			// The first call creates the list and remembers the slot button. Later calls for tree
			// buttons clear it and refill it in place.
			if (_itemList == null)
			{
				_selectionButton = button;

				_itemList = new ScrollEntryList(Font)
				{
					Bounds = new Rectangle(InnerBounds.Right - BoxWidth - Gap, InnerBounds.Y, BoxWidth, InnerBounds.Height),
					MaxEntries = 7
				};

				AddList(_itemList);
			}
			else
				_itemList.Clear();

			// Only the primary and secondary slots offer category (tree) entries first.
			var isMainItem = button.Header == Primary || button.Header == Secondary;

			var items = GetItems(button, isMainItem);

			foreach (var item in items)
			{
				if (!IsItemAvailable(item))
					continue;

				// Items already placed in any auxiliary or boost slot are skipped, so the list
				// does not offer them again.
				var isBoost = false;
				foreach (var itemOption in _currentProfile.PlayerLoadOut.Auxilary)
					if (itemOption.ItemId == item.ItemId)
					{
						isBoost = true;
						break;
					}

				foreach (var itemOption in _currentProfile.PlayerLoadOut.Boosts)
					if (itemOption.ItemId == item.ItemId)
					{
						isBoost = true;
						break;
					}

				if (isBoost)
					continue;

				var itemButton = new ItemButton
				{
					Item = item,
					EquipmentType = item.EquipmentType,
					IsTreeButton = isMainItem,
					UpdateButton = _selectionButton
				};

				//var use the level requirment other than the native level requirment to equip the item.
				int classRequirementLevel = item.XPLevel;
				// For main weapons the entry is a category, so its unlock level is the lowest
				// level among the available items in that family. ProfileType is copied first so
				// that GetItems, called from GetMinLevel, takes the same branch.
				if (isMainItem)
				{
					itemButton.ProfileType = button.ProfileType;
					classRequirementLevel = GetMinLevel(itemButton);
				}

				EnableButton(itemButton, classRequirementLevel);

				_itemList.AddButton(itemButton);
			}

			_itemList.RefreshList();

			// False tells HandleClick to commit the clicked button directly.
			return _itemList.Count() > 0;
		}

		void EnableButton(ItemButton button, int classLevel)
		{
			// Example: at player level 5, an item that needs level 8 is disabled and its header
			// reads UNLOCK: LEVEL 8.
			button.IsEnabled = ExperienceHelper.GetPlayerLevel(_currentProfile.Experience) >= classLevel;

			if (!button.IsEnabled)
				button.SetHeader(GameFonts.SmallFont, string.Format("UNLOCK: LEVEL {0}", classLevel));
		}

		int GetMinLevel(ItemButton button)
		{
			// Stays Int32.MaxValue when no item in the family is available, which keeps the
			// category disabled unless the player level reaches Int32.MaxValue.
			int minLevel = Int32.MaxValue;
			// mainItem is false here so the lookup returns individual items rather than
			// categories.
			foreach (var item in GetItems(button, false))
			{
				if (IsItemAvailable(item) && item.XPLevel < minLevel)
					minLevel = item.XPLevel;
			}
			return minLevel;
		}

		public List<IClassItem> GetItems(ProfileButton button, bool mainItem)
		{
			var items = new List<IClassItem>();

			var item = button.Item;

			// An unmatched profile type returns an empty list.
			switch (button.ProfileType)
			{
				case "EquipmentType":
					// A gear lookup needs the button's current item for its equipment code, so an
					// empty slot yields no candidates.
					if (item == null)
						break;

					foreach (var setupItem in XenoSquadItemFactory.GetGear(button.EquipmentType, item.EquipmentCode, mainItem))
					{
						items.Add(setupItem);
					}

					break;
				case BoostProfileType:
					foreach (var boostItem in ClassSystem.SkillSystem.XSStaticBoostTable.Perks.Values)
						items.Add(boostItem);

					break;
				case AuxilaryProfileType:
					foreach (var boostItem in ClassSystem.SkillSystem.XSStaticBoostTable.AuxBoosts.Values)
						items.Add(boostItem);

					// Miscellaneous gear with code 0 is merged with the auxiliary boosts, and the
					// combined list is sorted by name.
					foreach (var setupItem in XenoSquadItemFactory.GetGear(EquipmentType.Miscellaneous, 0, false))
					{
						items.Add(setupItem);
					}

					items = items.OrderBy(x => x.Name).ToList();

					break;
			}

			return items;
		}


		/// <summary>
		/// Checks whether the item fits the current class and the selected slot.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		bool IsItemAvailable(IClassItem item)
		{
			var available = false;

			var currentClassType = _currentProfile.Class;

			// ClassCode is tested as a bit mask: any bit it shares with the profile's class makes
			// the item eligible.
			if ((item.ClassCode & currentClassType) != 0)
			{
				var weapon = item as Weapon;

				// While the secondary slot is highlighted, only pistols qualify among weapons;
				// items that are not weapons always pass.
				if (weapon != null && IsSecondarySelected())
					available = weapon.WeaponType == WeaponType.Pistol;
				else
					available = true;
			}

			return available;
		}

		void CloseItems(bool clearStack)
		{
			// Dropping the list and then passing true to UpdateEquipment forces the display back
			// to the real loadout, even if the slot index has not changed.
			MenuLists.Remove(_itemList);
			_itemList = null;

			UpdateEquipment(true);

			// Cancel passes false so that GetLastButton can still walk back through the stack.
			if (clearStack)
				_actionStack.Clear();
		}

		void SetEquipment(IClassItem item)
		{
			var modelGear = item as ModelGear;

			if (modelGear == null)
				return;

			var et = modelGear.EquipmentType;

			// Weapon types can carry several flags; any weapon bit collapses to Weapon so a single
			// case handles them all. Items that are not ModelGear and other types leave the
			// loadout unchanged.
			if ((et & EquipmentType.Weapon) != 0)
				et = EquipmentType.Weapon;

			switch (et)
			{
				case EquipmentType.Armor:
					_playerLoadOut.Armor = modelGear.ItemId;
					break;
				case EquipmentType.Helmet:
					_playerLoadOut.Helmet = modelGear.ItemId;
					break;
				case EquipmentType.Weapon:
					// The slot is chosen by whichever equipped entry is highlighted.
					if (IsSecondarySelected())
						_playerLoadOut.SecondaryWeapon = modelGear.ItemId;
					else
						_playerLoadOut.PrimaryWeapon = modelGear.ItemId;
					break;
			}
		}

		protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex playerIndex)
		{
			// With an item list open, cancel closes it and re-clicks the previous button to reopen
			// the parent list. With none open, the screen exits without saving.
			if (_itemList != null)
			{
				CloseItems(false);

				var button = GetLastButton();

				if (button != null)
					HandleClick(button);
			}
			else
				ExitScreen();
		}

		ProfileButton GetLastButton()
		{
			// The top entry opened the current list, so it is discarded and the one below is
			// returned. Example: with the stack [Primary slot, rifle family], the family is popped
			// and Primary is returned; its re-click pushes it again. Fewer than two entries means
			// the list was opened straight from a slot, so there is nothing to return to.
			if (_actionStack.Count < 2)
			{
				_actionStack.Clear();
				return null;
			}

			_actionStack.Pop();

			return _actionStack.Pop();
		}

		protected override void UpdateMenu(GameTime gameTime)
		{
			base.UpdateMenu(gameTime);

			UpdateEquipment(false);
		}

		void UpdateEquipment(bool ignoreLast)
		{
			// ignoreLast forces a refresh when the highlighted slot has not changed, as after
			// closing the item list.
			if (_itemList != null)
				UpdatePreviewEquipment();
			else
			{
				if (!ignoreLast)
				{
					if (_equipmentIndex == _equippedList.MenuIndex)
						return;

					_equipmentIndex = _equippedList.MenuIndex;
				}

				SetDisplayEquipment(_playerLoadOut);
			}

			UpdateItem(_itemList ?? _equippedList);
		}

		void UpdatePreviewEquipment()
		{
			// The copy keeps previewing from changing the real loadout; boosts and auxiliary are
			// not copied.
			var loadOut = new LoadOut
			{
				PrimaryWeapon = _playerLoadOut.PrimaryWeapon,
				SecondaryWeapon = _playerLoadOut.SecondaryWeapon,
				Armor = _playerLoadOut.Armor,
				Helmet = _playerLoadOut.Helmet,
				Miscellaneous = _playerLoadOut.Miscellaneous,
			};

			var item = GetPreviewItem();
			// The code is 0 when the highlighted entry is missing, disabled or not ModelGear.
			var itemCode = GetItemCode(item);

			// Indices 4 and above (the option slots) leave the preview equal to the current
			// loadout.
			switch (_equipmentIndex)
			{
				case 0:
					loadOut.PrimaryWeapon = itemCode;
					break;
				case 1:
					loadOut.SecondaryWeapon = itemCode;
					break;
				case 2:
					// For the helmet, a 0 code keeps the equipped helmet; the other slots preview
					// 0 as given.
					if (itemCode != 0)
						loadOut.Helmet = itemCode;

					break;
				case 3:
					loadOut.Armor = itemCode;
					break;
			}

			SetDisplayEquipment(loadOut);
		}

		void SetDisplayEquipment(LoadOut loadOut)
		{
			// Which weapon the display shows follows the highlighted equipped entry, not the slot
			// being previewed.
			var displayWeaponCode = IsSecondarySelected() ? loadOut.SecondaryWeapon : loadOut.PrimaryWeapon;

			ProfileDisplay.SetEquipment(loadOut, displayWeaponCode);
		}

		IClassItem GetPreviewItem()
		{
			var button = _itemList.CurrentEntry as ItemButton;

			// Locked candidates are not previewed.
			if (button == null || !button.IsEnabled)
				return null;

			return button.Item;
		}

		int GetItemCode(IClassItem item)
		{
			var modelGear = item as ModelGear;

			return modelGear == null ? 0 : modelGear.ItemId;
		}

		protected override void DrawScreen(GameTime gameTime)
		{
			base.DrawScreen(gameTime);

			var equippedButton = _equippedList.CurrentEntry as EquipmentButton;
			// Stats are drawn only while a gear slot is highlighted. The highlighted candidate is
			// passed for comparison when it is ModelGear, and null otherwise.
			if (equippedButton != null)
			{
				ModelGear gear = null;

				if (_itemList != null)
				{
					var itemButton = _itemList.CurrentEntry as ItemButton;
					if (itemButton != null)
						gear = itemButton.Item as ModelGear;
				}

				_statsDisplay.DrawStats(this, equippedButton.Equipment, gear);
			}

			if (_ammoDisplay != null)
				_ammoDisplay.Draw(SpriteBatch, _ammoPosition, gameTime);

			if (_description != null)
			{
				// A half-transparent black backdrop behind the text.
				SpriteBatch.FillRect(_descriptionBounds, Scale, Color.Black * 0.5f);
				SpriteBatch.DrawShadowString(Font, _description, _descriptionPosition, Color.White);
			}
		}

		void UpdateItem(MenuEntryList list)
		{
			IClassItem item = null;
			var isGear = false;

			var itemButton = list.CurrentEntry as ItemButton;
			if (itemButton != null)
			{
				item = itemButton.Item;
				// Category (tree) buttons get a description but never an ammo display, because
				// isGear stays false for them.
				isGear = !itemButton.IsTreeButton;
			}
			else
			{
				var optionButton = list.CurrentEntry as ProfileOptionButton;
				if (optionButton != null)
					item = optionButton.Item;
			}

			var itemId = item == null ? 0 : item.ItemId;

			// With nothing highlighted both overlays are cleared. Otherwise they are rebuilt only
			// when the id changes, which keeps this per-frame call cheap.
			if (item == null)
			{
				_description = null;
				_ammoDisplay = null;
			}
			else if (_currentItemId != itemId)
			{
				var desc = item.Description ?? string.Empty;
				_description = WordWrapper.WrapText(Font, desc, _descriptionBounds.Width - Gap * 2);

				var rangeWeapon = item as RangeWeapon;
				if (rangeWeapon != null && isGear)
				{
					// One 32-unit scaled cell per bullet in the clip, all in a single row.
					var size = 32 * Scale;
					_ammoDisplay = new AmmoSelector(rangeWeapon.Clip)
					{
						RowSize = rangeWeapon.Clip.Bullets.Length,
						Size = new Vector2(size, size),
						Gap = (int)(5 * Scale),
						Background = Color.Black * 0.5f,
						AmmoColor = Color.White
					};

					var left = InnerBounds.X + Gap + BoxWidth;
					var width = InnerBounds.Right - BoxWidth - Gap - left;
					// Centred horizontally between the equipped list and the item list area, with
					// the bottom edge 10 scaled units below InnerBounds.Bottom.
					_ammoPosition = new Vector2(left + (width - _ammoDisplay.Width) / 2f, InnerBounds.Bottom - _ammoDisplay.Height + 10 * Scale);
				}
				else
					_ammoDisplay = null;
			}

			// Recorded on every call, including 0 when nothing is highlighted.
			_currentItemId = itemId;
		}

		#endregion
	}
}
