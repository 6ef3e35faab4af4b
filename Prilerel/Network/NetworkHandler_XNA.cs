using System;
using Microsoft.Xna.Framework.GamerServices;
using Prilerel.IO;
using Prilerel.Network.IO;
using Prilerel.Network.NetworkMessages;
using Prilerel.Network.XNA;
using Prilerel.Screens;

#if XBOX
using Microsoft.Xna.Framework.GamerServices;
#endif
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Threading;

namespace Prilerel.Network
{
    public class NetworkHandler_XNA : PrilerelNetworkHandler
    {
        public static class XNANetworkRouter
        {
            public enum XNAMessageType { SoundOff = NetCode.XNA_SOUND_OFF }
        }

        private const int MaxLocalGamers = 1;

        private const string DisconnectedMessage = "You have been disconnected from the network game : {0}";

        private SignedInGamer _signedInGamer;
        private LocalNetworkGamer _networkGamer;
        private NetworkSession _networkSession;
        public NetworkSession Session { get { return _networkSession; } }

        public NetworkSessionType SessionType { get; private set; }

        private List<GamerJoinedEvent> _joinList = new List<GamerJoinedEvent>();

        private bool _invitesSetup = false;

        private EventHandler<SignedInEventArgs> _signedInHandler;


        public NetworkHandler_XNA(int afinityXbox, NetworkSessionType sessionType)
            : base(afinityXbox)
        {
            _packetManager = new PacketManager_XNA();
            _networkGamers = new PrilerelNetworkGamers();
            PrilerelNetworkHandler.MaxGamers = 16;

            SupportsFriends = true;
            SupportsPrivacySettings = true;
            InvitesEnabled = true;
            this.SessionType = sessionType;

        }


        #region Public Methods

        public override List<string> GetFriendList(PlayerIndex playerIndex)
        {
            try
            {
                FriendCollection friends = Gamer.SignedInGamers[playerIndex].GetFriends();
                List<string> exportFriends = new List<string>(friends.Count);
                foreach (var friend in friends)
                {
                    exportFriends.Add(friend.Gamertag);
                }
                return exportFriends;
            }
            catch (Exception)
            { }

            return new List<string>();
        }

        public override void LaunchGame(NetworkGameOptions options)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = options.PrivacySettings;
            properties[1] = options.Difficulty;

            if (CreateSession(options.Host, properties, options.WorldName))
            {
                _networkSession.AllowHostMigration = options.AllowHostMigrations;
                _networkSession.AllowJoinInProgress = !GlobalHelpers.IsCreativeMode && options.AllowJoinsInProgress;
            }
        }

        public override void LaunchGame(GamerPresenceMode mode)
        {
            var session = _networkSession;
            if (session == null) return;
            if (session.SessionState != NetworkSessionState.Lobby) return;

            session.ResetReady();
            session.StartGame();

            foreach (SignedInGamer sGamer in Gamer.SignedInGamers)
            {
                sGamer.Presence.PresenceMode = mode;
            }
        }

        public override void JoinGame(NetworkSessionInfo sessionInfo, Action<bool> onJoin)
        {
            NetworkSessionInfo_XNA session = sessionInfo as NetworkSessionInfo_XNA;

            if (session == null)
            {
                onJoin(false);
                return;
            }
            Func<NetworkSession> jFunc = () =>
            {
                return NetworkSession.Join(session.Session);
            };
            JoinSessionAsynch(jFunc, onJoin);
        }

        /// <summary>
        /// Invokes the Guide.
        /// </summary>
        /// <param name="playerIndex">Player index.</param>
        public override bool ShowInviteMenu(PlayerIndex playerIndex)
        {
            var invitesEnabled = false;
            if (InvitesEnabled)
            {
                try
                {
                    if (_networkSession == null)
                    {
                        _networkSession = NetworkSession.Create(NetworkSessionType.PlayerMatch, 2, 17);
                        _networkSession.AllowJoinInProgress = false;
                    }
                    Guide.ShowGameInvite(playerIndex, null);
                    invitesEnabled = true;
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }
            return invitesEnabled;
        }

        public override void SetupInvites()
        {
            if (!InvitesEnabled || _invitesSetup) return;
            _invitesSetup = true;
            NetworkSession.InviteAccepted += InviteAccepted;
        }

        private void InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (e.IsCurrentSession) return;
            GameManager.Game.ResetForInvite();

            Func<NetworkSession> jFunc = () =>
            {
                return NetworkSession.JoinInvited(MaxLocalGamers);
            };
            JoinSessionAsynch(jFunc, OnInviteJoined);

        }

