/*
 * Base class for menu items: it holds text, font, size, position, enable and focus flags, and
 * neighbour links for navigation. Setting Text or Font calls UpdateEntry, which subclasses
 * override to recompute Width and Height. Refresh only flags the entry; the next Update then calls
 * RefreshEntry once and clears the flag. Selection and editing are passed on to subscribers of
 * OnSelected and OnEdited.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public abstract class MenuEntry
    {
        #region Fields

        string _text;
        SpriteFont _font;
        bool _refresh;

        #endregion

        #region Events

        public event EventHandler<PlayerIndexEventArgs> OnSelected;
        public event EventHandler<PlayerIndexEventArgs> OnEdited;

        #endregion

        #region Public Methods

        public abstract void Draw(MenuScreen screen, GameTime gameTime);

        /// <summary>
        /// Re-aligns the menu entry.
        /// </summary>
        public void Refresh()
        {
            _refresh = true;
        }

        public virtual bool Contains( Vector2 point )
        {
            // The comparisons are strict, so a point exactly on an edge counts as outside.
            return point.X > Position.X && point.X < Position.X + Width && point.Y > Position.Y && point.Y < Position.Y + Height;
        }

        #endregion

        #region Properties

        #region Text

        /// <summary>
        /// Tracks the disposition of the menu entry for
        /// highlighting and other visual effects.
        /// </summary>
        public virtual bool HasFocus { get; protected set; }

        /// <summary>
        /// Gets or sets the text of this menu entry.
        /// </summary>
        public virtual string Text
        {
            get { return _text; }
            set
            {
                // Null is stored as empty, so UpdateEntry measures an empty string instead.
                _text = value ?? string.Empty;
                UpdateEntry();
            }
        }

        /// <summary>
        /// Gets or sets the width of the text.
        /// </summary>
        public float Width { get; protected set; }

        /// <summary>
        /// Gets or sets the height of the text.
        /// </summary>
        public float Height { get; protected set; }

        /// <summary>
        /// Determines if this element is selectable.
        /// </summary>
        public bool CanSelect { get; set; }

        /// <summary>
        /// Determines if the menu entry can be selected.
        /// </summary>
        public virtual bool IsEnabled { get; set; }

        /// <summary>
        /// Determines if the element should be drawn.
        /// </summary>
        public Boolean Visible { get; set; }

        public virtual Vector2 Position { get; set; }

        /// <summary>
        /// Built from Position and the measured size, truncated to ints. The setter does nothing
        /// here; MouseButton overrides it.
        /// </summary>
        public virtual Rectangle Bounds { get { return new Rectangle( (int) Position.X, (int) Position.Y, (int) Width, (int) Height ); } set { } }

        #endregion

        #region Colors

        /// <summary>
        /// Gets the color of the menu entry.
        /// </summary>
        protected virtual Color TextColor
        {
            get
            {
                if( IsEnabled )
                    return HasFocus ? LookAndFeel.Highlight : LookAndFeel.Normal;

                return HasFocus ? LookAndFeel.DisabledHighlight : LookAndFeel.Disabled;
            }
        }

        #endregion

        #region Font

        /// <summary>
        /// Gets the font of the menu element.
        /// </summary>
        protected SpriteFont Font
        {
            get { return _font; }
            set
            {
                _font = value;
                UpdateEntry();
            }
        }

        #endregion

        #region Links

        public MenuEntry Left { get; set; }
        public MenuEntry Right { get; set; }
        public MenuEntry Up { get; set; }
        public MenuEntry Down { get; set; }
        public MenuEntry Tab { get; set; }

        #endregion

        #region Scaled Values

        /// <summary>
        /// All sizes are multiplied by this shared game scale.
        /// </summary>
        protected static float Scale { get { return GlobalHelpers.GameScale; } }

        #endregion

        #endregion

        #region Input Handling

        public virtual bool HandleInput( MenuScreen screen, GameTime gameTime, InputState input ) { return false; }

        public static void Link( bool closeLoop, params MenuEntry[] entries )
        {
            // Example with a, b, c: a.Right = b, b.Left = a, b.Right = c, c.Left = b, and with
            // closeLoop also c.Right = a and a.Left = c. Up, Down and Tab are left unchanged, and
            // fewer than two entries changes nothing.
            int lastI = entries.Length;

            if( lastI < 2 )
                return;

            for( int i = 1; i < lastI; i++ )
            {
                entries[i - 1].Right = entries[i];
                entries[i].Left = entries[i - 1];
            }

            if( closeLoop )
            {
                lastI--;
                entries[lastI].Right = entries[0];
                entries[0].Left = entries[lastI];
            }
        }

        #endregion

        #region Initialization

        protected MenuEntry( SpriteFont font, string text )
        {
            // The font is stored before Text is set because the Text setter runs UpdateEntry,
            // which measures with it. In a subclass, that override runs before the subclass's own
            // constructor body.
            IsEnabled = CanSelect = true;
            _font = font;
            Text = text;
            Visible = true;
        }

        protected virtual void UpdateEntry()
        {
            // A null font throws here; Button overrides this method to allow one.
            var size = _font.MeasureString( _text ) * Scale;
            Width = size.X;
            Height = size.Y;
        }

        protected static int ScaleValue( float value )
        {
            // Truncates toward zero: 10 at scale 0.75 gives 7.
            return (int) ( value * Scale );
        }

        protected static Rectangle GetScaledRect( Texture2D image )
        {
            // The origin is 0,0; callers set the position later, as Button does in Draw.
            return new Rectangle( 0, 0, (int) ( image.Width * Scale ), (int) ( image.Height * Scale ) );
        }

        #endregion


        public virtual bool OnSelectEntry( PlayerIndex playerIndex )
        {
            // Returns false when the entry is disabled or has no subscribers, so the caller can
            // tell whether the selection was handled.
            if( !IsEnabled || OnSelected == null )
                return false;

            OnSelected( this, new PlayerIndexEventArgs( playerIndex ) );

            return true;
        }

        public virtual void OnEditEntry( PlayerIndex playerIndex )
        {
            // Raised regardless of IsEnabled.
            if( OnEdited != null )
                OnEdited( this, new PlayerIndexEventArgs( playerIndex ) );
        }

        public virtual void Update( MenuScreen screen, bool hasFocus, GameTime gameTime )
        {
            // Focus is taken from the caller on every update, before the refresh check.
            HasFocus = hasFocus;

            if( !_refresh )
                return;

            RefreshEntry();
            _refresh = false;
        }

        protected virtual void RefreshEntry() { }
    }
}
