/*
 * Runs the network side of the game on a worker and passes messages between game code and a packet
 * manager. Game code queues outgoing messages under a lock and collects received ones through
 * ReceiveMessages. Each worker pass in DoWork either runs Update, which swaps the pending send
 * lists for empty ones, hands their messages to the packet manager and moves its inbox into the
 * receive list, or closes the session. StopNetwork and CloseGameSession take the handler back to
 * the NONE state. The static NetworkHandler instance serves code that has no reference of its own,
 * such as GetSaveLocation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using System.Threading;
using Prilerel.Screens;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Messaging;
using Prilerel.Items;
using Prilerel.Network.IO;

namespace Prilerel.Network
{
    public abstract class PrilerelNetworkHandler : ManagerBase
    {
        public const string NetworkLocation = "__Multiplayer";
        /// <summary>
        /// The single handler reached through static code; GetSaveLocation dereferences it and its
        /// Host, so both must be set before that call.
        /// </summary>
        public static PrilerelNetworkHandler NetworkHandler;

        protected object _lock = new object();
        /// <summary>
        /// Guards the pending send lists, which game code fills while the worker swaps them out.
        /// </summary>
        protected object _sendLock = new object();

        /// <summary>
        /// Each delivery class has a pending list filled by game code and an active list read only
        /// by the worker; Update swaps each pair.
        /// </summary>
        protected List<NetworkMessage> _sendMessageQueueRIO = new List<NetworkMessage>();
        protected List<NetworkMessage> _activeSendMessageListRIO = new List<NetworkMessage>();
        protected List<NetworkMessage> _sendMessageQueueIO = new List<NetworkMessage>();
        protected List<NetworkMessage> _activeSendMessageListIO = new List<NetworkMessage>();
        protected List<NetworkMessage> _sendMessageQueueR = new List<NetworkMessage>();
        protected List<NetworkMessage> _activeSendMessageListR = new List<NetworkMessage>();

        /// <summary>
        /// Guards the receive list between the worker, which fills it, and game code, which drains
        /// it.
        /// </summary>
        protected object _receiveQueueLock = new object();
        protected List<NetworkMessage> _receiveMessageQueue = new List<NetworkMessage>();

        public PrilerelNetworkHandler(int afinityXbox)
            : base("Network", true, afinityXbox)
        {
            IsHost = false;
            IsNetworkGame = false;
        }

        protected NetState _state;
        protected PrilerelPacketManager _packetManager;

        public PrilerelNetworkGamers _networkGamers;

        /// <summary>
        /// Get the url for storage for the given user and save point
        /// </summary>
        /// <param name="id">The id of the save</param>
        public static string GetSaveLocation(uint id)
        {
            // With a host gamertag of Gamer and an id of 5 this gives "__Multiplayer/Gamer/5".
            return string.Format("{0}/{1}/{2}", NetworkLocation, NetworkHandler.Host.Gamertag, id);
        }

        #region Abstract Methods

        public abstract SessionState SessionState { get; }
        public abstract NetworkSessionList GetSessionList();
        public abstract List<string> GetFriendList(PlayerIndex playerIndex);
        public abstract bool SignIn(ScreenManager screenManager, PlayerIndex playerIndex, Action action);
        public abstract bool ShowInviteMenu(PlayerIndex playerIndex);
        public abstract void SetupInvites();
        public abstract void LaunchGame(NetworkGameOptions options);
        public abstract void LaunchGame(GamerPresenceMode presenceMode);
        public abstract void JoinGame(NetworkSessionInfo sessionInfo, Action<bool> onJoin);
        public abstract void EndGame();

        #endregion

        #region Properties
        public static int MaxGamers { get; protected set; }

        public bool IsHost { get; protected set; }
        public bool IsNetworkGame { get; protected set; }
        public bool IsNetworkGamer { get { return IsNetworkGame && !IsHost; } }
        public bool SupportsFriends {get;protected set;}
        public bool SupportsConnectionCreation { get; protected set; }
        public bool SupportsPrivacySettings { get; protected set; }

        public bool InvitesEnabled { get; set; }

        public PrilerelNetworkGamer Host { get; set; }
        public PrilerelNetworkGamer ThisGamer { get; set; }


        #endregion

        public bool IsSetup()
        {
            // An UniqueID of -1 counts as not set up, as does a missing ThisGamer.
            return ThisGamer != null && ThisGamer.UniqueID != -1;
        }

        public virtual int GetMaxGamers(string hostGamertag)
        {
            return 0;
        }

        public virtual ClientConnectionsIO GetClientConnections()
        {
            return null;
        }

        /// <summary>
        /// Get all gamers in the game
        /// </summary>
        /// <returns>All gamers</returns>
        public List<PrilerelNetworkGamer> GetAllGamers()
        {
            return _networkGamers.GetAllGamers();
        }


        /// <summary>
        /// Queue a message to send
        /// </summary>
        public void SendMessageIO(NetworkMessage msg)
        {
            lock (_sendLock)
                _sendMessageQueueIO.Add(msg);
        }

        /// <summary>
        /// Queue a message to send
        /// </summary>
        public void SendMessageR(NetworkMessage msg)
        {
            lock (_sendLock)
                _sendMessageQueueR.Add(msg);
        }

        /// <summary>
        /// Fetch the messages recieved on this frame
        /// </summary>
        public void ReceiveMessages(List<NetworkMessage> fillMessageList)
        {
            // Messages are copied out and the list is cleared under one lock, so each received
            // message is handed out exactly once.
            lock (_receiveQueueLock)
            {
                foreach (NetworkMessage msg in _receiveMessageQueue)
                    fillMessageList.Add(msg);
                _receiveMessageQueue.Clear();
            }
        }

        /// <summary>
        /// Append a message to the receive queue
        /// </summary>
        protected void AppendToReceiveQueue(NetworkMessage message)
        {
            lock (_receiveQueueLock)
                _receiveMessageQueue.Add(message);
        }

        public virtual bool HandleSoundOff(NetworkMessage message) { return false; }

        // closes the session and waits for the network thread to stop
        public virtual void StopNetwork()
        {
            // Repeated calls return at once once closing has begun.
            if (_state == NetState.CLOSE)
                return;

            _state = NetState.CLOSE;

            // With no worker running nothing would act on the CLOSE state, so the session is
            // closed here directly.
            if (!m_running)
                CloseGameSession();

            // Otherwise the worker's next DoWork sees CLOSE and closes the session; this call
            // polls every 10 ms until the worker reports it has stopped.
            while (m_running)
                Thread.Sleep(10);
        }

        public virtual void StopJoins() { }


        protected override bool DoWork()
        {
            // Exceptions from a pass are logged and swallowed, and the method returns true either
            // way, so a failing Update does not escape to the worker.
            try
            {
                switch (_state)
                {
                    case NetState.RUNNING:
                        Update();
                        break;
                    case NetState.CLOSE:
                    // An error state closes the session the same way as a requested close.
                    case NetState.ERROR:
                        CloseGameSession();
                        break;
                    case NetState.NONE:
                        break;

                }
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            return true;
        }


        protected virtual void Update()
        {
            // The packet manager runs before the new messages are handed to it, so anything queued
            // since the last pass goes out on the next Update, one pass later.
            _packetManager.Update(this);

            List<NetworkMessage> swapTmp = _activeSendMessageListRIO;
            List<NetworkMessage> swapTmp2 = _activeSendMessageListIO;
            List<NetworkMessage> swapTmp3 = _activeSendMessageListR;

            // Only the reference swap happens under the lock, so game code is blocked only briefly
            // while the worker sends the swapped-out lists.
            lock (_sendLock)
            {
                _activeSendMessageListRIO = _sendMessageQueueRIO;
                _sendMessageQueueRIO = swapTmp;
                _activeSendMessageListIO = _sendMessageQueueIO;
                _sendMessageQueueIO = swapTmp2;
                _activeSendMessageListR = _sendMessageQueueR;
                _sendMessageQueueR = swapTmp3;
            }

            foreach (NetworkMessage msg in _activeSendMessageListRIO)
                _packetManager.QueueMessageRIO(msg);
            // Cleared now so this list is empty when the next swap makes it the pending list
            // again.
            _activeSendMessageListRIO.Clear();

            foreach (NetworkMessage msg in _activeSendMessageListIO)
                _packetManager.QueueMessageIO(msg);
            _activeSendMessageListIO.Clear();

            foreach (NetworkMessage msg in _activeSendMessageListR)
                _packetManager.QueueMessageR(msg);
            _activeSendMessageListR.Clear();

            NetworkMessage message;
            // The inbox is drained under the receive lock, so ReceiveMessages never sees a
            // half-moved batch.
            lock (_receiveQueueLock)
            {
                while (_packetManager.Inbox.Count > 0)
                {
                    message = _packetManager.Inbox.Dequeue();
                    _receiveMessageQueue.Add(message);
                }
            }
        }

        protected virtual void CloseGameSession()
        {
            HostIO.SaveAndClear();

            IsNetworkGame = IsHost = false;

            if (_networkGamers != null)
                _networkGamers.Flush();

            // All send and receive lists are replaced with new empty ones, so messages queued
            // before the close are dropped.
            _sendMessageQueueRIO = new List<NetworkMessage>();
            _activeSendMessageListRIO = new List<NetworkMessage>();
            _sendMessageQueueIO = new List<NetworkMessage>();
            _activeSendMessageListIO = new List<NetworkMessage>();
            _sendMessageQueueR = new List<NetworkMessage>();
            _activeSendMessageListR = new List<NetworkMessage>();
            _receiveMessageQueue = new List<NetworkMessage>();

            // Asks the worker to stop; the state returns to NONE so later passes do nothing.
            m_terminate = true;
            _state = NetState.NONE;
        }

        /// <summary>
        /// Posts a made-up Request message into the receive list, so game code learns of the join
        /// through ReceiveMessages like any network message.
        /// </summary>
        public void JoinedGame() { AppendToReceiveQueue(new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetworkOpcode.Request }); }

        public virtual bool HasJoinTimedOut(float seconds)
        {
            return false;
        }


        /// <summary>
        /// Only a client in a network game sends a save: the player is written into a 2000-byte
        /// buffer and sent reliably to the host. Returns true only when the message was queued.
        /// </summary>
        public bool HandleNetworkSave(WorldAvatar player)
        {
            bool ret = false;
            if (player != null && IsNetworkGamer)
            {
                DynamicCustomBinaryBuffer buffer = new DynamicCustomBinaryBuffer(new byte[2 * 1000]);
                player.Write(buffer);
                NetworkMessage message = new NetworkMessage() { BigEndian = NetworkMessage.EndianNess, Code = NetCode.AUTOSAVEPLAYERFILE, Buffer = buffer };
                message.Gamer_To = Host;
                SendMessageR(message);
                ret = true;
            }
            return ret;
        }

        public virtual int NumberOfRemoteGamers { get { return _networkGamers.RemoteGamers; } }
        public IList<PrilerelNetworkGamer> RemoteGamers { get { return _networkGamers.GetRemoteGamers(); } }

        public bool CheckBanned(string gamerTag)
        {
            return HostIO.HostInfo.IsBanned(gamerTag);
        }

        public virtual void RegisterUniqueId(int thisPlayersUniqueId) { }

        public virtual bool IsGuideVisible { get { return false; } }
        public virtual bool IsTrialMode { get { return false; } }

        public virtual void SetPublicIP(string ipAddress) { }
    }
}
