/*
 * Menu background that fills its bounds with one colour and draws a 2-unit border, both faded by
 * the transition alpha.
 */
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XenoSquad.Screens.Backgrounds
{
  public class BoxBackground : BlankBackground
  {
    public Color Background { get; set; }
    public Color Border { get; set; }

    public BoxBackground()
    {
      Background = Color.Black;
      Border = Color.White;
      // Shifts the close button left by its own width so it sits inside the right edge.
      CloseOffset = new Vector2(-LookAndFeel.CloseButton.Width, 0f) * Scale;
    }

    public override BaseBackground Clone()
    {
      // Returns a new instance with the default colours; custom colours are not carried over.
      return new BoxBackground();
    }

    public override void Draw(SpriteBatch spriteBatch, GameTime gameTime, Color color, float transitionAlpha)
    {
      spriteBatch.Draw(PrilerelResources.Blank, Bounds, Background * transitionAlpha);
      Extensions.DrawRect(spriteBatch, Bounds, 2, Scale, Border * transitionAlpha);
    }
  }
}
