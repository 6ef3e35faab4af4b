using Prilerel.Primitive;

namespace Prilerel.Mobs {
    public class MobSpawnTemplate {

        // Handler for file input
        public string COMMENT { get; set; }

        /// <summary>
        /// SpawnPointId is the unique id for the spawn point
        /// </summary>
        public int SpawnPointId { get; set; }

        /// <summary>
        /// Spawn Position
        /// </summary>
        public Vector3i iPosition { get; set; }

        /// <summary>
        /// Spawn randomly or exactly at this point?
        /// </summary>
        public float SpawnRadius { get; set; }

        /// <summary>
        /// Is this spawn point current active?
        /// Used to initiate spawning based on environmental changes
        ///     (i.e. boost up spawning rates when a player fires a gun)
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Spawn type indicates what mob to spawn
        /// </summary>
        public SpawnType MobType { get; set; }
        /// <summary>
        /// The numeric values identify the mob type and should stay fixed.
        /// </summary>
        public enum SpawnType {
            Marine = 0,
            Venator = 1,
            NEST_HUNTER = 2
        }

        /// <summary>
        /// Spawn interval, in seconds as the suffix suggests.
        /// </summary>
        public int SpawnFrequencyS { get; set; }

        /// <summary>
        /// Chance to evaluate a valid spawn
        /// </summary>
        public float SpawnChance { get; set; }

        /// <summary>
        /// When the spawn does succeed do not respawn quickly
        /// </summary>
        public float SpawnDelay { get; set; }

        /// <summary>
        /// Max simultaneous spawnwd mobs for this spawn point
        /// </summary>
        public int MaxActiveSpawns { get; set; }

    }
}
