/*
 * A scrollable menu list that shows at most MaxEntries entries starting at a scroll index, or
 * every entry when MaxEntries is zero. With SelectionScroll on, moving changes the selection and
 * drags the visible window with it; with it off, moving only scrolls the window. Update positions
 * and updates the visible entries and records that range, and drawing uses the recorded range, so
 * Update must run before Draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu {
    public class MenuList : BaseList {
        private readonly Texture2D _background = PrilerelResources.Blank;
        private int _scrollIndex = 0;
        private int _minSelection = 0;
        /// <summary>
        /// The window as of the last Update, so the list draws exactly the entries Update
        /// positioned.
        /// </summary>
        private int _drawScroll;
        private int _drawLast;
        public Color? Background { get; set; }
        public Texture2D Up { get; set; }
        public Texture2D Down { get; set; }
        private Vector2 UpPosition { get; set; }
        private Vector2 DownPosition { get; set; }
        public int MaxEntries { get; set; }
        public bool SelectionScroll { get; set; }

        /// <summary>
        /// Reserves room for 20 entries; max becomes MaxEntries, where 0 turns scrolling off.
        /// </summary>
        public MenuList(MenuScreen screen, int max)
            : base(screen, 20) {
            Up = LookAndFeel.UpArrow;
            Down = LookAndFeel.DownArrow;
            MaxEntries = max;
        }

        public void Add(MenuEntry entry) {
            MenuEntries.Add(entry);
        }

        public override Rectangle Bounds {
            get {
                return base.Bounds;
            }
            // The arrow positions are computed only here, so new Up or Down textures keep the old
            // positions until Bounds is set again.
            set {
                base.Bounds = value;
                UpPosition = new Vector2(Bounds.Right - Up.Width, Bounds.Y + 5);
                DownPosition = new Vector2(Bounds.Right - Down.Width, Bounds.Bottom - Down.Height - 5);
            }
        }

        public int MinSelection {
            get { return _minSelection; }
            // Steps the wrapping selection down until it reaches the minimum, stopping if it comes
            // back to where it started. For example, with 3 entries, index 2 and a minimum of 5,
            // it goes 0, 1, 2 and then stops.
            set {
                _minSelection = value;
                var lastSelection = MenuIndex;
                while (MenuIndex < _minSelection) {
                    base.MoveDown();
                    if (lastSelection == MenuIndex) break;
                }
            }
        }

        /// <summary>
        /// When the selection cannot move (at a nonzero MinSelection), this falls through to plain
        /// scrolling. Wrapping from the top to the last entry shows the last page: with 10 entries
        /// and MaxEntries 4, the scroll index becomes 6.
        /// </summary>
        public override bool MoveUp() {
            if(MaxEntries == 0) return base.MoveUp();
            var ret = false;
            if (SelectionScroll) {
                if (MenuIndex > MinSelection || MinSelection == 0) {
                    base.MoveUp();
                    if (MenuIndex < _scrollIndex) {
                        _scrollIndex = MenuIndex;
                    }else if(MenuIndex == MenuEntries.Count - 1){
                        _scrollIndex = Math.Max(MenuEntries.Count - MaxEntries, 0);
                    }
                    return true;
                }
            }
            if (_scrollIndex > 0) {
                _scrollIndex--;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Scrolls one step once the selection steps just past the window: with scroll 0 and
        /// MaxEntries 4, reaching index 4 shows entries 1 to 4. Wrapping to 0 resets the scroll.
        /// </summary>
        public override bool MoveDown() {
            if(MaxEntries == 0) return base.MoveDown();
            var ret = false;
            if (SelectionScroll) {
                base.MoveDown();
                if (MenuIndex == 0) {
                    _scrollIndex = 0;
                }else if(_scrollIndex + MaxEntries == MenuIndex){
                    _scrollIndex++;
                }
                return true;
            }
            if (_scrollIndex + MaxEntries < MenuEntries.Count) {
                _scrollIndex++;
                ret = true;
            }
            return ret;
        }

        private int LastEntry {
            get {
                if (MaxEntries != 0) {
                    return Math.Min(MenuEntries.Count, _scrollIndex + MaxEntries);
                }
                return MenuEntries.Count;
            }
        }

        /// <summary>
        /// Stacks the visible entries downward from the top-left of Bounds by each entry's height;
        /// entries outside the window are neither positioned nor updated.
        /// </summary>
        public virtual void Update(GameTime gameTime) {

            var p = new Vector2(Bounds.X, Bounds.Y);
            for (var i = _scrollIndex; i < LastEntry; i++) {
                var entry = MenuEntries[i];
                entry.Position = p;

                entry.Update(MenuScreen, i == MenuIndex, gameTime);

                p.Y += entry.Height;
            }
            _drawScroll = _scrollIndex;
            _drawLast = LastEntry;
        }

        protected virtual void DrawScroll() {
            if (_scrollIndex > 0) {
                MenuScreen.SpriteBatch.Draw(Up, UpPosition, Color.White * MenuScreen.TransitionAlpha);
            }
            if(MaxEntries > 0 && _scrollIndex + MaxEntries < MenuEntries.Count) {
                MenuScreen.SpriteBatch.Draw(Down, DownPosition, Color.White * MenuScreen.TransitionAlpha);
            }
        }

        public void Draw(GameTime gameTime) {
            if (Background != null) {
                MenuScreen.SpriteBatch.Draw(_background, Bounds, Background.Value * MenuScreen.TransitionAlpha);
            }
            DrawList(gameTime);
            DrawScroll();
        }

        protected virtual void DrawList(GameTime gameTime) {
            for (var i = _drawScroll; i < _drawLast; i++) {
                var entry = MenuEntries[i];
                entry.Draw(MenuScreen, gameTime);
            }
        }
    }
}