        private void OnInviteJoined(bool joined)
        {
            if (joined) JoinedGame();
        }


        public bool ResetTHISGamer(PlayerIndex playerIndex)
        {
            SignedInGamer sGamer = Gamer.SignedInGamers[playerIndex];
            if (sGamer != null)
            {
                InitializeThisGamer(sGamer);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Should be kept in sync with ResetTHISGamer(_playerIndex)
        /// </summary>
        private void InitializeThisGamer(SignedInGamer gamer)
        {
            NetworkHandler_XNA handler = PrilerelNetworkHandler.NetworkHandler as NetworkHandler_XNA;
            //We just signed in don't exists any of these
            if (handler._networkGamers.Count != 0)
                handler._networkGamers.Flush();
            MaxGamers = GetMaxGamers(gamer.Gamertag);

            handler._signedInGamer = gamer;
            handler.ThisGamer = new NetworkGamer_XNA(gamer);
            handler.Host = handler.ThisGamer;
            handler._networkGamers.AddGamer(handler.ThisGamer);
        }

        public override int GetMaxGamers(string hostGamertag)
        {
            const int PART_MAX_GAMERS = 16;
            const int FEN_EXTRA_GAMERS = 15;
            const int FULL_MAX_GAMERS = PART_MAX_GAMERS + FEN_EXTRA_GAMERS;

            return (hostGamertag.IsDeveloper()) ? FULL_MAX_GAMERS : PART_MAX_GAMERS;
        }


        public static NetworkGamer GetTarget(string gameTag)
        {
            NetworkGamer_XNA xnaGamer = PrilerelNetworkHandler.NetworkHandler._networkGamers.FindGamer(gameTag) as NetworkGamer_XNA;
            if (xnaGamer == null) return null;
            var target = xnaGamer.XNAGamer as NetworkGamer;
            return target;
        }

        public override void EndGame()
        {
            var session = _networkSession;
            if (session != null)
            {
                if (session.SessionState == NetworkSessionState.Playing)
                {
                    session.EndGame();
                }
            }
        }

        public override bool SignIn(ScreenManager screenManager, PlayerIndex playerIndex, Action action)
        {
            SignedInGamer sGamer = Gamer.SignedInGamers[playerIndex];
            if (sGamer != null)
            {
                InitializeThisGamer(sGamer);
                action();
            }
            else
            {
                if (_signedInHandler != null) SignedInGamer.SignedIn -= _signedInHandler;
                _signedInHandler = delegate(object o, SignedInEventArgs e)
                {
                    SignedInGamer.SignedIn -= _signedInHandler;
                    _signedInHandler = null;
                    InitializeThisGamer(e.Gamer);
                    action();
                };
                SignedInGamer.SignedIn += _signedInHandler;
                try
                {
                    Guide.ShowSignIn(1, false);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    return true;
                }
            }
            return true;

        }

        #endregion


        #region Private Methods

        public override SessionState SessionState
        {
            get
            {
                SessionState state = Network.SessionState.None;
                NetworkSession session = _networkSession;
                if (session == null)
                {
                    state = Network.SessionState.Ended;
                }
                else
                {
                    switch (session.SessionState)
                    {
                        case NetworkSessionState.Lobby:
                            state = Network.SessionState.Lobby;
                            break;
                        case NetworkSessionState.Playing:
                            state = Network.SessionState.Playing;
                            break;
                        default:
                            state = Network.SessionState.Ended;
                            break;
                    }
                }
                return state;
            }
        }
        public override NetworkSessionList GetSessionList()
        {
            if (_networkSession != null)
            {
                _networkSession.Dispose();
                _networkSession = null;
            }

            AvailableNetworkSessionCollection avSessions = null;
            try
            {
                avSessions = NetworkSession.Find(SessionType, MaxLocalGamers, null);
            }
            catch (Exception x)
            {
                Logger.Log(x);
            }

            return new NetworkSessionList_XNA(avSessions);
        }

        public bool CreateSession(object tag, NetworkSessionProperties properties, string worldName)
        {
            HostIO.LoadPlayers(worldName);
            if (IsTrialMode) return false;
            StartManager(true);

            try
            {
                if (_networkSession != null)
                {
                    _networkSession.Dispose();
                    _networkSession = null;
                }
                _networkSession = NetworkSession.Create(SessionType, MaxLocalGamers, MaxGamers, 1, properties);
                _networkSession.AllowHostMigration = false;
                _networkSession.AllowJoinInProgress = true;
                IsNetworkGame = true;

                //Setup local gamers
                foreach (LocalNetworkGamer localGamer in _networkSession.LocalGamers)
                {
                    //Ignore all gamers other than this player
                    if (localGamer.SignedInGamer != _signedInGamer)
                    {
                        continue;
                    }
                    _networkGamer = localGamer;

                    //Create a new Gamer for this player
                    _networkGamers.RemoveGamer(ThisGamer);
                    Host = new NetworkGamer_XNA(localGamer);
                    ThisGamer = Host;
                    _networkGamers.AddGamer(Host);
                    IsHost = true;
                    localGamer.Tag = tag;
                    _networkGamer.IsReady = true;                                       
                }

                _packetManager = new PacketManager_XNA();

                HookSessionEvents();

                AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Gamer_From = ThisGamer, Code = NetworkOpcode.Request });
                _state = NetState.RUNNING;

                return true;
            }
            catch (Exception e)
            {
                _state = NetState.ERROR;
                AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Gamer_From = ThisGamer, Code = NetworkOpcode.Error });
                Logger.Log(e);
            }
            return false;
        }

        private void JoinSessionAsynch(Func<NetworkSession> joinFunc, Action<bool> joinAction)
        {
            Thread netThread = new Thread(new ThreadStart(delegate()
            {
                try
                {
                    StartManager(true);
                    _networkSession = joinFunc();
                    _networkGamers.RemoveGamer(ThisGamer);
                    Host = new NetworkGamer_XNA(_networkSession.Host);
                    _networkGamers.AddGamer(Host);
                    _packetManager = new PacketManager_XNA();
                    HookSessionEvents();
                    IsNetworkGame = true;
                    _state = NetState.RUNNING;
                }
                catch (Exception e)
                {
                    AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetworkOpcode.Error });
                    if (_networkSession != null) _networkSession.Dispose();
                    _networkSession = null;
                    _state = NetState.ERROR;
                    Logger.Log(e);
                }
                finally
                {
                    if (joinAction != null) joinAction(_state == NetState.RUNNING);
                }
            }));
            netThread.Start();
        }

        public override bool HandleSoundOff(NetworkMessage message)
        {
            XNASoundOffMessage xnaMessage = XNASoundOffMessage.UnPackMessage(message);
            Dictionary<byte, int> playerIds = xnaMessage.PlayerIds;
            List<PrilerelNetworkGamer> gamers = new List<PrilerelNetworkGamer>(playerIds.Count);
            foreach (byte networkId in playerIds.Keys)
            {
                int uniqueId = playerIds[networkId];
                if (uniqueId == ThisGamer.UniqueID)
                {
                    gamers.Add(ThisGamer);
                }
                else
                {
                    NetworkGamer gamer = _networkSession.FindGamerById(networkId);
                    if (gamer != null)
                    {
                        gamers.Add(new NetworkGamer_XNA(gamer, uniqueId));
                    }
                }
            }
            this._networkGamers.ReplaceGamers(gamers);

            return true;
        }
        #endregion

        #region Event Handlers
        private void HookSessionEvents()
        {
            _networkSession.GameStarted += GameStarted;
            _networkSession.GameEnded += GameEnded;
            _networkSession.SessionEnded += SessionEnded;
            _networkSession.GamerJoined += GamerJoined;
            _networkSession.GamerLeft += GamerLeft;
        }

        private void GameEnded(object sender, GameEndedEventArgs e)
        {
            AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetworkOpcode.Disconnect });
        }

        private void GameStarted(object sender, GameStartedEventArgs e)
        {
            AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetworkOpcode.MapPullAndClose });
        }

        private void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            RemoveGamer(e.Gamer);
        }

        private void RemoveGamer(NetworkGamer networkGamer)
        {
            PrilerelNetworkGamer toRemove = _networkGamers.FindGamer(networkGamer.Gamertag);
            if (toRemove == null) return;
            _networkGamers.RemoveGamer(toRemove);
            NetworkMessage message = new NetworkMessage()
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = NetworkOpcode.GamerDisconnect,
                Gamer_From = toRemove
            };
            AppendToReceiveQueue(message);
        }

        protected override void CloseGameSession()
        {
            if (_networkSession != null)
            {
                _networkSession.Dispose();
                _networkSession = null;
            }

            if (_packetManager != null)
            {
                _packetManager.Dispose();
            }
            base.CloseGameSession();
            _packetManager = new PacketManager_XNA();
        }

        private void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            lock (_lock)
            {
                _joinList.Add(new GamerJoinedEvent(sender, e));
            }
        }

        private void ProcessJoins(GamerJoinedEvent joinEvent)
        {
            if (joinEvent.Event.Gamer.IsLocal)
            {
                //This is the traverser
                LocalNetworkGamer localGamer = (LocalNetworkGamer)joinEvent.Event.Gamer;
                foreach (NetworkGamer gamer in Session.RemoteGamers)
                {
                    try
                    {
                        localGamer.EnableSendVoice(gamer, false);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
            }
            else
            {
                //This is someone the traverser is interacting with.
                NetworkGamer gamer = joinEvent.Event.Gamer;
                foreach (LocalNetworkGamer localGamer in Session.LocalGamers)
                {
                    try
                    {
                        localGamer.EnableSendVoice(gamer, false);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(e);
                    }
                }
            }

            if (joinEvent.Event.Gamer.IsHost && IsHost) return;
            if (joinEvent.Event.Gamer.IsLocal && joinEvent.Event.Gamer.Gamertag == ThisGamer.Gamertag)
            {
                ThisGamer = new NetworkGamer_XNA(joinEvent.Event.Gamer, -1);
            }

            //Automatically ban players that have been disconnected before
            if (CheckBanned(joinEvent.Event.Gamer.Gamertag))
            {
                joinEvent.Event.Gamer.Kick();
                return;
            }

            //Locally owned player and we need to sync
            if (IsHost)
            {
                int uniqueId = Prilerel.Network.IO.HostIO.HostInfo.GetUniqueId(joinEvent.Event.Gamer.Gamertag);
                NetworkGamer_XNA xnaGamer = new NetworkGamer_XNA(joinEvent.Event.Gamer, uniqueId);
                _networkGamers.AddGamer(xnaGamer);

                NetworkMessage joinMsg = new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetworkOpcode.GamerConnected, Gamer_From = xnaGamer };
                AppendToReceiveQueue(joinMsg);
                SendMessageR(XNASoundOffMessage.PackMessage(_networkGamers));
            }

        }

        public override void RegisterUniqueId(int thisPlayersUniqueId)
        {
            if (ThisGamer != null)
            {
                if (ThisGamer.UniqueID != thisPlayersUniqueId)
                {
                    NetworkGamer_XNA oldGamer = ThisGamer as NetworkGamer_XNA;
                    if (oldGamer != null)
                    {
                        _networkGamers.RemoveGamer(oldGamer);
                        NetworkGamer_XNA newGamer = new NetworkGamer_XNA(oldGamer.XNAGamer, thisPlayersUniqueId);
                        ThisGamer = newGamer;
                        newGamer.Tag = oldGamer.Tag;
                        _networkGamers.AddGamer(newGamer);
                    }
                }
            }
        }


        private void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            string msg;
            switch (e.EndReason)
            {

                case NetworkSessionEndReason.HostEndedSession:
                    msg = string.Format(DisconnectedMessage, "The host has quit the game");
                    break;
                case NetworkSessionEndReason.RemovedByHost:
                    msg = "You have been removed by the host";
                    break;
                default:
                    msg = string.Format(DisconnectedMessage, "Unknown reason");
                    Logger.Log(String.Format("Network Disconnect - Unknown reason : {0}", e.EndReason));
                    break;
            }
            NetworkMessage message = new NetworkMessage()
            {
                BigEndian = NetworkMessage.EndianNess,
                Code = NetworkOpcode.NotificationWindow,
                Object = msg,
            };
            AppendToReceiveQueue(message);

        }

        private void HostChanged(object sender, HostChangedEventArgs e)
        {
            NetworkGamer newHost = e.NewHost;
            PrilerelNetworkGamer confHost = _networkGamers.FindGamer(newHost.Gamertag);
            if (confHost != null)
            {
                Host = confHost;
                RemoveGamer(e.OldHost);
                return;
            }
            GameManager.ResetGame();
        }
        #endregion
        #region Updating
        protected override void Update()
        {
            try
            {
                _networkSession.Update();
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            lock (_lock)
            {
                foreach (GamerJoinedEvent gJoinEvent in _joinList)
                {
                    ProcessJoins(gJoinEvent);
                }
                _joinList.Clear();
            }
            base.Update();
        }
        #endregion

        public override bool IsGuideVisible
        {
            get
            {
                try
                {
                    return Guide.IsVisible;
                }
                catch (Exception)
                {
                }
                return true;
            }
        }

        public override bool IsTrialMode
        {
            get
            {
                try
                {
                    if (Guide.IsTrialMode)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

    }

    public static class NetworkExtensions
    {
        public static void Kick(this NetworkGamer gamer)
        {
            try
            {
                gamer.Machine.RemoveFromSession();
            }
            catch (Exception)
            {
            }
        }
    }
}
