/*
 * Generates a badlands arena biome one 16 by 16 column block at a time. Layered noise sets each
 * column's surface height, which a precomputed table snaps into terraces; columns from height 48
 * up are then filled with repeating strata from one of two colour tables, optionally capped with a
 * blend surface type. Inside a band of blocks, each column is also bored downward where its height
 * stands above heights sampled eight voxels away on each diagonal. Arena cave sets and bore holes
 * are carved last, over the finished columns.
 */
using System;
using PrilerelContentProcesser;
using Prilerel.Primitive;
using Prilerel.World;
using Prilerel.Maps;

#pragma warning disable CS0169

namespace Terrain.XM_TerrainSystem.Biome_01
{
    internal class Arena_BadLands : Biome
    {
        private const float erodeRadius = 8f;
        public override VoxelType SurfaceType => VoxelType.Stone;

        /// <summary>
        /// Terrace table indexed by raw height 0 to 127; any height used as an index must stay in
        /// that range.
        /// </summary>
        private int[] height_kernel_badlands = new int[128];
        /// <summary>
        /// Strata tables indexed by shifted, clamped height; one is chosen per column.
        /// </summary>
        private byte[] kernel_badlands_voxRed = new byte[128];
        private byte[] kernel_badlands_voxYellow = new byte[128];

        public Arena_BadLands(RockMap rockMap, MapSetup mapSetup) :
            base("ArenaBadlands", "1.0", mapSetup, null, rockMap, mapSetup.CanyonFloor, mapSetup.CanyonTop)
        {
            byte[] b1 = { (byte)VoxelType.Stone, (byte)VoxelType.Stone, (byte)VoxelType.Sand, (byte)VoxelType.Stone, (byte)VoxelType.Stone, (byte)VoxelType.Stone, (byte)VoxelType.Stone, (byte)VoxelType.Sand, (byte)VoxelType.Stone, (byte)VoxelType.Stone, (byte)VoxelType.Sand, (byte)VoxelType.Stone };
            byte[] r1 = { (byte)VoxelType.Clay, (byte)VoxelType.Clay, (byte)VoxelType.Gyro, (byte)VoxelType.Clay, (byte)VoxelType.Clay, (byte)VoxelType.Gyro, (byte)VoxelType.Clay, (byte)VoxelType.Gyro, (byte)VoxelType.Clay, (byte)VoxelType.Clay, (byte)VoxelType.Gyro, (byte)VoxelType.Clay };
            int[] h = { 0, 3, 9, 13, 14, 14, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15 };

            for (int i = 0; i < 128; i++)
            {
                // Keeps the 16-voxel band of i and replaces its low nibble with a terrace offset,
                // e.g. i = 37 gives 32 + h[5] = 46 and i = 50 gives 48 + 9 = 57, so heights
                // cluster at the top of each band.
                height_kernel_badlands[i] = (i & 0xf0) + h[i & 0xf];
            }

            int x = 0;
            for (; x < 48; x++)
            {
                // Below 48 both tables hold GyroCap; strata start at y = 48, so these entries are
                // read only when a negative strata shift brings y + shift below 48.
                kernel_badlands_voxRed[x] = (byte)VoxelType.GyroCap;
                kernel_badlands_voxYellow[x] = (byte)VoxelType.GyroCap;
            }
            for (; x < 127; x++)
            {
                // From 48 the twelve-entry patterns repeat, so index 48 takes r1[0] and 59 takes
                // r1[11]; index 127 is never filled, and never read, as FillColumnBadLands clamps
                // to 126.
                kernel_badlands_voxRed[x] = r1[x % 12];
                kernel_badlands_voxYellow[x] = b1[x % 12];
            }
        }

        public static void CenterSeed(int worldSeed, out int originX, out int originZ, float craterFrequency)
        {
            originX = 0;
            originZ = 0;
        }

