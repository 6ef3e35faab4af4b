/*
 * Drives the profile screens end to end inside the shared TestGame, one test at a time through the
 * "Game" collection. AsNewGamer swaps in a gamer with a fresh tag and restores the previous gamer,
 * settings and screens afterwards, even when an assert throws. The helpers read private screen
 * fields by reflection, advance frames until a screen or notice appears, and invoke the window's
 * TextInput and KeyUp handlers to answer the Guide keyboard. Reload loads the profiles again from
 * storage, so asserts check what was saved and not only what is in memory. The tests cover forced
 * first creation and name cleaning, slot unlocks, creating and deleting, locked items and loadout
 * saving, profile picking for Join Battle, and the ammo guide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.Screens;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>
    /// ExoDrone profiles through the screens of the process's one game (TestGame, its
    /// storage under XENOSQUAD_DATA). Each test plays a gamer of its own, so its profiles start empty.
    /// </summary>
    [Collection("Game")]
    public class ProfileJobsTests
    {
        /// <summary>
        /// Reaches both private and public instance members; used for private fields, events and
        /// methods below.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Runs on the game as a new gamer with no saved profile; the game's gamer and settings come back after.</summary>
        static void AsNewGamer(Action<string> test)
        {
            TestGame.OnGame(() =>
            {
                // "H9" plus the first 8 hex digits of a new GUID gives a 10-character tag, so each
                // test's storage is separate from every other's.
                string tag = "H9" + Guid.NewGuid().ToString("N").Substring(0, 8);
                PrilerelNetworkGamer gamer = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                GameSettings settings = GameSettings.GameSettingsSingleton;
                PrilerelNetworkHandler.NetworkHandler.ThisGamer = new PrilerelNetworkGamer(tag, tag, 1, true, true, false);
                try { test(tag); }
                finally
                {
                    // Clearing screens first keeps no screen of the test alive while the previous
                    // gamer and settings are put back.
                    GameManager.Game.ScreenManager.ClearScreens(true);
                    PrilerelNetworkHandler.NetworkHandler.ThisGamer = gamer;
                    GameSettings.GameSettingsSingleton = settings;
                }
            });
        }

        static object Get(object o, string name) { return TestGame.Get(o, name); }

        static List<MenuEntry> Entries(object screenOrList)
        {
            // A MenuEntryList keeps its entries in a field named MenuEntries, read through
            // MenuEntryList itself; screens go through TestGame.Get by the same name.
            object list = screenOrList is MenuEntryList ? typeof(MenuEntryList).GetField("MenuEntries", Any).GetValue(screenOrList) : Get(screenOrList, "MenuEntries");
            return (List<MenuEntry>)list;
        }

        /// <summary>
        /// First throws if no entry of type T has exactly that text, which fails the test with the
        /// wrong screen.
        /// </summary>
        static T Entry<T>(object screenOrList, string text) where T : MenuEntry { return Entries(screenOrList).OfType<T>().First(e => e.Text == text); }

        static bool FramesUntil(Func<bool> done) { return TestGame.FramesUntil(done); }

        static T Shown<T>() where T : GameScreen
        {
            T screen = null;
            // The lambda stores the match as a side effect; LastOrDefault takes the last screen of
            // that type in GetScreens order, and a timeout fails with the type's name.
            Assert.True(FramesUntil(() => (screen = GameManager.Game.ScreenManager.GetScreens().OfType<T>().LastOrDefault()) != null), typeof(T).Name + " not shown");
            return screen;
        }

        static bool Notice(string text)
        {
            return FramesUntil(() => TestGame.Notices().Contains(text));
        }

        static MainMenu ShowMainMenu()
        {
            // Clearing first means Shown finds this new menu and not one left by an earlier step.
            GameManager.Game.ScreenManager.ClearScreens(true);
            MenuScreen menu = LookAndFeel.MenuManager.GetMainMenu();
            GameManager.Game.ScreenManager.AddScreen(menu, PlayerIndex.One);
            return Shown<MainMenu>();
        }

        /// <summary>Keys typed into the game window, as the Guide keyboard stand-in reads them ('\b' Backspace, '\r' Enter, released at the end).</summary>
        static void Type(string keys)
        {
            // The window is reached through GamerServicesComponent's private static Game field.
            GameWindow window = ((Game)typeof(GamerServicesComponent).GetField("Game", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Window;
            // The TextInput event's delegate is read from its backing field and called once per
            // character.
            var handlers = (EventHandler<TextInputEventArgs>)typeof(GameWindow).GetField("TextInput", Any).GetValue(window);
            foreach (char c in keys)
                handlers(window, new TextInputEventArgs(c, c == '\b' ? Keys.Back : c == '\r' ? Keys.Enter : Keys.None));
            // The input ends when Enter is released.
            var released = (EventHandler<InputKeyEventArgs>)typeof(GameWindow).GetField("KeyUp", Any).GetValue(window);
            released(window, new InputKeyEventArgs(Keys.Enter));
        }

        /// <summary>CreateProfileScreen: name field, typed name, class button.</summary>
        static void Create(CreateProfileScreen create, string name, string playerClass)
        {
            // Entry 0 is the name field; clicking it must open the Guide for typing.
            create.HandleClick(Entries(create)[0] as Button);
            Assert.True(Guide.IsVisible);
            // Twelve backspaces erase any text already in the field, the most a saved name can
            // hold, before the new name and Enter.
            Type(new string('\b', 12) + name + "\r");
            create.HandleClick(Entry<Button>(create, playerClass));
            // Creation is done when the screen has left the screen list.
            Assert.True(FramesUntil(() => !GameManager.Game.ScreenManager.GetScreens().Contains(create)));
        }

        /// <summary>The forced creation of the first ExoDrone.</summary>
        static void FirstProfile(string name)
        {
            // With no saved profile the main menu opens CreateProfileScreen on its own.
            ShowMainMenu();
            Create(Shown<CreateProfileScreen>(), name, "Marine");
        }

        /// <summary>The profiles as the next program start reads them from storage.</summary>
        static XSProfileData Reload(string tag)
        {
            StorageContainerIO.ResetFilenames();
            var data = new XSProfileData();
            data.Load(tag);
            return data;
        }

        /// <summary>
        /// A new button with the same text works, so the main menu acts on the clicked entry's text
        /// and not on the entry object itself.
        /// </summary>
        static EditClassScreen Manage() { ShowMainMenu().HandleClick(new Button(GameFonts.MediumFont, "Manage ExoDrones")); return Shown<EditClassScreen>(); }

        static ButtonEntryList Slots(EditClassScreen screen) { return (ButtonEntryList)Get(screen, "ProfileList"); }

        [Fact]
        public void WithNoProfileCreationIsForced_AnEmptyNameIsRefused_TheTypedNameAndClassAreSaved()
        {
            AsNewGamer(tag =>
            {
                ShowMainMenu();
                CreateProfileScreen create = Shown<CreateProfileScreen>();
                Assert.True(create.DisableExit);
                // Skip(1) passes over the name field; of the five class buttons only the first two
                // are enabled.
                Assert.Equal(new[] { true, true, false, false, false }, Entries(create).Skip(1).Select(b => b.IsEnabled).ToArray());

                // Picking a class before typing a name brings up the notice and saves nothing, so
                // the reloaded data is still not valid.
                create.HandleClick(Entry<Button>(create, "Marine"));
                Assert.True(Notice("Invalid Name"));
                Assert.False(Reload(tag).IsValid);

                Create(create, "Ace-7 of Spades!", "Marine");
                // "Ace-7 of Spades!" loses '-' and '!' to become 14 characters, "Ace7 of Spades",
                // then is cut to its first 12.
                XSPlayerCharacter ace = Reload(tag).Profiles[0];
                // Cut to 12 letters, digits and spaces.
                Assert.Equal("Ace7 of Spad", ace.Name);
                // The "Marine" button creates a Soldier.
                Assert.Equal(XSPlayerClass.Soldier, ace.Class);
                Assert.Equal(21001, ace.PlayerLoadOut.PrimaryWeapon);
            });
        }

        [Fact]
        public void SlotsOpenByPromoCodeHoursAndInvites()
        {
            AsNewGamer(tag =>
            {
                FirstProfile("Slots");
                EditClassScreen screen = Manage();
                XSProfileData data = GameSettings.GameSettingsSingleton.GetGamerProfile();
                // Five slots; 0-1 open, 2 behind a promo code (none is held), 3 behind hours, 4 behind invites.
                Assert.Equal(new[] { true, true, false, false, false }, Entries(Slots(screen)).Select(b => b.IsEnabled).ToArray());
                Assert.Equal(0, OptionsIO.Options.Code & 1);
                // Selecting locked slot 3 fills the private _disabledTitle and _disabledCondition;
                // "(0/8)" is the hours progress of a new gamer.
                Slots(screen).MenuIndex = 3;
                Assert.True(FramesUntil(() => (string)Get(screen, "_disabledTitle") == "DOWNGATE WARRIOR"));
                Assert.Contains("(0/8)", (string)Get(screen, "_disabledCondition"));
                Assert.Equal("XENOMINER", UnlockManager.ClassSlotUnlockCondition(2).Value.Title);
                // Slot 1 is open from the start, so it has no unlock condition.
                Assert.Null(UnlockManager.ClassSlotUnlockCondition(1));

                // More than 8 hours: exactly 8 is not enough.
                data.AddGameTime(8 * 3600);
                // 8 * 3600 is 28800 seconds, exactly 8 hours, which still fails; 720 more seconds,
                // 12 minutes, unlocks slot 3.
                Assert.False(UnlockManager.CheckClassSlot(3));
                data.AddGameTime(720);
                Assert.True(UnlockManager.CheckClassSlot(3));
                // At 19 of 20 invites slot 4 stays locked and its condition shows "(19/20)"; the
                // 20th invite opens it.
                data.AddInvite(19);
                Assert.False(UnlockManager.CheckClassSlot(4));
                Assert.Contains("(19/20)", UnlockManager.ClassSlotUnlockCondition(4).Value.Condition);
                data.AddInvite(1);
                Assert.True(UnlockManager.CheckClassSlot(4));
                // Slot 2 stays locked because its promo code is still not held.
                Assert.False(UnlockManager.CheckClassSlot(2));

                // Hours and invites are saved at once.
                Assert.Equal(20, Reload(tag).TotalInvites);
                Assert.True(Reload(tag).TotalGameHours > 8);
                // Manage is opened again so the slot list is rebuilt from the new hours and
                // invites.
                screen = Manage();
                Assert.Equal(new[] { true, true, false, true, true }, Entries(Slots(screen)).Select(b => b.IsEnabled).ToArray());
            });
        }

        [Fact]
        public void CreateInAnEmptySlot_DeleteIt_TheLastProfileStays()
        {
            AsNewGamer(tag =>
            {
                FirstProfile("Alpha");
                EditClassScreen screen = Manage();
                Slots(screen).MenuIndex = 1;
                // Slot 1 holds no profile, so its button is in create mode.
                var empty = (PlayerProfileButton)Slots(screen).CurrentEntry;
                Assert.True(empty.CreateProfile);
                screen.HandleClick(empty);
                Create(Shown<CreateProfileScreen>(), "Bravo", "Engineer");
                // From Manage, creation goes straight on to the loadout.
                Assert.Equal("ExoDrone: Bravo", Shown<EditEquipmentScreen>().Title);
                // Empty slots stay in Profiles, so only valid ones are compared.
                Assert.Equal(new[] { "Alpha", "Bravo" }, Reload(tag).Profiles.Where(p => p.IsValid).Select(p => p.Name).ToArray());

                screen = Manage();
                // OnXPressed is private and is called by reflection for the selected slot, here
                // slot 1.
                MethodInfo x = typeof(EditClassScreen).GetMethod("OnXPressed", Any);
                Slots(screen).MenuIndex = 1;
                x.Invoke(screen, new object[] { PlayerIndex.One });
                // Deletion happens only after "Yes" in the DeleteDialog; the slot's text then goes
                // back to "CREATE".
                Shown<DeleteDialog>().HandleClick(new Button(GameFonts.MediumFont, "Yes"));
                Assert.True(FramesUntil(() => Entries(Slots(screen))[1].Text == "CREATE"));
                Assert.False(Reload(tag).Profiles[1].IsValid);

                Slots(screen).MenuIndex = 0;
                // Slot 0 is now the only profile, so deleting it is refused with a notice and
                // "Alpha" is still saved.
                x.Invoke(screen, new object[] { PlayerIndex.One });
                Assert.True(Notice("You cannot delete your only profile."));
                Assert.Equal("Alpha", Reload(tag).Profiles[0].Name);
            });
        }

        [Fact]
        public void ItemsAboveTheLevelStayLocked_APickedHelmetAndPerkAreSaved()
        {
            AsNewGamer(tag =>
            {
                FirstProfile("Loader");
                EditClassScreen manage = Manage();
                // CurrentEntry is slot 0 here, the one profile, which opens its loadout.
                manage.HandleClick(Slots(manage).CurrentEntry as Button);
                EditEquipmentScreen screen = Shown<EditEquipmentScreen>();
                var equipped = (ButtonEntryList)Get(screen, "_equippedList");

                // Entry 4 of the equipped list is the perk entry, still "Perks: None" for a new
                // profile.
                equipped.MenuIndex = 4;
                screen.HandleClick(Entry<ProfileOptionButton>(equipped, "Perks: None"));
                List<ItemButton> perks = Entries(Get(screen, "_itemList")).OfType<ItemButton>().ToList();
                Assert.Contains(perks, p => !p.IsEnabled);
                foreach (ItemButton p in perks)
                {
                    // For this new profile an item is enabled exactly when its XPLevel is at most
                    // 1; a locked one shows its level in the header.
                    Assert.Equal(p.Item.XPLevel <= 1, p.IsEnabled);
                    if (!p.IsEnabled) Assert.Equal("UNLOCK: LEVEL " + p.Item.XPLevel, p.Header);
                }
                ItemButton perk = perks.First(p => p.IsEnabled);
                screen.HandleClick(perk);

                // Entry 2 of the equipped list opens the item list from which "Heavy Helmet" is
                // picked before Save.
                equipped.MenuIndex = 2;
                screen.HandleClick(Entries(equipped)[2] as Button);
                screen.HandleClick(Entry<ItemButton>(Get(screen, "_itemList"), "Heavy Helmet"));
                screen.HandleClick(Entry<Button>(equipped, "Save"));

                LoadOut read = Reload(tag).Profiles[0].PlayerLoadOut;
                Assert.Equal(10011, read.Helmet);
                // The chosen perk is saved as a Boost option in the first boost slot, while the
                // first auxiliary slot stays None.
                Assert.Equal(new Option { Type = OptionType.Boost, ItemId = perk.Item.ItemId }, read.Boosts[0]);
                Assert.Equal(OptionType.None, read.Auxilary[0].Type);
            });
        }

        [Fact]
        public void WithTwoProfilesJoinBattleAsksWhichAndSelectsIt()
        {
            AsNewGamer(tag =>
            {
                FirstProfile("One");
                XSProfileData data = GameSettings.GameSettingsSingleton.GetGamerProfile();
                // A second profile is written straight into slot 3; UpdateValidCount and Save run
                // before the menu opens so that it reads two valid profiles.
                data.SelectedProfile = 3;
                data.CurrentProfile().Initialize(new XSCharacterSetup("Three", XSPlayerClass.Engineer));
                data.UpdateValidCount();
                data.Save();

                // With more than one valid profile, Join Battle asks which profile to use.
                ShowMainMenu().HandleClick(new Button(GameFonts.MediumFont, "Join Battle"));
                ProfileSelectionScreen pick = Shown<ProfileSelectionScreen>();
                // Only valid profiles get buttons, in slot order, so slot 3 shows second.
                Assert.Equal(new[] { "One", "Three" }, Entries(pick).Select(e => e.Text).ToArray());
                // The selected profile's button (the second), not its slot index.
                Assert.Equal(1, pick.DefaultIndex);

                pick.HandleClick(Entry<Button>(pick, "One"));
                // Picking "One" selects its slot, 0, and play moves on to game selection.
                Assert.Equal(0, GameSettings.GameSettingsSingleton.GetGamerProfile().SelectedProfile);
                Shown<GameSelectionScreen>();
            });
        }

        [Fact]
        public void TheAmmoGuideDescribesTheNineAmmoTypes()
        {
            AsNewGamer(tag =>
            {
                GameManager.Game.ScreenManager.AddScreen(new AmmoDescriptionScreen(), PlayerIndex.One);
                AmmoDescriptionScreen guide = Shown<AmmoDescriptionScreen>();
                // The descriptions are set some frames after the screen is shown, so the test
                // waits until the field is no longer null.
                Assert.True(FramesUntil(() => Get(guide, "_ammoDescription") != null));
                // Each name is the text before the first " - " in its description.
                string[] names = ((AmmoDescription[])Get(guide, "_ammoDescription")).Select(a => a.Description.Split(new[] { " - " }, StringSplitOptions.None)[0]).ToArray();
                Assert.Equal(new[] { "Standard", "Armor Piercing", "Explosive", "Smoke", "Incendiary", "Rocket", "Chemical", "Plasma", "EMP" }, names);
            });
        }
    }
}
