/*
 * Maps local controller slots to player objects so a gamer tag can be looked up by controller
 * index, with a fixed fallback name when the index is null or has no registered player.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;

namespace Prilerel.GameObjects
{
    public class PlayerManager
    {
        private const string NoPlayer = "No Player";

        private readonly Dictionary<int, PrilerelPlayer> _localPlayers = new Dictionary<int, PrilerelPlayer>();

        public string GetPlayerName(PlayerIndex? playerIndex)
        {
            // Start with No Player by default.
            string playerName = NoPlayer;

            PrilerelPlayer player;
            if (playerIndex != null && _localPlayers.TryGetValue((int)playerIndex, out player))
            {
                playerName = player.GamerTag;
            }

            return playerName;
        }

        public void AddPlayer(PrilerelPlayer player, PlayerIndex index)
        {
            // The indexer assignment replaces any player already registered on that slot instead
            // of throwing.
            _localPlayers[(int)index] = player;
        }
    }
}
