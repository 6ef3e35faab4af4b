using Prilerel.Screens;

namespace XenoSquad.Screens
{
	/// <summary>
	/// A profile button that shows a small header line above its text, e.g. "Name" over the
	/// player's name.
	/// </summary>
	public class MultiTextButton : ProfileButton
	{
		public MultiTextButton(string header, string text)
			: base(GameFonts.MediumFont, StaticResources.DefaultButton.Up)
		{
			Text = text;
			SetHeader(GameFonts.SmallFont, header);
		}
	}
}
