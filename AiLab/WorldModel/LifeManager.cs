/*
 * Runs every non-player entity on a worker thread. Each DoWork pass takes an avatar snapshot,
 * culls spawn points now and then, updates or retires entities, hands far-away mobs to a new
 * owner, ticks spawn points, and then runs the actions other threads queued. Most public entry
 * points call their Imp_ counterpart directly when already on the manager thread and otherwise
 * enqueue a delegate under _taskQueueLock, so while the manager runs, Entities and
 * EntityOwnerDirectory change on its thread. Drawing goes through two render lists swapped under
 * _renderEntitiesLock, and the worker publishes a new copy of Entities only after the renderer has
 * taken the previous one with GetRenderList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AiLab.EntityObjects;
using Prilerel.GameObjects;
using Prilerel.Primitive;
using AiLab.SpawnPoints;
using System.Threading;
using AiLab.Networking.Mobs;
using Prilerel.Messaging;
using Prilerel.Network;
using System.Diagnostics;

namespace AiLab.WorldModel
{
    /// <summary>
    /// Manages all entity (except players) updates client side.
    /// also manages loading enemies of any kind from the Archive.
    /// </summary>
    public class LifeManager : ManagerBase
    {
        // STATIC METHOD
        public static LifeManager LifeSystem = null;
        /// <summary>
        /// Builds the single static instance in threaded mode and starts it; calling it again
        /// replaces LifeSystem without stopping the previous instance.
        /// </summary>
        public static void StartLifeSystem(int ownerId, Vector3 ownerPos, List<EntityBase> mobs)
        {
            LifeSystem = new LifeManager(true, ownerId, ownerPos, mobs);
            LifeSystem.Start();
        }

        /// <summary>
        /// Does nothing when no instance is running, so repeated calls are harmless.
        /// </summary>
        public static void StopLifeSystem()
        {
            if (LifeSystem == null)
            {
                return;
            }
            LifeSystem.Stop();
            LifeSystem = null;
        }
        // STATIC FIELDS:
        public static float LastDTsec = 0.0f;
        /// <summary>
        /// Squared distances, so they compare directly with Vector3.DistanceSquared without a
        /// square root: 70 units gives 4900 and 50 units gives 2500.
        /// </summary>
        public const float RELEASE_MOB_DISTANCE_SQR = 70 * 70;
        public const float SPAWN_MOB_DISTANCE_SQR = 50 * 50;
        /// <summary>
        /// Local client position and id are static, set by the constructor and by each queued
        /// Imp_Update, so only one manager's values are in effect at a time.
        /// </summary>
        public static Vector3 ClientPos;
        public static int ClientID = 0;
        public static bool PeacefulMode { get; set; }

        //  === STUFF ===
        // Spawn Points
        protected MobSpawnContainer _mobSpawnPointContainer = new MobSpawnContainer();
        /// <summary>
        /// Copy of the spawn container that SpawnMobs iterates; UpdateSnapShot refreshes it from
        /// the container at the start of each spawn pass.
        /// </summary>
        private MobSpawnContainerSnapShot _mobSpawnSnapShot = new MobSpawnContainerSnapShot();
        private const double FLUSH_MOB_SPAWN_INTERVAL_SEC = 60.0;
        /// <summary>
        /// Seconds accumulated by Imp_Update since the last cull; FlushMobSpawn compares it with
        /// FLUSH_MOB_SPAWN_INTERVAL_SEC and resets it.
        /// </summary>
        private double _lastFlushSpawnsDT = 0.0;


        /// <summary>
        /// Can call it Withing Constructor if you want to start the asynch run thread right away...
        /// </summary>
        public void AddMobSpawnPoints(List<MobSpawnPoint> spawnPoints)
        {
            // New points reach the worker only through the snapshot, which SpawnMobs refreshes on
            // its next pass.
            _mobSpawnPointContainer.InsertSpawnPoints(spawnPoints);
        }

        public void RemoveMobSpawnPoint(Vector3i spawnPointPosition)
        {
            _mobSpawnPointContainer.RemoveSpawnPoint(spawnPointPosition);
        }

        public enum DamageType
        {
            Pistol = 0,
            MachineGun = 1,
            Rifle = 2,
            Rocket = 3,
        }

        //== Entities ==
        protected List<EntityBase> Entities = new List<EntityBase>();
        /// <summary>
        /// Number of entities without a worldAvatar, i.e. mobs rather than player-backed entities,
        /// counted during the last UpdateMobs pass.
        /// </summary>
        public int MOB_EntitiesSize = 0;

        /// <summary>
        /// RenderEntities holds the newest copy published by the worker, and RenderEntitiesWild
        /// holds the list last handed to the renderer; GetRenderList exchanges them.
        /// </summary>
        protected List<EntityBase> RenderEntities = new List<EntityBase>();            // one buffer is used for draw
        protected List<EntityBase> RenderEntitiesWild = new List<EntityBase>();
        protected object _renderEntitiesLock = new object();       // other buffer is used for update/transfer
        /// <summary>
        /// Set by GetRenderList and cleared by UpdateMobs, so a new copy is built only once the
        /// renderer has consumed the previous one.
        /// </summary>
        protected bool _renderListAccessed = true;

        /// <summary>
        /// Maps entity id to the id of the client that controls it; an id absent here is treated as
        /// not yet spawned by Imp_NetworkSpawnMob.
        /// </summary>
        protected Dictionary<int, int> EntityOwnerDirectory = new Dictionary<int, int>();

        //== Task Queue ==        
        private object _taskQueueLock = new object();
        /// <summary>
        /// Other threads append to _taskQueue under the lock; DoWork swaps it with _activeQueue and
        /// runs the swapped list outside the lock.
        /// </summary>
        private List<Action> _taskQueue = new List<Action>();
        private List<Action> _activeQueue = new List<Action>();

        public LifeManager(bool threaded, int ownerId, Vector3 centerPos, List<EntityBase> mobs)
            : base("Life", threaded, 3)
        {
            // Writes process-wide static state, including the shared archive of entity templates
            // that Imp_NetworkSpawnMob clones from by index.
            ClientID = ownerId;
            ClientPos = centerPos;
            EntityBase.entityTypes = mobs;  // Assign last since its the largest list
        }

        /// <summary>
        /// The spawn snapshot is taken only after the manager is started, so points added before
        /// Start are included.
        /// </summary>
        public void Start() { StartManager(true); _mobSpawnSnapShot = _mobSpawnPointContainer.GetSnapShot(); }
        public void Stop()
        {
            // The manager is stopped before its state is discarded, so no further pass should
            // touch the nulled spawn container.
            StopManager();
            _mobSpawnPointContainer = null;
            _mobSpawnSnapShot = null;

            // Entities
            lock (_renderEntitiesLock)
            {
                Entities = new List<EntityBase>();
                MOB_EntitiesSize = 0;
                RenderEntities = new List<EntityBase>();
                RenderEntitiesWild = new List<EntityBase>();
                // Cleared so the next UpdateMobs does not publish until the renderer asks again;
                // the reset runs under the render lock so GetRenderList never sees a half-reset
                // pair.
                _renderListAccessed = false;
                EntityOwnerDirectory = new Dictionary<int, int>();
            }
        }

        protected override bool DoWork()
        {
            try
            {
                // One avatar snapshot is shared by the update and spawn steps so both see the same
                // set of players during this pass.
                var avatars = WorldAvatarListSingleton.Instance.GetSnapShot();

                FlushMobSpawn();
                UpdateMobs(avatars);
                SpawnMobs(avatars);

                // Zeroed after SpawnMobs has used it; the Imp_Update tasks run below then add the
                // frame time again, so the next pass sees the seconds gathered since this point,
                // e.g. two queued updates of 0.016 s give 0.032.
                LifeManager.LastDTsec = 0.0f;

                // Swapping lists rather than copying keeps the lock short, and actions queued
                // while the active list runs go into the fresh _taskQueue for the next pass
                // instead of growing the list being iterated.
                lock (_taskQueueLock)
                {
                    List<Action> swap = _activeQueue;
                    _activeQueue = _taskQueue;
                    _taskQueue = swap;
                }
                try
                {
                    for (int i = 0; i < _activeQueue.Count; i++)
                    {
                        _activeQueue[i]();
                    }
                }
                finally
                {
                    // Clearing in finally means a throwing action drops the rest of this batch
                    // instead of leaving it to run a second time.
                    _activeQueue.Clear();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception Caught in Life Manager {0}", exc.ToString());
            }

            // Update sets this event after queueing frame time, and every pass resets it here.
            m_arEvent.Reset();

            return false;
        }

        #region -- TIME CRITICAL CODE (UPDATE MOB LOGIC) --
        /// <summary>
        /// Reused buffers for the live-entity and render copies, swapped with the active lists each
        /// pass to avoid allocating new lists.
        /// </summary>
        private List<EntityBase> renderEntsTemp = new List<EntityBase>();
        List<EntityBase> tempEnts = new List<EntityBase>();
        List<EntityBase> tempEntsSwap;

        /// <summary>
        /// Raised by SendMobPositions and cleared after a pass that actually sent, so each request
        /// produces one round of update messages.
        /// </summary>
        bool sendEntities = false;
        private void UpdateMobs(WorldAvatarListSnapShot avatars)
        {
            if (PeacefulMode)
            {
                // Peaceful mode empties all lists and the ownership map once, and later passes
                // skip the work because the entity count is already zero.
                if (Entities.Count != 0)
                {
                    this.Entities.Clear();
                    MOB_EntitiesSize = 0;
                    lock (_renderEntitiesLock)
                    {
                        this.RenderEntities = new List<EntityBase>();
                        this.RenderEntitiesWild = new List<EntityBase>();
                    }
                    this.EntityOwnerDirectory = new Dictionary<int, int>();
                }
            }
            else
            {
                // Read once so every mob in this pass uses the same decision about sending.
                bool send = this.CheckSendEntities();
                int mobEntitiesSize = 0;
                // Run the Update method of all the current live entities
                for (int i = 0; i < Entities.Count; i++)
                {
                    EntityBase entity = Entities[i];

                    // Only entities without a worldAvatar are simulated and counted here;
                    // player-backed entities are still kept or retired by the dying-timer check
                    // below.
                    if (entity.worldAvatar == null)
                    {
                        mobEntitiesSize++;
                        entity.Update(avatars);

                        if (entity._clientControllerID == LifeManager.ClientID)
                        {
                            // An owned mob farther than the release radius from the local client
                            // is given up: at 80 units the squared distance of 6400 exceeds 4900,
                            // while at 60 units (3600) it stays and may be broadcast instead.
                            if (Vector3.DistanceSquared(ClientPos, entity.Position) > LifeManager.RELEASE_MOB_DISTANCE_SQR)
                            {
                                // A non-host client in a network game asks the host to take the
                                // mob back; otherwise this machine picks the new owner itself.
                                if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame && !PrilerelNetworkHandler.NetworkHandler.IsHost)
                                {
                                    NetworkMessage releaseMsg = MobReleaseMsg.PackMessage(entity);
                                    releaseMsg.Gamer_To = PrilerelNetworkHandler.NetworkHandler.Host;
                                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(releaseMsg);
                                    entity._clientControllerID = 0;             // Unassign this client as the owner since it has been relealsed. Note: we don't modify the c haracter controller ID of the entity, just our reference to entities owned by this client.
                                }
                                else
                                {
                                    // Imp_HostFindNewOwner removes the entity from Entities when
                                    // no avatar is in range, which is why this path skips the
                                    // keep-or-retire step below.
                                    Imp_HostFindNewOwner(entity._entityID);
                                    i--; // the list just got shorter so run - 1 to ensure we dont skip one;
                                    continue;
                                }
                            }
                            else if (send)     // only send mob msg for mobs the local client owns
                            {
                                NetworkMessage update = MobUpdateMsg.PackMessage(entity);
                                update.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                                update.Broadcast = true;
                                PrilerelNetworkHandler.NetworkHandler.SendMessageIO(update);
                            }
                        }
                    }

                    // Entities whose DyingTimer has reached 2 seconds are cleaned and dropped from
                    // the ownership map; the rest are copied into the next live list.
                    if (Entities[i].DyingTimer < 2.0f) { tempEnts.Add(Entities[i]); }
                    else
                    {
                        Entities[i].Clean();
                        Imp_DeRegisterEntity(Entities[i]._entityID);
                    }
                }

                // Swap out the list of Entities, with the list of entities that are still alive
                tempEntsSwap = this.Entities;
                // The old live list becomes next pass's empty buffer, so entities dropped above
                // simply stop being referenced.
                this.Entities = tempEnts;
                tempEnts = tempEntsSwap;
                tempEnts.Clear();
                tempEntsSwap = null;

                this.MOB_EntitiesSize = mobEntitiesSize;

                // When CheckSendEntities returned false, for example with no remote gamers, the
                // request stays raised until a pass can send it.
                if (send)
                {
                    sendEntities = false;
                }
            }

            // Copy from 1 buffer to the other
            if (_renderListAccessed)
            {
                // The copy is built outside the lock, and only the reference swap happens inside
                // it, so the renderer waits for a pointer exchange only.
                _renderListAccessed = false;
                for (int i = 0; i < Entities.Count; i++)
                {
                    renderEntsTemp.Add(Entities[i]);
                }

                lock (_renderEntitiesLock)
                {
                    renderEntsSwap = this.RenderEntities;
                    this.RenderEntities = renderEntsTemp;
                }
                // The list replaced here is the one the renderer gave back on its last swap, so it
                // is cleared and reused as the next copy buffer.
                renderEntsTemp = renderEntsSwap;
                renderEntsTemp.Clear();
                renderEntsSwap = null;
            }
        }

        private void SpawnMobs(WorldAvatarListSnapShot avatars)
        {
            // Points are still refreshed in peaceful mode; only their per-point Update is skipped.
            _mobSpawnPointContainer.UpdateSnapShot(_mobSpawnSnapShot);

            // Update Spawn Points & Create Mobs
            for (int i = 0; i < _mobSpawnSnapShot.MobSpawnPoints.Count; ++i)
            {
                if (!PeacefulMode)
                {
                    // Each point receives the seconds accumulated since the previous pass and the
                    // same avatar snapshot used for UpdateMobs.
                    _mobSpawnSnapShot.MobSpawnPoints[i].Update(LastDTsec, avatars);
                }
            }
        }

        public void SendMobPositions() { sendEntities = true; }

        /// <summary>
        /// Sending requires a network game with at least one remote gamer; in any other case a
        /// raised request is left pending.
        /// </summary>
        private bool CheckSendEntities()
        {
            if (!PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                return false;
            }

            if (PrilerelNetworkHandler.NetworkHandler.NumberOfRemoteGamers == 0)
            {
                return false;
            }

            return sendEntities;
        }
        #endregion

        #region -- LOW PRIORITY CODE --
        // -- Manage Mob Spawning --
        private void FlushMobSpawn()
        {
            // The comparison is strict, so 60.0 accumulated seconds does not cull and 61.0 does;
            // the counter then restarts at zero.
            if (_lastFlushSpawnsDT <= FLUSH_MOB_SPAWN_INTERVAL_SEC)
            {
                return;
            }

            // Culling is centred on the local client position converted to integer coordinates.
            _mobSpawnPointContainer.CullSpawnPoints(new Vector3i(LifeManager.ClientPos));
            _lastFlushSpawnsDT = 0.0;
        }

        // Renderer code
        private List<EntityBase> renderEntsSwap;
        /// <summary>
        /// Exchanges the two render lists under the lock and returns the one that just became
        /// RenderEntitiesWild, which the worker leaves alone until the next call, and marks that a
        /// fresh copy is wanted.
        /// </summary>
        public List<EntityBase> GetRenderList()
        {
            List<EntityBase> result = null;
            lock (_renderEntitiesLock)
            {
                _renderListAccessed = true;
                swap = RenderEntitiesWild;
                RenderEntitiesWild = RenderEntities;
                RenderEntities = swap;
                result = this.RenderEntitiesWild;
            }
            return result;
        }
        /// <summary>
        /// Temporary reference used only inside GetRenderList's locked swap.
        /// </summary>
        List<EntityBase> swap;

        /// <summary>
        /// Linear scan over the live list; only player-backed entries can match, and null is
        /// returned when none does.
        /// </summary>
        public EntityBase GetEntityFromWorldAvatar(WorldAvatar avatar)
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].worldAvatar != null && Entities[i].worldAvatar == avatar)
                {
                    return Entities[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by the avatar's UniqueId rather than by reference, so a different avatar object
        /// with the same id still finds the entity.
        /// </summary>
        public EntityBase GetEntityFromPlayerUniqueID(int uniqueId)
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i].worldAvatar != null && Entities[i].worldAvatar.UniqueId == uniqueId)
                {
                    return Entities[i];
                }
            }
            return null;
        }
        #endregion -- Low Priority stuff --

        // != COMMON ENTITY INTERFACE ==
        public void Update(GameTime gameTime, Vector3 centerPos)
        {
            // Frame time and centre position are applied on the worker thread through the queue,
            // which keeps ClientPos, the flush timer and LastDTsec written by one thread.
            lock (_taskQueueLock)
            {
                _taskQueue.Add(delegate { this.Imp_Update(gameTime.ElapsedGameTime.TotalSeconds, centerPos); });
            }
            m_arEvent.Set();
        }

        // Control Commands
        public void HostFindNewOwner(int entityID)
        {
            // Running inline on the worker thread keeps the effect immediate inside a pass, for
            // example when called from an entity update; other threads defer to the next pass.
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_HostFindNewOwner(entityID);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_HostFindNewOwner(entityID); });
                }
            }
        }

        public void RemoveEntity(int entityID)     // broadcast message to remove from other client entity lists
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_RemoveEntity(entityID);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_RemoveEntity(entityID); });
                }
            }
        }

        public void AddEntity(EntityBase entity)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_AddEntity(entity);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_AddEntity(entity); });
                }
            }
        }

        public void NetworkUpdateEntity(MobUpdateMsg msg)      // Update from other client about the propertys of a mob
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_NetworkUpdateEntity(msg);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_NetworkUpdateEntity(msg); });
                }
            }
        }
        public void RegisterEntity(EntityBase entity)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_RegisterEntity(entity);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_RegisterEntity(entity); });
                }
            }
        }

        public void ChangeEntityOwner(int entityId, int newOwnerId)     // Called by Net Msg dispatch 
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_ChangeEntityOwner(entityId, newOwnerId);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_ChangeEntityOwner(entityId, newOwnerId); });
                }
            }
        }

        public void HostHandleSpawnRequest(byte eType, Vector3 pos, int uniqueId)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_HostHandleSpawnRequest(eType, pos, uniqueId);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_HostHandleSpawnRequest(eType, pos, uniqueId); });
                }
            }
        }

        /// <summary>
        /// Tests the ray against the entities last handed to the renderer and returns true as soon
        /// as any bounding box is hit nearer than _maxDistance, without comparing the remaining
        /// entities.
        /// </summary>
        public Boolean IntersectsWithMobs(Vector3 source, Vector3 direction, float _maxDistance, WorldAvatar caller)
        {
            // Entity Code
            bool hasClosest = false;
            for (int i = 0; i < RenderEntitiesWild.Count; i++)
            {
                BoundingBox box = RenderEntitiesWild[i].Bounds();
                Ray ray = new Ray(source, direction);
                float? intersection = ray.Intersects(box);
                if (intersection != null && intersection < _maxDistance)
                {
                    _maxDistance = intersection.Value;
                    hasClosest = true;
                    break;
                }
            }
            return hasClosest;
        }

        /// <summary>
        /// Always queued, even on the worker thread, so the spawn happens at the next task batch.
        /// </summary>
        public void NetworkSpawnMob(int eType, Vector3 pos, int mobId, int uniqueId)
        {
            lock (_taskQueueLock)
            {
                _taskQueue.Add(delegate { Imp_NetworkSpawnMob(eType, pos, mobId, uniqueId); });
            }
        }

        /// <summary>
        /// Network hits are applied as Pistol damage whatever weapon caused them.
        /// </summary>
        public void NetworkHitMob(int mobID, byte damage, int attackerID)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_NetworkHitMob(mobID, damage, attackerID);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_NetworkHitMob(mobID, damage, attackerID); });
                }
            }
        }

        public void DamageEntity(int targetEntityID, DamageType type, byte amount, int attackerID)
        {
            if (Thread.CurrentThread.ManagedThreadId == m_threadID)
            {
                Imp_DamageEntity(targetEntityID, type, amount, attackerID);
            }
            else
            {
                lock (_taskQueueLock)
                {
                    _taskQueue.Add(delegate { Imp_DamageEntity(targetEntityID, type, amount, attackerID); });
                }
            }
        }

        /// <summary>
        /// Queued so the spawn messages are built from the live list on the worker thread.
        /// </summary>
        public void BroadcastMobs()
        {
            lock (_taskQueueLock)
            {
                _taskQueue.Add(delegate { Imp_BroadcastMobs(); });
            }
        }

        public void RemovePlayer(WorldAvatar player)
        {
            lock (_taskQueueLock)
            {
                _taskQueue.Add(delegate { Imp_RemovePlayer(player); });
            }
        }

        // != IMP =====================================================
        private void Imp_Update(double elapsed, Vector3 centerPos)
        {
            // Runs as a queued task, so these values are picked up by the following pass's flush,
            // update and spawn steps.
            LifeManager.ClientPos = centerPos;
            _lastFlushSpawnsDT += elapsed;
            LifeManager.LastDTsec += (float)elapsed;
        }

        private EntityBase Imp_NetworkSpawnMob(int eType, Vector3 pos, int mobId, int uniqueId)
        {
            // Ensure it does not already exist
            int existingOwnerID;
            // A mob id already in the ownership map means the spawn was already seen, so duplicate
            // spawn messages are ignored.
            if (EntityOwnerDirectory.TryGetValue(mobId, out existingOwnerID))
            {
                return null;        // This mob already exists
            }

            // Create the mob from the archive
            EntityBase newEnemy;
            // eType indexes the shared template archive; a value at or past its count throws only
            // when a debugger is attached and otherwise returns null with nothing spawned.
            if (eType < EntityBase.entityTypes.Count)
            {
                newEnemy = EntityBase.entityTypes[eType].Clone(mobId, pos);
            }
            else
            {
                if (Debugger.IsAttached) { throw new IndexOutOfRangeException("eType specified for Mob Spawn was out of range of EntityBase._entityTypes"); }
                return null;
            }

            // Assign the owner of the mob
            newEnemy.AssignClientController(uniqueId);

            // Add to the local lists and dictionary
            Imp_AddEntity(newEnemy);
            return newEnemy;
        }

        /// <summary>
        /// Linear search by entity id over the live list; returns null when no entry matches.
        /// </summary>
        public EntityBase Imp_FindEnity(int entityID)
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i]._entityID == entityID)
                {
                    return Entities[i];
                }
            }
            return null;
        }

        private void Imp_RemoveEntity(int entityId)
        {
            // Remove form the dictionary first
            int existingOwnerID;
            // The map entry and the list entry are removed separately, so either may be absent and
            // the other is still removed.
            if (EntityOwnerDirectory.TryGetValue(entityId, out existingOwnerID))
            {
                EntityOwnerDirectory.Remove(entityId);
            }

            // Then remove from the list
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i]._entityID == entityId)
                {
                    // Only the first entry with this id is removed, and the loop returns at once,
                    // so it never continues over the shortened list.
                    Entities.Remove(Entities[i]);
                    return;
                }
            }
        }

        private void Imp_NetworkUpdateEntity(MobUpdateMsg msg)
        {
            int ownerId;
            // When the id is absent, ownerId stays 0 and is compared as 0 with ClientID; updates
            // for mobs this client controls are dropped because the local copy is authoritative.
            EntityOwnerDirectory.TryGetValue(msg.mobID, out ownerId);
            if (ownerId == LifeManager.ClientID) { return; }

            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i]._entityID == msg.mobID)
                {
                    Entities[i].UpdateFromNetwork(msg);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the nearest non-bot avatar within the release radius of the entity, gives it
        /// ownership and broadcasts the change; with no candidate the entity is removed everywhere,
        /// and the result tells which path ran.
        /// </summary>
        private bool Imp_HostFindNewOwner(int entityID)
        {
            EntityBase ent = Imp_FindEnity(entityID);
            if (ent == null)
            {
                if (Debugger.IsAttached) { throw new Exception("trying to find a new owner for a non-existent entity"); }
                return false;
            }

            WorldAvatar newOwner = null;
            float closest = float.MaxValue;
            WorldAvatarListSnapShot avatars = WorldAvatarListSingleton.Instance.GetSnapShot();
            for (int i = 0; i < avatars.Length; i++)
            {
                WorldAvatar avatar = avatars.UnsafeAccess(i);
                if (avatar == null) 
                { continue; }
                if (avatar.Gamer.IsBot) 
                { continue; }
                float distance = Vector3.DistanceSquared(ent.Position, avatar.Position);
                // For example, avatars at squared distances 900 and 3600 make the one at 900 the
                // owner; if all are at 4900 or more, none qualifies.
                if (distance < LifeManager.RELEASE_MOB_DISTANCE_SQR && distance < closest)
                {
                    closest = distance;
                    newOwner = avatar;
                }
            }

            if (newOwner != null)
            {
                Imp_ChangeEntityOwner(ent._entityID, newOwner.UniqueId);
                if (PrilerelNetworkHandler.NetworkHandler.NumberOfRemoteGamers != 0)
                {
                    NetworkMessage editMsg = MobAssignMsg.PackMessage(ent, newOwner.UniqueId);
                    editMsg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.Host;
                    editMsg.Gamer_To = null;
                    editMsg.Broadcast = true;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(editMsg);
                }
                return true;
            }
            else
            {
                // No nearby game players, so just delete the entity and tell others to do so as well
                Imp_RemoveEntity(ent._entityID);
                if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame && PrilerelNetworkHandler.NetworkHandler.NumberOfRemoteGamers != 0)
                {
                    // An owner id of -1 tells other machines to drop the mob rather than reassign
                    // it.
                    NetworkMessage editMsg = MobAssignMsg.PackMessage(ent, -1);
                    editMsg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    editMsg.Broadcast = true;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(editMsg);
                }
                return false;
            }
        }

        private void Imp_AddEntity(EntityBase entity)
        {
            Entities.Add(entity);
            Imp_RegisterEntity(entity);
        }

        /// <summary>
        /// The first owner recorded for an id is kept, so registering the same id again does not
        /// change ownership; Imp_ChangeEntityOwner is the path that replaces it.
        /// </summary>
        private void Imp_RegisterEntity(EntityBase entity)
        {
            if (!EntityOwnerDirectory.ContainsKey(entity._entityID))
            {
                EntityOwnerDirectory.Add(entity._entityID, entity._clientControllerID);
            }
        }

        private void Imp_DeRegisterEntity(int entityId)
        {
            int existingOwnerId;
            if (EntityOwnerDirectory.TryGetValue(entityId, out existingOwnerId))
            {
                EntityOwnerDirectory.Remove(entityId);
            }
        }

        private void Imp_ChangeEntityOwner(int entityId, int newOwnerId)
        {
            int existingOwnerId;
            // Removing before Add avoids the duplicate-key exception Dictionary.Add throws, so
            // this always records the new owner, even when the entity is not in the live list.
            if (EntityOwnerDirectory.TryGetValue(entityId, out existingOwnerId))
            {
                EntityOwnerDirectory.Remove(entityId);
            }

            EntityOwnerDirectory.Add(entityId, newOwnerId);

            // Action is performed on lists
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i]._entityID == entityId)
                {
                    Entities[i].AssignClientController(newOwnerId);
                    return;
                }
            }
        }

        // This will call NetworkSpawnMob(...) which will add the Mob to the controllers mob lists and send out a Spawn Mob msg
        private void Imp_HostHandleSpawnRequest(byte eType, Vector3 pos, int uniqueId)
        {
            // Shifts the requested position by half a unit on X and Z, e.g. (3, 10, 7) becomes
            // (3.5, 10, 7.5), before a new id is drawn.
            pos += new Vector3(0.5f, 0.0f, 0.5f);
            EntityBase newEntity = Imp_NetworkSpawnMob(eType, pos, EntityBase.GetNextID(), uniqueId);      // unique Id of 0 means unowned
            // A null result means the type index was out of range or the id already existed, and
            // nothing is broadcast.
            if (newEntity != null && PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
            {
                NetworkMessage msg = MobSpawnMsg.PackMessage(newEntity);
                msg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                msg.Broadcast = true;
                PrilerelNetworkHandler.NetworkHandler.SendMessageR(msg);
            }
        }

        private void Imp_NetworkHitMob(int entityID, byte amount, int attackerID)
        {
            Imp_DamageEntity(entityID, DamageType.Pistol, amount, attackerID);
        }

        private void Imp_DamageEntity(int entityID, DamageType type, byte amount, int attackerID)
        {
            for (int i = 0; i < Entities.Count; ++i)
            {
                if (Entities[i]._entityID == entityID)
                {
                    Imp_DamageEntity(Entities[i], type, amount, attackerID);
                    return;
                }
            }
        }

        /// <summary>
        /// All damage goes through the entity's own DoDamage with the type, amount and attacker id
        /// unchanged.
        /// </summary>
        private void Imp_DamageEntity(EntityBase eb, DamageType type, byte amount, int attackerID)
        {
            eb.DoDamage(type, amount, attackerID);
        }

        private void Imp_BroadcastMobs()
        {
            for (int i = 0; i < Entities.Count; i++)
            {
                EntityBase entity = Entities[i];
                // Only mobs this client controls are announced, so each mob is announced by its
                // own controller.
                if (entity._clientControllerID == ClientID)
                {
                    NetworkMessage spawnMsg = MobSpawnMsg.PackMessage(entity);
                    spawnMsg.Gamer_From = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                    spawnMsg.Broadcast = true;
                    PrilerelNetworkHandler.NetworkHandler.SendMessageR(spawnMsg);
                }
            }
        }

        private void Imp_RemovePlayer(WorldAvatar player)
        {
            // Drops the first entity backed by the leaving player's avatar, matched by UniqueId.
            for (int i = 0; i < Entities.Count; ++i)
            {
                if (Entities[i].worldAvatar != null && Entities[i].worldAvatar.UniqueId == player.UniqueId)
                {
                    Imp_RemoveEntity(Entities[i]._entityID);
                    break;
                }
            }

            for (int i = 0; i < Entities.Count; i++)
            {
                // Mobs chasing the leaving player lose their target so they do not keep a
                // reference to an avatar that is gone.
                if (Entities[i]._stateMachine != null && Entities[i]._stateMachine.KillTarget != null
                    && Entities[i]._stateMachine.KillTarget.worldAvatar.UniqueId == player.UniqueId)
                {
                    Entities[i].CancelTarget();
                }
            }

            // Works on a copy because Imp_HostFindNewOwner can remove entries from Entities, which
            // would shift indexes in a loop over the live list.
            List<EntityBase> tempEntities = new List<EntityBase>();
            for (int i = 0; i < Entities.Count; ++i)
            {
                tempEntities.Add(Entities[i]);
            }

            for (int i = 0; i < tempEntities.Count; ++i)
            {
                // Each mob the leaving player controlled is handed to the nearest remaining
                // non-bot avatar, or removed if none is in range.
                if (tempEntities[i]._clientControllerID == player.UniqueId)
                {
                    Imp_HostFindNewOwner(tempEntities[i]._entityID);
                }
            }
        }
    }
}
