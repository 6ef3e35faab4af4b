using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Audio;

namespace Prilerel.Screens.Menu {
    /// <summary>
    /// This menu entry list is capable of managing many sub-entries. It is flexible
    /// in arranging these sub-entries by delegating this concern to an IMenuLayout.
    /// 
    /// Default behavior for this menu entry is one where the selection is left-to-right
    /// and then top-to-bottom. Navigation in a specialize MenuLayout may be restricted
    /// to preserve a specialized lay-out.
    /// </summary>
    public class MenuEntryList : MenuEntry {
        private ScaleImage _backplate;
        private Rectangle _bounds;
        private double _time;

        /// <summary>
        /// Should the mouse cursor be restored over a menu entry
        /// if it was moved over a different one with the keyboard
        /// </summary>
        public bool RetainMouseIndex { get; set; }

        /// <summary>
        /// Only respond to scroll wheel input when the position is
        /// within the menu entry bounds
        /// </summary>
        public bool MouseWheelInBoundsOnly { get; set; }

        /// <summary>
        /// Is this entry active (in focus). Any menu with multiple
        /// lists should have a single entry active at any one time.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// The background color of the entire entry list. The 
        /// background color of its children should be Transparent.
        /// </summary>
        public Color? Background { get; set; }

        /// <summary>
        /// Gets or sets the sound used when browsing up,down,left,right
        /// menu entries. 
        /// </summary>
        /// <value>The menu moved sound.</value>
        public string MenuMovedSound { get; set; }

        /// <summary>
        /// Gets or sets the sound used when selecting a menu entry. 
        /// </summary>
        /// <value>The menu select sound.</value>
        public string MenuSelectedSound { get; set; }

        /// <summary>
        /// Gets or sets the sound used when selecting a disabled (not a menu entry). 
        /// </summary>
        /// <value>The menu error sound.</value>
        public string MenuDisabledSound { get; set; }

        public void SetBackground(ScaleImage backplate) {
            _backplate = backplate;
        }

        public override Rectangle Bounds {
            get { return _bounds; }
            set {
                _bounds = value;

                // Setting Bounds moves and resizes the entry to match, then re-runs the layout,
                // which also resets the selection to the first entry.
                Position = new Vector2(value.X, value.Y);
                Width = value.Width;
                Height = value.Height;
                RefreshList();
            }
        }

        public IMenuLayout MenuLayout {
            get { return _menuLayout; }
            set {
                _menuLayout = value;
                RefreshList();
            }
        }

        public void RefreshList() { RefreshList(true); }
        /// <summary>
        /// Without a layout nothing is arranged and the selection is left untouched; with one,
        /// passing false keeps the current index after re-arranging.
        /// </summary>
        protected virtual void RefreshList(bool resetIndex) {
            if (_menuLayout != null) {
                _menuLayout.LayoutMenu(MenuEntries, Bounds);
                if(resetIndex)
                    MenuIndex = 0;
            }
        }

        public int MenuIndex {
            get { return _menuIndex; }
            // The index is clamped to -1..Count-1, where -1 means nothing is selected; on an empty
            // list any value becomes -1.
            set { _menuIndex = (int)MathHelper.Clamp(value, -1, MenuEntries.Count() - 1); }
        }

        protected bool IgnoreInput { get; set; }

        public MenuEntry CurrentEntry {
            // Returns null when nothing is selected so callers can test for no selection before
            // using the entry.
            get { return _menuIndex == -1 ? null : MenuEntries[_menuIndex]; }
            // Assigning an entry that is not in the list gives IndexOf -1, which clears the
            // selection.
            set { MenuIndex = MenuEntries.IndexOf(value); }
        }

        private IMenuLayout _menuLayout = StandardLayout.Layout;
        protected readonly List<MenuEntry> MenuEntries = new List<MenuEntry>(20);
        private int _menuIndex = -1;

        public MenuEntryList(SpriteFont font) : base(font, string.Empty) {
            MenuMovedSound = LookAndFeel.MenuMove;
            MenuSelectedSound = LookAndFeel.MenuSelect;
            MenuDisabledSound = LookAndFeel.MenuDisabledSelect;

            IsActive = true;
            IgnoreMouse = true;
        }

