/*
 * Loads a map and its game world on a background thread while a progress display runs, then adds
 * the game and HUD screens and ends the monitor. StopMonitor may be called from another thread at
 * any time: it clears _running under _threadLock and quits any world already published. LoadGame
 * checks that flag through CheckState between stages, so a stopped load ends the monitor and
 * returns. When joining, the loader also waits for a change-log network message that HandleMessage
 * stores.
 */
namespace XenoSquad.Screens.Monitors {
    using System;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Prilerel.MiniMapBase;
    using Prilerel.Network;
    using Prilerel.Primitive;
    using Prilerel.RenderProcessors;
    using Prilerel.Screens;
    using Prilerel.World;
    using Prilerel;
    using XenoSquad.GameObjects;
    using XenoSquad.GameObjects.Player;
    using XenoSquad.GameWorld;

    public class LoadingMonitor : ProgressMonitor {
        private readonly MapInfo _mapInfo;
        private XenoSquadWorld _gameWorld;
        /// <summary>
        /// Volatile so that the loader thread's poll sees the message HandleMessage stores.
        /// </summary>
        private volatile NetworkMessage _joinChangeLog;
        public bool IsJoining { get; set; }

        public Action OnInitialize { get; set; }
        public bool _running = true;
        /// <summary>
        /// Guards _running and _gameWorld so StopMonitor and CheckState see them together.
        /// </summary>
        private readonly object _threadLock = new object();

        public LoadingMonitor(MapInfo mapInfo) : base(true) {
            this.SetDisplay(string.Empty, false);
            _mapInfo = mapInfo;
        }

        protected override void StartMonitor() {
            var loadThread = new Thread(LoadGame);
            loadThread.Start();
        }

        /// <summary>
        /// The world is read under the lock along with the flag change, then quit outside the lock.
        /// </summary>
        public void StopMonitor() {
            XenoSquadWorld gameWorld = null;
            lock(_threadLock) {
                gameWorld = _gameWorld;
                _running = false;
            }
            if(gameWorld != null) {
                gameWorld.Quit();
            }
        }

        #region Game World Loading
        private void LoadGame() {
            SetDisplay("Initializing Map", false);
            
            var mapInfo = XenoSquadMaps.GetMap(_mapInfo.MapId, _mapInfo.VictoryConditionsIndex);
            var pointManager = MapPointSystem.MapPointManager;
            pointManager.RegisterSpawnPoints(mapInfo);
            pointManager.RegisterControlPoints(mapInfo, _mapInfo.VictoryConditionsIndex);
            XenoSquadMaps.LoadMap(mapInfo);
            if(!CheckState((Action)EndMonitor, null)) {
                return;
            }

            var newWorld = GetWorld(mapInfo, _mapInfo.VictoryConditionsIndex);
            newWorld.Load(null);

            if(this.IsJoining) {
                SetDisplay("Synching Data", false);
                // When joining, this waits without a timeout until HandleMessage stores a code-3
                // message, and it stops waiting once the monitor is stopped.
                while(_joinChangeLog == null) {
                    if(!CheckState((Action)EndMonitor, null)) {
                        return;
                    }
                    Thread.Sleep(250);
                }
                VLockChangeLogMsg.UnPack_Append(_joinChangeLog);
                _joinChangeLog = null;
            }
            
            newWorld.Start();
            var player = XenoSquadPlayerSystem.AddOrGetPlayer();
            newWorld.SetViewport(player);
            // The world is not yet in _gameWorld, so StopMonitor cannot quit it, and this branch
            // does.
            if(!CheckState((Action) EndMonitor, null)) {
                newWorld.Quit();
                return;
            }

            SetDisplay("Loading", true);
            _gameWorld = newWorld;
            XenoSquadPlayerSystem.Initialize(newWorld);
            // Polls every 200 ms until the world reports 100 percent. A stop ends the loop early
            // and the screens are still built, but the CheckState below then ends the monitor
            // before LoadComplete.
            while(Percent < 100 && _running) {
                Percent = _gameWorld.GetLoadPercentage();
                Thread.Sleep(200);
            }
            var xenoSquadScreen = new XenoSquadScreen();
            xenoSquadScreen.SetWorld(_gameWorld);
            xenoSquadScreen.SetPlayer(player);
            xenoSquadScreen.SetOptions(Prilerel.IO.OptionsIO.Options);
            this.Screens.Add(xenoSquadScreen);

            var primaryHud = new PrimaryHudScreen {
                Player = player,
                World = _gameWorld 
            };
            primaryHud.Initialize();
            this.Screens.Add(primaryHud);

            if(!CheckState((Action) EndMonitor, null)) {
                return;
            }
            xenoSquadScreen.LoadComplete();
            if(!GlobalHelpers.IsCreativeMode) {
                VLockChangeLog.FlushLog();
            }
            EndMonitor();
        }

        /// <summary>
        /// Runs failure or success while holding the lock, so neither overlaps a StopMonitor state
        /// change. Returns false only when the monitor has been stopped.
        /// </summary>
        private bool CheckState(Action failure, Action success) {
            var retVal = true;
            lock(_threadLock) {
                if(_running) {
                    if(success != null) {
                        success();
                    }
                } else {
                    retVal = false;
					failure();
                }
            }
            return retVal;
        }
        #endregion

        public override void OnComplete() {
            // A stopped load skips base completion and the OnInitialize callback.
            if(!_running) {
                return;
            }
            base.OnComplete();
            if(this.OnInitialize != null) {
                OnInitialize();
            }
        }

        /// <summary>
        /// Returns true only for a code-3 message, which is kept for the joining loader; other
        /// codes return false.
        /// </summary>
        public override bool HandleMessage(NetworkMessage message, GameTime gameTime) {
            var complete = true;
            if(message.Code == 3) {
                _joinChangeLog = message;
            }
            else {
                complete = false;
            }
            return complete;
        }

        private XenoSquadWorld GetWorld(Prilerel.Maps.MapSetup mapInfo, int victoryConditionsIndex) {
            var newWorld = new XenoSquadWorld();
            newWorld.Initialize(GameManager.Game.GraphicsDevice, mapInfo, victoryConditionsIndex, false);
            return newWorld;
        }
    }
}
