namespace Prilerel.Screens.Hud {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Prilerel.GameObjects;
    using Prilerel.World;

    /// <summary>
    /// This is the base for HUD elements typed to a world and player. Positions are relative to
    /// ParentPosition.
    /// </summary>
    public abstract class HudItem<TW, TP> where TW : PrilerelGameWorld where TP : PrilerelPlayer {
        #region Fields

        private Vector2 _position;

        #endregion

        public float Value { get; set; }

        /// <summary>
        /// Gets or sets the parent position of this graphic.
        /// </summary>
        /// <value>
        /// The parent position.
        /// </value>
        public Vector2 ParentPosition { get; set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Vector2 Position {
            // The setter stores a local offset while the getter returns the absolute position, so
            // reading then writing Position adds the parent offset twice.
            get {
                return this.ParentPosition + this._position;
            }
            set {
                this._position = value;
            }
        }

        /// <summary>
        /// Gets or sets the hit box.
        /// </summary>
        /// <value>
        /// The hit box.
        /// </value>
        public Rectangle Bounds { get; set; }

        public int DisplayFlag { get; set; }

        protected Vector3 Get3Position(Vector2 position) {
            // Flips Y from screen space, where the top is 0, to a bottom-up space using the
            // current viewport height.
            return new Vector3(position.X, this.Graphics.Viewport.Height - position.Y, 0f);
        }

        public abstract void LoadContent(ContentManager contentManager, SpriteFont font);

        public abstract void Draw(SpriteBatch spriteBatch, GameTime gameTime);

        /// <summary>
        /// Frees what LoadContent made; the HUD screen calls it when it is destroyed.
        /// </summary>
        public virtual void Dispose() { }

        public short Location { get; set; }

        public short Gap { get; set; }

        public bool OffWhenCovered { get; set; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        public float Width { get; protected set; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        public float Height { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether [draw this HUD item].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [draw this HUD item]; otherwise, <c>false</c>.
        /// </value>
        public bool Display { get; set; }

        /// <summary>
        /// Gets or sets the color of the HUD rectangle.
        /// </summary>
        /// <value>
        /// The color of the HUD.
        /// </value>
        public Color HudColor { get; set; }

        protected GraphicsDevice Graphics {
            get {
                return GameManager.Game.GraphicsDevice;
            }
        }
        #region Constructor

        /// <summary>
        /// Items are displayed by default, with DisplayFlag set to 1 and a fixed blue tint.
        /// </summary>
        protected HudItem() {
            this.Display = true;
            this.HudColor = new Color(12, 144, 246);
            this.DisplayFlag = 1;
        }

        #endregion

        #region Methods

        public virtual void InitializeResources() {
        }

        public virtual void Update(HudScreen<TW, TP> screen, GameTime gameTime) {
        }

        /// <summary>
        /// Draws the specified sprite batch.
        /// </summary>
        /// <param name="spriteBatch">The sprite batch.</param>
        public virtual void DrawToRenderTargets(HudScreen<TW, TP> screen, SpriteBatch spriteBatch, GameTime gameTime) {
        }

        #endregion
    }
}
