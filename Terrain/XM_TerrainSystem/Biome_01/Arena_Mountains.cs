/*
 * Builds a mountain biome's voxel terrain one 16×16 block at a time. GenerateBiomeTerrain blends
 * several noise samples into a height for each column and hands each column to FillColumn. It then
 * runs the optional cave and bore-hole carving passes over the same block. The constructor passes
 * the map setup's canyon floor and top to the base biome.
 */
using Prilerel;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.World;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    class Arena_Mountains : Biome
    {
        public Arena_Mountains(RockMap rockMap, MapSetup mapSetup)
            :base("ArenaMountains", "1.0", mapSetup, null, rockMap, mapSetup.CanyonFloor, mapSetup.CanyonTop)
        {

        }

        public override PrilerelContentProcesser.VoxelType SurfaceType
        {
            get { return PrilerelContentProcesser.VoxelType.Rock3; }
        }

        /// <summary>
        /// Always reports origin (0,0); the seed and crater frequency do not affect the result.
        /// </summary>
        public static void CenterSeed(int worldSeed, out int originX, out int originZ, float craterFrequency)
        {
            originX = 0;
            originZ = 0;
        }

        public override void GenerateBiomeTerrain(VLockData vlock, float offsetX, float offsetZ, float dc0, float dc1, byte ignore_blendSurfaceType)
        {
            byte[] voxelData = vlock.VoxelData;

            // Block coordinates wrap every 16000 blocks before being scaled by the 16-voxel block
            // width: VLockX 16003 gives 3 * 16 = 48, plus offsetX.
            float vlockOriginWorldX = ((vlock.VLockX % 16000) * 16) + offsetX;
            float vlockOriginWorldZ = ((vlock.VLockZ % 16000) * 16) + offsetZ;

            float heightRange = _maxHeight - _baseHeight;

            int columnsProcessed = 0;
            // x walks the block's Z axis and y walks its X axis, so noise sampling and FillColumn
            // both receive (y, x) as (X, Z).
            for (float x = 0; x < 16; x++)
            {
                for (float y = 0; y < 16; y++)
                {
                    // Each multiplier sets a feature scale; the 0.1 sample varies about 27 times
                    // faster across the world than the 0.00375 one.
                    float noiseValue1 = PerlinSimplexNoise.noise((vlockOriginWorldX + y) * 0.1f, (vlockOriginWorldZ + x) * 0.1f);
                    float noiseValue2 = PerlinSimplexNoise.noise((vlockOriginWorldX + y) * 0.02f, (vlockOriginWorldZ + x) * 0.02f);
                    float constraintValue2 = PerlinSimplexNoise.noise((vlockOriginWorldX + y) * 0.015f, (vlockOriginWorldZ + x) * 0.015f);
                    float constraintValue3 = PerlinSimplexNoise.noise((vlockOriginWorldX + y) * 0.00375f, (vlockOriginWorldZ + x) * 0.00375f);
                    float constraintValue4 = PerlinSimplexNoise.noise((vlockOriginWorldX + y) * 0.03f, (vlockOriginWorldZ + x) * 0.03f);

                    // The weights sum to 1.00, so the broad 0.00375 layer dominates and the two
                    // finer layers add detail on top of it.
                    constraintValue3 = constraintValue3 * .67f + constraintValue2 * .22f + constraintValue4 * .11f;

                    // Pushes the blend away from 0.5 along an S-curve: 0.25 becomes 0.125, 0.75
                    // becomes 1 - 2 * 0.0625 = 0.875, and 0.5 stays 0.5, giving flatter lows and
                    // highs with steeper slopes between them.
                    if (constraintValue3 < 0.5)
                    {
                        constraintValue3 = constraintValue3 * constraintValue3 * 2;
                    }
                    else
                    {
                        constraintValue3 = 1 - constraintValue3;
                        constraintValue3 = 1 - (constraintValue3 * constraintValue3 * 2);
                    }

                    // With base 20, range 60 and a curved value of 0.875, the column top is
                    // (int)72.5 = 72.
                    int columnTop = (int)(_baseHeight + (constraintValue3 * heightRange));
                    // The detail samples and the 0.015 constraint sample go to FillColumn without
                    // the curve applied.
                    FillColumn(vlock, (int)y, (int)x, columnTop, noiseValue1, noiseValue2, constraintValue2);

                    columnsProcessed++;
                }
            }

            // Caves are carved only after every column is filled, so they cut through the finished
            // heights; the shallow set runs before the deep set.
            if (CaveSetEnabled)
            {
                CarveCaveArena(vlock, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius,
                    Cave_height, Cave_light1, Cave_light2, Cave_pinch);
            }

            if (CaveSetDeepEnabled)
            {
                CarveCaveArena(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius,
                    CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);
            }

            // Bore holes are cut last, after both cave passes.
            if (BoreHoles != null)
            {
                CarveBoreHoles(vlock);
            }
        }
    }
}
