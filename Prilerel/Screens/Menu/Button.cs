/*
 * Menu buttons drawn as a scaled texture with centred, shadowed text. Button picks one of four
 * state textures (up, down, selected, disabled) from the ones passed in and falls back to the up
 * texture for any that are missing; when no up texture is given, it uses LookAndFeel.Button
 * instead. Its size comes from the up texture scaled by the game scale. MouseButton adds a
 * callback run on selection, an optional toggle state, settable bounds, and loaders that build the
 * textures from content names.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public class Button : MenuEntry
    {
        Vector2 _textOffset;
        Vector2 _textSize;

        /// <summary>
        /// Stays true only when no up texture is given. In that case every state image comes from
        /// LookAndFeel.Button, and any down, selected or disabled textures passed in are not used
        /// for drawing.
        /// </summary>
        bool _defaultButtons = true;

        Texture2D _up, _down, _selected, _disabled;

        protected Rectangle _buttonBounds;

        public bool IsPressed { get; set; }

        public Color Color { get; set; }

        public object Content { get; set; }

        public bool IsToggled { get; set; }

        public Button( SpriteFont font, string text )
            : this( font, text, null, null, null, null )
        {
        }

        public Button( SpriteFont font, string text, Texture2D button )
            : this( font, text, button, null, null, null )
        {
        }

        public Button( SpriteFont font, string text, Texture2D up, Texture2D down, Texture2D selected, Texture2D disabled )
            : base( font, string.Empty )
        {
            _up = up;
            _down = down;
            _selected = selected;
            _disabled = disabled;

            if( up != null )
                _defaultButtons = false;

            _buttonBounds = GetScaledRect( up == null ? LookAndFeel.Button.Up : up );
            Text = text;
            Color = Color.White;
        }

        protected override void UpdateEntry()
        {
            // The size is the scaled texture size, not the text size, and the text is centred
            // inside it: a 200 x 50 button with 120 x 30 text gets offset (40, 10).
            Width = _buttonBounds.Width;
            Height = _buttonBounds.Height;

            // MouseButton passes a null font, so it keeps only the texture size.
            if( Font == null )
                return;

            _textSize = Font.MeasureString( Text ) * Scale;
            _textOffset = new Vector2( ( Width - _textSize.X ) / 2f, ( Height - _textSize.Y ) / 2f );
        }

        #region Drawing
        protected Texture2D GetUp() { return _up == null ? LookAndFeel.Button.Up : _up; }
        protected Texture2D GetDown() { return _defaultButtons ? LookAndFeel.Button.Down : ( _down == null ? _up : _down ); }
        protected Texture2D GetSelected() { return _defaultButtons ? LookAndFeel.Button.Selected : ( _selected == null ? _up : _selected ); }
        protected Texture2D GetDisabled() { return _defaultButtons ? LookAndFeel.Button.Disabled : ( _disabled == null ? _up : _disabled ); }

        public override void Draw( MenuScreen screen, GameTime gameTime )
        {
            var spriteBatch = screen.SpriteBatch;
            var image = GetImage();
            var color = GetColor() * screen.TransitionAlpha;

            // The bounds follow Position on each draw, so moving the entry needs no other update.
            _buttonBounds.X = (int) Position.X;
            _buttonBounds.Y = (int) Position.Y;
            spriteBatch.Draw( image, _buttonBounds, null, color );

            if( string.IsNullOrEmpty( Text ) )
                return;

            // The shadow rectangle extends ShadowWidth and ShadowHeight past the text on each
            // side.
            if( LookAndFeel.Button.TextShadow != null )
                spriteBatch.Draw( LookAndFeel.Button.TextShadow, new Rectangle( (int) ( Position.X + _textOffset.X - LookAndFeel.Button.ShadowWidth ), (int) ( Position.Y + _textOffset.Y - LookAndFeel.Button.ShadowHeight ), (int) ( _textSize.X + LookAndFeel.Button.ShadowWidth * 2 ), (int) ( _textSize.Y + LookAndFeel.Button.ShadowHeight * 2 ) ), color * screen.TransitionAlpha );

            spriteBatch.DrawShadowString( Font, Text, Position + _textOffset, Scale, TextColor, screen.TransitionAlpha );
        }

        protected virtual Texture2D GetImage()
        {
            // Precedence: disabled beats pressed or toggled, which beats focus; otherwise the up
            // image is used.
            var image = HasFocus ? GetSelected() : GetUp();

            if( IsPressed || IsToggled ) image = GetDown();
            if( !IsEnabled ) image = GetDisabled();

            return image;
        }

        protected virtual Color GetColor()
        {
            var color = HasFocus ? Color.White : Color;

            // Dims to 60% only when the disabled texture is the same reference as the up texture,
            // which includes both being null with the default look.
            if( !IsEnabled || !CanSelect )
                if( ( _disabled == _up ) )
                    color *= 0.6f;

            return color;
        }

        #endregion
    }

    public class MouseButton : Button
    {
        public Action Selected { get; set; }
        public bool? Toggled { get; set; }

        /// <summary>
        /// Setting Bounds also moves Position to the rectangle's corner, and Draw then uses the
        /// given size.
        /// </summary>
        public override Rectangle Bounds { get { return _buttonBounds; } set { _buttonBounds = value; Position = new Vector2( _buttonBounds.X, _buttonBounds.Y ); } }

        public MouseButton( MenuScreen screen, Texture2D up, Texture2D down, Texture2D over, Texture2D disabled )
            : base( null, string.Empty, up, down, over, disabled )
        {
            // The callback runs only while the button is enabled and not toggled on; a null
            // Toggled counts as off.
            OnSelected += ( s, e ) => { if( IsEnabled && ( !Toggled.HasValue || !Toggled.Value ) && Selected != null ) Selected(); };
            // Registers the button with the screen as soon as it is built.
            screen.AddMouseEntry( this );
        }

        public static MouseButton LoadButton( MenuScreen screen, Microsoft.Xna.Framework.Content.ContentManager content, string folder, string name )
        {
            // Loads textures from "folder\name" with suffixes. The "-selected" texture is passed
            // as the pressed image and the "-hover" texture as the focus image.
            var up       = content.Load<Texture2D>( string.Format( "{0}\\{1}", folder, name ) );
            var over     = content.Load<Texture2D>( string.Format( "{0}\\{1}-selected", folder, name ) );
            var selected = content.Load<Texture2D>( string.Format( "{0}\\{1}-hover", folder, name ) );
            var disabled = content.Load<Texture2D>( string.Format( "{0}\\{1}-disabled", folder, name ) );

            return new MouseButton( screen, up, over, selected, disabled );
        }

        /// <summary>
        /// Scratch list shared by all calls and cleared at the start of each one.
        /// </summary>
        static readonly System.Collections.Generic.List<Texture2D> _buttons = new System.Collections.Generic.List<Texture2D>(4);
        public static MouseButton LoadStateButton( MenuScreen screen, Microsoft.Xna.Framework.Content.ContentManager content, string folder, params string[] names )
        {
            _buttons.Clear();

            foreach( string n in names )
                _buttons.Add( content.Load<Texture2D>( string.Format( "{0}\\{1}", folder, n ) ) );

            int l = _buttons.Count();
            // With no names, no textures are loaded and no button is built.
            if( l == 0 )
                return null;

            // Names are read in the order up, focus, pressed, disabled: names[1] becomes the
            // selected image and names[2] the down image. Missing entries repeat up, so with two
            // names both down and disabled are the up texture.
            Texture2D up = _buttons[0], over = l > 1 ? _buttons[1] : up, selected = l > 2 ? _buttons[2] : up, disabled = l > 3 ? _buttons[3] : up;

            return new MouseButton( screen, up, selected, over, disabled );
        }

        protected override Texture2D GetImage()
        {
            // Without a toggle state, the normal Button rules apply.
            if( !Toggled.HasValue )
                return base.GetImage();

            // In toggle mode a disabled button shows the up image, and being toggled on wins over
            // focus.
            var image = GetUp();
            if( IsEnabled )
                if( Toggled.Value )
                    image = GetDown();
                else if( HasFocus )
                    image = GetSelected();

            return image;
        }
    }
}
