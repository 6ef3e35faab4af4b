namespace XenoSquad.Screens.Hud {
    using Microsoft.Xna.Framework.Graphics;
    using Prilerel.Screens.Hud;
    using XenoSquad.GameObjects;
    using XenoSquad.GameWorld;

    public abstract class DefaultHudItem : HudItem<XenoSquadWorld, XenoSquadPlayer> {
        public DefaultHudItem() {
            // Default items hide when covered and use a 10-pixel gap unless a subclass changes
            // this.
            this.OffWhenCovered = true;
            this.Gap = 10;
        }
        /// <summary>
        /// Gets the backplate.
        /// </summary>
        /// <value>
        /// The backplate.
        /// </value>
        protected Texture2D Backplate { get; private set; }

        /// <summary>
        /// Sets the background.
        /// </summary>
        /// <param name="background">The background.</param>
        protected void SetBackground(Texture2D background) {
            // Width and Height follow the texture's pixel size. Passing null throws when the size
            // is read.
            this.Backplate = background;
            this.Width = background.Width;
            this.Height = background.Height;
        }
    }
}
