/*
 * Builds sky-island terrain for one 16x16 VLock, column by column. The constructor prepares two
 * strata lookup kernels. GenerateBiomeTerrain interpolates the corner blend weights and mixes them
 * with noise into a morph value. That value makes each column a floating island over lowered
 * ground, lowered ground alone, or normal ground blended toward the neighbouring surface.
 * FillSkyColumn and FillSkyGround write voxels and the height map on top of the base FillColumn.
 * Ore is then spread through ground and island, and caves are carved last.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    public class Biome_SkyIsland : Biome
    {
        /// <summary>
        /// Strata tables indexed by voxel height; the sand variant serves iceType 0 columns and the
        /// brown one iceType 1, and every lookup clamps the index to 2..126.
        /// </summary>
        byte[] kernel_skyisland_voxSand = new byte[128];
        byte[] kernel_skyisland_voxBrown = new byte[128];

        public override VoxelType SurfaceType => VoxelType.SnowTundraGrass;

        // constructor
        public Biome_SkyIsland( OreMap oreMap, RockMap rockMap) : base("SkyIsland", "1.0", oreMap,rockMap, 40f, 100f) 
        {
            Cave_light1 = VoxelType.Grass_Light;
            Cave_light2 = VoxelType.Crystal_Red_Line;
            CaveDeep_light1 = VoxelType.Grass_Moss;
            CaveDeep_light2 = VoxelType.Crystal_Red_Line;
            
            // Twelve-entry repeating strata patterns; heights 30 to 126 take entry h % 12, so h =
            // 40 reads entry 4.
            byte[] voxelKernel_01 = { 53, 53, 55, 53, 53, 53, 53, 55, 53, 53, 53, 53};
            byte[] voxelKernel_02 = { 54, 54, 56, 54, 54, 54, 54, 56, 54, 54, 54, 54 };

            int i = 0;
            for (; i < 30; i++) // fill snow above rock on top of island
            {
                kernel_skyisland_voxSand[i] = (byte)VoxelType.VT_IM_SnowTundraSand_01;
                kernel_skyisland_voxBrown[i] = (byte)VoxelType.VT_IM_SnowTundraSand_01;
            }
            for (; i < 127; i++)
            {
                kernel_skyisland_voxSand[i] = voxelKernel_01[i % 12];
                kernel_skyisland_voxBrown[i] = voxelKernel_02[i % 12];
            }
        }


        // Generate Column 
        public override void GenerateBiomeTerrain(Prilerel.Primitive.VLockData vlock, float ul, float ur, float ll, float lr, byte blendSurfaceType)
        {
            byte[] voxels = vlock.VoxelData;
            // World voxel origin of this VLock: VLock indices wrap at 16000 and are scaled by 16,
            // so VLockX 16001 gives an X origin of 16.
            float voxPrePos_X = (vlock.VLockX % 16000) * 16;
            float voxPrePos_Z = (vlock.VLockZ % 16000) * 16;

            int h = 0;
            byte surfaceColor = 1;

            // biome morph
            Vector2 vec = Vector2.Zero;
            int max_height = (int)_maxHeight;
            // Column index z * 16 + x, advanced once per inner iteration in the same row-major
            // order as the loops.
            int bIdx = 0;

            for (float z = 0; z < 16; z++)
            {
                // Bilinear interpolation of the corner weights, where 0.0625 is 1/16: with ul = 0
                // and ll = 1, row z = 8 gets ulr = 0.5, and y then interpolates across x between
                // the two edges.
                float ulr = ul + ((ll - ul) * z * 0.0625f);
                float urr = ur + ((lr - ur) * z * 0.0625f);
                for (float x = 0; x < 16; x++)
                {
                    float y = ulr + ((urr - ulr) * x * 0.0625f);

                    float n_2 = PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.1f, (voxPrePos_Z + z) * 0.1f);
                    float n_02 = PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.02f, (voxPrePos_Z + z) * 0.02f);
                    float n_015 = PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.015f, (voxPrePos_Z + z) * 0.015f);

                    float n2_05 = PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.03f, (voxPrePos_Z + z) * 0.03f);

                    // sin cosin distortion
                    float offsetA = (0.5f - PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.01f, (voxPrePos_Z + z) * 0.01f)) * 50;
                    float offsetB = (0.5f - PerlinSimplexNoise.noise(((voxPrePos_Z + z) * 0.01f), ((voxPrePos_X + x) * 0.01f))) * 50;

                    // The cell value scaled by 5, plus the blend weight y, gives biomeMorph; vec
                    // receives a cell vector whose squared length later sets the island height.
                    float biomeMorph = 5 * CellNoise.CellNoise2DFuncSelectBiome((voxPrePos_X + x + offsetA) * 0.004f, (voxPrePos_Z + z + offsetB) * 0.004f, 123, ref vec);

                    biomeMorph += y; // add blend weight

                    float perturbHeight = (n_015 * 0.22f + n2_05 * 0.11f);
                   
                    perturbHeight =  perturbHeight * perturbHeight * 2 * 40;
                    // Passed to the fill methods as pertStrata, this shifts which kernel entry
                    // each height reads, banding the rock differently across the VLock.
                    int n_offset = 6 - (int)(n_015 * 12 + 0.5);

                    bool isSkyIsland = false;
                    int y_groundStart = 0, y_groundEnd = 0, y_bottom = 0;

                    int iceType = 0;
                    float nIce = PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.00375f, (voxPrePos_Z + z) * 0.00375f);
                    // iceType 1 marks snowy columns; inside the 0.4..0.5 band a finer noise test
                    // turns some back to 0, so the border is ragged rather than a sharp cut at
                    // 0.5.
                    if (nIce < 0.5f)
                    {
                        iceType = 1;
                        if (nIce > 0.4f && PerlinSimplexNoise.noise((voxPrePos_X + x) * 0.05f, (voxPrePos_Z + z) * 0.05f) * 0.1f < (nIce - 0.4f))
                        {
                            iceType = 0;
                        }
                    }

                    // Below 0.55 the column is sky-island area; cell variance 0..99 maps the
                    // island offset from 40 down to 0, e.g. variance 50 gives 2 * 50 / 5 = 20, so
                    // y_bottom = max_height - 20.
                    if (biomeMorph < 0.55f)
                    {
                        float n_rand = n_2;
                        float n_dim = n_02;
                        int ground_start_variance = ((int)vec.LengthSquared() % 100);
                        int island_ground_heght_off = (2 * (100 - ground_start_variance)) / 5;

                        y_bottom = max_height - island_ground_heght_off;

                        if (biomeMorph < 0.5f) // as we need falf below to swap the generation
                        {
                            // Depth grows as biomeMorph falls below 0.5, scaled by at least 30
                            // voxels; it lowers the island underside from y_bottom and sinks the
                            // ground by half as much, leaving an air gap between them.
                            float bottom_n = (0.5f - biomeMorph) *  2 * Math.Max(30,y_bottom - _baseHeight);
                            float bottom_nVar = (bottom_n * (0.5f + (n_dim * 0.5f)));

                            bottom_nVar += (Math.Min(bottom_nVar, 15) * n_rand);

                            y_groundStart = (int)(y_bottom - bottom_nVar);
                            y_groundEnd = (int)(_baseHeight - (bottom_nVar * 0.5f));

                            // Snow depth on the lower ground, passed as iceHeight; it rises as
                            // biomeMorph falls and as n_dim rises, truncated to whole voxels.
                            int ancientRock = (int)((((0.5f - biomeMorph)* 0.5f ) + (n_dim * 0.2f)) * 4);

                            // Both island bounds are raised by the same perturbHeight, so the slab
                            // moves up without changing thickness.
                            FillSkyColumn(vlock, (int)x, (int)z, y_groundEnd, ancientRock, n_2, n_02, n_015,y_groundStart + (int)perturbHeight, y_bottom + (int)perturbHeight, n_offset, iceType);
                        }
                        else
                        {
                            // Between 0.5 and 0.55 there is no floating slab, only lowered ground;
                            // passing y_groundEnd as both heights leaves no separate surface
                            // layer.
                            float island_n = (0.55f - biomeMorph) * 2 * Math.Max(30, y_bottom - _baseHeight);
                            float island_nVar = (island_n * (0.5f + (n_dim * 0.5f)));

                            island_nVar += (Math.Min(island_nVar, 15) * n_rand);

                            y_groundEnd = (int)(_baseHeight - (island_nVar * 0.5f)) + (int)perturbHeight;

                            FillSkyGround(vlock, (int)x, (int)z, y_groundEnd, n_2, n_02, n_015, y_groundEnd, surfaceColor, n_offset, iceType);
                        }

                        isSkyIsland = true;
                    }

                    if (isSkyIsland)
                    {
                        // Glow grass is placed only well inside the island, where morph is below
                        // 0.4 and the medium noise is high. It is written upward from
                        // y_groundStart, one voxel per 0.04 step of nC until 0.1. For example, nC
                        // = 0.01 gives three voxels and 0.07 gives one.
                        if ( n2_05 > 0.7f && biomeMorph < 0.4f)
                        {
                            // cave
                            float nC = CellNoise.CellNoise2DFuncCraterFast2((voxPrePos_Z + z) * 0.2f, (voxPrePos_X + x) * 0.2f, 12);

                            if (nC < 0.08f)
                            {
                                VoxelType lType = VoxelType.Grass_Glow;
                                for (; nC < 0.1f; nC += 0.04f)
                                {
                                    voxels[bIdx + (y_groundStart * 256)] = (byte)lType;
                                    VoxLight vLight;
                                    VoxLight.GetVoxLight(lType, out vLight, new Vector3i((int)x, y_groundStart, (int)z));
                                    // Each glow voxel is also registered as a light source, at
                                    // VLock-local x and z.
                                    vlock.SetLightSource_PreWorldCoord(vLight);

                                    y_groundStart++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // make ground

                        h = 3;
                        surfaceColor = (byte)SurfaceType;

                        if(iceType == 1)
                        {
                            surfaceColor = (byte)VoxelType.IM_Snow_Airborn;
                        }

                        // Near a neighbouring biome the surface takes its type: always above 0.95,
                        // and between 0.75 and 0.95 only where n_2 * 0.2 < y - 0.75, so at y =
                        // 0.85 it needs n_2 under 0.5.
                        if (y > 0)
                        { // apply blend
                            if (y > 0.95f)
                            {
                                surfaceColor = blendSurfaceType;
                            }
                            else if (y > 0.75f)
                            {
                                float n = y;
                                if (n_2 * 0.2f < n - 0.75f)
                                {
                                    surfaceColor = blendSurfaceType;
                                }
                            }
                        }
                        float groundHeight = _baseHeight + perturbHeight;
                        // Ground moves linearly from the base height toward 64 as y goes from 0 to
                        // 1, both raised by perturbHeight; y = 0.5 lands halfway.
                        groundHeight += ((64 + perturbHeight) - groundHeight) * y;

                        // Strata stop one voxel plus h * n2_05 below groundHeight; FillSkyGround
                        // fills the voxels between with the surface colour.
                        y_groundEnd = ((int)groundHeight) - 1 - (int)(h * n2_05);

                        FillSkyGround(vlock, (int)x, (int)z,y_groundEnd,n_2, n_02, n_015, (int)groundHeight, surfaceColor, n_offset, iceType);
                    }
                    if (isSkyIsland)
                    {
                        // Island columns get base ore above the lowered ground, plus island ore
                        // working down from y_bottom to the midpoint between it and that ground.
                        DistributeOre(vlock, y_groundEnd + 2, (int)(voxPrePos_X + x), (int)(voxPrePos_Z + z));
                        DistributeOre_SkyIsland(vlock,(y_groundEnd+ y_bottom) / 2 ,y_bottom, (int)(voxPrePos_X + x), (int)(voxPrePos_Z + z));
                    }
                    else
                    {
                        DistributeOre(vlock, y_groundEnd, (int)(voxPrePos_X + x), (int)(voxPrePos_Z + z));
                    }


                    bIdx++;
                }
            }

            // Carving runs after every column is filled, so caves cut through strata, surface,
            // island and ore alike.
            CarveCave(vlock, Cave_baseHeight,Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1, Cave_light2,Cave_pinch);
            CarveCave(vlock, CaveDeep_baseHeight,CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_light1, CaveDeep_light2,CaveDeep_pinch);

            // deep drug caves
            CarveCave(vlock, 60, 90, 432, 0.02f, 10, 4, VoxelType.Grass_Light, VoxelType.Grass_Light, false);
        }

        /// <summary>
        /// Writes strata from 31 to hGround, iceHeight snow voxels, air up to hBottom, strata again
        /// to hTop, then one cap voxel at hTop + 1 chosen by stoneType. The height map stores
        /// hGround + iceHeight, the lower ground, not the island top. idx steps 256 per voxel
        /// because each height layer holds 16x16 columns.
        /// </summary>
        protected virtual void FillSkyColumn(VLockData vlock,int x, int z, int hGround, int iceHeight, float n_1, float n_02, float n_015, int hBottom, int hTop, int pertStrata,int stoneType)
        {
            FillColumn(vlock,x,z,hGround,n_1,n_02,n_015);

            byte[] voxels = vlock.VoxelData;

            int idx = (z * 16)+x;

            vlock.HeightMap[idx] = (byte)(hGround+ iceHeight);

            byte[] kernel = kernel_skyisland_voxSand;
            if(stoneType == 1)
            {
                kernel = kernel_skyisland_voxBrown;
            }

            idx += (Math.Min(31, hGround) * 256);

            for (int h = 31; h <= hGround; h++)
            {
                // The kernel index is height plus pertStrata clamped to 2..126, e.g. h = 40 with a
                // shift of -6 reads entry 34.
                voxels[idx] = kernel[Math.Min(126, Math.Max(2,h + pertStrata))];
                idx += 256;
            }

            // add ice
            for (int h = hGround+1; h <= hGround + iceHeight; h++)
            {
                voxels[idx] = (byte)VoxelType.VT_IM_Snow;
                idx += 256;
            }

            for (int h = hGround + iceHeight+1; h < hBottom; h++)
            {
                voxels[idx] = (byte)VoxelType.Air;
                idx += 256;
            }

            for (int h = hBottom; h <= hTop; h++)
            {
                voxels[idx] = kernel[Math.Min(126, Math.Max(2, h + pertStrata))];
                idx += 256;
            }

            if (stoneType == 1)
            {
                // snow surface
                voxels[idx] = (byte)VoxelType.IM_Snow_Airborn;
            }
            else
            {
                // surface layer
                voxels[idx] = (byte)VoxelType.SnowTundraGrass;
            }
        }

        /// <summary>
        /// After the base FillColumn, columns with h1 below 30 are left as they are. Otherwise it
        /// writes strata from 30 to h1, setTo2 from h1 + 1 to h2, and air from h2 + 1 to 127,
        /// storing h2 in the height map.
        /// </summary>
        protected virtual void FillSkyGround(VLockData vlock, int x, int z, int h1, float n_1, float n_02, float n_015, int h2, byte setTo2, int pertStrata, int stoneType)
        {
            FillColumn(vlock, x, z, h1, n_1, n_02, n_015);

            if(h1 < 30)
            {
                return;
            }

            byte[] voxels = vlock.VoxelData;

            int idx = (z * 16) + x;

            vlock.HeightMap[idx] = (byte)h2;

            byte[] kernel = kernel_skyisland_voxSand;
            if (stoneType == 1)
            {
                kernel = kernel_skyisland_voxBrown;
            }

            idx += (30 * 256);

            for (int h = 30; h <= h1; h++)
            {
                voxels[idx] = kernel[Math.Min(126, Math.Max(2, h + pertStrata))];
                idx += 256;
            }

            // surface layer
            for (int h = h1 + 1; h <= h2; h++)
            {
                voxels[idx] = setTo2;
                idx += 256;
            }

            for (int h = h2 + 1; h < 128; h++)
            {
                voxels[idx] = (byte)VoxelType.Air;
                idx += 256;
            }
        }

        /// <summary>
        /// Places ore bands from islandTop - 2 downward in 8-voxel steps while above islandBottom,
        /// reading deeper layers of the shared 64x64 ore map each step. For example, top 100 and
        /// bottom 80 give bands at 98, 90 and 82 from layers 7, 8 and 9.
        /// </summary>
        protected virtual void DistributeOre_SkyIsland(VLockData vlock, int islandBottom, int islandTop, int x, int z)
        {
            int oreDispersion = 3;
            byte[] voxels = vlock.VoxelData;

            islandTop -= 2;

            // random offset
            float rndOffset_1 = 0.5f + PerlinSimplexNoise.noise((x) * 0.05f, (z) * 0.1f) * 8;
            float rndOffset_2 = 0.5f + PerlinSimplexNoise.noise((z) * 0.05f, (x) * 0.1f) * 8;

            // choose ore layer
            float oreLayer = 7;

            // With oreDispersion 3 this is min(1, 5 / 3) = 1, so each band moves one ore layer
            // deeper.
            float reduceAmount = Math.Min(1, (oreDispersion + 2) / 3f);

            // Addition binds tighter than &, so x plus the truncated offset is wrapped into 0..63
            // for the ore map lookup.
            int xx = (int)x + ((int)rndOffset_1) & 63;
            int zz = (int)z + ((int)rndOffset_2) & 63;

            while (islandTop > islandBottom)
            {
                int oreLayerIdx = Math.Min(9, (int)oreLayer);

                byte oreType = _oreMap.OreLayers[oreLayerIdx][(zz * 64) + xx];

                if (oreType != (byte)VoxelType.Air)
                {
                    if (oreType == (byte)VoxelType.StoneHardRock_Blue) // ocasional colour per area
                    {
                        oreType = (byte)VoxelType.StoneHardRock_Red;
                    }
                    else if (oreType == (byte)VoxelType.CopperOre)
                    {
                        oreType = (byte)VoxelType.GrassForze_Tops;
                    }
                    else if (oreType == (byte)VoxelType.StoneHardRock_Grey)
                    {
                        oreType = (byte)VoxelType.CopperOre;
                    }

                    // ocasionaly break pattern
                    float subBreak = PerlinSimplexNoise.noise((x * z) * 0.05f, (z * reduceAmount) * 0.5f);
                    float customStrata = subBreak * 5; // break strata up

                    int smWidth = (int)(1 + (PerlinSimplexNoise.noise((x * reduceAmount) * 0.5f, (x * z) * 0.05f) * 2));

                    // The band start drops by up to five times subBreak, breaking the regular
                    // 8-voxel spacing.
                    int yGround = islandTop - (int)(customStrata);

                    // get start
                    int idx = ((z & 15) * 16) + (x & 15) + (yGround * 256);

                    // idx uses VLock-local columns (x & 15, z & 15) while x and z stay world
                    // coordinates for noise and light. Each band writes smWidth voxels downward
                    // and skips air, so the gap under the island stays open. It stops before the
                    // bottom layer (idx > 255).
                    while (smWidth != 0 && idx > 255)
                    {
                        switch (voxels[idx])
                        {
                            case (byte)VoxelType.Air: // leave air empty
                                break;
                            case (byte)VoxelType.CopperOre:
                            default:
                                {
                                    // Light-emitting ore types are registered as light sources at
                                    // the world position before being written.
                                    if (Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.IsLight[oreType])
                                    {
                                        VoxLight toSet = new VoxLight() 
                                        { 
                                            Color = new Vector3b(Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.LightColor[oreType]),
                                            Position = new Vector3i(x, yGround, z),
                                            VoxType = oreType
                                        };

                                        vlock.SetLightSource(toSet);
                                    }

                                    voxels[idx] = oreType;
                                }
                                break;
                        }
                        smWidth--;
                        idx -= 256;
                        yGround--;
                    }


                }
                islandTop -= 8;
                oreLayer += reduceAmount;
            }
        }
    }
}
