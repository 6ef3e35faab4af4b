/*
 * Lists the player's profile slots with a stats panel and a 3D model of the highlighted profile,
 * and opens creation, equipment editing or deletion. LoadContent builds the two lists and then
 * calls SetupMenu, which fills one button per profile. Each Update reads the highlighted entry. A
 * locked slot shows its unlock text. An enabled slot equips the model and rebuilds the stats
 * through UpdateDisplay, which works only when the character changes. Clicks store the selection
 * before another screen opens. A confirmed delete rebuilds the menu, and ExitScreen revalidates
 * the selected index.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using MessageBox = Prilerel.Screens.Menu.MessageBox;
using Prilerel.ClassSystem;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Models;

namespace XenoSquad.Screens
{
    /// <summary>
    /// Lists profile slots, shows the selected one's stats and model, and opens creation, editing
    /// or deletion.
    /// </summary>
    public class EditClassScreen : EditProfileScreen
    {
        /// <summary>
        /// MenuIndex of this list is the slot index used for selection, the unlock checks and the
        /// unlock text.
        /// </summary>
        protected ButtonEntryList ProfileList { get; private set; }    
        
        /// <summary>
        /// When set, the stats are still rebuilt but the stats list stays hidden; the model display
        /// is unaffected.
        /// </summary>
        protected bool DisableStats { get; set; }

        /// <summary>
        /// Uses a default title; the protected constructor lets a derived screen pass its own.
        /// </summary>
        public EditClassScreen(XSProfileData profile) : this(profile, "Manage ExoDrones")
        {}

        /// <summary>
        /// Both are non-null only while a locked slot that has an unlock condition is highlighted;
        /// DrawTopScreen draws them.
        /// </summary>
        string _disabledTitle;
        string _disabledCondition;  
        /// <summary>
        /// Last character passed to UpdateDisplay; it starts null, so while no enabled slot is
        /// highlighted UpdateDisplay returns at once.
        /// </summary>
        XSPlayerCharacter _currentInfo;
        MenuEntryList _profileStats;
        /// <summary>
        /// -1 means no unlock text is cached, so SetDisabledText rebuilds it for the next locked
        /// slot.
        /// </summary>
        int _currentSlot = -1;
        /// <summary>
        /// Stays false unless SetupMenu finds slot 2 enabled, so with fewer than three profiles the
        /// promo text is always drawn.
        /// </summary>
        bool _xenoMinerUnlocked = false;

        protected EditClassScreen(XSProfileData profile, string title) : base(profile,  title)
        {
        }

        /// <summary>
        /// The X hint matches OnXPressed, which handles deletion.
        /// </summary>
        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.A, "edit");
            AddDisplayButton(XboxButtonType.B, "back");
            AddDisplayButton(XboxButtonType.X, "delete");
        }

        protected override void LoadContent(ContentManager content)
        {
            // Base loading initializes the model display before the lists are laid out.
            base.LoadContent(content);

            // Profile list on the left, BoxWidth wide and Gap in from the inner edge; the stats
            // list mirrors it on the right.
            Rectangle fullWidth = new Rectangle(InnerBounds.X + Gap, InnerBounds.Y, BoxWidth, InnerBounds.Height);
            ProfileList = new ButtonEntryList(this.Font)
            {
                Bounds = fullWidth,
                RetainMouseIndex = true
            };


            _profileStats = new MenuEntryList(Font)
            {
                Bounds = new Rectangle(InnerBounds.Right - BoxWidth - Gap, InnerBounds.Y, BoxWidth, InnerBounds.Height)
            };
            // Only the stats list is registered here; SetupMenu registers the profile list.
            AddList(_profileStats);

            // Must follow the creation of ProfileList, which SetupMenu fills.
            SetupMenu();
        }      

        /// <summary>
        /// Slot enabling follows position in the profile list; slot index 2 also decides the promo
        /// text shown in DrawTopScreen.
        /// </summary>
        protected void SetupMenu()
        {
            ProfileList.Clear();

            int j = 0;
            foreach (var profile in PlayerProfile.Profiles)
            {
                var profileButton = ProfileList.AddButton(new PlayerProfileButton(profile));
                profileButton.Content = profile;
                // Enabling is decided by position j, not by the profile itself, so the third
                // button is always slot 2.
                profileButton.IsEnabled = UnlockManager.CheckClassSlot(j);
                if (j == 2) _xenoMinerUnlocked = profileButton.IsEnabled;
                j++;
            }
            
            ProfileList.RefreshList();
            // Restores the highlight to the stored selection after the rebuild.
            ProfileList.MenuIndex = PlayerProfile.SelectedProfile;
            // Registers the list again on every rebuild, including after a delete.
            AddList(ProfileList);
        }

        public override void HandleClick(Button button)
        {
            // Non-profile buttons and locked slots fall through to the base click handling.
            var profileButton = button as PlayerProfileButton;
            if (profileButton != null && profileButton.IsEnabled)
            {
                // Hides the model before another screen opens over this one.
                ProfileDisplay.Visible = false;
                // The selection is stored before opening either screen, so the create or equipment
                // screen works on this slot.
                PlayerProfile.SelectedProfile = ProfileList.MenuIndex;
                if (profileButton.CreateProfile)
                {
                    // After creating a profile, closing goes straight on to equipment editing
                    // instead of back here.
                    var createScreen = new CreateProfileScreen(PlayerProfile) 
                        {
                            IgnoreCloseActionOnCancel = true,
                            OnCloseAction = SwitchScreen,
                            YPosition = InnerBounds.Y + 10,
                            XPosition = InnerBounds.Right - 350
                        };
                    // The create dialog gets a fixed height of 420.
                    createScreen.SetHeight(420);
                    AddScreen(createScreen, false);                 
                }
                else
                {
                    SwitchScreen();
                }
                return;
            }
            base.HandleClick(button);
        }

        /// <summary>
        /// Deleting is refused for disabled slots, invalid profiles and the last valid profile; any
        /// refusal plays the disabled sound.
        /// </summary>
        protected override void OnXPressed(PlayerIndex playerIndex)
        {
            bool deleteCalled = false;
            // CurrentEntry may be null or a non-profile entry, hence the as-cast check.
            var profileButton = ProfileList.CurrentEntry as PlayerProfileButton;
            if (profileButton != null && profileButton.IsEnabled)
            {
                XSPlayerCharacter playerData = profileButton.PlayerData;
                if (playerData.IsValid)
                {
                    // Requiring more than one valid profile means at least one always remains
                    // after a delete.
                    if (PlayerProfile.ValidProfiles > 1)
                    {
                        DisplayDelete(playerData);
                        deleteCalled = true;
                    }
                    else
                    {
                        Display(MessageBox.CreateOk("You cannot delete your only profile."));
                    }
                }
            }
            if (!deleteCalled)
                this.PlayDisabledSound();
        }

        private void DisplayDelete(XSPlayerCharacter profile)
        {
            // The profile is captured now, so the dialog deletes the one shown even if the
            // selection moves.
            var d = new DeleteDialog(string.Format("Are you sure you want to delete the profile: {0}?", profile.Name))
            {
                OnDelete = () => Delete(profile)
            };
            Display(d, ControllingPlayer);
        }

        private void Delete(XSPlayerCharacter playerData)
        {
            // The list is cleared and rebuilt so slot contents and enabling reflect the deletion.
            PlayerProfile.Delete(playerData);
            ProfileList.Clear();
            this.SetupMenu();
        }

        private void SwitchScreen()
        {
            // Refreshes the highlighted button before the equipment screen opens.
            this.UpdateProfiles();

            // The equipment screen sets Hide so this screen stops drawing underneath it.
            var m = new EditEquipmentScreen(PlayerProfile) { OnAddAction = () => { Hide = true; } };
            AddScreen(m, false);
        }

        /// <summary>
        /// Disabled slots show their unlock condition; enabled valid slots update the model's
        /// equipment.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Stays null for locked slots, so UpdateDisplay hides both the model and the stats.
            XSPlayerCharacter character = null;
            var profileButton = ProfileList.CurrentEntry as PlayerProfileButton;
            if (profileButton != null)
            {
                if (profileButton.IsEnabled)
                {
                    // Clearing the unlock text also resets _currentSlot to -1, so moving back to a
                    // locked slot rewraps its text.
                    ResetDisabled();
                    character = profileButton.Content as XSPlayerCharacter;
                    if (character != null && character.IsValid)
                    {
                        LoadOut loadOut = character.PlayerLoadOut;
                        // A missing loadout falls back to a new LoadOut so the model can still be
                        // equipped.
                        if (loadOut == null) loadOut = new LoadOut();
                        ProfileDisplay.SetEquipment(loadOut);
                    }
                }
                else
                {
                    SetDisabledText();
                }
            }
            UpdateDisplay(character);
        }

        private void UpdateDisplay(XSPlayerCharacter classInfo)
        {
            // Rebuilds the stats only when the shown character changes, not every frame.
            if (_currentInfo == classInfo) return;
            _currentInfo = classInfo;
            // An invalid profile, such as an empty slot, hides the model as well as the stats.
            bool visible = classInfo != null && classInfo.IsValid;
            ProfileDisplay.Visible = visible;
            _profileStats.Clear();
            if (visible)
            {
                PlayerTypeInfo p;
                // An unknown class leaves the stats cleared but the model still visible.
                if (!GameSettings.PlayerTypes.TryGetValue(_currentInfo.Class, out p))
                {
                    return;
                }
                // Values use the large font and labels the screen font, alternating label and
                // value.
                var font = GameFonts.LargeFont;
                _profileStats.Add(new Text(font, _currentInfo.Name));
                _profileStats.Add(new Text(Font, "Class"));
                _profileStats.Add(new Text(font, p.Text));
                _profileStats.Add(new Text(Font, "Level"));
                _profileStats.Add(new Text(font, _currentInfo.Level.ToString()));
                _profileStats.Add(new Text(Font, "Experience"));
                _profileStats.Add(new Text(font, _currentInfo.Experience.ToString()));
                _profileStats.RefreshList();
                _profileStats.Visible = !DisableStats;
                return;
            }
            _profileStats.Visible = false;
        }

        protected override void DrawTopScreen(GameTime gameTime)
        {
            // Unlock text starts 10 scaled pixels into the list at height 320; at Scale 1 the
            // title is at y 320 and the condition at y 360.
            Vector2 position = new Vector2(ProfileList.Bounds.X + 10 * Scale, 320 * Scale);
            if (_disabledTitle != null)
            {
                SpriteBatch.DrawShadowString(
                    Font, _disabledTitle, position, Scale, Color.White, TransitionAlpha);
                position.Y += 40 * Scale;
                SpriteBatch.DrawShadowString(
                    Font, _disabledCondition, position, Scale, Color.White, TransitionAlpha);
            }
            if (!_xenoMinerUnlocked)
            {
                position.Y = 540 * Scale;
                SpriteBatch.DrawShadowString(
                    Font, "Purchase Xenominer to get a", position, Scale, Color.White, TransitionAlpha);
                position.Y += 25 * Scale;
                SpriteBatch.DrawShadowString(
                    Font, "        PROMO CODE   ", position, Scale, Color.White, TransitionAlpha);
                position.Y += 25 * Scale;
                SpriteBatch.DrawShadowString(
                    Font, "to unlock the Recon Class!", position, Scale, Color.White, TransitionAlpha);

            }

        }

        void SetDisabledText()
        {
            // Rewraps the unlock text only when the highlighted slot changes.
            if (_currentSlot != ProfileList.MenuIndex)
            {
                ResetDisabled();
                // With no condition the title stays null, so nothing is drawn, yet the slot is
                // still cached below.
                var data = UnlockManager.ClassSlotUnlockCondition(ProfileList.MenuIndex);
                if (data.HasValue)
                {
                    _disabledTitle = data.Value.Title;
                    // Wraps to the list width less a 20-pixel scaled margin.
                    _disabledCondition = WordWrapper.WrapText(Font, data.Value.Condition,
                        (ProfileList.Width - 20 * Scale));
                }
                _currentSlot = ProfileList.MenuIndex;
            }
        }

        void ResetDisabled()
        {
            _disabledTitle = _disabledCondition = null;
            _currentSlot = -1;
        }

        void UpdateProfiles()
        {
            // Refresh lets the button reflect any profile changes before editing continues.
            var playerButton = ProfileList.CurrentEntry;
            if (playerButton != null)
                playerButton.Refresh();
        }

        /// <summary>
        /// Makes sure the selected index is valid before leaving, since a delete may have removed
        /// it.
        /// </summary>
        public override void ExitScreen()
        {
            PlayerProfile.ValidateIndex();
            base.ExitScreen();
        }
    }
}
