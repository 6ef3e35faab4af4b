/*
 * Lays out a button dialog's entries top to bottom from its inner bounds, each centered
 * horizontally, with a scaled gap between them. It updates every entry with whether it is the
 * current selection.
 */
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu {
    public class CenterButtonDialog : ButtonDialog {

        protected float Gap { get; set; }

        public CenterButtonDialog(string title)
            : base(title) {
                // The gap grows with GameScreen.Scale, for example 8 at scale 1 and 16 at scale 2.
                Gap = 8 * GameScreen.Scale;
        }

        protected override void LayoutMenu() {
            float y = InnerBounds.Y;
            foreach (var entry in MenuEntries) {
                entry.Position = new Vector2(CenterHorizontal(entry), y);
                y += entry.Height + Gap;
            }
        }

        protected override void UpdateMenu(GameTime gameTime) {
            for (var i = 0; i < MenuEntries.Count; i++) {
                var entry = MenuEntries[i];
                entry.Update(this, i == MenuIndex, gameTime);
            }
        }
    }
}