        /// <summary>
        /// Adds a menu entry to the menu.
        /// </summary>
        public MenuEntry Add(MenuEntry entry) {
            MenuEntries.Add(entry);
            return entry;
        }

        public bool Remove(int index) {
            var removed = false;
            if (index >= 0 && index < MenuEntries.Count) {
                var entry = MenuEntries.ElementAt(index);
                removed = Remove(entry);
            }
            return removed;
        }

        public bool Remove(MenuEntry entry) {
            var index = MenuEntries.IndexOf(entry);
            if (index == -1) {
                return false;
            }

            // If the removed entry was last and selected, the index is pulled back one so it stays
            // in range.
            MenuEntries.Remove(entry);
            if (MenuIndex >= MenuEntries.Count()) {
                MenuIndex -= 1;
            }
            return true;
        }

        public void Clear() {
            MenuEntries.Clear();
            // After clearing, the selection is -1 because no entry remains to select.
            MenuIndex = -1;
        }

        public int Count() {
            return MenuEntries.Count();
        }

        public override bool HandleInput(MenuScreen menuScreen, GameTime gameTime, InputState input) {
            // Input is dropped while a button press is pending, when this list is not the active
            // one, or when no player controls the screen.
            if (IgnoreInput || !IsActive || menuScreen.ControllingPlayer == null) {
                return false;
            }

            var playerIndex = menuScreen.ControllingPlayer.Value;

            // look for any input for child menu items first
            if (HandleMouse(menuScreen, gameTime, input, playerIndex) 
                || HandleEntryInput(menuScreen, gameTime, input) 
                || FocusManager.HandleInput(menuScreen, gameTime, input)
                || HandleMenuMove(input, playerIndex)) {
                return true;
            }

            // now handle me
            var handled = true;
            // On return playerIndex holds the player who actually pressed, which is then passed on
            // to the entry.
            if (input.IsMenuSelect(playerIndex, out playerIndex)) {
                bool disabled;
                // The select sound plays only when an enabled entry accepts the selection;
                // selecting a missing or disabled entry plays the disabled sound.
                if (OnSelect(playerIndex, out disabled))
                    AudioManager.PlaySound(MenuSelectedSound);
                else if (disabled)
                    AudioManager.PlaySound(MenuDisabledSound);
            } else if (input.IsMenuEdit(playerIndex, out playerIndex)) {
                OnEdit(playerIndex);
            } else {
                handled = false;
            }
                
            return handled;
        }

        private bool HandleEntryInput(MenuScreen menuScreen, GameTime gameTime, InputState input) {
            var currentEntry = CurrentEntry;
            return currentEntry != null && currentEntry.HandleInput(menuScreen, gameTime, input);
        }

        private bool HandleMenuMove(InputState input, PlayerIndex playerIndex) {
            bool moved = false;
            if (input.IsMenuUpHeld(playerIndex)) {
                moved = MoveUp();
            } else if (input.IsMenuDownHeld(playerIndex)) {
                moved = MoveDown();
            } else if (input.IsMenuLeftHeld(playerIndex)) {
                moved = MoveLeft();
            } else if (input.IsMenuRightHeld(playerIndex)) {
                moved = MoveRight();
            }

            if (moved) {
                PlayMenuMovedSound();
                // After keyboard or gamepad movement the mouse is ignored so the cursor does not
                // pull the selection back.
                IgnoreMouse = true;
            }

            return moved;
        }

        /// <summary>
        /// Moves the menu selection cursor up to the logical value above
        /// the current value selected. In the default list configuration,
        /// this is either the vertically adjacent option above the current
        /// selection or a horizontally adjacent option on the first row.
        /// </summary>
        protected virtual bool MoveUp() {
            // Moving up from the first entry wraps to the last; an empty list ends at -1 because
            // of the clamp.
            if (--MenuIndex < 0) {
                MenuIndex = MenuEntries.Count - 1;
            }
            return true;
        }

