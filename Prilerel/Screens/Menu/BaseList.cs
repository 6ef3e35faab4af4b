using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu{
    /// <summary>
    /// MenuIndex is only kept in range while entries exist. SelectedEntry returns null for an empty
    /// list.
    /// </summary>
    public abstract class BaseList {
        public bool IsActive { get; set; }
        public virtual Rectangle Bounds { get; set; }
        public List<MenuEntry> MenuEntries { get; private set; }
        protected int MenuIndex { get; set; }
        protected MenuScreen MenuScreen { get; private set; }

        protected BaseList(MenuScreen menuScreen, int count) {
            MenuScreen = menuScreen;
            MenuEntries = new List<MenuEntry>(count);
            IsActive = true;
        }

        public MenuEntry SelectedEntry() {
            if (MenuEntries.Count > 0) return MenuEntries[MenuIndex];
            return null;
        }

        /// <summary>
        /// Move the selection up by one entry.
        /// </summary>
        /// <returns>False if the selection cannot move up. True otherwise.</returns>
        public virtual bool MoveUp() {
            // With fewer than two entries the selection cannot change, so nothing wraps.
            if (MenuEntries.Count < 2) return false;
            // Moving up from the first entry wraps to the last one.
            if (--MenuIndex < 0) {
                MenuIndex = MenuEntries.Count - 1;
            }
            return true;
        }

        /// <summary>
        /// Move the selection down by one entry.
        /// </summary>
        /// <returns>False if the selection cannot move down. True otherwise.</returns>
        public virtual bool MoveDown() {
            if (MenuEntries.Count < 2) return false;
            // Moving down past the last entry wraps to the first one.
            if (++MenuIndex == MenuEntries.Count) {
                MenuIndex = 0;
            }
            return true;
        }
    }
}
