/*
 * Lays out menu entries as a vertical column centered inside InnerBounds below a reserved
 * ButtonOffset. After the base loading, LayoutMenu works out a start position and a gap from the
 * first entry's height. Each UpdateMenu then stacks the visible window of entries down from that
 * start, leaving CloseButton entries at their own position.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public abstract class ButtonDialog : ScrollDialog
    {
        #region Properties

        protected Vector2 ButtonPosition { get; set; }

        protected float ButtonGap { get; set; }

        protected int ButtonOffset { get; set; }

        #endregion

        protected ButtonDialog(string title)
            : base(title)
        {
        }

        public override void LoadContent()
        {
            base.LoadContent();

            LayoutMenu();
        }

        protected virtual void LayoutMenu()
        {
            if (!MenuEntries.Any())
            {
                return;
            }

            var firstEntry = MenuEntries[0];
            float x = CenterHorizontal(firstEntry);
            float height = firstEntry.Height;

            int menuHeight = InnerBounds.Height - ButtonOffset;
            int max = LastEntry;
            float totalHeight = max * height;
            // The gap is capped at 16. Example: menuHeight 300 with four entries of height 50
            // gives (300-200)/5 = 20, which is capped to 16.
            ButtonGap = Math.Min(16, (menuHeight - totalHeight) / (max + 1));

            // This centers the block, entries plus gaps, in the menu area. Example: 200+16*3 =
            // 248, so y is InnerBounds.Y + ButtonOffset + 26.
            float y = InnerBounds.Y + ButtonOffset + (menuHeight - (totalHeight + (ButtonGap * (max - 1)))) / 2;
            ButtonPosition = new Vector2(x, y);
        }

        protected override void UpdateMenu(GameTime gameTime)
        {
            var vec = ButtonPosition;
            for (int i = ScrollIndex; i < LastEntry; i++)
            {
                var entry = MenuEntries[i];

                entry.Update(this, i == MenuIndex, gameTime);
                
                // The close button is still updated but keeps the position it was given from the
                // background.
                if (entry is CloseButton)
                {
                    continue;
                }

                entry.Position = vec;
                vec.Y += entry.Height + ButtonGap;
            }
        } 
    }
}
