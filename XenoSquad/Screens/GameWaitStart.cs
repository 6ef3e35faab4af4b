/*
 * Pre-match waiting screen that shows the local player's team, the map objective, and the scoring
 * rules for that team. A timer re-polls the local network player so the team appears once it is
 * assigned. DrawScreen lays out the text from top to bottom inside the backplate built by
 * LoadContent. The scoring details are drawn only after a team id is known, because every per-team
 * value is indexed by it.
 */
using System;
using System.Collections.Generic;
using Prilerel;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using Prilerel.TerrainSystem;

namespace XenoSquad.Screens
{
    public class GameWaitStart : TeamDialog
    {
        private ArenaController _controller;
        private Timer _timer;
        private MenuBackground _backplate;
        private TeamInfo _teamInfo;
        private string _objective;
        /// <summary>
        /// A value of -1 means no team yet. It stops DrawScreen before any per-team indexing and
        /// makes the first real team id load its info.
        /// </summary>
        private int _teamId = -1;

        public GameWaitStart(GameController controller) : base("WAITING FOR START")
        {
            TransitionOnTime = TimeSpan.Zero;
            _controller = controller as ArenaController;
            // The timer re-polls the player on each tick. The direct call fills in the team right
            // away if the player is already known.
            _timer = new Timer { Delay = 500, OnTime = UpdatePlayers };
            UpdatePlayers();
        }

        protected override void LoadContent(ContentManager content)
        {
            base.LoadContent(content);
            var yPos = InnerBounds.Y;
            // The backplate is inset by XOffsetGap on both sides and runs from the top of the
            // inner area down to the bottom of the dialog.
            _backplate = new MenuBackground(new Rectangle(InnerBounds.X + XOffsetGap, yPos, InnerBounds.Width - XOffsetGap * 2, Bounds.Bottom - yPos));
        }

        protected override void Update(GameTime gameTime)
        {
            _timer.Update(gameTime);
            base.Update(gameTime);
        }

        private void UpdatePlayers()
        {
            var gamer = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
            var player = gamer == null ? null : gamer.Tag as PrilerelPlayer;
            if (player == null) return;
            // Team info is looked up only when the id changes, not on every poll.
            if (_teamId != player.TeamId)
            {
                _teamInfo = GameSettings.GetTeamInfo(player.TeamId);
                _teamId = player.TeamId;
            }
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            const float lineHeight = 40;
            SpriteFont font = GameFonts.LargeFont;
            const float titleSpacing = 30;
            SpriteFont subFont = GameFonts.MediumFont;
            const int subFontSpacing = 25;

            base.DrawScreen(gameTime);
            _backplate.Draw(SpriteBatch, GameScreen.Scale, Color.White * TransitionAlpha);
            var position = _backplate.InnerLocation;
            // The team line is skipped in single player. "Assigning" is shown in white until team
            // info is found.
            if (GlobalHelpers.IsSinglePlayerMode == false)
            {
                SpriteBatch.DrawShadowString(font, "Team: ", position, GameScreen.Scale, Color.White, TransitionAlpha);
                var message = "Assigning";
                var color = Color.White;
                if (_teamInfo != null)
                {
                    message = _teamInfo.Name;
                    color = _teamInfo.TeamColor;
                }
                var offset = new Vector2(font.MeasureString("Team: ").X, 0);
                SpriteBatch.DrawShadowString(font, message, position + offset, GameScreen.Scale, color, TransitionAlpha);
                position.Y += titleSpacing + (lineHeight * GameScreen.Scale);
            }

            SpriteBatch.DrawShadowString(font, "Objectives", position, GameScreen.Scale, Color.White, TransitionAlpha);
            position.Y += titleSpacing;
            // This is the wrap width. At scale 1 with an inner width of 1100 it is 1060, so the
            // second column below starts 530 further right.
            var length = InnerBounds.Width - (lineHeight * GameScreen.Scale);
            // The objective is wrapped once on the first draw and cached, so a later change in
            // width does not rewrap it.
            if (_objective == null)
            {
                _objective = WordWrapper.WrapText(subFont, _controller.Map.Objective, length);
            }
            position.X += 20 * GameScreen.Scale;
            SpriteBatch.DrawShadowString(subFont, _objective, position, GameScreen.Scale, Color.White, TransitionAlpha);
            position.Y += subFont.MeasureString(_objective).Y;

            var team = _teamId;
            if (team < 0) return;
            // If the condition index is out of range, no scoring details are drawn.
            if (_controller.MapInfo.VictoryConditionsIndex < _controller.Map.VictoryConditions.Count)
            {
                var condition = _controller.Map.VictoryConditions[_controller.MapInfo.VictoryConditionsIndex];
                // This height is saved so the voxel list can start level with the control points,
                // in a second column.
                var posY = position.Y;
                if (condition.ControlPoints.Count > 0)
                    for (int i = 0; i < condition.ControlPoints.Count; i++)
                    {
                        // Each control point shows its name, its conversion value, and its
                        // possession points per second for this team.
                        SpriteBatch.DrawShadowString(GameFonts.MediumFont,
                                                     string.Format("{0} : {1} ({2}/s)",
                                                     condition.ControlPoints[i].Name,
                                                     condition.ControlPoints[i].ConversionValue[team],
                                                     condition.ControlPoints[i].PossessionPointsPerSecond[team]),
                                                     position, GameScreen.Scale,
                                                     Color.Lime, TransitionAlpha);
                        position.Y += subFontSpacing;
                    }

                position.Y += subFontSpacing;
                // Kill points are drawn one blank line below the last control point.
                SpriteBatch.DrawShadowString(GameFonts.MediumFont, string.Format("Kill ({0})", condition.PointsPerKill[team]),
                                             position, GameScreen.Scale, Color.Red, TransitionAlpha);

                // Drawing returns to the top of the scoring block, shifted right by half the wrap
                // width for the voxel column.
                position.Y = posY;
                position.X += length / 2;

                if (condition.VoxelVictoryPoints.Count > 0)
                {
                    // Only voxel types worth points are listed, each shown by its display name and
                    // point value.
                    var points = new List<VoxelPoints>();
                    foreach (var c in condition.VoxelVictoryPoints)
                        if (c.PointValue > 0)
                            points.Add(c);

                    if (points.Count > 0)
                        for (var i = 0; i < points.Count; i++)
                        {
                            if (points[i].PointValue == 0) continue;
                            var voxId = VET_TerrainSystem._voxelCodex.DisplayName[(int)points[i].voxelType];
                            SpriteBatch.DrawShadowString(GameFonts.MediumFont, string.Format("{0} ({1})", voxId, points[i].PointValue),
                                                         position, GameScreen.Scale,
                                                         Color.Yellow, TransitionAlpha);
                            position.Y += subFontSpacing;
                        }
                }

            }
        }

    }
}
