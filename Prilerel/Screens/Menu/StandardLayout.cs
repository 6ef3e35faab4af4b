/*
 * Stacks menu entries down from the top-left of the bounds, inset by a gap and separated by that
 * gap, and hides any entry that would pass the bottom edge. One shared instance is exposed through
 * Layout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public class StandardLayout : IMenuLayout
    {
        public static readonly StandardLayout Layout = new StandardLayout();

        private StandardLayout()
        {
        }

        public void LayoutMenu(IList<MenuEntry> menuEntries, Rectangle bounds)
        {
            LayoutMenu(menuEntries, bounds, 10);
        }

        public void LayoutMenu(IList<MenuEntry> menuEntries, Rectangle bounds, int gap)
        {
            var position = new Vector2(bounds.X + gap, bounds.Y + gap);
            for (int i = 0; i < menuEntries.Count; i++)
            {
                var entry = menuEntries[i];
                if (entry != null)
                {
                    // For example, with bounds from Y 0 to Bottom 100, a gap of 10 and 40-pixel
                    // entries, the first entry sits at 10 and the second at 60, ending exactly at
                    // 100. The third would end at 150, so it is hidden. Hidden, null or already
                    // invisible entries take no space.
                    if (position.Y + entry.Height > bounds.Bottom)
                    {
                        entry.Visible = false;
                    }
                    if (entry.Visible)
                    {
                        entry.Position = position;
                        position.Y += (entry.Height + gap);
                    }
                }
            }
        }
    }
}
