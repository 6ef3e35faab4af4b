using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
  /// <summary>
  /// Display an XBOX button.
  /// </summary>
  public class XboxButton
  {
    /// <summary>
    /// Field initializer runs before the constructor, so GameFonts.TinyFont must be loaded before
    /// any button is created.
    /// </summary>
    private SpriteFont _font = GameFonts.TinyFont;
    private XboxButtonType _buttonType;
    private Texture2D[] _buttonGfx;
    
    /// <summary>
    /// Should we display the XBOX buttons?
    /// </summary>
    public static bool DisplayButtons { get; set; }

    static XboxButton()
    {
      DisplayButtons = true;
    }

    public Vector2 Position { get; set; }
    public float Width { get; private set; }
    public float Height { get; private set; }

    private int _backgroundHeight = 22;
    private Rectangle _backgroundBounds;

    private Vector2 _textPosition;

    /// <summary>
    /// The Xbox button type for the button.
    /// </summary>
    public XboxButtonType ButtonType
    {
      get { return _buttonType; }
      set
      {
        _buttonType = value;
        // Keeps the texture array in step with the type; the constructor relies on this running
        // before the size math.
        _buttonGfx = GetButton(value);
      }
    }

    private string _text;
    private Vector2 _textSize;

    /// <summary>
    /// The text to draw on the XBOX Button.
    /// </summary>
    public string Text
    {
      get { return _text; }
      set
      {
        // Upper-cased before measuring, so the cached size matches the drawn string; a null value
        // throws.
        _text = value.ToUpper();
        _textSize = _font.MeasureString(_text);
      }
    }

    /// <summary>
    /// Create an Xbox button instance.
    /// </summary>
    /// <param name="buttonType">The XBOX button model.</param>
    /// <param name="text">The 1-2 words to display on the button.</param>
    public XboxButton(XboxButtonType buttonType, string text)
      : this(buttonType, text, -1)
    {
    }

    /// <summary>
    /// Create an Xbox button instance.
    /// </summary>
    /// <param name="buttonType">The XBOX button model.</param>
    /// <param name="text">The 1-2 words to display on the button.</param>
    /// <param name="textWidth">String length in pixels</param>
    public XboxButton(XboxButtonType buttonType, string text, float textWidth)
    {
      ButtonType = buttonType;
      Text = text;

      // -1 is the sentinel for "use a default": 70 pixels for a single button, 300 for a pair.
      if (textWidth == -1)
        textWidth = _buttonGfx.Length == 1 ? 70 : 300;

      // Total width is the text area plus every button texture; height comes from the first
      // texture.
      var wGfx = _buttonGfx.Sum(x => x.Width);
      Width = textWidth + wGfx;
      Height = _buttonGfx[0].Height;

      var xGfx = (_buttonGfx[0].Width / 2);
      // For paired buttons the background starts half a texture in, so it sits between the two
      // icons.
      var bgX = _buttonGfx.Length == 2 ? xGfx : 0;
      // Background is vertically centred on the texture, e.g. a 40 high texture gives top
      // (40-22)/2 = 9.
      _backgroundBounds = new Rectangle(bgX, (_buttonGfx[0].Height - _backgroundHeight) / 2, (int)(textWidth + wGfx / 2), _backgroundHeight);

      // Text is centred in the text area, offset by one pixel on each axis.
      _textPosition = Vector2.One + new Vector2(bgX + textWidth / 2, Height / 2);
    }

    /// <summary>
    /// Draw the Xbox button.
    /// </summary>
    /// <param name="spriteBatch">The sprite batch.</param>
    /// <param name="transitionAlpha">The transition alpha.</param>
    public void Draw(SpriteBatch spriteBatch, float transitionAlpha)
    {
      if(!DisplayButtons)
        return;

      // Offsets and sizes are in unscaled units; the scale is applied when drawing.
      var scale = GameScreen.Scale;
      var bgBounds = _backgroundBounds;
      bgBounds.Offset((int)Position.X, (int)Position.Y);
      var white = Color.White * transitionAlpha;
      var gray = Color.DarkGray * transitionAlpha;

      spriteBatch.FillRect(PrilerelResources.Blank, bgBounds, scale, white);
      spriteBatch.DrawRect(bgBounds, 2, scale, gray);

      var p = Position * scale;
      spriteBatch.DrawString(
        _font, 
        _text, 
        _textPosition + p, 
        gray,
        0,
        _textSize / 2,
        scale,
        SpriteEffects.None,
        0);

      var g = _buttonGfx[0];
      // For pairs the first icon sits at the left edge and the second at the right; a single icon
      // is drawn only at the right.
      if (_buttonGfx.Length > 1)
      {
        spriteBatch.Draw(g, p, scale, white);
        g = _buttonGfx[1];
      }
      spriteBatch.Draw(g, p + new Vector2(Width - g.Width, 0), scale, white);
    }

    /// <summary>
    /// Converts the button type to the texture.
    /// </summary>
    /// <param name="buttonType">The UI model of Xbox controller buttons.</param>
    private Texture2D[] GetButton(XboxButtonType buttonType)
    {
      switch (buttonType)
      {
        // BOTTOM ROW -------------------------------
        case XboxButtonType.A:
          return new [] {PrilerelResources.XBoxButtons.A};
        case XboxButtonType.B:
          return new[] { PrilerelResources.XBoxButtons.B };
        case XboxButtonType.X:
          return new[] { PrilerelResources.XBoxButtons.X };
        case XboxButtonType.Y:
          return new[] { PrilerelResources.XBoxButtons.Y };
        // TOP ROW -------------------------------
        case XboxButtonType.LeftBumper:
          return new[] { PrilerelResources.XBoxButtons.LeftBumper };
        case XboxButtonType.RightBumper:
          return new[] { PrilerelResources.XBoxButtons.RightBumper };
        case XboxButtonType.BothBumpers:
          return new[] { PrilerelResources.XBoxButtons.LeftBumper, PrilerelResources.XBoxButtons.RightBumper };
        // TOP ROW GROUPS--------------------------------
        case XboxButtonType.LeftTrigger:
          return new[] { PrilerelResources.XBoxButtons.LeftTrigger };
        case XboxButtonType.RightTrigger:
          return new[] { PrilerelResources.XBoxButtons.RightTrigger };
        case XboxButtonType.BothTriggers:
          return new[] { PrilerelResources.XBoxButtons.LeftTrigger, PrilerelResources.XBoxButtons.RightTrigger };
      }
      // Unlisted types fall back to the A button graphic.
      return new[] { PrilerelResources.XBoxButtons.A };
    }
  }
}
