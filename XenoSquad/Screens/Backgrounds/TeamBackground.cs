/*
 * Background for a team screen that places the close button and title, scaled by Scale. SetBounds
 * replaces the inner area with a fixed 1100x450 region split into two 185-pixel-high team strips.
 */
using Microsoft.Xna.Framework;
using Prilerel.Screens.Menu;

namespace XenoSquad.Screens.Backgrounds
{
	public class TeamBackground : ScreenBackground
	{
		public TeamBackground()
			: base(StaticResources.TeamBackground)
	    {
			const int centerTextOffsetX = -88;
			CloseOffset = new Vector2(centerTextOffsetX - LookAndFeel.CloseButton.Width, 74) * Scale;

			TitlePosition = new Vector2(20, 10) * Scale;
	    }


		public Rectangle Team1Bounds { get; private set; }
		public Rectangle Team2Bounds { get; private set; }

		public override void SetBounds(int width, int height)
		{
			base.SetBounds(width, height);
			InnerBounds = new Rectangle(90, 236, 1100, 450);

			Team1Bounds = new Rectangle(90, 236, 1100, 185);
			// The second strip starts 55 pixels below the first one's end at 421 and ends at 661,
			// inside InnerBounds, which ends at 686.
			Team2Bounds = new Rectangle(90, 476, 1100, 185);

		}

		public override BaseBackground Clone()
		{
			return new TeamBackground();
		}
	}
}
