/*
 * Draws a menu button that shows an item's name under an optional header line, in colours that
 * follow its focus and enabled state. The Item setter keeps the button text in step with the item.
 * SetHeader stores the header font and recomputes the layout through UpdateEntry. HandleUpdate
 * forwards this button's item to a linked UpdateButton, and subclasses may convert it on the way
 * in.
 */
using Prilerel.Screens.Menu;
using Prilerel.GameObjects;

namespace XenoSquad.Screens
{
	using GameObjects.Items;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Prilerel.Screens;

	public abstract class ProfileButton : Button
	{
		/// <summary>
		/// Target of HandleUpdate; when null, HandleUpdate does nothing.
		/// </summary>
		public ProfileButton UpdateButton { get; set; }

		private IClassItem _item;
		private SpriteFont _headerFont;
		private Vector2 _headerOffset;
		private Vector2 _textOffset;

		public virtual IClassItem Item
		{
			get { return _item; }
			set
			{
				_item = value;
				Text = value != null ? value.Name : "None";
			}
		}

		public ItemSetup.EquipmentType EquipmentType { get; set; }

		public bool IsTreeButton { get; set; }

		public string ProfileType { get; set; }

		public string Header { get; private set; }

		protected ProfileButton(SpriteFont font, Texture2D up)
			: this(font, up, null, null, null)
		{
		}

        /// <summary>
        /// Field initializers run before the constructor body, so this value is ready when the
        /// constructor builds _textOffset.
        /// </summary>
        private float _leftOffset = 15f * GameScreen.Scale;
		protected ProfileButton(SpriteFont font, Texture2D up, Texture2D down, Texture2D selected, Texture2D disabled)
			: base(font, string.Empty, up, down, selected, disabled)
		{
            // Initial vertical centring, kept until UpdateEntry recomputes the offsets.
            var textOffsetY = (this.Height - font.GetHeight()) * 0.5f * GameScreen.Scale;


		    _textOffset = new Vector2(_leftOffset, textOffsetY);                    
		}

		public void SetHeader(SpriteFont font, string text)
		{
			_headerFont = font;
			Header = text;

			UpdateEntry();
		}

		protected override void UpdateEntry()
		{
			base.UpdateEntry();

			float headerHeight = _headerFont.GetHeight();
			float textHeight = Font.GetHeight();
            // With a header the spare height is split into three gaps (top, between the lines,
            // bottom), otherwise into two. For Height 60, text 20 and header 16 the gap is
            // (60-36)/3 = 8 before scaling, so the header sits at 8 and the text at 8+16+8 = 32.
            var numOfSpacingOffsets = headerHeight > 0 ? 3 : 2;
            var perOffset = (Height - (textHeight + headerHeight)) / numOfSpacingOffsets * GameScreen.Scale;
            float testOffset = perOffset;
            if (headerHeight > 0)
            {
                _headerOffset = new Vector2(_leftOffset, testOffset);
                testOffset += headerHeight + perOffset;
            }
            _textOffset = new Vector2(_leftOffset, testOffset);
		}

		public override void Draw(MenuScreen screen, GameTime gameTime)
		{
			var batch = screen.SpriteBatch;

			var texture = GetImage();
			var color = GetColor();

			float alpha = screen.TransitionAlpha;

			// Only the position is synced from Position each draw; the size of _buttonBounds stays
			// as set elsewhere.
			_buttonBounds.X = (int)Position.X;
			_buttonBounds.Y = (int)Position.Y;

			batch.Draw(texture, _buttonBounds, null, color * screen.TransitionAlpha);

			// No header is drawn until SetHeader has supplied a font.
			if (_headerFont != null)
			{
				batch.DrawShadowString(_headerFont, Header ?? string.Empty, Position + _headerOffset, MenuEntry.Scale, color, alpha);
			}
			if (!string.IsNullOrEmpty(Text))
			{
				batch.DrawShadowString(Font, Text, Position + _textOffset, MenuEntry.Scale, color, alpha);
			}
		}

		protected override Color TextColor { get { return GetColor(); } }

		protected override Color GetColor()
		{
			if (IsEnabled)
				return !HasFocus ? StaticResources.ForeColor : LookAndFeel.Highlight;
			return !HasFocus ? LookAndFeel.Disabled : LookAndFeel.DisabledHighlight;
		}

		/// <summary>
		/// Passes the current item through the protected overload, so a subclass such as
		/// EquipmentButton can cast it before storing it.
		/// </summary>
		public void HandleUpdate()
		{
			if (UpdateButton != null) UpdateButton.HandleUpdate(Item);
		}

		protected virtual void HandleUpdate(IClassItem update)
		{
			Item = update;
		}
	}
}
