// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Gamer, SignedInGamer,
// SignedInGamerCollection, GamerPresence, GamerPresenceMode, SignedInEventArgs, FriendGamer and
// FriendCollection: one local signed-in gamer, whose gamertag is the XENOSQUAD_GAMERTAG setting
// (default "Player1"), signed in on PlayerIndex.One; the gamer has no friends list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection _signedInGamers = new SignedInGamerCollection(
            new SignedInGamer(Environment.GetEnvironmentVariable("XENOSQUAD_GAMERTAG") ?? "Player1", PlayerIndex.One));

        protected Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        public static SignedInGamerCollection SignedInGamers { get { return _signedInGamers; } }

        public string Gamertag { get; private set; }
        public string DisplayName { get { return Gamertag; } }
        public object Tag { get; set; }
    }

    public class SignedInGamer : Gamer
    {
        // Raised by nothing: the one local gamer is signed in from the start.
        public static event EventHandler<SignedInEventArgs> SignedIn;

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex) : base(gamertag)
        {
            PlayerIndex = playerIndex;
            Presence = new GamerPresence();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPresence Presence { get; private set; }

        public FriendCollection GetFriends()
        {
            return new FriendCollection(new List<FriendGamer>());
        }
    }

    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        readonly List<SignedInGamer> _gamers;

        internal SignedInGamerCollection(params SignedInGamer[] gamers)
        {
            _gamers = new List<SignedInGamer>(gamers);
        }

        /// <summary>The gamer signed in on that player index, or null.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return _gamers.Find(g => g.PlayerIndex == index); }
        }

        public IEnumerator<SignedInGamer> GetEnumerator() { return _gamers.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public enum GamerPresenceMode
    {
        AtMenu
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class FriendGamer : Gamer
    {
        public FriendGamer(string gamertag) : base(gamertag) { }
    }

    public class FriendCollection : ReadOnlyCollection<FriendGamer>
    {
        public FriendCollection(IList<FriendGamer> friends) : base(friends) { }
    }
}
