/*
 * Menu background built from the shared menu texture, cropped to an inner image region, with fixed
 * title and close offsets and a default scaled size.
 */
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XenoSquad.Screens.Backgrounds
{
  public class DefaultBackground : BaseBackground
  {
    public DefaultBackground()
      : base(StaticResources.MenuBackground)
    {
      InnerMargins = new Margins(-30, 10, -30, -30);
      SetSourceBounds(InnerImageBounds);
      TitlePosition = new Vector2(20f, 25f) * Scale;
      CloseOffset = new Vector2(-40f, 15f) * Scale;
    }

    public override BaseBackground Clone()
    {
      return new DefaultBackground();
    }

    protected override void SetDefault(ref int width, ref int height)
    {
      // Only zero dimensions are replaced, with scaled defaults of 330 by 380; non-zero sizes pass
      // through.
      if (width == 0)
        width = ScaleValue(330);

      if (height == 0)
        height = ScaleValue(380);
    }

    private static readonly Rectangle InnerImageBounds = new Rectangle(40, 45, 175, 385);
  }
}
