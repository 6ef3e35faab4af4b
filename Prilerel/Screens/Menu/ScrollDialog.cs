/*
 * Shows a window of at most MaxEntries menu entries, starting at ScrollIndex and ending just
 * before LastEntry. A MaxEntries of 0 shows all entries. Scroll arrows sit on the right edge of
 * ScrollBounds, or of InnerBounds when there is none. Clicking them moves the window by one and
 * wraps at either end. With SelectionScroll, up/down moves the selection and the window follows
 * it. Without it, up/down scrolls the window and leaves the selection unchanged. UpdateMenu and
 * DrawMenu both work only on the visible window.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.Screens.Menu
{
    public class ScrollDialog : BaseDialog
    {
        #region Properties

        protected Texture2D Up { get; set; }

        protected Texture2D Down { get; set; }

        protected Vector2 UpPosition { get; set; }

        protected Vector2 DownPosition { get; set; }

        /// <summary>
        /// Given relative to the dialog. Initialize offsets it by the top-left of Bounds. Example:
        /// (10,20) with Bounds at (100,50) gives (110,70).
        /// </summary>
        protected Rectangle? ScrollBounds { get; set; }

        protected Rectangle UpRect { get; set; }

        protected Rectangle DownRect { get; set; }

        protected int MaxEntries { get; set; }

        protected int ScrollIndex { get; private set; }

        protected bool SelectionScroll { get; set; }

        #endregion

        #region MinSelection

        private int _minSelection = 0;
        /// <summary>
        /// Setting this moves the selection down until it reaches the new minimum. It stops if a
        /// move brings the selection back to where it started. It uses the base MoveDown, so
        /// ScrollIndex does not change.
        /// </summary>
        protected int MinSelection
        {
            get { return _minSelection; }
            set
            {
                _minSelection = value;

                int current = MenuIndex;
                while (MenuIndex < _minSelection)
                {
                    base.MoveDown();

                    if (current == MenuIndex)
                    {
                        return;
                    }
                }
            }
        }

        #endregion

        protected const string CancelButton = "Cancel";

        public ScrollDialog(string title) : base(title) { }

        #region Initialize

        protected override void Initialize()
        {
            base.Initialize();

            if (ScrollBounds.HasValue)
            {
                var rect = ScrollBounds.Value;
                rect.Offset(new Point(Bounds.Left, Bounds.Top));
                ScrollBounds = rect;
            }

            UpRect = Rectangle.Empty;
            DownRect = Rectangle.Empty;

            SetScrollArrows();
        }

        protected virtual void SetScrollArrows()
        {
            Up = LookAndFeel.UpArrow;
            Down = LookAndFeel.DownArrow;

            Rectangle rect = ScrollBounds ?? InnerBounds;
            
            // Both arrows are right-aligned. The up arrow sits 5 scaled pixels below the top, and
            // the down arrow's bottom sits 5 scaled pixels below the area's bottom edge.
            UpPosition = new Vector2(rect.Right - (Up.Width * GameScreen.Scale), rect.Y + (5 * GameScreen.Scale));
            DownPosition = new Vector2(rect.Right - (Down.Width * GameScreen.Scale), rect.Bottom - ((Down.Height - 5) * GameScreen.Scale));
        }

        protected float ScrollWidth
        {
            get
            {
                var rect = ScrollBounds ?? InnerBounds;
                // The width left for entries after the arrow column and a 5-pixel gap.
                return rect.Width - Up.Width - 5;
            }
        }

        #endregion

        #region HandleInput

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);

            Vector2 mousePosition = input.GetMousePosition();
            bool clicked = input.IsMouseButtonLeftClicked();

            if (UpRect.Contains(mousePosition))
            {
                if (clicked)
                {
                    if (ScrollIndex > 0)
                    {
                        ScrollIndex--;
                    }
                    else
                    {
                        // Clicking up at the top jumps to the last page. Example: 10 entries with
                        // MaxEntries 4 give 6.
                        ScrollIndex = Math.Max(MenuEntries.Count - MaxEntries, 0);
                    }
                }
            }

            if (DownRect.Contains(mousePosition))
            {
                if (clicked)
                {
                    if (ScrollIndex + MaxEntries < MenuEntries.Count)
                    {
                        ScrollIndex++;
                    }
                    else
                    {
                        // Clicking down on the last page goes back to the top.
                        ScrollIndex = 0;
                    }
                }
            }

            // Runs on every input pass, so entry positions follow any scroll change right away.
            UpdateMenu(gameTime);
        }

        protected override bool MoveUp()
        {
            // With no window limit, only the selection moves.
            if (MaxEntries == 0)
            {
                return base.MoveUp();
            }

            bool move = false;
            if (SelectionScroll)
            {
                // The selection cannot move above a non-zero MinSelection. In that case the code
                // falls through and scrolls the window up instead.
                if (MenuIndex > MinSelection || MinSelection == 0)
                {
                    base.MoveUp();

                    if (MenuIndex < ScrollIndex)
                    {
                        ScrollIndex = MenuIndex;
                    }
                    else if (MenuIndex == MenuEntries.Count - 1)
                    {
                        // When the selection wraps to the last entry, the window jumps to the last
                        // page.
                        ScrollIndex = Math.Max(MenuEntries.Count - MaxEntries, 0);
                    }

                    return true;
                }
            }

            if (ScrollIndex > 0)
            {
                ScrollIndex--;
                move = true;
            }

            return move;
        }

        protected override bool MoveDown()
        {
            if (MaxEntries == 0)
            {
                return base.MoveDown();
            }

            bool move = false;
            if (SelectionScroll)
            {
                // Wrapping to entry 0 resets the window. A selection one past the window's end
                // moves the window by one. Example: ScrollIndex 0 with MaxEntries 4 and the
                // selection moving to 4 gives ScrollIndex 1.
                base.MoveDown();

                if (MenuIndex == 0)
                {
                    ScrollIndex = 0;
                }
                else if (ScrollIndex + MaxEntries == MenuIndex)
                {
                    ScrollIndex++;
                }

                return true;
            }
            else if (ScrollIndex + MaxEntries < MenuEntries.Count)
            {
                ScrollIndex++;
                move = true;
            }

            return move;
        }

        protected int LastEntry
        {
            get
            {
                // An exclusive end index. Example: 10 entries, ScrollIndex 8 and MaxEntries 4 give
                // 10.
                return (MaxEntries == 0) ? MenuEntries.Count : Math.Min(MenuEntries.Count, ScrollIndex + MaxEntries);
            }
        }

        #endregion

        #region Drawing

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            DrawScroll();
        }

        protected override void UpdateMenu(GameTime gameTime)
        {
            Rectangle rect = ScrollBounds ?? InnerBounds;
            Vector2 vec = new Vector2(rect.X, rect.Y);

            // Visible entries are stacked from the top-left of the scroll area, each one at its
            // own height.
            for (int i = ScrollIndex; i < LastEntry; i++)
            {
                var entry = MenuEntries[i];
                entry.Position = vec;

                entry.Update(this, i == MenuIndex, gameTime);

                vec.Y += entry.Height;
            }
        }

        protected virtual void DrawScroll()
        {
            // Arrows appear only when there are more entries than fit in the window. Their
            // rectangles are scaled and are used for both drawing and click testing.
            bool showScroll = MaxEntries > 0 && MenuEntries.Count > MaxEntries;
            if (!showScroll)
            {
                UpRect = DownRect = Rectangle.Empty;
                return;
            }

            UpRect = new Rectangle((int)UpPosition.X, (int)UpPosition.Y, (int)(Up.Width * GameScreen.Scale), (int)(Up.Height * GameScreen.Scale));
            DownRect = new Rectangle((int)DownPosition.X, (int)DownPosition.Y, (int)(Down.Width * GameScreen.Scale), (int)(Down.Height * GameScreen.Scale));

            SpriteBatch.Draw(Up, UpRect, Color.White * TransitionAlpha);
            SpriteBatch.Draw(Down, DownRect, Color.White * TransitionAlpha);
        }

        protected override void DrawMenu(GameTime gameTime)
        {
            for (int i = ScrollIndex; i < LastEntry; i ++)
            {
                MenuEntry e = MenuEntries[i];
                e.Draw(this, gameTime);
            }
        }

        #endregion
    }
}
