/*
 * Runs the mob simulation on a manager loop with the PERSECOND4 rate, through one static instance
 * that StartLifeSystem creates. The game thread calls Update to store the latest GameTime and set
 * the event. DoWork then builds spawn points and map mobs once, syncs the spawn-point snapshot,
 * toggles mob activation from the avatar snapshot, runs spawning and updates the active mobs. Each
 * activation change copies the active list into a pending list under a lock. Draw swaps that
 * pending list in, so rendering never walks a list the worker is editing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiLab.EntityObjects;
using AiLab.Networking;
using Prilerel.GameObjects;
using AiLab.Networking.Mobs;
using AiLab.SpawnPoints;
using AiLab.StateMachines.States.GoalStates;
using Microsoft.Xna.Framework;
using Prilerel.Mobs;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using Prilerel.Messaging;
using AiLab.NeedMachines;
using Prilerel.Network;
using Prilerel;


namespace AiLab.WorldModel
{
    /// <summary>
    /// The simulation thinking portion of our game.
    /// Spawns, activates, updates and draws the mobs of the map.
    /// </summary>
    public class ArenaLifeManager : ManagerBase
    {
        #region Fields
        /// <summary>
        /// Used both for the map's fixed mobs in InitMobs and by arena spawn points.
        /// </summary>
        private IMobAllocator _iMobAllocator;
        private MobMapDefinition _mobMapDefinition;
        /// <summary>
        /// InitMobs runs lazily on the first DoWork pass, not in the constructor.
        /// </summary>
        private bool _mobsInitialized;

        /// <summary>
        /// Set by StartLifeSystem and nulled by StopLifeSystem.
        /// </summary>
        public static ArenaLifeManager LifeManager;

        //Used For Managing Mob Activation State
        private List<Mob> _renderMobs;
        /// <summary>
        /// Set under the lock by ResetRenderList; Draw reads it first and clears it under the lock
        /// after swapping.
        /// </summary>
        private bool _pendingRenderMobsChanged;
        private List<Mob> _pendingRenderMobs;
        private object _pendingRenderMobsLock;

        /// <summary>
        /// Mobs that get Update calls; entries come only from ActivateMob.
        /// </summary>
        private List<Mob> _activeMobs;
        /// <summary>
        /// Holds both mobs placed by the map and mobs added by SpawnMobs; activation is checked
        /// against all of them each pass.
        /// </summary>
        private List<Mob> _allStaticMapMobs;

        protected MobSpawnContainer _mobSpawnPointContainer;
        /// <summary>
        /// Copy of the container's spawn points, refreshed before each iteration.
        /// </summary>
        private MobSpawnContainerSnapShot _mobSpawnSnapShot;

        private GameTime _lastUpdateGameTime;

        #endregion

        #region Initialization
        public static void StartLifeSystem(MobMapDefinition mobMapDefinition, IMobAllocator iMobAllocator)
        {
            // Starting again stops the running instance first, so only one exists.
            if (LifeManager != null)
            {
                StopLifeSystem();
            }

            // A null definition leaves LifeManager null.
            if (mobMapDefinition != null)
            {
                LifeManager = new ArenaLifeManager(true, mobMapDefinition, iMobAllocator);
                LifeManager.Start();
            }
        }

        public static void StopLifeSystem()
        {
            if (LifeManager == null)
            {
                return;
            }

            LifeManager.Stop();
            LifeManager = null;
        }

        public ArenaLifeManager(bool threaded, MobMapDefinition mobMapDefinition,
            IMobAllocator iMobAllocator)
            : base("Life", threaded, (int)BASE_FPS.PERSECOND4)
        {
            _renderMobs = new List<Mob>();
            _pendingRenderMobs = new List<Mob>();
            _pendingRenderMobsLock = new object();

            _activeMobs = new List<Mob>();
            _allStaticMapMobs = new List<Mob>();

            _mobSpawnPointContainer = new MobSpawnContainer();
            
            _mobMapDefinition = mobMapDefinition;
            _iMobAllocator = iMobAllocator;
            // Taken while the container is empty; DoWork's UpdateSnapShot fills it once InitMobs
            // has inserted points.
            _mobSpawnSnapShot = _mobSpawnPointContainer.GetSnapShot();
        }
        #endregion

        #region Messaging
        #endregion

        #region Functionality

        /// <summary>
        /// Starts the LifeManager thread.
        /// </summary>
        public void Start()
        {
            StartManager(true);
        }

        /// <summary>
        /// Stops the LifeManager thread.
        /// </summary>
        public void Stop()
        {
            StopManager();
        }
        

        protected override bool DoWork()
        {
            try
            {
                if (!_mobsInitialized)
                {
                    InitMobs();
                }

                _mobSpawnPointContainer.UpdateSnapShot(_mobSpawnSnapShot);

                WorldAvatarListSnapShot snapShot = WorldAvatarListSingleton.Instance.GetSnapShot();

                UpdateMobActivationState(snapShot);

                // Read once into a local, so spawning and mob updates use the same GameTime even
                // if Update replaces the field meanwhile; it stays null, and nothing spawns or
                // moves, until the first Update.
                GameTime localGametime = _lastUpdateGameTime;
                
                if (localGametime != null)
                {
                    SpawnMobs((float)localGametime.ElapsedGameTime.TotalSeconds, snapShot);
                    UpdateMobs(localGametime, snapShot);
                }
            }
            catch (Exception e)
            {
                // Logged and swallowed, so one bad pass does not end the manager loop.
                Console.WriteLine("Exception Caught in Life Manager {0}", e.ToString());
            }

            // Clears the event that Update sets.
            m_arEvent.Reset();
            return false;
        }

        private void InitMobs()
        {
            foreach (MobDefinitionTemplate template in _mobMapDefinition.MobList)
            {
                // Templates marked IsSpawned become spawn points; the others are allocated once as
                // fixed mobs, and null allocations are skipped.
                if (template.IsSpawned)
                {
                    MobSpawnPoint mobSpawnPoint = new MobSpawnPointArena(template);
                    _mobSpawnPointContainer.InsertSpawnPoint(mobSpawnPoint);
                }
                else
                {
                    Mob mob = _iMobAllocator.AllocateMob(template);

                    if (mob != null)
                    {
                        _allStaticMapMobs.Add(mob);
                    }
                }
            }

            _mobsInitialized = true;
        }

        private void UpdateMobActivationState(WorldAvatarListSnapShot avatars)
        {
            bool wasActive;
            foreach (Mob mob in _allStaticMapMobs)
            {
                // Captured before the call, which reports whether the mob's activation should
                // flip.
                wasActive = mob.IsActive;

                if (mob.UpdateActivationState(avatars))
                {
                    if (wasActive)
                    {
                        DeactivateMob(mob);
                    }
                    else
                    {
                        ActivateMob(mob);
                    }
                }
            }
        }

        private void SpawnMobs(float dt, WorldAvatarListSnapShot snapShot)
        {
            // Refreshed again here, so this method also works on an up-to-date list when called
            // alone.
            _mobSpawnPointContainer.UpdateSnapShot(_mobSpawnSnapShot);

            for (int i = 0; i < _mobSpawnSnapShot.MobSpawnPoints.Count; i++)
            {
                MobSpawnPoint spawnPoint = _mobSpawnSnapShot.MobSpawnPoints[i];
                spawnPoint.Update(dt, snapShot);
                // Global limit of 20 active mobs across all points; at the limit the flag stays
                // set, so the spawn is retried on a later pass.
                if (spawnPoint.TriggerSpawn && _activeMobs.Count < 20)
                {
                    Vector3i spawnPosition = new Vector3i();
                    // Cleared before the roll, so a failed chance or a search with no free cell
                    // uses up this trigger.
                    spawnPoint.TriggerSpawn = false;
                    if (spawnPoint.TryToSpawn(ref spawnPosition))
                    {
                        Mob newMob = spawnPoint.Spawn(spawnPosition, _iMobAllocator);
                        // New mobs join the activation list and become active through
                        // UpdateMobActivationState on a later pass.
                        _allStaticMapMobs.Add(newMob);
                    }                    
                }
            }
        }

        /// <summary>
        /// Frees one slot on the first spawn point whose ID matches the mob's.
        /// </summary>
        private void AdjustSpawnCount(Mob mob)
        {
            for (int i = 0; i < _mobSpawnSnapShot.MobSpawnPoints.Count; i++)
            {
                MobSpawnPoint spawnPoint = _mobSpawnSnapShot.MobSpawnPoints[i];
                if (spawnPoint.SpawnPointId == mob.SpawnPointId)
                {
                    spawnPoint.ActiveSpawnCount = spawnPoint.ActiveSpawnCount - 1;
                    break;
                }
            }
        }

        private void DeactivateMob(Mob mob)
        {
            _activeMobs.Remove(mob);
            ResetRenderList();
            WorldAvatarListSingleton.Instance.RemoveWorldAvatar(mob);
        }

        private void ActivateMob(Mob mob)
        {
            _activeMobs.Add(mob);
            ResetRenderList();
            WorldAvatarListSingleton.Instance.AddWorldAvatar(mob);
        }

        /// <summary>
        /// Rebuilds the whole pending copy under the lock so Draw never sees a half-built list.
        /// </summary>
        private void ResetRenderList()
        {
            lock (_pendingRenderMobsLock)
            {
                _pendingRenderMobs.Clear();
                for (int i = 0; i < _activeMobs.Count; i++)
                {
                    _pendingRenderMobs.Add(_activeMobs[i]);
                }
                _pendingRenderMobsChanged = true;
            }
        }
                
        private void UpdateMobs(GameTime gametime, WorldAvatarListSnapShot avatars)
        {
            // Bots are not excluded here, unlike in MobSpawnPoint.Update; any living non-mob,
            // non-observer avatar counts.
            bool noGamers = true;
            for (int j = 0; j < avatars.Length; j++)
            {
                WorldAvatar avatar = avatars.UnsafeAccess(j);
                if (!avatar.IsMob && !avatar.IsObserver && !avatar.Dead)
                {
                    noGamers = false;
                }
            }

            Mob foundMobAgro = null;

            for (int i = 0; i < _activeMobs.Count; i++)
            {
                Mob mob = _activeMobs[i];

                // A dead mob whose DeadDT is still exactly 0 is taken as the newly killed one; if
                // several qualify, the last in the list wins.
                if (mob.Dead && mob.DeadDT == 0f)
                {
                    foundMobAgro = mob;
                }

                mob.Update(gametime);

                // After more than 3 seconds dead the mob leaves both lists; i-- is needed because
                // DeactivateMob removes it from _activeMobs, shifting the next mob into index i.
                if (mob.Dead && mob.DeadDT > 3f)
                {
                    _allStaticMapMobs.Remove(mob);
                    DeactivateMob(mob);
                    i--;

                    // Gives the slot back to the mob's spawn point so it can spawn again.
                    if (mob.IsSpawned)
                    {
                        AdjustSpawnCount(mob);
                    }
                }
            }

            // Alerts mobs not yet aggroed that are in activation range and have line of sight to
            // the fallen mob; mobile mobs see 64 units and immobile ones 200.
            if (foundMobAgro != null && !noGamers)
            {
                for (int i = 0; i < _activeMobs.Count; i++)
                {
                    Mob mob = _activeMobs[i];

                    if (!mob.IsAgroed)
                    {
                        if (mob.InActivationRange(foundMobAgro.Position))
                        {
                            float maxViewRange = mob.IsMobile ? 
                                64.0f : 200.0f;
                            if (mob.LineOfSite(foundMobAgro.Position, maxViewRange))
                            {
                                mob.AgroeOnTargetPosition(foundMobAgro.Position);
                            }
                        }
                    }

                }
            }

            // With no eligible players left, every aggroed mob drops its aggro.
            if (noGamers)
            {
                for (int i = 0; i < _activeMobs.Count; i++)
                {
                    Mob mob = _activeMobs[i];
                    if (mob.IsAgroed)
                    {
                        mob.ResetAgro();
                    }
                }
            }

        }

        /// <summary>
        /// Called from the game thread; it only stores the time and wakes the worker.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            _lastUpdateGameTime = gameTime;
            m_arEvent.Set();
        }
        // Renderer
        public void Draw(Camera camera, GameTime gameTime)
        {
            // The flag is read without the lock, and the swap itself happens under it; the old
            // render list is reused as the next pending buffer.
            if (_pendingRenderMobsChanged)
            {
                List<Mob> tmpList;

                lock (_pendingRenderMobsLock)
                {
                    tmpList = _renderMobs;
                    _renderMobs = _pendingRenderMobs;
                    _pendingRenderMobs = tmpList;
                    _pendingRenderMobs.Clear();
                    _pendingRenderMobsChanged = false;
                }
            }


            // Iterates only the swapped-in list, which the worker thread never modifies.
            foreach (Mob mob in _renderMobs)
            {
                mob.Draw(camera, gameTime);
            }

        }

        #endregion
    }
}
