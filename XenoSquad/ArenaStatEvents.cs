/*
 * Keeps per-player counts of game events in one shared instance, which Initialize must create
 * before ArenaEvents is used. IncrementEvent and GatherStats write and read a count by player id
 * and by a key built from event type and subtype. Serialize packs one player's tally, and the two
 * Deserialize methods take a received tally. A tally from an unknown player is stored whole;
 * otherwise selected event types are merged into the local copy. MergeStats reads the event type
 * from the upper 16 bits of each key.
 */
using System;
using System.Collections.Generic;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.ParticleSystems;
using Prilerel.World;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Mobs;
using XenoSquad.GameObjects.Player;

namespace XenoSquad
{
    public class ArenaStatEvents
    {
        /// <summary>
        /// Stays null until Initialize runs.
        /// </summary>
        public static ArenaStatEvents ArenaEvents;

        public static void Initialize()
        {
            // Calling Initialize again replaces the instance and drops every tally gathered so
            // far.
            ArenaEvents = new ArenaStatEvents();
        }

        /// <summary>
        /// Entries are added on the first increment, serialize or receive for a player and are
        /// never removed here.
        /// </summary>
        Dictionary<int, Tally_Player> PlayerTallies = new Dictionary<int, Tally_Player>();

        public void IncrementEvent(Int32 playerId, ExoDroneEventType eventType)
        {
            // Subtype 0 stands for "no subtype", so the two-argument GatherStats reads this same
            // counter.
            IncrementEvent(playerId, eventType, 0);
        }

        public void IncrementEvent(Int32 playerId, ExoDroneEventType eventType, Int32 subType)
        {
            uint key = Tally_Player.Key(eventType, subType);

            Tally_Player tallyPlayer;
            if (!PlayerTallies.TryGetValue(playerId, out tallyPlayer))
            {
                tallyPlayer = new Tally_Player(playerId);
                PlayerTallies[playerId] = tallyPlayer;
            }

            int count = 0;
            // A missing key leaves count at 0, so the first event stores 1 and the second stores
            // 2.
            tallyPlayer.PlayerTally.TryGetValue(key, out count);
            count++;

            tallyPlayer.PlayerTally[key] = count;
        }

        public int GatherStats(Int32 playerId, ExoDroneEventType eventType)
        {
            return GatherStats(playerId, eventType, 0);
        }

        public int GatherStats(Int32 playerId, ExoDroneEventType eventType, Int32 subType)
        {
            uint key = Tally_Player.Key(eventType, subType);

            Tally_Player tallyPlayer;
            // Unlike IncrementEvent, a read for an unseen player creates no tally and gives 0.
            if (!PlayerTallies.TryGetValue(playerId, out tallyPlayer))
            {
                return 0;
            }

            int count = 0;
            tallyPlayer.PlayerTally.TryGetValue(key, out count);

            return count;
        }

        public Tally_Player GetPlayerTally(int uniqueId)
        {
            Tally_Player tally = null;
            // Gives null for a player with no tally, so callers must check before use.
            if (!PlayerTallies.TryGetValue(uniqueId, out tally))
            {
                return null;
            }

            return tally;
        }

        public void MergeStats(Tally_Player orig, Tally_Player tp, ExoDroneEventType type)
        {
            int sentType = (int)type;
            foreach (uint key in tp.PlayerTally.Keys)
            {
                // Keeps only entries whose upper 16 bits match the type, overwriting local values
                // with the received ones.
                int decodedType = (int)(key >> 16);
                if (decodedType == sentType)
                {
                    // Only keys present in tp change; local entries of that type that tp lacks
                    // keep their values.
                    orig.PlayerTally[key] = tp.PlayerTally[key];
                }
            }
        }

        /// <summary>
        /// Creates an empty tally if missing, so an unseen player still sends a valid buffer.
        /// </summary>
        public DynamicCustomBinaryBuffer Serialize(int playerID)
        {
            Tally_Player tp;
            if (!PlayerTallies.TryGetValue(playerID, out tp))
            {
                tp = new Tally_Player(playerID);
                PlayerTallies[playerID] = tp;
            }

            return tp.Serialize();
        }

        public void Deserialize_FromClient(DynamicCustomBinaryBuffer buffer, bool swapBytes)
        {
            Tally_Player tp = Tally_Player.Deserialize(buffer, swapBytes);

            Tally_Player localCopy;
            if (!PlayerTallies.TryGetValue(tp.PlayerID, out localCopy))
            {
                // A first tally from a client is kept whole, with every event type and not only
                // RoundFired.
                PlayerTallies[tp.PlayerID] = tp;
            }
            else
            {
                // Clients send only their RoundFired counts; all other events stay with the host.
                MergeStats(localCopy, tp, ExoDroneEventType.RoundFired);
            }
        }

        public void Deserialize_FromHost(DynamicCustomBinaryBuffer buffer, bool swapBytes)
        {
            Tally_Player tp = Tally_Player.Deserialize(buffer, swapBytes);

            Tally_Player localCopy;
            if (!PlayerTallies.TryGetValue(tp.PlayerID, out localCopy))
            {
                // With no local copy, the host's tally is taken as is, including a client's
                // RoundFired counts.
                PlayerTallies[tp.PlayerID] = tp;
            }
            else
            {
                // The host's own fired rounds come from the host. A client's fired rounds are left
                // as counted locally.
                if (tp.PlayerID == PrilerelNetworkHandler.NetworkHandler.Host.UniqueID)
                {
                    MergeStats(localCopy, tp, ExoDroneEventType.RoundFired);
                }

                // Each call copies one event type; any type not listed in these calls keeps its
                // local counts.
                MergeStats(localCopy, tp, ExoDroneEventType.CritHit);
                MergeStats(localCopy, tp, ExoDroneEventType.HitByRound);
                MergeStats(localCopy, tp, ExoDroneEventType.Killed);
                MergeStats(localCopy, tp, ExoDroneEventType.Kills);
                MergeStats(localCopy, tp, ExoDroneEventType.RoundHit);
                MergeStats(localCopy, tp, ExoDroneEventType.VoxelsRemoved);
                MergeStats(localCopy, tp, ExoDroneEventType.VoxelsSet);
            }
        }
    }
}
