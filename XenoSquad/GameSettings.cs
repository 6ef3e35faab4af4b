/*
 * Holds the game's fixed lookup tables for player classes and team colours, plus a singleton that
 * caches player profiles per gamer tag. InitializeGameSettings must run before
 * GameSettingsSingleton is used. LoadProfile fills the cache, while GetProfile and GetGamerProfile
 * only read it, so a tag that was never loaded yields null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Items;
using XenoSquad.ClassSystem;
using Prilerel.Network;
using Prilerel;

namespace XenoSquad
{
    public class GameSettings
    {
        public const int MaxProfiles = 5;

        #region Player Types Info

        /// <summary>
        /// Keys are powers of two that match each entry's class value, and the third argument is
        /// the experience needed to unlock the class. Icons are read once, when the static fields
        /// initialize, so they take whatever StaticResources holds at that moment.
        /// </summary>
        public static readonly Dictionary<int, PlayerTypeInfo> PlayerTypes = new Dictionary<int, PlayerTypeInfo> 
        {
            { 1, new PlayerTypeInfo(1, "Marine", 0, StaticResources.ClassIcon.Marine) },
            { 2, new PlayerTypeInfo(2, "Engineer", 0, StaticResources.ClassIcon.Engineer) },
            { 4, new PlayerTypeInfo(4, "Recon", 0, StaticResources.ClassIcon.Scout) },
            { 8, new PlayerTypeInfo(8, "Medic", 200, StaticResources.ClassIcon.Medic) },
            { 16, new PlayerTypeInfo(16, "Commander", 1000, StaticResources.ClassIcon.Commander) },
        };

        #endregion Player Types Info

        #region TEAM INFO
        public static readonly Vector4 BlueTeam = new Vector4(0.2f, 0.2f, 1f, 1f);
        public static readonly Vector4 RedTeam = new Vector4(1f, 0.2f, 0.2f, 1f);
        /// <summary>
        /// Indexed by team id 0 to 3; GetTeamInfo returns null for any other id.
        /// </summary>
        private static readonly Dictionary<int, TeamInfo> _teamInfo = new Dictionary<int, TeamInfo>
        {
            { 0, new TeamInfo("Blue", Color.Cyan) },
            { 1, new TeamInfo("Red", Color.FromNonPremultiplied(RedTeam)) },
            { 2, new TeamInfo("Green", Color.Green) },
            { 3, new TeamInfo("Yellow", Color.Yellow) },
        };
        #endregion

        /// <summary>
        /// Keyed by gamer tag with the default string comparer, so tags that differ only in case
        /// are separate entries.
        /// </summary>
        private readonly Dictionary<string, XSProfileData> _playerProfiles = new Dictionary<string, XSProfileData>();

        public static GameSettings GameSettingsSingleton { get; set; }

        public static MapInfo CurrentMap { get; set; }

        public static void InitializeGameSettings()
        {
            GameSettingsSingleton = new GameSettings();
        }

        /// <summary>
        /// A cached profile is returned as is; otherwise a new one is loaded for the tag and
        /// cached, so later calls get the same instance.
        /// </summary>
        public XSProfileData LoadProfile(string gamerTag)
        {
            XSProfileData profile; 

            if(_playerProfiles.TryGetValue(gamerTag, out profile))
            {
                return profile;
            }

            profile = new XSProfileData();
            profile.Load(gamerTag);

            _playerProfiles[gamerTag] = profile;

            return profile;
        }

        public XSProfileData GetProfile(string gamerTag)
        {
            if (!_playerProfiles.ContainsKey(gamerTag))
            {
                return null;
            }

            return _playerProfiles[gamerTag];
        }

        /// <summary>
        /// Null when there is no local network gamer, or when that gamer's profile was never loaded
        /// through LoadProfile.
        /// </summary>
        public XSProfileData GetGamerProfile()
        {
            PrilerelNetworkGamer thisGamer = PrilerelNetworkHandler.NetworkHandler.ThisGamer;

            if (thisGamer == null)
            {
                return null;
            }

            return GetProfile(thisGamer.Gamertag);
        }

        public static TeamInfo GetTeamInfo(int teamId)
        {
            TeamInfo info;

            if (!_teamInfo.TryGetValue(teamId, out info))
            {
                return null;
            }

            return info;
        }
    }

    public class TeamInfo
    {
        public string Name { get; private set; }
        public Color TeamColor { get; private set; }

        public TeamInfo(string name, Color teamColor)
        {
            this.Name = name;
            this.TeamColor = teamColor;
        }
    }

    public class PlayerTypeInfo
    {
        public byte Class { get; private set; }

        public string Text { get; private set; }

        public int ExperienceUnlock { get; private set; }

        public Texture2D Icon { get; private set; }

        /// <summary>
        /// type is stored as Class; the PlayerTypes table passes its own key here.
        /// </summary>
        public PlayerTypeInfo(byte type, string text, int unlock, Texture2D icon)
        {
            this.Class = type;
            this.Text = text;
            this.ExperienceUnlock = unlock;
            this.Icon = icon;
        }
    }

    public class MapInfo
    {
        public string Name { get; set; }
        public int MapId { get; set; }
        public int VictoryConditionsIndex { get; set; }
        public MapInfo()
        { }
    }
}
