/*
 * Picks one of four biome generators for each VLock and runs it. The constructor hands every biome
 * the terrain system's shared ore and rock maps. Generate gets a biome index and four corner blend
 * weights from the terrain system and normalises them. It then has the chosen biome build terrain
 * and cave mob spawns, and reports the VLock back as generated.
 */
using Microsoft.Xna.Framework;
using Terrain.XM_TerrainSystem.Biome_01;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using System;
using System.Collections.Generic;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem
{
    public class BiomeTerrainGenerator : TerrainGenerator
    {
        private XenominerBiome_TerrainSystem _TerrainSystem;

        Biome[] _biomes = new Biome[4];

        public BiomeTerrainGenerator(XenominerBiome_TerrainSystem terrainSystem)
        {
            // base terrain system functions
            _TerrainSystem = terrainSystem;
            _biomes[0] = new Biome_BadLands(terrainSystem.OreDistributionMap, terrainSystem.RockDistributionMap);
            _biomes[1] = new Biome_Crater(terrainSystem.OreDistributionMap, terrainSystem.RockDistributionMap);
            _biomes[2] = new Biome_Plateau(terrainSystem.OreDistributionMap, terrainSystem.RockDistributionMap);
            _biomes[3] = new Biome_SkyIsland(terrainSystem.OreDistributionMap, terrainSystem.RockDistributionMap);
        }
        public override void Generate(Prilerel.Primitive.VLockData vlock, List<Vector3i> mobSpawnPoints)
        {
            // The biome index and the blend weights both come from the terrain system using the
            // same VLock coordinates.
            int bIdx = _TerrainSystem.SelectBiome(vlock.VLockX, vlock.VLockZ, _biomes.Length);

            // col blend
            float ul = 0f, ur = 0f, ll = 0f, lr = 0f;
            int blendSurfaceType = 3; // blend with brown soil

            _TerrainSystem.GetBiomeWeight(vlock.VLockX, vlock.VLockZ, 4, ref ul, ref ur, ref ll, ref lr, ref blendSurfaceType);

            

            bIdx %= _biomes.Length;

            // C# remainder keeps the sign, so -3 % 4 is -3; negative results fall back to index 1
            // rather than wrapping.
            if (bIdx < 0)
            {
                bIdx = 1;
            }

            // This index picks which biome's SurfaceType is passed down as the blend surface, so
            // it is clamped into 0..3; for example, 7 becomes 3.
            blendSurfaceType = Math.Max(0, Math.Min((_biomes.Length - 1), blendSurfaceType)); // ensure surfcae valid

            _biomes[bIdx].GenerateBiomeTerrain(vlock, ul, ur, ll, lr, (byte)_biomes[blendSurfaceType].SurfaceType);

            _biomes[bIdx].GenerateCaveMobSpawn(vlock, mobSpawnPoints);

            _TerrainSystem.VLockGenerated(vlock);
        }
    }
}
