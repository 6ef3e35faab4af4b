/*
 * Builds one scoreboard row in one of three forms: a single player's figures, fixed column labels
 * for the header, or totals summed over a list of players. The player and summary constructors
 * gather raw counts from ArenaEvents by each player's UniqueId and pass them to SetStats, which
 * turns them into the display strings. Draw then writes those strings left to right in fixed
 * columns, so the header labels must follow the same column order as the stat fields. Points
 * carries the row's kill count for player rows and -1 for the summary row.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Helpers;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

namespace XenoSquad.Screens
{
	using static XenoSquad.ArenaStatEvents;

	/// <summary>
	/// One scoreboard row: a player's stats, the column header, or a summary row totalling several
	/// players.
	/// </summary>
	public class StatsText : Text
	{
		#region Properties

		public float Points { get; private set; }

		#endregion

		#region Fields

		PlayerInfo _playerInfo;
		int _gap;

		string _name;
		string _kills;
		string _fired;
		string _hits;
		string _killed;
		string _killRatio;
		string _accuracy;

		bool _isSummary;

		#endregion

		public StatsText(SpriteFont font, PlayerInfo playerInfo, int width, bool header)
			: base(font, "StatsText")
		{
			if (!header)
			{
				_name = playerInfo.Name;
				_playerInfo = playerInfo;
				Text = playerInfo.Name;
				UpdateText();
			}
			else
			{
				_name = string.Empty;
				_kills = "Kills";
				_fired = "Fired";
				_hits = "Hits";
				_accuracy = "Acc.";
				_killed = "Deaths";
				_killRatio = "K/D Ratio";
				UpdateEntry();
			}
			// The row is split into eighths. The name takes two, and each of the six stat columns
			// takes one.
			_gap = width / 8;

			Width = width;
		}

		public StatsText(SpriteFont font, List<PlayerInfo> playerInfoList, int width) : base(font, "StatsText")
		{
			if (playerInfoList != null)
			{
				_name = "Summary    -------------";
				Text = "Summary    -------------";

				_isSummary = true;

				SetSummaryText(playerInfoList);
			}

			// For a width of 800, _gap is 100, so kills start 200 pixels right of the row's
			// position and accuracy starts 700 pixels right.
			_gap = width / 8;

			Width = width;
		}


		void UpdateText()
		{
			// The four counts are read once, when the row is built; later events do not change
			// this row's text.
			int kills = ArenaEvents.GatherStats(_playerInfo.UniqueId, ExoDroneEventType.Kills);
			int fired = ArenaEvents.GatherStats(_playerInfo.UniqueId, ExoDroneEventType.RoundFired);
			int hits = ArenaEvents.GatherStats(_playerInfo.UniqueId, ExoDroneEventType.RoundHit);
			int deaths = ArenaEvents.GatherStats(_playerInfo.UniqueId, ExoDroneEventType.Killed);

			Points = kills;

			SetStats(kills, deaths, fired, hits);
		}

		void SetStats(int kills, int deaths, int fired, int hits)
		{
			_kills = kills.ToString();
			_killed = deaths.ToString();
			_fired = fired.ToString();
			_hits = hits.ToString();
			_accuracy = "n/a";

			// A player who fired nothing keeps "n/a", which also keeps the division below away
			// from zero.
			if (fired > 0)
				_accuracy = string.Format("{0}%", hits * 100 / fired);

			float killRatio = 0;
			// With kills but no deaths the ratio shows 1. With no kills it shows 0. For example, 3
			// kills and 2 deaths shows 1.500.
			if (kills != 0)
				killRatio = deaths > 0 ? kills / (float)deaths : 1;

			_killRatio = string.Format("{0:0.000}", killRatio);
		}

		void SetSummaryText(List<PlayerInfo> playerInfoList)
		{
			var kills = 0;
			var fired = 0;
			var hits = 0;
			var deaths = 0;

			// The summary row gets -1 rather than the total of its players' kills.
			Points = -1;

			// Each stat is summed over every player in the list before the shared formatting in
			// SetStats runs.
			foreach (var player in playerInfoList)
			{
				kills += ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.Kills);
				fired += ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.RoundFired);
				hits += ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.RoundHit);
				deaths += ArenaEvents.GatherStats(player.UniqueId, ExoDroneEventType.Killed);
			}

			SetStats(kills, deaths, fired, hits);
		}

		public override void Draw(MenuScreen screen, GameTime gameTime)
		{
			var position = Position;
			var spriteBatch = screen.SpriteBatch;
			var alpha = screen.TransitionAlpha;
			var forcolor = _isSummary ? Color.Yellow : Color.White;

			spriteBatch.DrawShadowString(Font, StringCleaner.GetCleanString(_name, Font), position, MenuEntry.Scale, forcolor, alpha);

			// The name column is two gaps wide; each stat column after it is one gap wide.
			position.X = position.X + _gap * 2;
			// The order here is kills, deaths, K/D ratio, fired, hits, accuracy, which differs
			// from the order the counts are gathered in.
			spriteBatch.DrawShadowString(Font, _kills, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
			spriteBatch.DrawShadowString(Font, _killed, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
			spriteBatch.DrawShadowString(Font, _killRatio, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
			spriteBatch.DrawShadowString(Font, _fired, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
			spriteBatch.DrawShadowString(Font, _hits, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
			spriteBatch.DrawShadowString(Font, _accuracy, position, MenuEntry.Scale, forcolor, alpha);

			position.X = position.X + _gap;
		}
	}
}
