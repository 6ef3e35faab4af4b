/*
 * Generates arena terrain by routing every block to the single biome selected by the map setup's
 * BiomeType, then telling the terrain system the block is done. All six biomes are built at
 * construction from the shared rock map and setup. The asteroid grid is initialized once at that
 * point.
 */
using System.Collections.Generic;
using Terrain.XM_TerrainSystem;
using Terrain.XM_TerrainSystem.Arena_01;
using Terrain.XM_TerrainSystem.Biome_01;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using XenoSquad;
using XenoSquad.XM_TerrainSystem.Arena_01;

namespace XenoSquad.XM_TerrainSystem.Arena_01 {
    public class ArenaTerrainGenerator : TerrainGenerator {

        /// <summary>
        /// The order matches the _biomes indices, so BiomeType 5 selects Mountains.
        /// </summary>
        public enum ArenaBiomeType {
            Crater,
            Asteroid,
            Pillars,
            Tunnels,
            BadLands,
            Mountains
        }

        private XenominerArena_TerrainSystem _TerrainSystem;
        private Biome[] _biomes;

        public ArenaTerrainGenerator(XenominerArena_TerrainSystem terrainSystem) {
            this._TerrainSystem = terrainSystem;
            
            this._biomes = new Biome[6];
            this._biomes[0] = new Arena_Crater(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);
            this._biomes[1] = new Arena_Asteroid(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);
            this._biomes[2] = new Arena_Pillars(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);
            this._biomes[3] = new Arena_Tunnels(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);
            this._biomes[4] = new Arena_BadLands(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);
            this._biomes[5] = new Arena_Mountains(terrainSystem.RockDistributionMap, terrainSystem.MapSetup);

            Terrain.XM_TerrainSystem.Arena_01.Arena_Asteroid.InitRoidGrid(terrainSystem.MapSetup);
        }

        public override void Generate(VLockData vlock, List<Vector3i> mobSpawnPoints) {
            // The whole map uses one biome; origin offsets come from the setup, and the blend
            // values and surface type are passed as zero.
            this._biomes[this._TerrainSystem.MapSetup.BiomeType].GenerateBiomeTerrain(vlock, this._TerrainSystem.MapSetup.OriginXOffset, this._TerrainSystem.MapSetup.OriginZOffset, 0, 0, 0);
            // The terrain system is notified only after the biome has written the block.
            this._TerrainSystem.VLockGenerated(vlock);
        }
    }
}
