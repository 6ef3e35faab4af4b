/*
 * Keeps the host's saved record of player names mapped to numeric unique IDs, plus a list of
 * banned names, and persists it through BaseIO's Load and Save under the "Host" file name.
 * LoadPlayers must run first with a non-empty directory: it loads into a new instance, puts it in
 * the static HostInfo, and keeps the directory in a static field for later saves.
 * AddExternalSerialization and Deserialize(XElement) write and read a PlayerData element with
 * Players and Banned children. GetUniqueId, BanPlayer and UnbanPlayer change the lists under _lock
 * and save right away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Prilerel.Network;

namespace Prilerel.Network.IO
{
    public class HostIO : Prilerel.IO.BaseIO
    {
        public static HostIO HostInfo = new HostIO();
        private static string _baseDirectory = String.Empty;

        public static void LoadPlayers(string baseDirectory)
        {
            // The directory is stored even when it is null or empty. In that case HostInfo stays
            // as it was and Unload skips saving.
            _baseDirectory = baseDirectory;
            if (_baseDirectory != null && _baseDirectory != String.Empty)
            {
                HostIO io = new HostIO();

                io.Load(baseDirectory);

                // HostInfo is replaced only after Load returns, so a load that throws leaves the
                // previous instance in place.
                HostInfo = io;
            }
        }

        public static void SaveAndClear()
        {
            HostInfo.Unload();
        }
        
        /// <summary>
        /// Only saves. The in-memory player and ban lists are left unchanged.
        /// </summary>
        private void Unload()
        {
            if (_baseDirectory != null && _baseDirectory != String.Empty)
            {
                lock (_lock)
                {
                    Save(_baseDirectory);
                }
            }
        }

        readonly Dictionary<string, int> _playerList = new Dictionary<string, int>();
        readonly List<string> _bannedList = new List<string>();

        readonly Object _lock = new Object();

        public static List<string> GetBannedPlayers()
        {
            // Returns a copy, so callers can change the result without affecting the stored ban
            // list.
            return new List<string>(HostInfo._bannedList);
        }

        protected override string Filename { get { return "Host"; } }

        protected override string XmlItems { get { return "PlayerData"; } }

        protected override bool AdditionalSave { get { return true; } }

        #region Serializable Methods

        /// <summary>
        /// Does nothing. The data arrives through the XElement overload instead.
        /// </summary>
        protected override void Deserialize(Object deserialized)
        {
        }

        protected override void AddExternalSerialization(XElement root)
        {
            XElement element = new XElement(XmlItems);
            root.Add(element);

            XElement playerList = new XElement("Players");
            element.Add(playerList);

            foreach (KeyValuePair<string, int> p in _playerList)
            {
                playerList.Add(new XElement("player",
                    new XAttribute("name", p.Key),
                    new XAttribute("uniqueID", p.Value)
                ));
            }

            XElement bannedList = new XElement("Banned");
            element.Add(bannedList);

            foreach (string p in _bannedList)
            {
                bannedList.Add(new XElement("player",
                    new XAttribute("name", p)
                ));
            }
        }

        protected override void Deserialize(XElement element)
        {
            XElement players = element.Element("Players");

            int n = 0;

            foreach (XElement e in players.Elements())
            {
                int uniquieId = XmlUtils.GetIntAttribute(e, "uniqueID");

                // An ID of 0 is replaced by the element's 1-based position. For example, a third
                // player element with uniqueID 0 gets 3.
                if (uniquieId == 0)
                {
                    uniquieId = (n + 1);
                }

                string name = XmlUtils.GetAttribute(e, "name");

                // If a name appears twice, the later element's ID overwrites the earlier one.
                _playerList[name] = uniquieId;

                n++;
            }

            XElement bans = element.Element("Banned");

            foreach (XElement e in bans.Elements())
            {
                _bannedList.Add(XmlUtils.GetAttribute(e, "name"));
            }
        }
        #endregion

        public int GetUniqueId(string player)
        {
            int uniueId;

            lock (_lock)
            {
                uniueId = 0;
                // A name not yet seen gets an ID and is saved immediately. A known name returns
                // its stored ID without saving.
                if (!_playerList.TryGetValue(player, out uniueId))
                {
                    //If the player is not the host
                    if (PrilerelNetworkHandler.NetworkHandler.Host.Gamertag != player)
                    {
                        // A new non-host name gets one more than the highest stored ID. Stored IDs
                        // 1, 2 and 5 give 6, and an empty list gives 1.
                        foreach (int i in _playerList.Values)
                        {
                            uniueId = Math.Max(uniueId, i);
                        }
                        uniueId++;
                    }
                    else
                    {
                        // The host's gamertag always maps to 0.
                        uniueId = 0;
                    }
                    _playerList[player] = uniueId;

                    Save(_baseDirectory);
                }
            }

            return uniueId; 
        }

        public bool IsBanned(string player)
        {
            return _bannedList.Contains(player);
        }

        public void BanPlayer(string player)
        {
            // A name already banned returns without adding a second entry or saving.
            if (IsBanned(player)) { return; }

            lock (_lock)
            {
                _bannedList.Add(player);
                Save(_baseDirectory);
            }
        }

        public void UnbanPlayer(string player)
        {
            if (!IsBanned(player)) { return; }

            lock (_lock)
            {
                _bannedList.Remove(player);
                Save(_baseDirectory);
            }
        }
    }
}
