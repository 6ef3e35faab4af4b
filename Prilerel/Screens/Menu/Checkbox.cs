/*
 * Menu items that flip a Selected flag when chosen and draw a 2 x 2 sprite sheet beside their
 * label. The cell is picked by state: the right column when Selected and the bottom row when
 * focused, with each cell half the texture's width and height. Load must run before Draw, because
 * it loads the sheet and sets the cell size that SetupSize uses to place the text. Checkbox only
 * supplies its default sheet path.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public abstract class SelectionItem : MenuEntry
    {
        float _gap;
        Vector2 _textOffset;
        readonly string _defaultImage;

        Texture2D _graphic;
        int _gfxXOffset, _gfxYOffset;

        public bool Selected { get; set; }
        public object Tag { get; set; }

        protected SelectionItem( SpriteFont font, string text, string defaultImage )
            : base( font, text )
        {
            _defaultImage = defaultImage;
        }

        protected override void UpdateEntry()
        {
            base.UpdateEntry();
            SetupSize();
        }

        public void Load( ContentManager contentManager )
        {
            Load( contentManager, _defaultImage );
        }

        public virtual void Load( ContentManager contentManager, string filename )
        {
            _graphic = contentManager.Load<Texture2D>( filename );

            // The halves give the cell size: a 64 x 64 sheet has 32 x 32 cells at source offsets 0
            // or 32.
            _gfxXOffset = _graphic.Width / 2;
            _gfxYOffset = _graphic.Height / 2;

            SetupSize();
        }

        protected virtual void HandleSelection() { }

        protected virtual void SetupSize()
        {
            // Before Load these offsets are 0, so the size is taken from the text alone.
            var width = _gfxXOffset * Scale;
            var height = _gfxYOffset * Scale;

            if( Font != null && !string.IsNullOrEmpty( Text ) )
            {
                var textSize = Font.MeasureString( Text ) * Scale;

                // Example at scale 1: a 32-high cell and 20-high text give an alignment of 6, so
                // the text sits at (38, 6). With 40-high text the alignment is -4, the gap is 4
                // and the height grows to 40.
                var verticalAlignment = ( height - textSize.Y ) / 2;
                _gap = System.Math.Abs( verticalAlignment );
                _textOffset = new Vector2( width + _gap, verticalAlignment );

                if( verticalAlignment < 0 )
                    height += _gap * 2;

                width += _gap + textSize.X;
            }

            Height = height;
            Width = width;
        }

        public override bool OnSelectEntry( PlayerIndex playerIndex )
        {
            if( !IsEnabled )
                return false;

            // Unlike the base class, this does not raise OnSelected; subclasses react through
            // HandleSelection instead.
            Selected = !Selected;
            HandleSelection();

            return true;
        }

        public override void Draw( MenuScreen screen, GameTime gameTime )
        {
            var spriteBatch = screen.SpriteBatch;

            // draw the image that represents the value
            spriteBatch.Draw( _graphic, Position, new Rectangle( Selected ? _gfxXOffset : 0, HasFocus ? _gfxYOffset : 0, _gfxXOffset, _gfxYOffset ), Color.White * screen.TransitionAlpha, 0, Vector2.Zero, Scale, SpriteEffects.None, 0 );

            // draw the selection text

            spriteBatch.DrawShadowString( Font, Text, Position + _textOffset, Scale, TextColor, screen.TransitionAlpha );
        }
    }

    public class Checkbox : SelectionItem
    {
        public Checkbox( SpriteFont font, string text )
            : base( font, text, @"MenuTextures\Dialog\Checkbox" )
        {
        }
    }
}