        /// <summary>
        /// Moves the menu selection cursor down to the logical value below
        /// the current value selected. In the default list configuration,
        /// this is either the vertically adjacent option below the current
        /// selection or a horizontal adjacent option on the final row.
        /// </summary>
        protected virtual bool MoveDown() {
            // Moving down from the last entry wraps to the first.
            if (++MenuIndex == MenuEntries.Count) {
                MenuIndex = 0;
            }
            return true;
        }

        protected virtual bool MoveLeft() {
            var entry = CurrentEntry;
            // Left and right return false when there is no neighbour or the neighbour is the entry
            // itself, so no move sound plays.
            if(entry == null || entry.Left == null || entry.Left == entry)
                return false;
            MenuIndex = MenuEntries.IndexOf(entry.Left);
            return true;
        }

        protected virtual bool MoveRight() {
            var entry = CurrentEntry;
            if (entry == null || entry.Right == null || entry.Right == entry)
                return false;
            MenuIndex = MenuEntries.IndexOf(entry.Right);
            return true;
        }

        protected bool IgnoreMouse { get; set; }
        protected bool MouseMoved { get; set; }
        protected bool HandleMouse(MenuScreen menuScreen, GameTime gameTime, InputState input, PlayerIndex playerIndex) {
            return false;
        }

        protected virtual void PlaySelectedSound()
        {
            AudioManager.PlaySound(LookAndFeel.MenuSelect);
        }

        protected void PlayMenuMovedSound(GameTime gameTime) {
            var currentTotalTime = gameTime.TotalGameTime.TotalMilliseconds;
            // Throttles the move sound to at most one play every 100 ms of game time, e.g. moves
            // at 1000 ms and 1050 ms play one sound.
            if (currentTotalTime - _time > 100) {
                PlayMenuMovedSound();
                _time = currentTotalTime;
            }
        }

        protected virtual void PlayMenuMovedSound() {
            AudioManager.PlaySound(MenuMovedSound);
        }

        protected virtual bool OnSelect(PlayerIndex playerIndex, out bool disabled) {
            return OnSelect(CurrentEntry, playerIndex, out disabled);
        }

        protected bool OnSelect(MenuEntry entry, PlayerIndex playerIndex, out bool disabled) {
            disabled = entry == null || !entry.IsEnabled;
            // Focus goes to the entry even when it is disabled or null.
            FocusManager.SetFocus(entry);
            return !disabled && entry.OnSelectEntry(playerIndex);
        }

        protected virtual void OnEdit(PlayerIndex playerIndex)
        {
            var entry = CurrentEntry;
            if (entry == null) return;
            entry.OnEditEntry(playerIndex);
        }

        public override void Update(MenuScreen menuScreen, bool hasFocus, GameTime gameTime) {
            base.Update(menuScreen, hasFocus, gameTime);
            UpdateList(menuScreen, hasFocus, gameTime);
        }

        protected virtual void UpdateList(MenuScreen menuScreen, bool hasFocus, GameTime gameTime) {
            // bubble up the update
            for (int index = 0; index < MenuEntries.Count; ++index) {
                // Only the selected entry of an active, focused list is told it has focus.
                MenuEntries[index].Update(menuScreen, IsActive && hasFocus && index == MenuIndex, gameTime);
            }
        }

        public override void Draw(MenuScreen menuScreen, GameTime gameTime) {
            var gameTransition = menuScreen.TransitionAlpha;
            var spriteBatch = menuScreen.SpriteBatch;

            if (_backplate != null) {
                _backplate.Draw(spriteBatch, Scale, Color.White * gameTransition);
            }
            
            Color rectColor;
            var background = Background;
            if (background != null) {
                // The background fades in and out with the screen transition alpha.
                rectColor = Background.Value * gameTransition;
                spriteBatch.Draw(PrilerelResources.Blank, Bounds, default(Rectangle?), GameScreen.Scale, rectColor);
            }

            DrawList(menuScreen, gameTime);
        }

        protected virtual void DrawList(MenuScreen menuScreen, GameTime gameTime) {
            for (var x = 0; x < MenuEntries.Count(); ++x)
            {
                if (MenuEntries[x].Visible)
                {
                    MenuEntries[x].Draw(menuScreen, gameTime);
                }
            }
        }
    }


}
