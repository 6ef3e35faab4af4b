/*
 * Builds the in-game HUD by registering named widgets and placing them inside an inset of the
 * viewport. Initialize adds the widgets, picking BlockHack in creative mode and BlockDisplay
 * otherwise. ArrangeItems then lays Left items out in a row and stacks Center items in a column.
 */
using Prilerel.Maps;
using Microsoft.Xna.Framework;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Network;
using System.Linq;
using XenoSquad.Screens.Hud;
using XenoSquad.GameObjects;
using XenoSquad.Network;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens {
    public class PrimaryHudScreen : HudScreen<XenoSquadWorld, XenoSquadPlayer> {
        const short Left = 1;
        const short Center = 2;
        const short Right = 3;
        public PrimaryHudScreen() : base(GameFonts.SmallFont) { }
        public virtual void Initialize() {
            Add("Binoculars", new Binoculars());
            Add("Health", new PlayerInformation { Location = Center, OffWhenCovered = false });
            Add("Crosshairs", new CrosshairDisplay());
            Add("Clip", new ClipItem());
            Add("Grenades", new GrenadeWidget());
            Add("PlayerDamageWidget", new PlayerDamageWidget());
            Add("MiniMap", new MiniMapHud());
            Add("VictoryWidget", new VictoryWidget());
            if (GlobalHelpers.IsCreativeMode)
                Add("BlockHack", new BlockHack());
            else
                Add("BlockDisplay", new BlockDisplay());
        }

        protected override void ArrangeItems() {
            Rectangle box = GameManager.Game.GraphicsDevice.Viewport.Bounds;
            // Shrinks the viewport by 100 on each side and 30 at top and bottom, so 1280x720 gives
            // a box at (100,30) sized 1080x660.
            box.Inflate(-100, -30);
            Vector2 corner = new Vector2(box.Left, box.Top);

            foreach (var item in Items.Where(x => x.Location == Left)) {
                item.Position = corner;
                // Each next Left item starts after this one's width plus its gap.
                corner.X += item.Width + item.Gap;
            }

            float y = box.Y;
            foreach (var item in Items.Where(x => x.Location == Center)) {
                item.Bounds = box;
                // Centres the item horizontally: a 200-wide item in that box gets X = 100 + (1080
                // - 200) / 2 = 540.
                item.Position = new Vector2(box.Left + (box.Width - item.Width) / 2f, y);
                y += item.Height + item.Gap;
            }
        }
    }
}
