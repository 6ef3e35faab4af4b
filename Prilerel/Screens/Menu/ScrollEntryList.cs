/*
 * Extends a button entry list so that only a window of MaxEntries entries, starting at
 * ScrollIndex, is visible. The move overrides slide that window to follow the selected index,
 * including when the selection wraps around. Any change to ScrollIndex raises a flag, so the next
 * UpdateList recomputes each entry's visibility and refreshes the list before the base update
 * runs. Setting Bounds repositions the arrow rectangles, which DrawScroll draws after the list.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public class ScrollEntryList : ButtonEntryList
    {
        protected Texture2D UpArrow { get; set; }
        protected Texture2D DownArrow { get; set; }
        protected Rectangle UpRect { get; set; }
        protected Rectangle DownRect { get; set; }

        /// <summary>
        /// Starts true so the first update sets visibility before anything has scrolled.
        /// </summary>
        private bool _updateMenu = true;

        /// <summary>
        /// Max number of entries to show 
        /// </summary>
        public int MaxEntries { get; set; }

        private int _scrollIndex = 0;
        protected int ScrollIndex
        {
            get => _scrollIndex;
            private set
            {
                // Every assignment marks the window dirty so that UpdateList rebuilds it.
                _scrollIndex = value;
                _updateMenu = true;
            }
        }

        public bool ScrollThrough { get; set; }

        private int _minSelection = 0;
        protected int MinSelection
        {
            get => _minSelection;
            set
            {
                _minSelection = value;
                // Steps the selection down until it reaches the minimum. The loop stops early if a
                // step leaves the index where it started, which prevents an endless loop. It calls
                // the base MoveDown, so ScrollIndex is not adjusted here.
                int count = MenuIndex;
                while (MenuIndex < _minSelection)
                {
                    base.MoveDown();
                    if (count == MenuIndex)
                    {
                        return;
                    }
                }
            }
        }

        public ScrollEntryList(SpriteFont font) : base(font)
        {
            UpArrow = LookAndFeel.UpArrow;
            DownArrow = LookAndFeel.DownArrow;
            RetainMouseIndex = true;
        }

        public override Rectangle Bounds
        {
            get => base.Bounds;
            set
            {
                base.Bounds = value;
                SetScrollArrows(value);
            }
        }

        public void SetScrollArrows(Rectangle bounds)
        {
            // Both arrows sit on the right edge, inset 5 scaled pixels from the top and bottom.
            // For example, with Scale 2, a 16-pixel-wide arrow and Right 400, the arrow's x is
            // 368.
            var up = new Vector2(bounds.Right - UpArrow.Width * MenuEntry.Scale, bounds.Y + (5 * MenuEntry.Scale));
            var down = new Vector2(bounds.Right - DownArrow.Width * MenuEntry.Scale, bounds.Bottom - (DownArrow.Height + 5) * MenuEntry.Scale);
            UpRect = new Rectangle((int)up.X, (int)up.Y, (int)(UpArrow.Width * MenuEntry.Scale), (int)(UpArrow.Height * MenuEntry.Scale));
            DownRect = new Rectangle((int)down.X, (int)down.Y, (int)(DownArrow.Width * MenuEntry.Scale), (int)(DownArrow.Height * MenuEntry.Scale));
        }

        protected override bool MoveUp()
        {
            var res = base.MoveUp();
            if (res)
            {
                // When the selection wraps from the first entry to the last, the window jumps to
                // the end. For example, with 10 entries and MaxEntries 4, ScrollIndex becomes 6,
                // so entries 6 to 9 show.
                if (MenuIndex < ScrollIndex)
                {
                    ScrollIndex = MenuIndex;
                }
                else if (MenuIndex == MenuEntries.Count - 1)
                {
                    ScrollIndex = MaxEntries != 0 ? MenuEntries.Count - MaxEntries : 0;
                }
            }
            return res;
        }

        protected override bool MoveDown()
        {
            var res = base.MoveDown();
            if (res)
            {
                // Moving one past the window shifts the window by one. For example, with
                // ScrollIndex 0 and MaxEntries 4, reaching index 4 sets ScrollIndex to 1. Reaching
                // index 0 means the selection wrapped, so the window returns to the top.
                if (MenuIndex == ScrollIndex + MaxEntries)
                {
                    ScrollIndex = MenuIndex - (MaxEntries - 1);
                }
                else if (MenuIndex == 0)
                {
                    ScrollIndex = 0;
                }
            }
            return res;
        }

        /// <summary>
        /// A MaxEntries of zero means no limit, so every entry counts as visible.
        /// </summary>
        protected int LastEntry => MaxEntries != 0 ? Math.Min(MenuEntries.Count, ScrollIndex + MaxEntries) : MenuEntries.Count;

        protected override void DrawList(MenuScreen menuScreen, GameTime gameTime)
        {
            base.DrawList(menuScreen, gameTime);
            DrawScroll(menuScreen);
        }

        protected virtual void DrawScroll(MenuScreen menuScreen)
        {
            // Arrows appear when ScrollThrough is set or when entries exceed a nonzero MaxEntries.
            var scroll = ScrollThrough || (MaxEntries > 0 && MenuEntries.Count > MaxEntries);
            if (scroll)
            {
                var spriteBatch = menuScreen.SpriteBatch;
                var color = Color.White * menuScreen.TransitionAlpha;
                Extensions.Draw(spriteBatch, UpArrow, UpRect, null, MenuEntry.Scale, color);
                Extensions.Draw(spriteBatch, DownArrow, DownRect, null, MenuEntry.Scale, color);
            }
        }

        protected override void UpdateList(MenuScreen menuScreen, bool hasFocus, GameTime gameTime)
        {
            if (_updateMenu)
            {
                var last = LastEntry;
                for (int i = 0; i < MenuEntries.Count; i++)
                {
                    // Only indices in the range [ScrollIndex, LastEntry) stay visible.
                    MenuEntries[i].Visible = i >= ScrollIndex && i < last;
                }
                RefreshList(false);
                _updateMenu = false;
            }
            base.UpdateList(menuScreen, hasFocus, gameTime);
        }
    }
}
