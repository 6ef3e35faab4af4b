/*
 * Base for menu screens. It keeps an ordered list of entries with a clamped selection index,
 * overlay lists that take input first, and a separate list of mouse entries. HandleInput passes
 * each frame's input in turn to the top overlay list, the current entry, the focus manager,
 * directional movement, and then select or edit. Cancel, delete and bumper checks run afterwards
 * even when the menu is inactive. Update and Draw walk the same lists, and subclasses change
 * behaviour through the virtual move, select, cancel and draw hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.Audio;
using Prilerel.IO;
using Prilerel.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Prilerel.Screens.Menu
{
    public abstract class MenuScreen : GameScreen
    {
        protected const string MenuFolder = "MenuTextures";
        /// <summary>
        /// Game time in milliseconds of the last mouse-driven move sound, used to throttle that
        /// sound.
        /// </summary>
        private double _time;

        protected List<MenuEntry> MenuEntries = new List<MenuEntry>(20);
        protected List<MenuEntryList> MenuLists  = new List<MenuEntryList>();

        protected MenuScreen()
        {
            MenuActive = true;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            Font = LookAndFeel.MenuFont;
            AudioManager.StopSounds(false);
            IgnoreMouse = true;
        }

        public override void LoadContent()
        {
            // Runs before base.LoadContent. The clamped setter limits the default to entries
            // already added, so with none it stays at -1.
            SetDefaultIndex();
            base.LoadContent();
        }

        protected virtual void SetDefaultIndex()
        {
            MenuIndex = 0;
        }

        protected virtual void PlaySelectedSound()
        {
            AudioManager.PlaySound(LookAndFeel.MenuSelect);
        }
        protected virtual void PlayDisabledSound()
        {
            AudioManager.PlaySound(LookAndFeel.MenuDisabledSelect);
        }

        protected void PlayMenuMovedSound(GameTime gameTime)
        {
            // Only mouse-driven moves are throttled, to one sound per 100 ms. For example, with
            // the last sound at 1000 ms, a move at 1050 ms is silent, while one at 1120 ms plays
            // and becomes the new reference.
            if (!MouseMoved) return;
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            if (now - _time > 100)
            {
                PlayMenuMovedSound();
                _time = now;
            }
        }

        protected virtual void PlayMenuMovedSound()
        {
            AudioManager.PlaySound(LookAndFeel.MenuMove);
        }

        public virtual void HandleClick(Button button) { }
        public virtual void HandleEditClick(Button button) { }

        public MenuEntry CurrentEntry
        {
            // Null whenever the index is -1 or past the end, so callers must test it before use.
            get { return MenuIndex < 0 || MenuIndex >= MenuEntries.Count ? null : MenuEntries[MenuIndex]; }
            // An entry not in MenuEntries makes IndexOf return -1, which clears the selection.
            set { MenuIndex = MenuEntries.IndexOf(value); }
        }

        protected bool MenuActive { get; set; }
        public float FadeBackground { get; set; }

        protected int MenuIndex
        {
            get { return _menuIndex; }
            // Clamped to the range -1 to Count-1, where -1 means no selection and an empty list
            // forces -1. The clamp uses the count at the time of assignment, so Remove must
            // correct the index after the list shrinks.
            set { _menuIndex = (int)MathHelper.Clamp(value, -1, MenuEntries.Count() - 1); }
        }

        protected bool IgnoreInput { get; set; }

        public bool DisableExit { get; set; }

        protected MenuManager MenuManager { get { return LookAndFeel.MenuManager; } }

        public MenuEntry Add(MenuEntry entry)
        {
            MenuEntries.Add(entry);
            return entry;
        }

        public bool Remove(int index)
        {
            bool result = false;
            if (index >= 0 && index < MenuEntries.Count)
            {
                var menuToRemove = MenuEntries.ElementAt(index);
                result = Remove(menuToRemove);
            }
            return result;
        }

        public bool Remove(MenuEntry entry)
        {
            int menuIndex = MenuEntries.IndexOf(entry);
            if (menuIndex == -1) return false;
            MenuEntries.Remove(entry);
            // An index that now points past the end moves back by one. For example, with three
            // entries at index 2, a removal leaves index 1; removing the only entry leaves -1.
            if (MenuIndex >= MenuEntries.Count())
                MenuIndex--;
            return true;
        }

        private int _mouseIndex = -1;
        private int _menuIndex = -1;
        /// <summary>
        /// Entries handled only by the mouse, updated and drawn apart from MenuEntries and never
        /// reached by directional movement.
        /// </summary>
        protected readonly List<MenuEntry> MouseEntries = new List<MenuEntry>(20);

        protected Vector2 MousePos { get; private set; }
        protected bool MouseMoved { get; private set; }
        protected bool IgnoreMouse { get; set; }

        public void SelectContext(string text)
        {
        }

        public void AddMouseEntry(MenuEntry menuEntry)
        {
            MouseEntries.Add(menuEntry);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            // Blocks all input, including cancel, while set; ButtonMenu sets it during its press
            // delay.
            if (IgnoreInput) return;

            // Only the last list, treated as topmost, gets input; when it consumes the input,
            // nothing below runs.
            if (MenuLists.Count > 0 &&
                MenuLists[MenuLists.Count-1].HandleInput(this, gameTime, input))
                return;

            if (MenuActive)
            {
                // The current entry and the focus manager see input only on a screen with a
                // controlling player, and a true result from either consumes it before movement.
                if (ControllingPlayer != null)
                {
                    var entry = CurrentEntry;
                    if (entry != null && entry.HandleInput(this, gameTime, input)) return;
                    if (FocusManager.HandleInput(this, gameTime, input)) return;
                }

                var moved = false;
                if (MenuEntries.Count > 0)
                {
                    // At most one direction is applied per frame, tested in the order up, down,
                    // left, right.
                    if (input.IsMenuUpHeld(ControllingPlayer))
                        moved = MoveUp();
                    else if (input.IsMenuDownHeld(ControllingPlayer))
                        moved = MoveDown();
                    else if (input.IsMenuLeftHeld(ControllingPlayer))
                        moved = MoveLeft();
                    else if (input.IsMenuRightHeld(ControllingPlayer))
                        moved = MoveRight();
                    
                    if (moved == true)
                    {
                        PlayMenuMovedSound();
                        IgnoreMouse = true;
                    }
                }
                
                PlayerIndex playerIndex;
                if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                {
                    bool disabled;
                    // The select sound plays only when the entry accepts the selection. A null or
                    // disabled entry plays the disabled sound, and an enabled entry that returns
                    // false plays nothing.
                    if (OnSelect(playerIndex, out disabled))
                    {
                        AudioManager.PlaySound(LookAndFeel.MenuSelect);
                    }
                    else if(disabled)
                    {
                        AudioManager.PlaySound(LookAndFeel.MenuDisabledSelect);
                    }
                }
                else if (input.IsMenuEdit(ControllingPlayer, out playerIndex))
                {
                    OnEdit(playerIndex);
                }
            }
            
            
            PlayerIndex eventPlayerIndex;
            // These checks run whether or not MenuActive is set. IsDeleteMenu receives the player
            // index that IsMenuCancel wrote to its out parameter.
            if (input.IsMenuCancel(ControllingPlayer, out eventPlayerIndex))
            {
                OnCancel(eventPlayerIndex);
            }
            else if (input.IsDeleteMenu(eventPlayerIndex))
            {
                OnXPressed(eventPlayerIndex);
            }
            else if (input.IsCursorLeft(ControllingPlayer, out eventPlayerIndex))
            {
                OnBumperLeft(eventPlayerIndex);
            }
            else
            {
                if (input.IsCursorRight(ControllingPlayer, out eventPlayerIndex))
                {
                    OnBumperRight(eventPlayerIndex);
                }
            }
        }

        protected virtual bool MoveUp()
        {
            // The setter clamps, but a prefix operation yields the unclamped value, so wrap-around
            // works. With 3 entries, index 0 goes to -1 here and wraps to 2; in MoveDown, index 2
            // yields 3 and wraps to 0.
            if (--MenuIndex < 0)
                MenuIndex = MenuEntries.Count - 1;
            return true;
        }

        protected virtual bool MoveDown()
        {
            if (++MenuIndex == MenuEntries.Count)
                MenuIndex = 0;
            return true;
        }

        protected virtual bool MoveLeft()
        {
            var entry = CurrentEntry;
            // No move when there is no neighbour or the neighbour is the entry itself; the caller
            // then plays no move sound.
            if (entry == null || entry.Left == null || entry.Left == entry) return false;
            MenuIndex = MenuEntries.IndexOf(entry.Left);
            return true;
        }

        protected virtual bool MoveRight()
        {
            var entry = CurrentEntry;
            if (entry == null || entry.Right == null || entry.Right == entry) return false;
            MenuIndex = MenuEntries.IndexOf(entry.Right);
            return true;
        }

        protected virtual bool OnSelect(PlayerIndex playerIndex, out bool disabled)
        {
            return OnSelect(CurrentEntry, playerIndex, out disabled);
        }
        
        protected bool OnSelect(MenuEntry entry, PlayerIndex playerIndex, out bool disabled)
        {
            // Focus is set even for a null or disabled entry, so focus follows every attempted
            // selection.
            disabled = entry == null || !entry.IsEnabled;

            FocusManager.SetFocus(entry);

            if (!disabled)
                return entry.OnSelectEntry(playerIndex);
            return false;
        }

        protected virtual void OnEdit(PlayerIndex playerIndex)
        {
            bool temp = false;
            
            var entry = CurrentEntry;
            if (entry == null)
            {
                // With no current entry, the focused entry is used, but only to follow its Tab
                // link; temp stops OnEditEntry from running on it.
                entry = FocusManager.CurrentFocus as MenuEntry;
                if (entry == null) return;
                temp = true;
            }
            if (entry.Tab != null) 
            {
                // The jump of selection and focus happens only when the Tab target is in
                // MenuEntries.
                var tabEntryIndex = MenuEntries.IndexOf(entry.Tab);
                if (tabEntryIndex != -1)
                {
                    MenuIndex = tabEntryIndex;
                    FocusManager.SetFocus(entry.Tab);
                    PlaySelectedSound();
                }
            }
            else if(!temp)
            {
                entry.OnEditEntry(playerIndex);
            }
        }
        
        public void CloseMenu()
        {
            // ControllingPlayer is nullable; with no controlling player, the cancel is reported
            // for PlayerIndex.One.
            OnCancel(ControllingPlayer ?? PlayerIndex.One);
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            // DisableExit keeps the screen open on cancel, including a cancel coming from
            // CloseMenu.
            if (!DisableExit)
                ExitScreen();
        }

        protected virtual void OnXPressed(PlayerIndex playerIndex)
        {
        }
        
        protected virtual void OnBumperLeft(PlayerIndex playerIndex)
        {
        }

        protected virtual void OnBumperRight(PlayerIndex playerIndex)
        {
        }
        
        public bool HasContext{ get; set; }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // With HasContext set, the base Update never sees this screen as covered.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen && !HasContext);
        }

        protected override void Update(GameTime gameTime)
        {
            // While the storage IO failure flag is set, all entry, list and mouse updates for this
            // screen are skipped.
            if (StorageContainerIO.IOFailure) return;

            UpdateMenu(gameTime);
            UpdateMouseMenu(gameTime);
        }

        protected virtual void UpdateMenu(GameTime gameTime)
        {
            for (int i = 0; i < MenuEntries.Count; i++)
            {
                // An entry gets the selected flag only while the screen is active and the entry
                // sits at MenuIndex; overlay lists are always updated as selected.
                MenuEntries[i].Update(this, IsActive && (i == MenuIndex), gameTime);
            }
            for (int i = 0; i < MenuLists.Count; i++)
            {
                MenuLists[i].Update(this, true, gameTime);
            }
            
        }

        protected virtual void UpdateMouseMenu(GameTime gameTime)
        {
            for (int i = 0; i < MouseEntries.Count; i++)
            {
                // Mouse entries are selected by _mouseIndex, independently of MenuIndex.
                MouseEntries[i].Update(this, IsActive && (i == _mouseIndex), gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // All layers share one SpriteBatch Begin/End pair and are drawn back to front:
            // background fade, screen content, menu entries, mouse entries, then the top layer.
            SpriteBatch.Begin();
            // Black scaled by TransitionAlpha, so the fade follows the screen's transition on and
            // off.
            SpriteBatch.FadeBackground(Viewport, Color.Black * TransitionAlpha, FadeBackground);

            DrawScreen(gameTime);
            DrawMenu(gameTime);
            DrawMouseMenu(gameTime);
            DrawTopScreen(gameTime);
           
            SpriteBatch.End();
        }

        protected virtual void DrawScreen(GameTime gameTime)
        {
        }
        protected virtual void DrawMenu(GameTime gameTime)
        {
            // Every entry in MenuEntries is drawn whatever its Visible flag; only overlay lists
            // and mouse entries check it.
            foreach (MenuEntry entry in MenuEntries)
            {
                entry.Draw(this, gameTime);
            }
            for (int i = 0; i < MenuLists.Count; i++)
            {
                var mel = MenuLists[i];
                if (!mel.Visible) continue;

                mel.Draw(this, gameTime);
            }
        }
        protected virtual void DrawMouseMenu(GameTime gameTime)
        {
            foreach (MenuEntry entry in MouseEntries)
            {
                if (entry.Visible) entry.Draw(this, gameTime);
            }
        }
        
        protected virtual void DrawTopScreen(GameTime gameTime)
        {
        }
    }
}
