/*
 * A ProfileButton fixed to the medium font and the default button's Up resource, with nothing
 * added.
 */
using XenoSquad.Screens;
using Microsoft.Xna.Framework;
using Prilerel.Screens;
using Microsoft.Xna.Framework.Graphics;

namespace XenoSquad.Screens
{
	public class SingleLineButton : ProfileButton
	{
		public SingleLineButton() 
			: base(GameFonts.MediumFont, StaticResources.DefaultButton.Up)
		{
		}
	}
}
