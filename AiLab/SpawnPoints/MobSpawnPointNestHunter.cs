/*
 * Sets up a spawn point for nest-hunter mobs by filling a new spawn template with fixed settings:
 * the active flag from the caller, at most 5 active spawns, a spawn chance of 30 and a frequency
 * of 10.
 */
using System;
using Prilerel.Primitive;
using static Prilerel.GlobalHelpers;
using Prilerel.Mobs;

namespace AiLab.SpawnPoints {
    public class MobSpawnPointNestHunter : MobSpawnPoint {
        public MobSpawnPointNestHunter(Vector3i pos, bool active) {

            // Each instance gets its own template object, so changing one spawn point's settings
            // leaves the others untouched.
            _template = new MobSpawnTemplate();
            _template.IsActive = active;
            _template.MaxActiveSpawns = 5;

            _template.MobType = MobSpawnTemplate.SpawnType.NEST_HUNTER;

            _template.SpawnChance = 30;
            _template.SpawnFrequencyS = 10;
            _template.SpawnPointId = 0;

            // Random start offset of up to half the frequency staggers spawn points.
            lastSpawnDT = GlobalRandom.Next(SpawnFrequencyS / 2);

            throw new Exception("Implement ID system for random generated spawn points -- or a method to ignore");

        }
    }
}
