/*
 * Keeps a registry of network gamers keyed by UniqueID. In this class, every read and write of the
 * dictionary happens inside a lock on one shared object. Queries return either a single gamer or a
 * fresh list copy, so callers can iterate without holding the lock. Adding a gamer whose ID is
 * already registered overwrites the earlier entry. ReplaceGamers rebuilds the whole set and
 * carries each surviving gamer's Tag over to its new object.
 */
using System.Collections.Generic;

namespace Prilerel.Network
{
    public class PrilerelNetworkGamers
    {
        protected object _lock = new object();

        protected Dictionary<int, PrilerelNetworkGamer> _gamers = new Dictionary<int, PrilerelNetworkGamer>();


        public int Count
        {
            get
            {
                int result;
                lock (_lock)
                {
                    result = _gamers.Count;
                }
                return result;
            }
        }

        /// <summary>
        /// This assumes the local gamer is one of the registered entries; with an empty registry it
        /// yields -1.
        /// </summary>
        public int RemoteGamers
        {
            get
            {
                return Count - 1;
            }
        }

        /// <summary>
        /// Register gamers on the network
        /// </summary>
        /// <param name="gamer"></param>
        public void AddGamer(PrilerelNetworkGamer gamer)
        {
            lock (_lock)
            {
                // Indexer assignment is used instead of Add, so a duplicate UniqueID replaces the
                // stored gamer rather than throwing.
                _gamers[gamer.UniqueID] = gamer;
            }
        }

        /// <summary>
        /// Remove a network gamer.
        /// </summary>
        /// <param name="gamer"></param>
        /// <returns></returns>
        public bool RemoveGamer(PrilerelNetworkGamer gamer)
        {
            if (gamer == null)
            {
                return false;
            }

            bool removed;
            lock (_lock)
            {
                // Removal is by UniqueID, not object identity, so a different object with the same
                // ID still removes the registered entry.
                removed = _gamers.Remove(gamer.UniqueID);
            }

            return removed;
        }

        /// <summary>
        /// Find gamer with matching ID 
        /// </summary>
        /// <param name="uniqueID"></param>
        /// <returns></returns>
        public PrilerelNetworkGamer FindGamer(int uniqueID)
        {
            PrilerelNetworkGamer gamer;
            lock (_lock)
            {
                // TryGetValue leaves gamer null when the ID is absent, so a miss returns null.
                _gamers.TryGetValue(uniqueID, out gamer);
            }

            return gamer;
        }

        /// <summary>
        /// Find gamer with matching gamer Tag
        /// </summary>
        /// <param name="gamerTag"></param>
        /// <returns></returns>
        public PrilerelNetworkGamer FindGamer(string gamerTag)
        {
            lock (_lock)
            {
                // This is a linear scan using ordinal string equality; if several gamers share a
                // tag, the first one the dictionary enumerates is returned.
                foreach (PrilerelNetworkGamer gamer in _gamers.Values)
                {
                    if (gamer.Gamertag == gamerTag)
                    {
                        return gamer;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Remove all gamers
        /// </summary>
        public void Flush()
        {
            lock (_lock)
            {
                // A new dictionary is assigned instead of clearing the old one, so any reference
                // taken earlier still sees the old entries.
                _gamers = new Dictionary<int, PrilerelNetworkGamer>();
            }
        }


        public void ReplaceGamers(List<PrilerelNetworkGamer> gamers)
        {
            lock(_lock)
            {
                // The old dictionary is kept so tags can still be read after Flush swaps in an
                // empty one.
                Dictionary<int, PrilerelNetworkGamer> oldGamers = _gamers;
                // C# locks are re-entrant, so calling Flush while already holding _lock does not
                // deadlock.
                Flush();

                foreach (PrilerelNetworkGamer g in gamers)
                {
                    //This transfers the tag to the new gamer object
                    PrilerelNetworkGamer old;
                    if(oldGamers.TryGetValue(g.UniqueID,out old))
                    {
                        g.Tag = old.Tag;
                    }
                    // Gamers missing from the new list are dropped. If the input list holds
                    // duplicate UniqueIDs, the last one is the one stored.
                    _gamers[g.UniqueID] = g;
                }

                return;
            }
        }

        /// <summary>
        /// Get all remote gamers.
        /// </summary>
        /// <returns></returns>
        public IList<PrilerelNetworkGamer> GetRemoteGamers()
        {
            IList<PrilerelNetworkGamer> players = new List<PrilerelNetworkGamer>();

            lock (_lock)
            {
                foreach (PrilerelNetworkGamer gamer in _gamers.Values)
                {
                    // Each entry whose ID differs from
                    // PrilerelNetworkHandler.NetworkHandler.ThisGamer's ID counts as remote; that
                    // property is read once per entry while the lock is held.
                    if (gamer.UniqueID != PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)
                    {
                        players.Add(gamer);
                    }
                }
            }

            return players;
        }

        public List<PrilerelNetworkGamer> GetAllGamers()
        {
            List<PrilerelNetworkGamer> allGamers = new List<PrilerelNetworkGamer>();

            lock (_lock)
            {
                foreach (PrilerelNetworkGamer gamer in _gamers.Values)
                {
                    allGamers.Add(gamer);
                }
            }

            return allGamers;
        }
    }
}
