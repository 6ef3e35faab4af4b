/*
 * Generates the badlands biome for one vlock of 16x16 columns. Layered noise gives each column a
 * hill height, a precomputed kernel snaps that height onto flat terraces, and FillColumnBadLands
 * paints horizontal colour strata from y 48 up to the surface. The constructor builds the three
 * 128-entry kernels once, and GenerateBiomeTerrain reads them for every column. Per column it also
 * blends toward a neighbouring biome by the corner weights, erodes ravine edges on unblended
 * columns and seeds ore, then runs three cave-carving passes. Voxel data is laid out as y*256 +
 * z*16 + x, and every index computation here relies on that.
 */
using System;
using System.Linq;
using Prilerel;
using Prilerel.Networking;
using Prilerel.Primitive;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    class Biome_BadLands : Biome
    {
        public override VoxelType SurfaceType { get { return VoxelType.Sand;} }

        /// <summary>
        /// Diagonal distance, in blocks, of the four height samples taken around each unblended
        /// column when eroding ravines. A column is eroded when it stands above any of them.
        /// </summary>
        const float erodeRadius = 8f;

        #region Kernels

        /// <summary>
        /// Terrace lookup indexed by a raw height from 0 to 127. It keeps the 16-block band and
        /// remaps the offset inside it through pert, so most of a band collapses onto its top.
        /// </summary>
        int[] height_kernel_badlands = new int[128];
        /// <summary>
        /// Strata tables indexed by a height shifted by pertStrata. Entries below 48 hold one
        /// filler type, and entries 48 to 126 repeat a 12-entry pattern. The red table is used for
        /// columns with sandType 0 and the yellow one for the smooth-slope band.
        /// </summary>
        byte[] kernel_badlands_voxRed = new byte[128];
        byte[] kernel_badlands_voxYellow = new byte[128];

        #endregion

        /// <summary>
        /// Sets the cave ore types and fills the kernels, so each column's terrace and strata later
        /// come from table lookups.
        /// </summary>
        public Biome_BadLands(OreMap oreMap, RockMap rockMap) :
            base("BadLands", "1.0", oreMap, rockMap, 48, 116)
        {
            Cave_light1 = VoxelType.Ore1Sparse;
            Cave_light2 = VoxelType.Ore2Sparse;

            CaveDeep_light1 = VoxelType.Ore1Sparse;
            CaveDeep_light2 = VoxelType.CorruptedGround;


            // The two 12-entry strata patterns. Because 48 is a multiple of 12, kernel index 48
            // starts at entry 0 and the pattern repeats every 12 heights.
            byte[] voxUnder =
            {
                44, 44, 46, 44, 44, 44, 44, 46, 44, 44, 46, 44
            };

            byte[] voxRed =
            {
                43, 43, 45, 43, 43, 45, 43, 45, 43, 43, 45, 43
            };

            // Offset remap inside a 16-block band. It rises steeply over offsets 0 to 4 and sits
            // at 15 from offset 6 on, which gives a short riser and a wide flat top.
            int[] pert =
            {
                0, 3, 9, 13, 14, 14, 15, 15, 15, 15, 15, 15, 15, 15, 15, 15
            };

            for (int i = 0; i < 128; i++)
            {
                // Example: i = 37 is band 32 with offset 5, giving 32 + 14 = 46. i = 40 gives 32 +
                // 15 = 47. The largest result, 112 + 15 = 127, is again a valid index.
                height_kernel_badlands[i] = (i & 0xf0) + pert[i & 0xf];
            }

            int col = 0;

            // Heights below 48 get a single filler type. FillColumnBadLands never writes below y
            // 48, but a negative pertStrata can shift its index down to 46, which lands here.
            for (; col < 48; col++)
            {
                kernel_badlands_voxRed[col] = 62;
                kernel_badlands_voxYellow[col] = 62;
            }

            // The loop stops at 126, leaving index 127 at zero. FillColumnBadLands clamps its
            // lookups to 126, so that entry is never read.
            for (; col < 127; col++)
            {
                kernel_badlands_voxRed[col] = voxRed[col % 12];
                kernel_badlands_voxYellow[col] = voxUnder[col % 12];
            }
        }

        /// <summary>
        /// Fills all 256 columns of the vlock. ul, ur, ll and lr are blend weights at the four
        /// corners. A weight of 0 means pure badlands, and larger weights pull the column toward
        /// height 64 plus noise and toward blendSurfaceType on top.
        /// </summary>
        public override void GenerateBiomeTerrain(VLockData vlock, float ul, float ur, float ll, float lr, byte blendSurfaceType)
        {
            byte[] data = vlock.VoxelData;
            // World block coordinates of the vlock's corner. The vlock index wraps every 16000,
            // which bounds the noise inputs.
            float x = (vlock.VLockX % 16000) * 16;
            float z = (vlock.VLockZ % 16000) * 16;
            float hr = _maxHeight - _baseHeight;
            // Column index z*16 + x, advanced once per inner iteration to match the voxel layout.
            int col = 0;
            for (float cz = 0; cz < 16; cz++)
            {
                // Bilinear blend weight: interpolate down the left and right edges by cz/16, then
                // across by cx/16. Example: with ul = 0, ll = 1 and ur = lr = 0, at cz = 8 and cx
                // = 0 the result is left = 0.5 and cw = 0.5. The step reaches at most 15/16 of the
                // far corner's value.
                float left = ul + (ll - ul) * cz * 0.0625f;
                float right = ur + (lr - ur) * cz * 0.0625f;

                for (float cx = 0; cx < 16; cx++)
                {
                    float cw = left + (right - left) * cx * 0.0625f;

                    // first create large-scale hills, used by both smooth and terraced hills
                    float p1 = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.1f, (z + cz) * 0.1f);
                    float p2 = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.02f, (z + cz) * 0.02f);
                    float p3 = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.015f, (z + cz) * 0.015f);
                    float p4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.00375f, (z + cz) * 0.00375f);

                    // large-scale hill height distribution
                    float pHeight = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.03f, (z + cz) * 0.03f);

                    // 67/22/11 mix of p4, p3 and pHeight
                    p4 = p4 * 0.67f + p3 * 0.22f + pHeight * 0.11f;

                    byte sandType = 0;
                    byte smooth = 0;
                    // The top block is picked from the mixed value before reshaping. Below 0.45 it
                    // is a plain slope with red strata, from 0.45 to 0.65 a smooth slope with
                    // yellow strata, and otherwise no slope block with red strata.
                    if (p4 < 0.45f)
                    {
                        smooth = (byte)VoxelType.SandSlopeX;
                    }
                    else if (p4 < 0.65f)
                    {
                        smooth = (byte)VoxelType.SandSlopeSmoothX;
                        sandType = 1;
                    }

                    // Smoothstep-like curve that keeps 0.5 fixed and pushes inputs in 0..1 toward
                    // 0 and 1. For example, 0.3 becomes 0.18, and 0.8 becomes 1 - 2*0.04 = 0.92.
                    if (p4 < 0.5f)
                    {
                        p4 = p4 * p4 * 2;
                    }
                    else
                    {
                        p4 = 1 - p4;
                        p4 = 1 - p4 * p4 * 2;
                    }

                    // Raw height before terracing. It indexes the 128-entry kernel, so it has to
                    // stay within 0..127.
                    int height = (int)(_baseHeight + p4 * hr);

                    // now add plateau-edge smoothing
                    if (cw == 0)
                    {
                        // surface level, generate sandslope blocks here
                        if ((height & 0xf) < 6)
                        {
                            // Raw offsets 0 to 5 in a band are the ones pert maps below the band
                            // top, so those columns get no slope block.
                            smooth = 0;
                        }

                        // Snap to the terrace level, for example 37 becomes 46.
                        height = height_kernel_badlands[height];
                    }
                    else
                    {
                        // Above 0.95 the neighbour's surface type always wins. Between 0.75 and
                        // 0.95, p1 breaks up the edge: at cw = 0.85 the neighbour's type is used
                        // where p1 < 0.5.
                        if (cw > 0.95f)
                        {
                            smooth = blendSurfaceType;
                        }
                        else if (cw > 0.75f && p1 * 0.2f < cw - 0.75f)
                        {
                            smooth = blendSurfaceType;
                        }

                        float h4 = height_kernel_badlands[height];
                        // The blend target is 64 plus a small bump, 80 times the squared
                        // p3/pHeight mix, lerped in by cw. Example: terrace 80, bump 10 and cw 0.5
                        // give 80 + (74 - 80) * 0.5 = 77.
                        p4 = p3 * 0.22f + pHeight * 0.11f;
                        p4 = p4 * p4 * 2f * 40f;
                        h4 = h4 + (64f + p4 - h4) * cw;

                        height = (int)h4;
                    }

                    // Strata shift derived from pHeight: 0 gives 2, 0.5 gives 0 and 1 gives -2, so
                    // colour bands undulate across the map.
                    int pertStrata = 2 - (int)(pHeight * 4f + .5);

                    // smooth is passed on as the top block, while sandType only selects the strata
                    // table.
                    if (sandType == 0)
                    {
                        FillColumnBadLands(vlock, (int)cx, (int)cz, height, p1, p2, p3, pertStrata, kernel_badlands_voxRed, smooth);
                    }
                    else
                    {
                        FillColumnBadLands(vlock, (int)cx, (int)cz, height, p1, p2, p3, pertStrata, kernel_badlands_voxYellow, smooth);
                    }

                    // dig ravines here at surface level
                    if (cw == 0)
                    {
                        // Ravines: take four diagonal samples erodeRadius away and compute a
                        // similar terraced height at each. Their octaves are 0.0075, 0.015 and
                        // 0.03, not the 0.00375 coarsest octave used for the column itself. This
                        // column is then eroded where it stands above them.
                        p4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f * .5f,
                            (z + cz - erodeRadius) * 0.015f * .5f);
                        p2 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f,
                            (z + cz - erodeRadius) * 0.015f);
                        p3 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f * 2.0f,
                            (z + cz - erodeRadius) * 0.015f * 2.0f);

                        p4 = p4 * 0.67f + p2 * 0.22f + p3 * 0.11f;

                        if (p4 < 0.5f)
                        {
                            p4 = p4 * p4 * 2;
                        }
                        else
                        {
                            p4 = 1 - p4;
                            p4 = 1 - p4 * p4 * 2;
                        }

                        // Same reshaping and terracing as the main height, applied to the (+r, -r)
                        // sample; the next three blocks do the same for (-r, -r), (-r, +r) and
                        // (+r, +r).
                        int height2 = (int)(_baseHeight + p4 * hr);
                        height2 = height_kernel_badlands[height2];

                        p4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f * .5f,
                            (z + cz - erodeRadius) * 0.015f * .5f);
                        p2 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f,
                            (z + cz - erodeRadius) * 0.015f);
                        p3 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f * 2.0f,
                            (z + cz - erodeRadius) * 0.015f * 2.0f);

                        p4 = p4 * 0.67f + p2 * 0.22f + p3 * 0.11f;

                        if (p4 < 0.5f)
                        {
                            p4 = p4 * p4 * 2;
                        }
                        else
                        {
                            p4 = 1 - p4;
                            p4 = 1 - p4 * p4 * 2;
                        }

                        int height3 = (int)(_baseHeight + p4 * hr);
                        height3 = height_kernel_badlands[height3];

                        p4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f * .5f,
                            (z + cz + erodeRadius) * 0.015f * .5f);
                        p2 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f,
                            (z + cz + erodeRadius) * 0.015f);
                        p3 = Prilerel.World.PerlinSimplexNoise.noise((x + cx - erodeRadius) * 0.015f * 2.0f,
                            (z + cz + erodeRadius) * 0.015f * 2.0f);

                        p4 = p4 * 0.67f + p2 * 0.22f + p3 * 0.11f;

                        if (p4 < 0.5f)
                        {
                            p4 = p4 * p4 * 2;
                        }
                        else
                        {
                            p4 = 1 - p4;
                            p4 = 1 - p4 * p4 * 2;
                        }

                        int height4 = (int)(_baseHeight + p4 * hr);
                        height4 = height_kernel_badlands[height4];

                        p4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f * .5f,
                            (z + cz + erodeRadius) * 0.015f * .5f);
                        p2 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f,
                            (z + cz + erodeRadius) * 0.015f);
                        p3 = Prilerel.World.PerlinSimplexNoise.noise((x + cx + erodeRadius) * 0.015f * 2.0f,
                            (z + cz + erodeRadius) * 0.015f * 2.0f);

                        p4 = p4 * 0.67f + p2 * 0.22f + p3 * 0.11f;

                        if (p4 < 0.5f)
                        {
                            p4 = p4 * p4 * 2;
                        }
                        else
                        {
                            p4 = 1 - p4;
                            p4 = 1 - p4 * p4 * 2;
                        }

                        int height5 = (int)(_baseHeight + p4 * hr);
                        height5 = height_kernel_badlands[height5];

                        //use heights as deltas
                        height2 = height - height2;
                        height3 = height - height3;
                        height4 = height - height4;
                        height5 = height - height5;

                        // Largest drop from this column to any diagonal sample. Zero or less means
                        // the column is not above any of them, and nothing is carved.
                        int maxHeight = height2;
                        if (height3 > maxHeight) maxHeight = height3;
                        if (height4 > maxHeight) maxHeight = height4;
                        if (height5 > maxHeight) maxHeight = height5;

                        if (maxHeight > 0)
                        {
                            // Start at the surface voxel (y = height) and walk down one layer, 256
                            // entries, per step, testing maxHeight + 1 voxels. Example: height 79
                            // with deltas 3, -2, 0 and 5 tests y 79 down to 74.
                            var column = col + height * 256;

                            for (int h = 0; h <= maxHeight; h++)
                            {
                                // Depth-varying 3D noise makes the erosion patchy. Only voxels
                                // where it exceeds 0.25 become air, so the carved wall is ragged.
                                var b4 = Prilerel.World.PerlinSimplexNoise.noise((x + cx) * 0.05f, (z + cz) * 0.05f, ((height - h) * 0.1f));

                                if (b4 > 0.25f)
                                {
                                    data[column] = (byte)VoxelType.Air;
                                }

                                column = column - 256;
                            }

                            // Ore is then distributed from the lowered height, even where some
                            // voxels above it were left solid.
                            height = height - maxHeight;
                        }
                    }

                    // this will insert ore into that column
                    DistributeOre(vlock, height, (int)(x + cx), (int)(z + cz));

                    col++;
                }
            }

            // The cave passes run after all columns are filled and eroded, so they cut through the
            // final terrain. The last pass uses fixed parameters and also receives the four corner
            // weights.
            CarveCave(vlock,Cave_baseHeight,Cave_maxHeight,Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1, Cave_light2, Cave_pinch);
            CarveCave(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);
            this.CarveCave_Blended(vlock, 10f, 60f, 432  , 0.01f, 10, 6f, VoxelType.Ore1Sparse,VoxelType.LargeCrystal, ul, ur, ll, lr);

        }

        /// <summary>
        /// Lays the base column with FillColumn, then, for surfaces at or above y 48, records the
        /// height in HeightMap and overwrites y 48..h with strata. Below 48 only FillColumn's
        /// output remains.
        /// </summary>
        private void FillColumnBadLands(VLockData vlock, int x, int z, int h, float n_1, float n_02, float n_015, int pertStrata, byte[] kernel_badlands_vox, byte sandType)
        {
            FillColumn(vlock, x, z, h, n_1, n_02, n_015);

            if (h < 48)
                return;

            byte[] data = vlock.VoxelData;
            int column = z * 16 + x;
            // HeightMap holds bytes, so h has to stay under 256.
            vlock.HeightMap[column] = (byte)h;
            // 12288 = 48 * 256, the offset of layer y = 48 in this column.
            column += 12288;

            for (int i = 48; i <= h; i++)
            {
                // The index is the height shifted by pertStrata and clamped to 2..126. Example: i
                // = 48 with pertStrata -2 reads index 46, the filler type. i = 60 with pertStrata
                // 1 reads index 61, which is pattern entry 61 % 12 = 1.
                data[column] = kernel_badlands_vox[Math.Min(126, Math.Max(2, i + pertStrata))];
                column += 256;
            }
            // After the loop, column sits one layer above h, so column - 256 is the top voxel. A
            // nonzero slope type replaces it.
            if (sandType != 0)
            {
                data[column - 256] = sandType;
            }
        }
    }
}