        public override void GenerateBiomeTerrain(VLockData vlock, float offsetX, float offsetZ, float dc0, float dc1, byte ignore_blendSurfaceType)
        {
            #region Terrain
            byte[] voxArray = vlock.VoxelData;
            // Each block spans 16 voxels, so this is the world voxel coordinate of the block's
            // corner, wrapped every 16000 blocks, plus the caller's offset.
            float noiseX = ((vlock.VLockX % 16000) * 16) + offsetX;
            float noiseZ = ((vlock.VLockZ % 16000) * 16) + offsetZ;

            float _height_clamp = (_maxHeight - _baseHeight);

            int vlockIndex = 0;

            // Columns are bored only when both block coordinates lie strictly between
            // caveMinVlockXZ and caveMaxVlockXZ.
            bool caveBufferX = true;
            if (vlock.VLockX <= caveMinVlockXZ || vlock.VLockX >= caveMaxVlockXZ)
            { caveBufferX = false; }
            bool caveBufferZ = true;
            if (vlock.VLockZ <= caveMinVlockXZ || vlock.VLockZ >= caveMaxVlockXZ)
            { caveBufferZ = false; }

            // Columns run z-major, matching vlockIndex = z * 16 + x, used for the cave voxel
            // index.
            for (float z = 0; z < 16f; z++)
            {
                for (float x = 0; x < 16f; x++)
                {
                    float n_tinyA = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.1f, (noiseZ + z) * 0.1f);
                    float n_1 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.02f, (noiseZ + z) * 0.02f);
                    float n_02 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.015f, (noiseZ + z) * 0.015f);
                    float n_015 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.00375f, (noiseZ + z) * 0.00375f);
                    float n_035 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.03f, (noiseZ + z) * 0.03f);

                    // Mixes the coarse, medium and fine samples with weights 0.67, 0.22 and 0.11,
                    // which sum to 1.
                    n_015 = (n_015 * 0.67f) + (n_02 * 0.22f) + (n_035 * 0.11f);

                    byte blendSurfaceType = (byte)VoxelType.Invalid;
                    byte sandType = 0;
                    // Below 0.45 the column gets a sand blend top and red strata; from 0.45 up to
                    // 0.65 a gyro top and yellow strata; from 0.65 no blend top and red strata.
                    if (n_015 < 0.45f)
                    {
                        blendSurfaceType = (byte)VoxelType.Sand;
                    }
                    else if (n_015 < 0.65f)
                    {
                        blendSurfaceType = (byte)VoxelType.Gyro;
                        sandType = (byte)1;
                    }
                    // S-curve pushing values away from 0.5: 0.25 becomes 0.125, 0.75 becomes 0.875
                    // and 0.5 stays 0.5, giving flatter lows and highs with steeper slopes
                    // between.
                    if (n_015 < 0.5f) { n_015 = n_015 * n_015 * 2f; }
                    else
                    {
                        n_015 = 1f - n_015;
                        n_015 = 1 - (n_015 * n_015 * 2f);
                    }

                    int sHeight = (int)(_baseHeight + (n_015 * _height_clamp));

                    // A height in the lowest six steps of its 16-voxel band loses the blend top
                    // before the terrace lookup, e.g. 52 has low nibble 4 and gets none.
                    if ((sHeight & 0xf) < 6)
                    {
                        blendSurfaceType = (byte)VoxelType.Invalid;
                    }

                    sHeight = height_kernel_badlands[sHeight];

                    // Strata shift: n_035 of 0 gives 2, 0.5 gives 0 and 1 gives 2 - 4 = -2, moving
                    // the colour bands by a few voxels per column.
                    int pertStrata = 2 - (int)((n_035 * 4f) + 0.5);

                    // Gyro-topped columns use the yellow strata, all others the red.
                    if (sandType == 0)
                    {
                        FillColumnBadLands(vlock, (int)x, (int)z, sHeight, n_tinyA, n_1, n_02, pertStrata, kernel_badlands_voxRed, blendSurfaceType);
                    }
                    else
                    {
                        FillColumnBadLands(vlock, (int)x, (int)z, sHeight, n_tinyA, n_1, n_02, pertStrata, kernel_badlands_voxYellow, blendSurfaceType);
                    }

                    if (caveBufferX && caveBufferZ)
                    {
                        #region CaveSetOuter
                        // Samples the same blend at a coarser base frequency eight voxels away on
                        // one diagonal; each of the four samples gets the same S-curve and terrace
                        // lookup as the surface height.
                        n_015 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.0075f, (noiseZ + z - 8) * 0.0075f);
                        n_02 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.015f, (noiseZ + z - 8) * 0.015f);
                        n_035 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.03f, (noiseZ + z - 8) * 0.03f);
                        n_015 = (n_015 * 0.67f) + (n_02 * 0.22f) + (n_035 * 0.11f);

                        if (n_015 < 0.5f) { n_015 = n_015 * n_015 * 2f; }
                        else
                        {
                            n_015 = 1f - n_015;
                            n_015 = 1f - (n_015 * n_015 * 2f);
                        }
                        int heightC = (int)(_baseHeight + (n_015 * _height_clamp));
                        heightC = height_kernel_badlands[heightC];

                        n_015 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.0075f, (noiseZ + z - 8) * 0.0075f);
                        n_02 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.015f, (noiseZ + z - 8) * 0.015f);
                        n_035 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.03f, (noiseZ + z - 8) * 0.03f);
                        n_015 = (n_015 * 0.67f) + (n_02 * 0.22f) + (n_035 * 0.11f);

                        if (n_015 < 0.5f) { n_015 = n_015 * n_015 * 2f; }
                        else
                        {
                            n_015 = 1f - n_015;
                            n_015 = 1f - (n_015 * n_015 * 2f);
                        }
                        int heightL = (int)(_baseHeight + (n_015 * _height_clamp));
                        heightL = height_kernel_badlands[heightL];

                        n_015 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.0075f, (noiseZ + z + 8) * 0.0075f);
                        n_02 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.015f, (noiseZ + z + 8) * 0.015f);
                        n_035 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x - 8) * 0.03f, (noiseZ + z + 8) * 0.03f);
                        n_015 = (n_015 * 0.67f) + (n_02 * 0.22f) + (n_035 * 0.11f);

                        if (n_015 < 0.5f) { n_015 = n_015 * n_015 * 2f; }
                        else
                        {
                            n_015 = 1f - n_015;
                            n_015 = 1f - (n_015 * n_015 * 2f);
                        }
                        int heightR = (int)(_baseHeight + (n_015 * _height_clamp));
                        heightR = height_kernel_badlands[heightR];

                        n_015 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.0075f, (noiseZ + z + 8) * 0.0075f);
                        n_02 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.015f, (noiseZ + z + 8) * 0.015f);
                        n_035 = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x + 8) * 0.03f, (noiseZ + z + 8) * 0.03f);
                        n_015 = (n_015 * 0.67f) + (n_02 * 0.22f) + (n_035 * 0.11f);

                        if (n_015 < 0.5f) { n_015 = n_015 * n_015 * 2f; }
                        else
                        {
                            n_015 = 1f - n_015;
                            n_015 = 1f - (n_015 * n_015 * 2f);
                        }
                        int heightLR = (int)(_baseHeight + (n_015 * _height_clamp));
                        heightLR = height_kernel_badlands[heightLR];

                        // Turns each neighbour height into how far this column rises above it;
                        // bore is the largest rise.
                        heightC = sHeight - heightC;
                        heightL = sHeight - heightL;
                        heightR = sHeight - heightR;
                        heightLR = sHeight - heightLR;

                        int bore = heightC;
                        if (heightL > bore) { bore = heightL; }
                        if (heightR > bore) { bore = heightR; }
                        if (heightLR > bore) { bore = heightLR; }

                        if (bore > 0)
                        {
                            // A layer holds 256 voxels (16 by 16), so this starts at the column's
                            // surface voxel and each pass steps down one layer.
                            int caveBoreIndex = vlockIndex + (sHeight * 256);
                            // Bore + 1 layers are tested: surface 60 with a largest rise of 8
                            // covers y 60 down to 52, and only voxels where the 3D noise exceeds
                            // 0.25 are emptied, so the bore is ragged.
                            for (int by = 0; by <= bore; by++)
                            {
                                n_tinyA = Prilerel.World.PerlinSimplexNoise.noise((noiseX + x) * 0.05f, (noiseZ + z) * 0.05f, (sHeight - by) * 0.1f);
                                if (n_tinyA > 0.25f)
                                {
                                    voxArray[caveBoreIndex] = (byte)VoxelType.None;
                                }
                                caveBoreIndex -= 256;
                            }
                            sHeight -= bore;
                        }
                        #endregion
                    }

                    vlockIndex++;
                }
            }

            // Carving runs after every column is filled, so it cuts through the finished strata;
            // the main and deep sets use separate parameters and either may be off.
            if (CaveSetEnabled)
            {
                CarveCaveArena(vlock,
                    Cave_baseHeight,
                    Cave_maxHeight,
                    Cave_Seed,
                    Cave_Freq,
                    Cave_radius,
                    Cave_height,
                    Cave_light1,
                    Cave_light2,
                    Cave_pinch);
            }
            if (CaveSetDeepEnabled)
            {
                CarveCaveArena(vlock,
                    CaveDeep_baseHeight,
                    CaveDeep_maxHeight,
                    CaveDeep_Seed,
                    CaveDeep_Freq,
                    CaveDeep_radius,
                    CaveDeep_height,
                    CaveDeep_light1,
                    CaveDeep_light2,
                    CaveDeep_pinch);
            }
            if (BoreHoles != null)
            {
                CarveBoreHoles(vlock);
            }
            #endregion
        }

        private void FillColumnBadLands(VLockData vlock, int x, int z, int h, float n_1, float n_02, float n_015, int pertStrata, byte[] kernel_badlands_vox, byte sandType)
        {
            // The base fill runs first; columns below 48 keep it unchanged and get no height map
            // entry here.
            FillColumn(vlock, x, z, h, n_1, n_02, n_015);

            if (h < 0x30) { return; }

            byte[] voxel = vlock.VoxelData;

            int ccIndex = (z * 16) + x;
            vlock.HeightMap[ccIndex] = (byte)h;

            // 12288 is 48 layers of 256, the index of this column at y = 48.
            ccIndex += 12288;

            for (int y = 0x30; y <= h; y++)
            {
                // The shifted height is clamped to 2 to 126 before lookup, e.g. y = 49 with a
                // shift of -2 reads entry 47, still GyroCap.
                voxel[ccIndex] = kernel_badlands_vox[System.Math.Min(126, System.Math.Max(2, y + pertStrata))];
                ccIndex += 256; // VX * VY
            }

            if (sandType != 0)
            {
                // After the loop the index is one layer above h, so this replaces the top voxel at
                // h with the given surface type when that type is non-zero.
                voxel[ccIndex - 256] = sandType;
            }
        }
    }
}
