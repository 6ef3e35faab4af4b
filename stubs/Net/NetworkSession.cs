// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net.NetworkSession, AvailableNetworkSession and
// AvailableNetworkSessionCollection. A session lives in this process: Create makes one with the
// local signed-in gamer as host, Find lists the open sessions of this process, Join adds the local
// signed-in gamer to one, AddLocalGamer another signed-in gamer. StartGame/EndGame change SessionState; the session events are raised
// from Update. No invite arrives by itself: only a test's own AcceptInvite call accepts one, for the
// inviter's session, which JoinInvited then joins as Join does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        static readonly List<NetworkSession> _openSessions = new List<NetworkSession>();

        readonly NetworkSessionType _type;
        readonly int _maxGamers;
        readonly NetworkSessionProperties _properties;
        readonly List<LocalNetworkGamer> _gamers = new List<LocalNetworkGamer>();
        readonly Queue<Action> _events = new Queue<Action>();
        int _nextId = 1;

        static NetworkSession _invitedTo;

        // Raised only by AcceptInvite.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        NetworkSession(NetworkSessionType type, int maxGamers, NetworkSessionProperties properties)
        {
            _type = type;
            _maxGamers = maxGamers;
            _properties = properties ?? new NetworkSessionProperties();
            LocalGamers = new GamerCollection<LocalNetworkGamer>(_gamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(new List<NetworkGamer>());
            SessionState = NetworkSessionState.Lobby;
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            return Create(sessionType, maxLocalGamers, maxGamers, 0, null);
        }

        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession(sessionType, maxGamers, sessionProperties);
            session.Host = session.AddLocalGamer(Gamer.SignedInGamers[PlayerIndex.One], true);
            lock (_openSessions) _openSessions.Add(session);
            return session;
        }

        /// <summary>The open sessions of this process of that type that take a new gamer.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            lock (_openSessions)
                foreach (NetworkSession session in _openSessions)
                    if (session._type == sessionType && session.CanJoin && session._properties.Matches(searchProperties))
                        found.Add(new AvailableNetworkSession(session));
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Adds the local signed-in gamer to the found session and returns it.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession session = availableSession.Session;
            if (!session.CanJoin)
                throw new InvalidOperationException("The session no longer takes new gamers.");
            session.AddLocalGamer(Gamer.SignedInGamers[PlayerIndex.One], false);
            return session;
        }

        /// <summary>
        /// The local signed-in gamer accepts the inviter's invite to its session; raises InviteAccepted
        /// on the caller's thread. The invite is for the current session when the local gamer is in it
        /// besides the inviter (every gamer here is local; the inviter stands for the other machine).
        /// </summary>
        public static void AcceptInvite(NetworkGamer inviter)
        {
            _invitedTo = inviter.Session;
            bool current = _invitedTo.GamersNow().Exists(g => g != inviter && g.SignedInGamer == Gamer.SignedInGamers[PlayerIndex.One]);
            InviteAccepted?.Invoke(null, new InviteAcceptedEventArgs(current));
        }

        /// <summary>Adds the local signed-in gamer to the session of the accepted invite, as Join does.</summary>
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            if (_invitedTo == null)
                throw new InvalidOperationException("No invite has been accepted.");
            return Join(new AvailableNetworkSession(_invitedTo));
        }

        public NetworkSessionState SessionState { get; private set; }
        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }
        public NetworkGamer Host { get; private set; }
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        /// <summary>Always empty: every gamer of a session in this process is local.</summary>
        public GamerCollection<NetworkGamer> RemoteGamers { get; private set; }

        bool IsDisposed;

        bool CanJoin
        {
            get
            {
                lock (_gamers)
                    return !IsDisposed && _gamers.Count < _maxGamers
                        && (SessionState == NetworkSessionState.Lobby || (SessionState == NetworkSessionState.Playing && AllowJoinInProgress));
            }
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            lock (_gamers) return _gamers.Find(g => g.Id == gamerId);
        }

        public void ResetReady()
        {
            foreach (LocalNetworkGamer gamer in GamersNow())
                gamer.IsReady = false;
        }

        public void StartGame()
        {
            SessionState = NetworkSessionState.Playing;
            Raise(() => GameStarted?.Invoke(this, new GameStartedEventArgs()));
        }

        public void EndGame()
        {
            SessionState = NetworkSessionState.Lobby;
            Raise(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
        }

        /// <summary>Raises the events of what happened since the last Update.</summary>
        public void Update()
        {
            while (true)
            {
                Action raise;
                lock (_events)
                {
                    if (_events.Count == 0) return;
                    raise = _events.Dequeue();
                }
                raise();
            }
        }

        /// <summary>Ends the session: every gamer leaves it and Find no longer lists it.</summary>
        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            SessionState = NetworkSessionState.Ended;
            lock (_openSessions) _openSessions.Remove(this);
            foreach (LocalNetworkGamer gamer in GamersNow())
                gamer.HasLeftSession = true;
        }

        internal List<LocalNetworkGamer> GamersNow()
        {
            lock (_gamers) return new List<LocalNetworkGamer>(_gamers);
        }

        internal int GamerCount
        {
            get { lock (_gamers) return _gamers.Count; }
        }

        /// <summary>Another signed-in gamer of this machine joins the session.</summary>
        public void AddLocalGamer(SignedInGamer gamer)
        {
            AddLocalGamer(gamer, false);
        }

        LocalNetworkGamer AddLocalGamer(SignedInGamer signedInGamer, bool isHost)
        {
            LocalNetworkGamer gamer;
            lock (_gamers)
            {
                gamer = new LocalNetworkGamer(this, signedInGamer, (byte)_nextId++, isHost);
                _gamers.Add(gamer);
            }
            Raise(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
            return gamer;
        }

        /// <summary>The gamer leaves; when the host leaves, the session ends.</summary>
        internal void RemoveGamer(NetworkGamer gamer)
        {
            lock (_gamers)
                if (!_gamers.Remove((LocalNetworkGamer)gamer)) return;
            gamer.HasLeftSession = true;
            Raise(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer)));
            if (gamer == Host)
            {
                SessionState = NetworkSessionState.Ended;
                lock (_openSessions) _openSessions.Remove(this);
                Raise(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
            }
        }

        void Raise(Action raise)
        {
            lock (_events) _events.Enqueue(raise);
        }
    }

    /// <summary>A session of this process that Find listed.</summary>
    public sealed class AvailableNetworkSession
    {
        internal AvailableNetworkSession(NetworkSession session) { Session = session; }

        internal NetworkSession Session { get; private set; }
        public string HostGamertag { get { return Session.Host.Gamertag; } }
        public int CurrentGamerCount { get { return Session.GamerCount; } }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions) { }

        // The list holds nothing to release.
        public void Dispose() { }
    }
}
