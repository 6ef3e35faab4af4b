/*
 * Wraps a mob definition's spawn template as a spawn point that decides when and where a mob
 * appears. Update adds elapsed time while the point is below its active cap. Once that time passes
 * the spawn frequency, Update sets TriggerSpawn if a player who is not a bot, observer or mob is
 * within SpawnRadius. The caller clears the flag, calls TryToSpawn to find a standable cell, then
 * calls Spawn. The base Spawn either asks the host over the network or lets the host handle the
 * request directly, and it returns no mob.
 */
using MachineAIGame.WorldModel;
using Prilerel.GameObjects;
using static Prilerel.GlobalHelpers;
using Prilerel.Maps;
using Prilerel.Mobs;
using static Prilerel.Network.PrilerelNetworkHandler;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using Prilerel.Network;
using AiLab.Networking.Mobs;
using AiLab.WorldModel;

namespace AiLab.SpawnPoints
{
    public class MobSpawnPoint
    {
        #region Fields
        /// <summary>
        /// Seconds counted toward the next trigger check; Init starts it at minus SpawnDelay, so
        /// the first check waits SpawnDelay longer.
        /// </summary>
        protected float lastSpawnDT;

        public static int MOB_MAX = 5;
        #endregion
        #region Properties
        /// <summary>
        /// Every read-only property below forwards to this template.
        /// </summary>
        protected MobSpawnTemplate _template { get; set; }

        public int SpawnPointId
        {
            get { return _template.SpawnPointId; }
        }

        public Vector3i iPosition
        {
            get { return _template.iPosition; }
        }

        public float SpawnRadius
        {
            get { return _template.SpawnRadius; }
        }

        public bool IsActive
        {
            get { return _template.IsActive; }
        }

        public MobSpawnTemplate.SpawnType MobType
        {
            get { return _template.MobType; }
        }

        public int SpawnFrequencyS
        {
            get { return _template.SpawnFrequencyS; }
        }

        public float SpawnChance
        {
            get { return _template.SpawnChance; }
        }

        public float SpawnDelay
        {
            get { return _template.SpawnDelay; }
        }

        public int MaxActiveSpawns
        {
            get { return _template.MaxActiveSpawns; }
        }

        public MobDefinitionTemplate MobDefinitionTemplate { get; private set; }
        #endregion

        /// <summary>
        /// Live mobs from this point; MobSpawnPointArena.Spawn increments it, and
        /// ArenaLifeManager.AdjustSpawnCount decrements it when such a mob is removed.
        /// </summary>
        public int ActiveSpawnCount { get; set; }
        /// <summary>
        /// Set by Update when a player is in range and cleared by the caller before TryToSpawn, so
        /// one trigger yields at most one spawn attempt.
        /// </summary>
        public bool TriggerSpawn { get; set; }

        #region Initialization

        public MobSpawnPoint(MobDefinitionTemplate mobDefinitionTemplate)
        {
            _template = mobDefinitionTemplate.SpawnTemplate;
            MobDefinitionTemplate = mobDefinitionTemplate;
            ActiveSpawnCount = 0;
        }
        #endregion

        #region Functionality
        
        /// <summary>
        /// Leaves _template and MobDefinitionTemplate unset.
        /// </summary>
        public MobSpawnPoint()
        {
        }

        public virtual bool TryToSpawn(ref Vector3i spawnPosition)
        {
            // A full spawn point never searches, even if triggered.
            if (ActiveSpawnCount >= MaxActiveSpawns)
            {
                return false;
            }

            // SpawnChance works as a percentage threshold against a draw in the 0 to 100 range.
            if (GlobalRandom.Next(0, 100) < SpawnChance)
            {
                // Tries seven vertical offsets from the point's height, in the order 0, 1, 2, 3,
                // -1, -2, -3, so cells at or above the point are preferred.
                for (int j = 0; j < 7; j++)
                {
                    int index = j;
                    if (j > 3)
                    {
                        // For j = 4..6 this gives -1, -2, -3; for example, j = 5 tests one level
                        // below index 0.
                        index = 3 - j;
                    }
                    for (int k = -1; k <= 1; k++)
                    {
                        for (int l = -1; l <= 1; l++)
                        {
                            // A cell qualifies when the voxel at Y+1+index is walkable and the
                            // voxel under it is not, so the spawn stands on a non-walkable voxel;
                            // the 3x3 column scan returns the first match.
                            if (VET_TerrainSystem._voxelCodex.Walkable[(int)World.WORLD.VoxelAt(iPosition.X + k, iPosition.Y + 1 + index, iPosition.Z + l)] && !VET_TerrainSystem._voxelCodex.Walkable[(int)World.WORLD.VoxelAt(iPosition.X + k, iPosition.Y + index, iPosition.Z + l)])
                            {
                                spawnPosition = new Vector3i(iPosition.X + k, iPosition.Y + 1 + index, iPosition.Z + l);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public virtual Mob Spawn(Vector3i spawnPosition, IMobAllocator iMobAllocator)
        {
            // A client in a network game only asks the host; the host, or a local game, handles
            // the request itself.
            if (NetworkHandler.IsNetworkGame && !NetworkHandler.IsHost)
            {
                //Send Network Message Requesting That A Mob Be Spawned
                NetworkMessage msg = MobSpawnRequestMsg.PackMessage((int)MobType,
                                            spawnPosition, LifeManager.ClientID);
                msg.Gamer_To = NetworkHandler.Host;
                NetworkHandler.SendMessageR(msg);
            }
            else
            {
                //Handle Spawn Request That You Send To Yourself (The Host)
                LifeManager.LifeSystem.HostHandleSpawnRequest(
                    (byte)MobType,
                    spawnPosition.asVector3(),
                    (NetworkHandler.Host != null) ? LifeManager.ClientID : 0 );
            }

            // The base version never hands back a mob; MobSpawnPointArena overrides this to
            // allocate one directly.
            return null;
        }

        public void Init()
        {
            // Example: SpawnDelay 5 and SpawnFrequencyS 30 means 35 seconds of accumulation before
            // the first trigger check.
            lastSpawnDT = -SpawnDelay;
        }



        public virtual void Update(float currentDT, WorldAvatarListSnapShot _waSnap)
        {
            if (!IsActive)
            {
                return;
            }
            else
            {
                // The timer freezes while the point is at its cap, so freed slots are not filled
                // instantly from banked time.
                if (ActiveSpawnCount < MaxActiveSpawns)
                {
                    lastSpawnDT = lastSpawnDT + currentDT;
                }
                // The !TriggerSpawn test keeps a trigger that has not yet been used from being
                // re-evaluated.
                if (lastSpawnDT > SpawnFrequencyS && !TriggerSpawn && ActiveSpawnCount < MaxActiveSpawns)
                {
                    for (int i = 0; i < _waSnap.Length; i++)
                    {
                        WorldAvatar avatar = _waSnap.UnsafeAccess(i);
                        // Compares squared distances so no square root is needed; a SpawnRadius of
                        // 10 admits squared distances below 100.
                        if (!avatar.Gamer.IsBot && !avatar.IsObserver && !avatar.IsMob
                            && Vector3i.DistanceSquared(iPosition, avatar.Position)
                            < (SpawnRadius * SpawnRadius))
                        {
                            TriggerSpawn = true;
                            break;
                        }
                    }
                    // Runs whether or not a player was found, giving the next check a random head
                    // start of up to half the frequency; with SpawnFrequencyS 30 the timer
                    // restarts somewhere from 0 to under 15.
                    lastSpawnDT = GlobalRandom.Next(SpawnFrequencyS / 2);
                }
            }
        }
        #endregion
    }
}
