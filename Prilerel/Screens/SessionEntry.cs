/*
 * Menu row for one network session: the join tag on the left and a "(current/max)" gamer count
 * drawn at the right edge of a fixed width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Network;
using Prilerel.Screens.Menu;
using Prilerel.Screens.Menu.MenuItems;

namespace Prilerel.Screens
{
    public class SessionEntry : Text
    {
        private readonly float _width;
        private readonly string _gamerCount;
        private float _countWidth;

        public SessionEntry(SpriteFont font, NetworkSessionInfo session, float width) : base(font, session.JoinTag)
        {
            // Max gamers is looked up by the host's gamertag; the count string and its measured
            // width are fixed once here.
            _gamerCount = string.Format("({0}/{1})", session.CurrentGamerCount, PrilerelNetworkHandler.NetworkHandler.GetMaxGamers(session.HostGamertag));
            _countWidth = font.MeasureString(_gamerCount).X;

            Width = _width = width;
        }

        public override void Draw(MenuScreen screen, GameTime gameTime)
        {
            var spriteBatch = screen.SpriteBatch;
            var color = TextColor;
            var pos = Position;
            var alpha = screen.TransitionAlpha;

            spriteBatch.DrawShadowString(Font, Text, pos, Scale, color, alpha);
            // Right-aligns the count: with width 300 and a count 40 wide, it is drawn 260 right of
            // Position.
            pos.X = pos.X + (_width - _countWidth);
            spriteBatch.DrawShadowString(Font, _gamerCount, pos, Scale, color, alpha);

        }
    }
}
