/*
 * Base for a game mode's controller. It keeps one tracked screen on the shared screen manager and
 * a control state whose timer restarts on each change. Once Initialize has registered it, it
 * reacts to network messages. Update does the per-frame work: it advances the timer, calls
 * StartSession every frame while the state is StartSession, and retries StartGame each frame after
 * a Game_Start message until that call returns true. End resets the state and unregisters the
 * handler, so it pairs with Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Network;
using Prilerel.Screens;

namespace Prilerel
{
    public abstract class GameController : INetworkMessageHandler
    {
        /// <summary>
        /// The one screen that SetScreen and ClearScreen manage. Screens added with replace false
        /// are not tracked here, so they stay on the manager when this one is cleared.
        /// </summary>
        GameScreen _currentScreen;
        GameControlState _state;

        /// <summary>
        /// Seconds spent in the current State. Update adds frame time to it, and the State setter
        /// sets it back to zero.
        /// </summary>
        public double EllapsedSeconds { get; private set; }
        public GameControlState State
        {
            get { return _state; }
            set 
            {
                // Assigning the current state again is ignored, so the timer keeps counting. Only
                // a real change logs and resets EllapsedSeconds.
                if (_state != value)
                {
                    Logger.DebugLog("Game State {0}", _state);
                    _state = value;
                    EllapsedSeconds = 0;
                }
            }
        }
        public PrilerelNetworkHandler NetworkHandler { get; private set; }
        /// <summary>
        /// Reads through to the network handler on each call, so it reflects the host status at
        /// that moment.
        /// </summary>
        public bool IsHostManager { get { return NetworkHandler.IsHost; } }
        public string Name { get; private set; }
        public virtual int TeamCount { get; set; }

        /// <summary>
        /// The screen manager and network handler are captured from the shared static instances
        /// when the controller is built. Their setters are private, so later changes to those
        /// statics are not seen here.
        /// </summary>
        protected GameController(string controllerName)
        {
            Name = controllerName;
            ScreenManager = GameManager.ScreenManager;
            NetworkHandler = PrilerelNetworkHandler.NetworkHandler;
        }

        public ScreenManager ScreenManager { get; private set; }

        protected void SetScreen(GameScreen screen)
        {
            AddScreen(screen, true);
        }

        /// <summary>
        /// With replace true, the tracked screen is removed and the new one becomes tracked, even
        /// when it is null, which leaves no current screen. With replace false the screen is only
        /// added alongside the others.
        /// </summary>
        protected void AddScreen(GameScreen screen, bool replace)
        {
            if (replace)
            {
                ClearScreen();
                _currentScreen = screen;
            }
            if (screen != null)
            {
                ScreenManager.AddScreen(screen);
            }
        }

        protected void ClearScreen()
        {
            // A second call finds no tracked screen and does nothing.
            if (_currentScreen != null)
            {
                ScreenManager.RemoveScreen(_currentScreen);
                _currentScreen = null;
            }
        }

        /// <summary>
        /// Resets to None and clears single-player mode, then registers this controller so that
        /// HandleMessage starts receiving network messages.
        /// </summary>
        public void Initialize()
        {
            ResetController();
            NetworkGameState.GameState.AddMessageHandler(this);
        }

        public void End()
        {
            ResetController();
            NetworkGameState.GameState.RemoveMessageHandler(this);
        }

        /// <summary>
        /// Overrides should call the base so that the state and the single-player flag are still
        /// reset.
        /// </summary>
        protected virtual void ResetController()
        {
            State = GameControlState.None;
            GlobalHelpers.IsSinglePlayerMode = false;
        }

        /// <summary>
        /// Set by a Game_Start message that arrives while in Lobby. Update clears it only when
        /// StartGame returns true.
        /// </summary>
        private bool _startGame;
        public virtual void Update(GameTime gameTime)
        {
            EllapsedSeconds += gameTime.ElapsedGameTime.TotalSeconds;
            switch (State)
            {
                case GameControlState.StartSession: StartSession(); break;
            }
            // Example: if StartGame returns false on two frames and then true, it is called three
            // times and the flag clears on the third.
            if (_startGame) _startGame = !StartGame();
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
        }

        #region Network Methods
        protected void BroadcastMessage(NetworkMessage message)
        {
            SendMessage(message, null);
        }

        protected void SendMessage(NetworkMessage message, PrilerelNetworkGamer gamer)
        {
            // The sender is stamped as this machine's gamer. A null recipient marks the message as
            // a broadcast instead of setting Gamer_To.
            message.Gamer_From = NetworkHandler.ThisGamer;
            if (gamer == null)
                message.Broadcast = true;
            else
                message.Gamer_To = gamer;
            NetworkHandler.SendMessageR(message);
        }

        /// <summary>
        /// Returns false only for codes not listed, so overrides can handle their own codes after
        /// calling the base. A Game_Start outside Lobby still counts as handled, but it sets the
        /// flag to false and drops any pending start.
        /// </summary>
        public virtual bool HandleMessage(NetworkMessage message, GameTime gameTime)
        {
            bool handled = true;
            switch (message.Code)
            {
                case MessageCode.Host_Disconnected: HostDisconnected(); break;
                case MessageCode.Game_Start_Session: State = GameControlState.StartSession; break;
                case MessageCode.Game_Start:
                    _startGame = State == GameControlState.Lobby; 
                    break;
                case MessageCode.Game_PlayerSynch: HandlePlayerSynch(message); break;
                case MessageCode.Game_Join: HandlePlayerJoin(message); break;
                case MessageCode.Game_PlayerDisconnect: HandlePlayerDisconnect(message); break;
                case MessageCode.Game_Return_To_Lobby: State = GameControlState.ReturnToLobby; break;
                default: handled = false; break;
            }
            return handled;
        }

        protected virtual void HostDisconnected()
        {
            GameManager.ResetGame();
        }

        protected virtual void HandlePlayerSynch(NetworkMessage message)
        {
            var syncMessage = SyncUniqueID.UnPackMessage(message);
            NetworkHandler.RegisterUniqueId(syncMessage);
        }

        protected virtual void HandlePlayerJoin(NetworkMessage message)
        {
        }

        protected virtual void HandlePlayerDisconnect(NetworkMessage message)
        {
        }
        #endregion
        
        public virtual void ToggleStatsDisplay()
        {
        }

        /// <summary>
        /// Called from Update on every frame for as long as State stays StartSession.
        /// </summary>
        public abstract void StartSession();

        /// <summary>
        /// Return true once the game has started. Returning false makes Update call this again on
        /// the next frame.
        /// </summary>
        protected abstract bool StartGame();
    }
}
