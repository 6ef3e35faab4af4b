/*
 * Serves as the base dialog that shows each team in its own plate, with a "Team n" title and its
 * players' names. LoadContent sizes the plates from the number of teams and lays them out left to
 * right, starting a new row when they pass the right edge. DrawScreen then draws every plate,
 * title and name list. Teams must be filled before LoadContent, because plates and titles are
 * created only there, one per team, and DrawTeams indexes them by team. By default the dialog
 * ignores input and cannot be exited; BattleStatsScreen overrides DrawTeams and these flags.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Helpers;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.Screens.Backgrounds;

namespace XenoSquad.Screens
{
    public class TeamDialog : BaseDialog
    {
        protected int Gap { get; private set; }
        protected int XOffsetGap { get; private set; }
        protected int InnerHeight { get; set; }

        /// <summary>
        /// Empty by default, so nothing is laid out or drawn until a caller assigns the team lists.
        /// </summary>
        public List<PlayerInfo>[] Teams = new List<PlayerInfo>[0];

        private readonly List<MenuBackground> _teamPlates = new List<MenuBackground>();
        private readonly List<string> _teamTitles = new List<string>();

        public TeamDialog(string title)
            : base(title)
        {
            // These sizes are scaled once at construction; at scale 1 they are 520, 30 and 10
            // pixels.
            InnerHeight = (int)(520 * GameScreen.Scale);
            Gap = (int)(30 * GameScreen.Scale);
            XOffsetGap = (int)(10 * GameScreen.Scale);

            IgnoreInput = true;
            ShowClose = false;

            DisableExit = true;
        }

        protected override void LoadContent(ContentManager content)
        {
            int width = InnerBounds.Width - XOffsetGap * 2;
            int height = InnerBounds.Height;

            // Calculate width and height of individual boxes
            switch (Teams.Length)
            {
                // Two teams split the width in half around one gap, three split it in thirds
                // around two gaps, and four form a 2x2 grid. Any other count keeps each plate at
                // the full inner width and height. For example, an inner width of 900 at scale 1
                // gives 880, and two teams get (880 - 30) / 2 = 425 each.
                case 2:
                    width = (width - Gap) / 2;
                    break;
                case 3:
                    width = (width - Gap * 2) / 3;
                    break;
                case 4:
                    width = (width - Gap) / 2;
                    height = (height - Gap) / 2;
                    break;

            }

            int x = InnerBounds.X + XOffsetGap;
            int y = InnerBounds.Y;
            for (int i = 0; i < Teams.Length; i++)
            {
                _teamTitles.Add(string.Format("Team {0}", i + 1));
                MenuBackground background = new MenuBackground(
                    new Rectangle(x, y, width, height)
                );

                _teamPlates.Add(background);
                x += Gap + width;

                // Wrap around
                if (x > InnerBounds.Right)
                {
                    x = InnerBounds.X + XOffsetGap;
                    y += height + Gap;
                }
            }
        }

        protected override BaseBackground GetBackground()
        {
            return new TitleBackground(InnerHeight);
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            DrawTeams(gameTime);
        }

        protected virtual void DrawTeams(GameTime gameTime)
        {
            for (int i = 0; i < Teams.Length; i++)
            {
                MenuBackground background = _teamPlates[i];
                background.Draw(SpriteBatch, GameScreen.Scale, Color.White * TransitionAlpha);

                SpriteBatch.DrawShadowString(GameFonts.LargeFont, _teamTitles[i], background.InnerLocation, GameScreen.Scale, Color.White, TransitionAlpha);

                // Names start 20 pixels right of and 40 pixels below the plate's inner corner,
                // unscaled.
                DrawTeam(Teams[i], background.InnerBounds, 20, 40);
            }
        }


        protected virtual void DrawTeam(List<PlayerInfo> team, Rectangle bounds, int xOffset, int yOffset)
        {
            Vector2 pos = new Vector2(bounds.X + xOffset, bounds.Y + yOffset);
            foreach (PlayerInfo info in team)
            {
                SpriteBatch.DrawShadowString(GameFonts.SmallFont,
                    StringCleaner.GetCleanString(info.Name, GameFonts.SmallFont),
                    pos,
                    GameScreen.Scale,
                    Color.White,
                    TransitionAlpha);
                // Each name is drawn 30 unscaled pixels below the previous one.
                pos.Y += 30;
            }


        }
    }
}
