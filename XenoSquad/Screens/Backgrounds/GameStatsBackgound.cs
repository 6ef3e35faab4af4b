/*
 * Menu background for the game statistics screen, which positions the close button and title and
 * splits the content area into two fixed team panels.
 */
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;

namespace XenoSquad.Screens.Backgrounds
{
    public class GameStatsBackgound : ScreenBackground
    {
        public Rectangle Team1Bounds { get; private set; }
        public Rectangle Team2Bounds { get; private set; }

        public GameStatsBackgound()
            : base(StaticResources.GameStatsBackground)
        {
            CloseOffset = new Vector2(-88 - LookAndFeel.CloseButton.Width, 74) * Scale;

            TitlePosition = new Vector2(20, 10) * Scale;
        }

        public override void SetBounds(int width, int height)
        {
            base.SetBounds(width, height);

            // These are fixed, unscaled pixels. Team 1 spans Y 236 to 421 and team 2 spans Y 476
            // to 661, both inside the inner area, which runs from 236 to 686.
            InnerBounds = new Rectangle(90, 236, 1100, 450);
            Team1Bounds = new Rectangle(90, 236, 1100, 185);
            Team2Bounds = new Rectangle(90, 476, 1100, 185);
        }

        public override BaseBackground Clone()
        {
            return new GameStatsBackgound();
        }
    }
}
