/*
 * Shows player statistics for one team at a time. In multiplayer, LoadContent puts a row of team
 * buttons above a scrolling list. Picking a team through HandleClick, SetTeam or ResetScreen goes
 * through Toggle, which marks that team's button, builds a title holding the team's score from the
 * ArenaController, and rebuilds the list. Update refreshes the title and list every two seconds,
 * and once the match is over DrawTeams also draws a victory or defeat banner for the team on show.
 * SetEnd switches to end-of-match mode, where this screen's own back-button check stops and, in
 * multiplayer, exiting is disabled.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.GameObjects.Player;

namespace XenoSquad.Screens
{
    public class BattleStatsScreen : TeamDialog
    {
        private const float UpdateTime = 2000; // update every two seconds

        private Button _button;

        private int _teamIndex;
        private string _teamTitle;
        protected SpriteFont TitleFont { get; set; }

        private MenuEntryList _teamStatsList;

        private readonly bool _isSinglePlayer;

        private bool _isEnd;

        /// <summary>
        /// Starts at DateTime's default value, so the first Update refreshes at once.
        /// </summary>
        private DateTime _time;

        public BattleStatsScreen(bool singlePlayer)
            : base("Battle Statistics")
        {
            // Transitions are instant until SetEnd gives them half a second.
            TransitionOnTime = TransitionOffTime = TimeSpan.Zero;
            TitleFont = GameFonts.LargeFont;

            _isSinglePlayer = singlePlayer;
            // Overrides the TeamDialog defaults so this screen accepts input and can be exited.
            IgnoreInput = false;
            DisableExit = false;
        }

        public void SetEnd()
        {
            TransitionOnTime = TransitionOffTime = TimeSpan.FromSeconds(0.5f);
            _isEnd = true;

            if (!_isSinglePlayer)
            {
                DisableExit = true;
                ShowClose = false;
            }
        }

        protected override void LoadContent(ContentManager content)
        {
            // Set up the top buttons
            float yOffset = InnerBounds.Y - XOffsetGap;
            Vector2 location = new Vector2(InnerBounds.X, yOffset);
            float nextOffset = 0;
            if (!_isSinglePlayer)
            {
                // Buttons go left to right in one row, each XOffsetGap after the previous one.
                // nextOffset ends up as the last button's height, which pushes the list below the
                // row.
                for (int i = 0, l = Teams.Length; i < l; i++)
                {
                    Button button = AddButton(GetTeamName(i));
                    button.Position = location;
                    location.X += button.Width + XOffsetGap;
                    nextOffset = button.Height;
                }

                MenuEntry.Link(true, MenuEntries.ToArray());

                // In multiplayer the list starts below the buttons plus two gaps. In single player
                // no buttons are added, so only the one further gap applies.
                yOffset += nextOffset + XOffsetGap * 2;
            }
            yOffset += XOffsetGap;

            // The list fills the rest of the inner area below that offset, inset by XOffsetGap on
            // the left and right.
            Rectangle bounds = new Rectangle(
                InnerBounds.X + XOffsetGap,
                (int)yOffset,
                InnerBounds.Width - XOffsetGap * 2,
                InnerBounds.Bottom - (int)yOffset);


            _teamStatsList = new MenuEntryList(Font) { Bounds = bounds };

            MenuBackground background = new MenuBackground(bounds);
            _teamStatsList.SetBackground(background);

            // Shows the first team. If there is no entry at index 0, Toggle leaves the title unset
            // and only rebuilds the list.
            Toggle(0);
        }

        private string GetTeamName(int teamId)
        {
            TeamInfo teamInfo = GameSettings.GetTeamInfo(teamId);
            // Falls back to the one-based team number when no team info exists; for example, team
            // 0 becomes "Team 1".
            return string.Format("Team {0}", teamInfo != null ? teamInfo.Name : (teamId + 1).ToString());
        }

        protected override void DrawDisplayButtons()
        {
            // Display buttons are drawn only at the end of a single-player match.
            if (_isSinglePlayer && _isEnd)
            {
                base.DrawDisplayButtons();
            }
        }

        protected override void ResetScreen()
        {
            base.ResetScreen();

            // Toggle needs _teamStatsList, which LoadContent creates, so the refresh is skipped
            // until the screen is loaded.
            if (IsLoaded)
            {
                Toggle(_teamIndex);

                if (!_isSinglePlayer)
                {
                    MenuIndex = _teamIndex;
                }
            }
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            if (_isSinglePlayer)
            {
                AddDisplayButton(XboxButtonType.Button_B, "exit");
            }
        }

        /// <summary>
        /// Selects a team. For an index with a matching entry, it unmarks the previous button,
        /// marks the new one, and builds the title from the team name and score. For any other
        /// index it still stores _teamIndex and rebuilds the list, but leaves the title as it was.
        /// </summary>
        private void Toggle(int buttonIndex)
        {
            _teamIndex = buttonIndex;

            ArenaController game = GameManager.Game.GameController as ArenaController;
            if (MenuEntries.Count > buttonIndex && buttonIndex > -1)
            {
                Button button = MenuEntries[buttonIndex] as Button;
                if (_button != null)
                {
                    _button.IsToggled = false;
                }
                button.IsToggled = true;

                _button = button;

                int score = 0;
                // The score falls back to 0 when there is no arena controller, no score array, or
                // no score for this index; otherwise it is cast to int for display.
                if (game != null && game.TeamScore != null && buttonIndex < game.TeamScore.Length)
                {
                    score = (int)game.TeamScore[buttonIndex];
                }

                _teamTitle = string.Format("{0}  ---  {1} pts", GetTeamName(buttonIndex), score);

                MenuIndex = buttonIndex;
            }

            UpdateList();
        }

        /// <summary>
        /// Rebuilds the list from scratch. It adds the title if one is set, then a StatsText built
        /// with no player and the flag true, then the rows, sorted by points from highest to
        /// lowest.
        /// </summary>
        private void UpdateList()
        {
            _teamStatsList.Clear();

            if (!string.IsNullOrEmpty(_teamTitle))
            {
                _teamStatsList.Add(
                    new Text(TitleFont, _teamTitle)
                );
            }

            _teamStatsList.Add(
                new StatsText(Font, null, _teamStatsList.Bounds.Width, true)
                );

            List<StatsText> texts = new List<StatsText>();
            foreach (PlayerInfo player in Teams[_teamIndex])
            {
                texts.Add(new StatsText(Font, player, _teamStatsList.Bounds.Width, false));
            }

            // In multiplayer, one extra row is built from the whole team list.
            if (!_isSinglePlayer)
            {
                texts.Add(new StatsText(Font, Teams[_teamIndex], _teamStatsList.Bounds.Width));
            }

            // The team row is sorted together with the player rows, so its place depends on its
            // points like any other row.
            foreach (StatsText text in texts.OrderByDescending(x => x.Points))
            {
                _teamStatsList.Add(text);
            }


            _teamStatsList.RefreshList();
        }

        public override void HandleClick(Button button)
        {
            // The button argument is ignored; the current MenuIndex decides which team is shown.
            Toggle(MenuIndex);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Every two seconds the title's score is refreshed and the list is rebuilt, even when
            // nothing has changed.
            if (DateTime.Now >= _time.AddMilliseconds(UpdateTime))
            {
                ArenaController game = GameManager.Game.GameController as ArenaController;
                if (!string.IsNullOrEmpty(_teamTitle) && game != null && game.TeamScore != null &&
                    _teamIndex > -1 && _teamIndex < game.TeamScore.Length)
                {
                    _teamTitle = string.Format("{0}  ---  {1} pts", GetTeamName(_teamIndex), (int)game.TeamScore[_teamIndex]);
                }
                UpdateList();
                _time = DateTime.Now;
            }
        }

        protected override void DrawTeams(GameTime gameTime)
        {
            _teamStatsList.Draw(this, gameTime);

            Draw_Victory();
        }

        /// <summary>
        /// Compares only the first two teams' scores, and team 0 wins a tie. For example, scores of
        /// 5 and 5 show VICTORY on team 0's page and DEFEAT on team 1's. Any other team index, or
        /// missing victory conditions, always shows DEFEAT.
        /// </summary>
        protected void Draw_Victory()
        {

            ArenaController game = GameManager.Game.GameController as ArenaController;
            if (game != null && game.MatchOver)
            {
                bool victory = false;
                if (game != null && game.VictoryConditions != null && game.TeamScore != null)
                {
                    if (game.TeamScore[0] >= game.TeamScore[1])
                    {
                        if (_teamIndex == 0)
                        {
                            victory = true;
                        }
                    }
                    else
                    {
                        if (_teamIndex == 1)
                        {
                            victory = true;
                        }
                    }
                }

                if (victory)
                {
                    // The banner is placed 60 pixels left of centre and 100 above the bottom, both
                    // unscaled, while the text itself is drawn at twice the screen scale.
                    Vector2 messagePosition = new Vector2(Bounds.Center.X - 60, Bounds.Bottom - 100);
                    SpriteBatch.DrawShadowString(Font, "VICTORY!",
                        messagePosition, GameScreen.Scale * 2, Color.LimeGreen,
                        TransitionAlpha);
                }
                else
                {
                    Vector2 messagePosition = new Vector2(Bounds.Center.X - 60, Bounds.Bottom - 100);
                    SpriteBatch.DrawShadowString(Font, "DEFEAT...",
                        messagePosition, GameScreen.Scale * 2, Color.Red,
                        TransitionAlpha);
                }
            }

        }

        public void SetTeam(int teamId)
        {
            // Team ids outside the range of menu entries are ignored.
            if (teamId >= 0 && teamId < MenuEntries.Count)
            {
                Toggle(teamId);
            }
        }


        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);

            // Back closes the screen only before SetEnd; after that, this check is skipped.
            if (!_isEnd)
            {
                if (PlayerInputHandler.IsBackButton(input, ControllingPlayer.Value))
                {
                    ExitScreen();
                }
            }
        }
    }
}
