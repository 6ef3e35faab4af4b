/*
 * A dialog that prepares a single-player arena map when it is added and starts the match either on
 * the Start button or automatically after ten seconds. Starting and closing share a once-only
 * flag, so whichever happens first wins: starting runs the arena, and closing first ends the
 * loaded map. Update must be called for the timer to fire.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.World;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Player;

namespace XenoSquad.Screens
{
    public class SinglePlayerScreen : TextButtonDialog
    {
        private const string Start = "Start";
        private readonly MapSetup _mapSetup;
        private Prilerel.Timer _timer;
        private bool _isComplete;
        private readonly object _threadLock = new object();
        private ArenaController _arenaController;

        public SinglePlayerScreen(MapSetup setup)
            : base("Single player", "Match your skills against patrolling Exo Drones.")
        {
            XenoSquadPlayerSystem.AddOrGetPlayer();
            _arenaController = Prilerel.GameManager.Game.GameController as ArenaController;
            _mapSetup = setup;
            // The timer calls StartGame after 10 * 1000 ms. It only advances through Update.
            _timer = new Prilerel.Timer() { Delay = 10 * 1000, OnTime = StartGame };
            OnCloseAction = KillMap;
            OnAddAction = LoadMap;
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            // Only an exit hint is added for layout. The Start button is added in LoadContent.
            base.AddDisplayButton(XboxButtonType.B, "exit");
        }

        protected override void LoadContent(ContentManager content)
        {
            base.AddButton(Start);
		    base.LoadContent(content);
        }

        public override void HandleClick(Button button)
        {
            // Buttons are matched by their text, so a change to the label would have to change the
            // Start constant too.
            if (button.Text == Start)
            {
                StartGame();
            }
        }

        private void LoadMap()
        {
            // Picks a random victory condition index from 0 to Count minus 1. For a count of 0,
            // Random.Next returns 0.
            int victoryConditionIndex = GlobalHelpers.GlobalRandom.Next(_mapSetup.VictoryConditions.Count);
            var mapInfo = new MapInfo()
            {
                MapId = _mapSetup.Id,
                Name = _mapSetup.Name,
                VictoryConditionsIndex = victoryConditionIndex
            };
            
            _arenaController.SetMap(mapInfo, isJoining: false, singlePlayer: true);

            var player = XenoSquadPlayerSystem.AddOrGetPlayer();
            // The player always spawns at the first point of the first spawn group.
            Vector3i pos = new Vector3i(_arenaController.Map.SpawnPoints[0][0]);
            player.SetSpawnPoint(pos);
            player.TeamId = 0;//to allow mini-map to use player team color
        }

        private void KillMap()
        {
            // If the game was already started, closing must not end the arena that is now running.
            if (CheckComplete())
            {
                return;
            }
            _arenaController.End();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _timer.Update(gameTime);
        }

        private void StartGame()
        {
            if (CheckComplete())
            {
                return;
            }

            // Clearing the close action stops a later close of the dialog from calling KillMap on
            // the started game.
            OnCloseAction = null;
            _arenaController.StartSinglePlayer();
        }

        /// <summary>
        /// Returns whether completion was already claimed, and claims it if not. The first caller
        /// gets false and every later caller gets true. The check is repeated inside the lock so
        /// that two threads cannot both see false.
        /// </summary>
        private bool CheckComplete()
        {
            bool completed = _isComplete;
            if (!completed)
            {
                lock (_threadLock)
                {
                    completed = _isComplete;
                    if (!_isComplete)
                    {
                        _isComplete = true;
                    }
                }
            }
            return completed;
        }
    }
}
