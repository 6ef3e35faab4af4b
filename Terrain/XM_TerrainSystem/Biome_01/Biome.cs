/*
 * Builds the voxels of one vlock, a 16 by 16 patch of columns, for a biome. FillColumn stacks
 * bedrock, banded rock from the rock map and empty space. DistributeOre swaps solid voxels for ore
 * samples, the cave routines clear noise-shaped tunnels and set light voxels, and CarveBoreHoles
 * opens vertical shafts. All of them index vlock.VoxelData as level * 256 + z * 16 + x, and
 * FillColumn rewrites every level of a column, so it has to run before any carving.
 * GenerateCaveMobSpawn repeats the cave math through CaveFloor to find open floors, then digs
 * openings and pockets and records spawn points.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.World;
using Prilerel.Primitive;
using Prilerel.Maps;
using System.Xml.Linq;
using Prilerel.TerrainSystem;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    /// <summary>
    /// A class to represent a particular type of terrain biome. (forest, desert, grassland, etc)
    /// </summary>
    public class Biome
    {
        /// <summary>
        /// Lookup tables for FillColumn and DistributeOre. FillColumn reads _rockMap.RockLayers as
        /// a stack of 256-byte layers, each a 16 by 16 grid, and DistributeOre reads
        /// _oreMap.OreLayers[0..9] as 64 by 64 grids. The parameterless constructor leaves both
        /// null, so on an instance built that way those two methods throw a NullReferenceException
        /// when they read the maps.
        /// </summary>
        protected OreMap _oreMap;
        protected RockMap _rockMap;

        protected float _baseHeight;
        protected float _maxHeight;

        public string BiomeName { get; private set; }
        public string BiomeVersion { get; private set; }

        /// <summary>
        /// Voxel type for the top of the ground; the base class reports Clay and derived biomes can
        /// override it.
        /// </summary>
        public virtual PrilerelContentProcesser.VoxelType SurfaceType
        {
            get { return PrilerelContentProcesser.VoxelType.Clay; }
        }

        /// <summary>
        /// Inclusive vlock coordinate bounds for caves, read by CarveCaveArena and set only by the
        /// MapSetup constructor. The other constructors leave both at zero, and then CarveCaveArena
        /// returns at once for every vlock except (0, 0), which gets only the fading edge cave.
        /// </summary>
        protected int caveMinVlockXZ;
        protected int caveMaxVlockXZ;

        /// <summary>
        /// Settings for the upper cave set, which GenerateCaveMobSpawn passes on as one group; the
        /// MapSetup constructor replaces these defaults. The cave centre level is baseHeight plus
        /// height noise scaled by maxHeight - baseHeight, radius is how far the neighbour samples
        /// reach, and height scales how far a column is cut around that centre.
        /// </summary>
        public bool CaveSetEnabled = true;
        public float Cave_baseHeight = 40;
        public float Cave_maxHeight = 80;
        public int Cave_Seed = 234;
        public float Cave_Freq = 0.01f;
        public int Cave_radius = 12;
        public float Cave_height = 6;
        public PrilerelContentProcesser.VoxelType Cave_light1 = PrilerelContentProcesser.VoxelType.GreenFungus;
        public PrilerelContentProcesser.VoxelType Cave_light2 = PrilerelContentProcesser.VoxelType.BlackFungus;
        public bool Cave_pinch = true;

        /// <summary>
        /// Same layout as the Cave_ group for a second, deeper cave set; GenerateCaveMobSpawn runs
        /// it after the upper set with the same vlock and spawn list.
        /// </summary>
        public bool CaveSetDeepEnabled = true;
        public float CaveDeep_baseHeight = 8;
        public float CaveDeep_maxHeight = 30;
        public int CaveDeep_Seed = 653;
        public float CaveDeep_Freq = 0.005f;
        public int CaveDeep_radius = 20;
        public float CaveDeep_height = 10;
        public PrilerelContentProcesser.VoxelType CaveDeep_light1 = PrilerelContentProcesser.VoxelType.GreenFungus;
        public PrilerelContentProcesser.VoxelType CaveDeep_light2 = PrilerelContentProcesser.VoxelType.BlackFungus;
        public bool CaveDeep_pinch = true;


        /// <summary>
        /// World-space shaft positions for CarveBoreHoles: X and Z give the shaft axis and Y the
        /// level the shaft starts at. Only the MapSetup constructor assigns it; otherwise it stays
        /// null and the foreach in CarveBoreHoles throws.
        /// </summary>
        public List<Vector3> BoreHoles { get; set; } 

        /// <summary>
        /// Leaves every reference null and both cave bounds at zero; the settings fields keep their
        /// declared defaults.
        /// </summary>
        public Biome() { }

        /// <summary>
        /// Stores names, maps and the height range but no cave settings. The cave fields keep their
        /// defaults, BoreHoles stays null and both cave bounds stay zero.
        /// </summary>
        public Biome(string biomeName, string biomeVersion, OreMap oreMap, RockMap rockMap, float baseHeight, float maxHeight)
        {
            BiomeName = biomeName;
            BiomeVersion = biomeVersion;
            _oreMap = oreMap;
            _rockMap = rockMap;
            
            _baseHeight = baseHeight;
            _maxHeight = maxHeight;
        }
        /// <summary>
        /// Copies the same values as the shorter constructor, then every cave setting and the bore
        /// holes from mapSetup, and derives the cave bounds from the map size. BoreHoles receives
        /// the list held by mapSetup, not a copy, so later changes to it through either object are
        /// seen by both.
        /// </summary>
        public Biome(string biomeName, string biomeVersion, MapSetup mapSetup, OreMap oreMap, RockMap rockMap, float baseHeight, float maxHeight)
        {
            BiomeName = biomeName;
            BiomeVersion = biomeVersion;
            _oreMap = oreMap;
            _rockMap = rockMap;
            
            _baseHeight = baseHeight;
            _maxHeight = maxHeight;

            //load cave settings from world setup.
            CaveSetEnabled = mapSetup.CaveSetEnabled;
            Cave_baseHeight = mapSetup.Cave_baseHeight;
            Cave_maxHeight = mapSetup.Cave_maxHeight;
            Cave_Seed = mapSetup.Cave_Seed;
            Cave_Freq = mapSetup.Cave_Freq;
            Cave_radius = mapSetup.Cave_radius;
            Cave_height = mapSetup.Cave_height;
            Cave_light1 = mapSetup.Cave_light1;
            Cave_light2 = mapSetup.Cave_light2;
            Cave_pinch = mapSetup.Cave_pinch;

            CaveSetDeepEnabled = mapSetup.CaveSetDeepEnabled;
            CaveDeep_baseHeight = mapSetup.CaveDeep_baseHeight;
            CaveDeep_maxHeight = mapSetup.CaveDeep_maxHeight;
            CaveDeep_Seed = mapSetup.CaveDeep_Seed;
            CaveDeep_Freq = mapSetup.CaveDeep_Freq;
            CaveDeep_radius = mapSetup.CaveDeep_radius;
            CaveDeep_height = mapSetup.CaveDeep_height;
            CaveDeep_light1 = mapSetup.CaveDeep_light1;
            CaveDeep_light2 = mapSetup.CaveDeep_light2;
            CaveDeep_pinch = mapSetup.CaveDeep_pinch;

            BoreHoles = mapSetup.BoreHoles;


            // Larger maps get a wider band of cave vlocks, each band centred on vlock 16: Large
            // allows 7..25, Medium 10..22 and any other size 13..19. Vlocks on a bound get a
            // fading edge cave and full caves run strictly between the bounds, e.g. 8..24 on a
            // Large map.
            if (mapSetup.Size == MapSetup.MapSize.Large)
            {
                caveMinVlockXZ = 7;
                caveMaxVlockXZ = 25;
            }
            else if (mapSetup.Size == MapSetup.MapSize.Medium)
            {
                caveMinVlockXZ = 10;
                caveMaxVlockXZ = 22;
            }
            else
            {
                caveMinVlockXZ = 13;
                caveMaxVlockXZ = 19;
            }
        }
        #region GenerateBiomeTerrain
        /// <summary>
        /// Hook for derived biomes to build a vlock's terrain; the base version writes nothing.
        /// </summary>
        public virtual void GenerateBiomeTerrain(VLockData vlock, float ul, float ur, float ll, float lr, byte blendSurfaceType)
        {
        }
        #endregion
        #region FillColumn
        /// <summary>
        /// Writes one whole column at local (x, z): bedrock at level 0, rock from the rock map on
        /// levels 1..h, and 0 from h + 1 through 127, and records h in the height map. n_02 and
        /// n_015 shift where the column samples the rock map, and n_1 shifts where its rock bands
        /// start, so neighbouring columns get irregular strata. x and z must be 0..15 for the
        /// indices to stay in this column.
        /// </summary>
        protected virtual void FillColumn(VLockData vlock, int x, int z, int h, float n_1, float n_02, float n_015)
        {
            // Base index of the column at level 0; each higher level is 256 further on, e.g. x =
            // 3, z = 2 gives 35, then 291, 547 and so on.
            int vlockHeightMapOffset = z * 16 + x;

            // Sideways displacement of the rock map sample, 64 times the noise value; n_02 shifts
            // x and n_015 shifts z.
            float vlockOffset = n_02 * 64;
            float worldOffset = n_015 * 64;

            float sampleHeight = n_1 * 15;

            // Converts to a world voxel coordinate, adds the displacement and divides by 8, so
            // each rock map cell covers 8 by 8 world voxels. The arithmetic shift rounds toward
            // negative infinity, so negative coordinates still step evenly: -1 >> 3 is -1 and -9
            // >> 3 is -2.
            x = ((vlock.VLockX * 16 + x) + (int)vlockOffset) >> 3;
            z = ((vlock.VLockZ * 16 + z) + (int)worldOffset) >> 3;



            // Wraps the cell coordinate to 0..15, so the rock map repeats every 128 world voxels;
            // the mask also brings negative values into range, e.g. -1 & 15 is 15.
            x &= 15;
            z &= 15;
            




            // Index of the cell within one 256-byte rock layer. rockLayerScale is n_1 * 15
            // truncated toward zero and lifts every band boundary of this column by that many
            // levels.
            int rockLayersOffset = z * 16 + x;
            int rockLayerScale = (int)sampleHeight;

            byte[] voxelData = vlock.VoxelData;
            byte[] rockLayers = _rockMap.RockLayers;

            // The byte cast keeps only the low eight bits of h. The void loop stops at level 127,
            // so an h of 127 or more leaves no empty level above the rock.
            vlock.HeightMap[vlockHeightMapOffset] = (byte)h;

            //set the bottom voxel to unbreakable.
            voxelData[vlockHeightMapOffset] = (byte)PrilerelContentProcesser.VoxelType.BEDROCK;

            // Steps to level 1; every later write in the column moves up one level of 256 voxels.
            vlockHeightMapOffset += 256;

            for (int i = 1; i <= h; i++)
            {
                // The rock layer changes every 16 levels after the band shift is added. With
                // rockLayerScale 7, levels 1..8 read layer 0 at offset 0, levels 9..24 read layer
                // 1 at offset 256, since (7 + 9) >> 4 is 1, and level 25 starts layer 2. A column
                // of height h needs ((rockLayerScale + h) >> 4) + 1 layers in RockLayers.
                voxelData[vlockHeightMapOffset] = rockLayers[rockLayersOffset + (((rockLayerScale + i) >> 4) << 8)];

                vlockHeightMapOffset += 256;
            }

            //fill the rest of the column with Void (empty space)
            for (int i = h + 1; i < 128; i++)
            {
                voxelData[vlockHeightMapOffset] = 0;

                vlockHeightMapOffset += 256;
            }
        }
        /// <summary>
        /// Same as the single-height overload, but voxels from h1 + 1 to h2 are filled with setTo2
        /// and the height map records the higher of h1 and h2. If h2 &lt;= h1 that band is empty.
        /// </summary>
        protected virtual void FillColumn(VLockData vlock, int x, int z, int h1, float n_1, float n_02, float n_015, int h2, byte setTo2)
        {
            int vlockHeightMapOffset = z * 16 + x;

            float vlockOffset = n_02 * 64;
            float worldOffset = n_015 * 64;

            float sampleHeight = n_1 * 15;

            x = ((vlock.VLockX * 16 + x) + (int)vlockOffset) >> 3;
            z = ((vlock.VLockZ * 16 + z) + (int)worldOffset) >> 3;

            

            // Adding 16 leaves the low four bits unchanged, so this picks the same 0..15 cell as
            // the plain mask in the single-height overload.
            x = (x + 16) & 15;
            z = (z + 16) & 15;

            int rockLayersOffset = z * 16 + x;
            int rockLayerScale = (int)sampleHeight;

            byte[] voxelData = vlock.VoxelData;
            byte[] rockLayers = _rockMap.RockLayers;

            // The height map takes the higher surface: h1 = 40 with h2 = 45 records 45, while h1 =
            // 40 with h2 = 30 records 40.
            vlock.HeightMap[vlockHeightMapOffset] = (byte)Math.Max(h1, h2);

            //set the bottom voxel to unbreakable.
            voxelData[vlockHeightMapOffset] = (byte)PrilerelContentProcesser.VoxelType.BEDROCK;

            vlockHeightMapOffset += 256;

            for (int i = 1; i <= h1; i++)
            {
                voxelData[vlockHeightMapOffset] = rockLayers[rockLayersOffset + (((rockLayerScale + i) >> 4) << 8)];

                vlockHeightMapOffset += 256;
            }

            // The setTo2 band on top of the rock: with h1 = 40 and h2 = 45, levels 41..45 get
            // setTo2. When h2 <= h1 this loop does not run and the void loop starts at h1 + 1.
            for (int i = h1 + 1; i <= h2; i++)
            {
                voxelData[vlockHeightMapOffset] = setTo2;

                vlockHeightMapOffset += 256;
            }

            //fill the rest of the column with Void (empty space)
            for (int i = Math.Max(h1, h2) + 1; i < 128; i++)
            {
                voxelData[vlockHeightMapOffset] = 0;

                vlockHeightMapOffset += 256;
            }
        }
        #endregion
        #region DistributeOre
        /// <summary>
        /// Walks down one column of an already filled vlock in steps of 8 levels. Wherever the ore
        /// map has a non-zero sample, it turns a short run of solid voxels into that ore. x and z
        /// are used as given for noise and light positions and masked to 0..15 for the voxel index.
        /// Each step reads the next deeper ore layer, so the first step uses layer 0 and the tenth
        /// and later steps all use layer 9.
        /// </summary>
        protected virtual void DistributeOre(VLockData vlock, int h, int x, int z)
        {
            byte[] voxelData = vlock.VoxelData;

            // Starts two levels below the surface height h.
            h -= 2;

            // depth is fixed, so depthScale is Math.Min(1, 12 / 10) = 1 and currentDepth rises by
            // exactly one per step; depthScale also feeds two noise inputs below.
            int depth = 10;

            float linearFalloff = PerlinSimplexNoise.noise(x * 0.05f, z * 0.1f) * 8f + 0.5f;
            float linearFalloff2 = PerlinSimplexNoise.noise(z * 0.05f, x * 0.1f) * 8f + 0.5f;

            float currentDepth = 0;
            float depthScale = Math.Min(1, (depth + 2) / 10f);
            // + binds tighter than &, so the wrap applies to the sum: x = 70 with linearFalloff
            // 2.5 gives (70 + 2) & 63 = 8. The two offsets pick one cell in each 64 by 64 ore
            // layer, so the ore pattern repeats every 64 voxels.
            int linearOffset1 = x + (int)linearFalloff & 63;
            int linearOffset2 = z + (int)linearFalloff2 & 63;

            // Runs while h is above 8. For example, h = 50 becomes 48 and the steps visit 48, 40,
            // 32, 24 and 16, reading layers 0 to 4.
            for (; h > 8; h -= 8)
            {
                int layerIndex = Math.Min(9, (int)currentDepth);

                // Row linearOffset2, column linearOffset1; a zero sample means no ore at this
                // depth, and the step is skipped.
                byte oreSample = _oreMap.OreLayers[layerIndex][linearOffset2 * 64 + linearOffset1];

                if (oreSample != 0)
                {
                    // falloffHeight lowers the start of the run below h by a noise amount, and
                    // falloffLength sets how many voxels the run covers downward. Both depend on x
                    // and z, so the run differs from column to column.
                    float falloffNoise = PerlinSimplexNoise.noise(x * z * 0.05f, z * depthScale * 0.5f);
                    float falloffHeight = falloffNoise * 5;
                    int falloffLength = (int)(1 + PerlinSimplexNoise.noise(x * depthScale * 0.5f, x * z * 0.05f) * 2);

                    int linearHeight = h - (int)falloffHeight;

                    // Moves down one level per pass and stops after falloffLength voxels or on
                    // reaching level 0, since offsets 0..255 are the bedrock level.
                    for (int voxelDataOffset = (z & 15) * 16 + (x & 15) + linearHeight * 256; falloffLength != 0 && voxelDataOffset > 255; voxelDataOffset -= 256)
                    {
                        // Only solid voxels become ore, so caves or air already in the column stay
                        // open.
                        if (voxelData[voxelDataOffset] != 0)
                        {
                            // Ore types that the voxel codex marks as light also register a light
                            // source, with the codex colour, at (x, linearHeight, z) for the level
                            // being written.
                            if (VET_TerrainSystem._voxelCodex.IsLight[oreSample])
                            {
                                VoxLight vl = new VoxLight();
                                vl.Color = new Vector3b(VET_TerrainSystem._voxelCodex.LightColor[oreSample]);
                                vl.Position = new Vector3i(x, linearHeight, z);
                                vl.VoxType = oreSample;
                                vlock.SetLightSource(vl);

                            }

                            voxelData[voxelDataOffset] = oreSample;
                        }

                        falloffLength--;
                        linearHeight--;
                    }
                }

                currentDepth += depthScale;
            }
        }
        #endregion

        #region CarveCave
        /// <summary>
        /// Chooses between a full and a fading cave from the vlock's place against caveMinVlockXZ
        /// and caveMaxVlockXZ. Vlocks strictly between the bounds get CarveCave with pinching.
        /// Vlocks on a bound get CarveCave_Blended, with the corner weights on that side set to 1
        /// so the cave dies out toward it. Vlocks beyond a bound get nothing. pinch is not passed
        /// to the blended version.
        /// </summary>
        protected void CarveCaveArena(VLockData vlock, float baseHeight, float maxHeight, int caveSeed, float caveFreq, int in_radius, float height, PrilerelContentProcesser.VoxelType light1, PrilerelContentProcesser.VoxelType light2, bool pinch)
        {
            if (vlock.VLockX <= caveMinVlockXZ || vlock.VLockX >= caveMaxVlockXZ || vlock.VLockZ <= caveMinVlockXZ || vlock.VLockZ >= caveMaxVlockXZ)
            {
                float ul = 0, ur = 0, ll = 0, lr = 0;


                // Example on a Medium map with bounds 10 and 22: VLockX = 10, VLockZ = 15 sets ul
                // and ll to 1, Z adds nothing, and the cave fades toward the low-x side. VLockX =
                // 9 returns. A corner such as (10, 10) gets ul, ll and ur set to 1, with only lr
                // left at 0.
                if (vlock.VLockX <= caveMinVlockXZ)
                {
                    ul = ll = 1;
                    if (vlock.VLockX < caveMinVlockXZ)
                        return;
                }
                else if (vlock.VLockX >= caveMaxVlockXZ)
                {
                    ur = lr = 1;
                    if (vlock.VLockX > caveMaxVlockXZ)
                        return;
                }
                if (vlock.VLockZ <= caveMinVlockXZ)
                {
                    ul = ur = 1;
                    if (vlock.VLockZ < caveMinVlockXZ)
                        return;
                }
                else if (vlock.VLockZ >= caveMaxVlockXZ)
                {
                    ll = lr = 1;
                    if (vlock.VLockZ > caveMaxVlockXZ)
                        return;
                }

                // Reached only for a vlock on a bound, because any coordinate beyond a bound has
                // already returned.
                CarveCave_Blended(vlock, baseHeight, maxHeight, caveSeed, caveFreq, in_radius, height, light1, light2, ul, ur, ll, lr);
            }
            else
            {
                CarveCave(vlock, baseHeight, maxHeight, caveSeed, caveFreq, in_radius, height, light1, light2, pinch);
            }
        }
        /// <summary>
        /// Clears cave space in all 256 columns of the vlock. Each column's position is warped with
        /// two noises, and a cell noise value is read at the warped point and at eight points newR
        /// away along the axes and diagonals. How far the centre value stands above each opposite
        /// pair becomes a carve half-height. The method then empties a vertical run around a
        /// noise-driven centre level, removes light sources it cuts through, and may set light
        /// voxels in the roof or floor of the run.
        /// </summary>
        protected void CarveCave(VLockData vlock, float baseHeight, float maxHeight, int caveSeed, float caveFreq, int in_radius, float height, PrilerelContentProcesser.VoxelType light1, PrilerelContentProcesser.VoxelType light2, bool pinch)
        {
            byte[] voxelData = vlock.VoxelData;
            // World voxel coordinate of the vlock's corner, with the vlock coordinate wrapped
            // every 16000 before the shift, e.g. VLockX = 3 gives 48. The % keeps the sign, so
            // negative vlocks give negative coordinates.
            float vlockScaleX = (vlock.VLockX % 16000) << 4;
            float vlockScaleZ = (vlock.VLockZ % 16000) << 4;
            float maxHeightScaled = maxHeight - baseHeight;

            // Cap on how far the cut may reach below the centre level; the upward reach has no
            // such cap.
            float height2 = height * 0.8f;

            float newR, newAR;

            // Incremented once per column in both paths, so it always equals offsetZ * 16 +
            // offsetX and serves as the column's level-0 index into voxelData.
            int airGaps = 0;
            //Vlock loops
            for (float offsetZ = 0; offsetZ < 16; offsetZ++)
            {
                for (float offsetX = 0; offsetX < 16; offsetX++)
                {
                    float linearFalloff = PerlinSimplexNoise.noise((vlockScaleX + offsetX) * 0.01f, (vlockScaleZ + offsetZ) * 0.01f);
                    float linearFalloff2 = PerlinSimplexNoise.noise((vlockScaleZ + offsetZ) * 0.02f, (vlockScaleX + offsetX) * 0.02f);



                    if (pinch)
                    {
                        // Pinching narrows the sampling reach and the carve height according to
                        // the two noises. With linearFalloff 0.6 and linearFalloff2 0.4: newR =
                        // 0.75, newAR = 1.2 * 0.75 - 0.1 = 0.8, and the cross limits leave both
                        // unchanged. With in_radius 12, newR then becomes 9. A newAR of 0 or below
                        // prevents carving in this column.
                        newR = (linearFalloff + linearFalloff2) * 0.75f;
                        newAR = (1f - linearFalloff2 + linearFalloff) * 0.75f - 0.1f;
                        newR = Math.Min(newR, newAR * 2);
                        newAR = Math.Min(newAR, newR * 2);
                        newR *= in_radius;
                    }
                    else
                    {
                        // Without pinching, the full radius and carve height apply to every
                        // column.
                        newR = in_radius;
                        newAR = 1;
                    }

                    // Domain warp: the cell noise is read at a point pushed by 50 * (0.5 -
                    // linearFalloff) in x and 25 * (0.5 - linearFalloff2) in z, which bends the
                    // tunnels. offset1 and offset2 also decide light placement below.
                    float offset1 = (0.5f - linearFalloff) * 50f;
                    float offset2 = (0.5f - linearFalloff2) * 25f;

                    float center = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + offset1) * caveFreq, (vlockScaleZ + offsetZ + offset2) * caveFreq, caveSeed);
                    
                    // Columns whose centre value is below 1.5 are never carved; airGaps still
                    // advances so the column index stays aligned.
                    if (center < 1.5)
                    {
                        airGaps++;
                        continue;
                    }

                    // Height offset of the cave centre: the noise scaled by maxHeight -
                    // baseHeight, e.g. 0.25 * (80 - 40) = 10 above a base of 40.
                    float linearFalloff3 = PerlinSimplexNoise.noise((vlockScaleZ + offsetZ) * 0.005f, (vlockScaleX + offsetX) * 0.005f) * maxHeightScaled; //LINEAR FALLOFF
                    

                    // Eight samples at distance newR: radius and radius3 at -z and +z, radius2 and
                    // radius4 at -x and +x, and ad2, ab2, bc2 and cd2 on the diagonals. Each is
                    // paired below with the sample on the opposite side.
                    float radius = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + offset1) * caveFreq, (vlockScaleZ + offsetZ - newR + offset2) * caveFreq, caveSeed);
                    float radius3 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + offset1) * caveFreq, (vlockScaleZ + offsetZ + newR + offset2) * caveFreq, caveSeed);
                    float radius2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - newR + offset1) * caveFreq, (vlockScaleZ + offsetZ + offset2) * caveFreq, caveSeed);
                    float radius4 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + newR + offset1) * caveFreq, (vlockScaleZ + offsetZ + offset2) * caveFreq, caveSeed);


                    float ad2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + newR + offset1) * caveFreq, (vlockScaleZ + offsetZ - newR + offset2) * caveFreq, caveSeed);
                    float ab2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - newR + offset1) * caveFreq, (vlockScaleZ + offsetZ - newR + offset2) * caveFreq, caveSeed);
                    float bc2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + newR + offset1) * caveFreq, (vlockScaleZ + offsetZ + newR + offset2) * caveFreq, caveSeed);
                    float cd2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - newR + offset1) * caveFreq, (vlockScaleZ + offsetZ + newR + offset2) * caveFreq, caveSeed);


                    // How far the centre value stands above each neighbour; a negative value means
                    // the neighbour is higher.
                    float relativeToCenterE = center - radius;
                    float relativeToCenterD = center - radius3;
                    float relativeToCenterB = center - radius4;
                    float relativeToCenterC = center - radius2;

                    float rtrEb = center - ad2;
                    float rtrDc = center - cd2;
                    float rtrAb = center - ab2;
                    float rtrBc = center - bc2;


                    float distance = 0;


                    // For each opposite pair, the ratio of the smaller to the larger difference
                    // when the centre is at or above both, else 0. Differences 0.2 and 0.4 give
                    // 0.5; equal positive differences give 1.
                    if (relativeToCenterE >= 0 && relativeToCenterD >= 0)
                    {
                        if (relativeToCenterE > relativeToCenterD)
                            relativeToCenterE = relativeToCenterD / relativeToCenterE;
                        else
                            relativeToCenterE /= relativeToCenterD;
                    }
                    else
                        relativeToCenterE = 0;

                    if (relativeToCenterB >= 0 && relativeToCenterC >= 0)
                    {
                        if (relativeToCenterB > relativeToCenterC)
                            relativeToCenterB = relativeToCenterC / relativeToCenterB;
                        else
                            relativeToCenterB /= relativeToCenterC;
                    }
                    else
                        relativeToCenterB = 0;

                    if (rtrEb >= 0 && rtrDc >= 0)
                    {
                        if (rtrEb > rtrDc)
                            rtrEb = rtrDc / rtrEb;
                        else
                            rtrEb /= rtrDc;
                    }
                    else
                        rtrEb = 0;

                    if (rtrAb >= 0 && rtrBc >= 0)
                    {
                        if (rtrAb > rtrBc)
                            rtrAb = rtrBc / rtrAb;
                        else
                            rtrAb /= rtrBc;
                    }
                    else
                        rtrAb = 0;


                    // The strongest of the four pair ratios decides this column's cut.
                    distance = Math.Max(Math.Max(relativeToCenterE, relativeToCenterB), Math.Max(rtrAb, rtrEb));

                    if (distance > 0 && newAR > 0)
                    {



                        // Cubic easing: a ratio of 0.5 gives 1 - 0.5^3 = 0.875, which times height
                        // 6 and newAR 1 is 5.25 levels.
                        distance = 1 - distance;
                        distance = distance * distance * distance;
                        distance = (1 - distance) * height * newAR;




                        // Cave centre level, e.g. a baseHeight of 40 plus linearFalloff3 of 10
                        // gives 50.
                        int centerCaveGenHeight = (int)(baseHeight + linearFalloff3);
          

                        //inside caverns can be cut a little deeper.
                        int offsetTop = Math.Max(1, centerCaveGenHeight - (int)Math.Min(distance + 0.5f, height2));
                        // Worked through with distance 5.25, height2 4.8 and centre 50: offsetTop
                        // = 50 - (int)Math.Min(5.75, 4.8) = 46 and offsetBottom = 50 + (int)5.75 =
                        // 55, so levels 46..55 are cleared. offsetTop never drops below 1, which
                        // keeps level 0 intact.
                        int offsetBottom = centerCaveGenHeight + (int)(distance + 0.5f);
                        // Points at level offsetTop of this column; after the clear loop it sits
                        // one level above offsetBottom.
                        int voxelDataOffset = airGaps + offsetTop * 256;
                        for (int cY = offsetTop; cY <= offsetBottom; cY++)
                        {
                            // When a light voxel is cleared, its light source is also removed,
                            // addressed in world coordinates, before the voxel is set to 0.
                            if (VET_TerrainSystem._voxelCodex.IsLight[vlock.VoxelData[voxelDataOffset]])
                            {
                                vlock.RemoveLightSource(new Vector3i((vlock.VLockX * 16) + (int)offsetX, cY, (vlock.VLockZ * 16) + (int)offsetZ));
                            }
                            voxelData[voxelDataOffset] = 0;
                            voxelDataOffset += 256;
                        }

                        // Light voxels go only where offset1 is within ±5, that is linearFalloff
                        // between 0.4 and 0.6, and only when light1 is not 0. By default light1
                        // goes into the roof, walking up from the level above the cut. When
                        // offset2 is negative, light2 goes into the floor instead, walking down
                        // from the level below offsetTop.
                        if (offset1 < 5 && offset1 > -5 && (byte)light1 != 0)
                        {
                            PrilerelContentProcesser.VoxelType vt = light1;

                            int ofsetY = 256;
                            if (offset2 < 0)
                            {
                                vt = light2;
                                voxelDataOffset = airGaps + (offsetTop - 1) * 256;
                                ofsetY = -256;
                            }

                            // The number of passes depends on the start value of the crater noise,
                            // since i climbs by 0.04 while below 0.08. A start of 0.01 gives two
                            // passes (0.01 and 0.05), 0.07 gives one, and 0.08 or more gives none.
                            // The > 255 test stops a downward walk before level 0.
                            for (float i = CellNoise.CellNoise2DFuncCraterFast2((vlockScaleZ + offsetZ) * 0.05f, (vlockScaleX + offsetX) * 0.05f, 12); i < 0.08f && voxelDataOffset > 255; i += 0.04f)
                            {
                                byte p = voxelData[voxelDataOffset];
                                if (p != 0)
                                {
                                    // Only solid, non-light voxels change; an empty voxel is
                                    // passed over but still uses up a pass.
                                    if (!VET_TerrainSystem._voxelCodex.IsLight[vlock.VoxelData[voxelDataOffset]])
                                    {
                                        voxelData[voxelDataOffset] = (byte)vt;

                                        VoxLight vl;
                                        // The light is registered in vlock-local coordinates, with
                                        // the level taken from the offset divided by 256, through
                                        // the call that takes pre-world coordinates.
                                        VoxLight.GetVoxLight(vt, out vl, new Vector3i((int)offsetX, voxelDataOffset / 256, (int)offsetZ));
                                        vlock.SetLightSource_PreWorldCoord(vl);
                                    }
                                }

                                voxelDataOffset += ofsetY;
                            }
                        }
                    }

                    airGaps++;
                }
            }
        }

        /// <summary>
        /// Variant of CarveCave for vlocks on the cave bounds. It uses the fixed radius without
        /// pinching, eases the ratio with a square instead of a cube, and does not cap the downward
        /// cut. It also subtracts a blend weight interpolated from the four corner values, so the
        /// cave shrinks and ends toward the corners weighted 1.
        /// </summary>
        protected void CarveCave_Blended(VLockData vlock, float baseHeight, float maxHeight, int caveSeed, float caveFreq, int radius, float height, PrilerelContentProcesser.VoxelType light1, PrilerelContentProcesser.VoxelType light2, float ul, float ur, float ll, float lr)
        {
            byte[] voxelData = vlock.VoxelData;
            float vlockScaleX = (vlock.VLockX % 16000) << 4;
            float vlockScaleZ = (vlock.VLockZ % 16000) << 4;
            float maxHeightScaled = maxHeight - baseHeight;

            int airGaps = 0;
            //Vlock loops
            for (float offsetZ = 0; offsetZ < 16; offsetZ++)
            {
                for (float offsetX = 0; offsetX < 16; offsetX++)
                {
                    // Bilinear blend of the corner weights across the vlock: ul to ur along x on
                    // the low-z edge, ll to lr on the high-z edge, then between those along z.
                    // With ul = ll = 1 and the others 0, offsetX = 4 gives 1 - 4 * 0.0625 = 0.75
                    // in every row.
                    float left = ul + (ur - ul) * offsetX * 0.0625f;
                    float right = ll + (lr - ll) * offsetX * 0.0625f;
                    float blendArea = left + (right - left) * offsetZ * 0.0625f;

                    // These already hold the warp offsets, whereas in CarveCave the same names
                    // hold the raw noise; linearFalloff here plays offset1's role, including in
                    // the light test.
                    float linearFalloff = (0.5f - PerlinSimplexNoise.noise((vlockScaleX + offsetX) * 0.01f, (vlockScaleZ + offsetZ) * 0.01f)) * 50f;
                    float linearFalloff2 = (0.5f - PerlinSimplexNoise.noise((vlockScaleZ + offsetZ) * 0.02f, (vlockScaleX + offsetX) * 0.02f)) * 25f;

                    float center = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + linearFalloff2) * caveFreq, caveSeed);

                    if (center < 1.5)
                    {
                        airGaps++;
                        continue;
                    }

                    float linearFalloff3 = PerlinSimplexNoise.noise((vlockScaleZ + offsetZ) * 0.005f, (vlockScaleX + offsetX) * 0.005f) * maxHeightScaled;

                    float radius1 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ - radius + linearFalloff2) * caveFreq, caveSeed);
                    float radius3 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + radius + linearFalloff2) * caveFreq, caveSeed);
                    float radius2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + linearFalloff2) * caveFreq, caveSeed);
                    float radius4 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + linearFalloff2) * caveFreq, caveSeed);

                    float ad2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ - radius + linearFalloff2) * caveFreq, caveSeed);
                    float ab2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ - radius + linearFalloff2) * caveFreq, caveSeed);
                    float bc2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX + radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + radius + linearFalloff2) * caveFreq, caveSeed);
                    float cd2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offsetX - radius + linearFalloff) * caveFreq, (vlockScaleZ + offsetZ + radius + linearFalloff2) * caveFreq, caveSeed);

                    // The same four opposite pairs as in CarveCave under other names: radius1 with
                    // radius3 along z, radius2 with radius4 along x, and the diagonals ad2 with
                    // cd2 and ab2 with bc2.
                    float relativeToCenterE = center - radius3;
                    float relativeToCenterD = center - radius1;
                    float relativeToCenterC = center - radius4;
                    float relativeToCenterB = center - radius2;

                    float rtrEb = center - bc2;
                    float rtrDc = center - cd2;
                    float rtrAb = center - ab2;
                    float rtrBc = center - ad2;


                    float distance1 = 0;


                    if (relativeToCenterD >= 0 && relativeToCenterE >= 0)
                    {
                        if (relativeToCenterD > relativeToCenterE)
                            relativeToCenterD = relativeToCenterE / relativeToCenterD;
                        else
                            relativeToCenterD /= relativeToCenterE;
                    }
                    else
                        relativeToCenterD = 0;

                    if (relativeToCenterC >= 0 && relativeToCenterB >= 0)
                    {

                        if (relativeToCenterC > relativeToCenterB)
                            relativeToCenterC = relativeToCenterB / relativeToCenterC;
                        else
                            relativeToCenterC /= relativeToCenterB;

                    }
                    else
                        relativeToCenterC = 0;

                    if (rtrBc >= 0 && rtrDc >= 0)
                    {
                        if (rtrBc > rtrDc)
                            rtrBc = rtrDc / rtrBc;
                        else
                            rtrBc /= rtrDc;
                    }
                    else
                        rtrBc = 0;

                    if (rtrAb >= 0 && rtrEb >= 0)
                    {
                        if (rtrAb > rtrEb)
                            rtrAb = rtrEb / rtrAb;
                        else
                            rtrAb /= rtrEb;
                    }
                    else
                        rtrAb = 0;


                    distance1 = Math.Max(Math.Max(relativeToCenterD, relativeToCenterC), Math.Max(rtrAb, rtrBc));


                    // The pair ratio is at most 1, so a blend weight of 0.5 or more always removes
                    // the cave. In the example above, blendArea 0.75 at offsetX = 4 subtracts 1.5
                    // and nothing is cut. From offsetX = 9, the weight drops below 0.5 and the
                    // tunnel can reappear where the ratio exceeds twice the weight.
                    distance1 -= blendArea * 2;


                    if (distance1 > 0)
                    {

                        // Squared easing: a blended ratio of 0.3 gives (1 - 0.7 * 0.7) * height =
                        // 0.51 * 6 = 3.06, so levels centre - 3 to centre + 3 are cleared.
                        distance1 = 1 - distance1;
                        distance1 *= distance1;
                        distance1 = (1 - distance1) * height;


                        int centerCaveGenHeight = (int)(baseHeight + linearFalloff3);

                        

                        int offsetTop = Math.Max(1, centerCaveGenHeight - (int)(distance1));
                        int offsetBottom = centerCaveGenHeight + (int)(distance1);
                        int voxelDataOffset = airGaps + offsetTop * 256;

                        

                        // Same clearing as CarveCave: any light source is removed in world
                        // coordinates before each voxel is emptied.
                        for (int cY = offsetTop; cY <= offsetBottom; cY++)
                        {
                            if (VET_TerrainSystem._voxelCodex.IsLight[vlock.VoxelData[voxelDataOffset]])
                            {
                                vlock.RemoveLightSource(new Vector3i((vlock.VLockX * 16) + (int)offsetX, cY, (vlock.VLockZ * 16) + (int)offsetZ));
                            }

                            voxelData[voxelDataOffset] = 0;
                            voxelDataOffset += 256;
                        }

                        // Same light placement rule as CarveCave: linearFalloff within ±5 and
                        // light1 non-zero, roof by default, and the floor with light2 when
                        // linearFalloff2 is negative.
                        if (linearFalloff < 5 && linearFalloff > -5 && (byte)light1 != 0)
                        {
                            
                            PrilerelContentProcesser.VoxelType vt = light1;

                            int ofsetY = 256;
                            if (linearFalloff2 < 0)
                            {
                                vt = light2;
                                voxelDataOffset = airGaps + (offsetTop - 1) * 256;
                                ofsetY = -256;
                            }


                            for (float i = CellNoise.CellNoise2DFuncCraterFast2((vlockScaleZ + offsetZ) * 0.05f, (vlockScaleX + offsetX) * 0.05f, 12); i < 0.08f && voxelDataOffset > 255; i += 0.04f)
                            {
                                byte p = voxelData[voxelDataOffset];
                                if (p != 0)
                                {
                                    if (!VET_TerrainSystem._voxelCodex.IsLight[vlock.VoxelData[voxelDataOffset]])
                                    {
                                        voxelData[voxelDataOffset] = (byte)vt;

                                        VoxLight vl;

                                        VoxLight.GetVoxLight(vt, out vl, new Vector3i((int)offsetX, voxelDataOffset / 256, (int)offsetZ));
                                        vlock.SetLightSource_PreWorldCoord(vl);
                                    }
                                }

                                voxelDataOffset += ofsetY;
                            }
                        }
                    }


                    airGaps++;
                }
            }
        }

        /// <summary>
        /// Runs CarveCave's per-column test for one world column. When that column would be carved,
        /// it returns true with the lowest level CarveCave clears there in caveFloorHeight. Its
        /// math must stay in step with CarveCave for the reported floors to match the carved caves.
        /// worldPosition X and Z stand in for vlockScaleX + offsetX and vlockScaleZ + offsetZ;
        /// CarveCave wraps vlock coordinates every 16000, so the two agree only for vlocks closer
        /// than that to zero.
        /// </summary>
        protected bool CaveFloor(Vector3i worldPosition, float baseHeight, float maxHeight, int caveSeed, float caveFreq, int in_radius, float height, bool pinch, out int caveFloorHeight)
        {
            caveFloorHeight = 0;

            // The Y of worldPosition is not read.
            int vlockScaleX = worldPosition.X;
            int vlockScaleZ = worldPosition.Z;
            float maxHeightScaled = maxHeight - baseHeight;

            float height2 = height * 0.8f;


            float newR, newAR;
            float linearFalloff = PerlinSimplexNoise.noise(vlockScaleX * 0.01f, vlockScaleZ * 0.01f);
            float linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleZ * 0.02f, vlockScaleX * 0.02f);




            if (pinch)
            {
                newR = (linearFalloff + linearFalloff2) * 0.75f;
                newAR = (1f - linearFalloff2 + linearFalloff) * 0.75f - 0.1f;
                newR = Math.Min(newR, newAR * 2);
                newAR = Math.Min(newAR, newR * 2);
                newR *= in_radius;
            }
            else
            {
                newR = in_radius;
                newAR = 1;
            }

            float offset1 = (0.5f - linearFalloff) * 50f;
            float offset2 = (0.5f - linearFalloff2) * 25f;

            float center = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offset1) * caveFreq, (vlockScaleZ + offset2) * caveFreq, caveSeed);

            // Returning false here or at the end means CarveCave leaves this column uncut, and
            // caveFloorHeight stays 0.
            if (center < 1.5)
            {
                return false;
            }

            float linearFalloff3 = PerlinSimplexNoise.noise((vlockScaleZ) * 0.005f, (vlockScaleX) * 0.005f) * maxHeightScaled; //LINEAR FALLOFF
            

            float radius = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offset1) * caveFreq, (vlockScaleZ - newR + offset2) * caveFreq, caveSeed);
            float radius3 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + offset1) * caveFreq, (vlockScaleZ + newR + offset2) * caveFreq, caveSeed);
            float radius2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX - newR + offset1) * caveFreq, (vlockScaleZ + offset2) * caveFreq, caveSeed);
            float radius4 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + newR + offset1) * caveFreq, (vlockScaleZ + offset2) * caveFreq, caveSeed);


            float ad2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + newR + offset1) * caveFreq, (vlockScaleZ - newR + offset2) * caveFreq, caveSeed);
            float ab2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX - newR + offset1) * caveFreq, (vlockScaleZ - newR + offset2) * caveFreq, caveSeed);
            float bc2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX + newR + offset1) * caveFreq, (vlockScaleZ + newR + offset2) * caveFreq, caveSeed);
            float cd2 = CellNoise.CellNoise2DFuncCaveFast2((vlockScaleX - newR + offset1) * caveFreq, (vlockScaleZ + newR + offset2) * caveFreq, caveSeed);


            float relativeToCenterE = center - radius;
            float relativeToCenterD = center - radius3;
            float relativeToCenterB = center - radius4;
            float relativeToCenterC = center - radius2;

            float rtrEb = center - ad2;
            float rtrDc = center - cd2;
            float rtrAb = center - ab2;
            float rtrBc = center - bc2;


            float distance = 0;


            if (relativeToCenterE >= 0 && relativeToCenterD >= 0)
            {
                if (relativeToCenterE > relativeToCenterD)
                    relativeToCenterE = relativeToCenterD / relativeToCenterE;
                else
                    relativeToCenterE /= relativeToCenterD;
            }
            else
                relativeToCenterE = 0;

            if (relativeToCenterB >= 0 && relativeToCenterC >= 0)
            {
                if (relativeToCenterB > relativeToCenterC)
                    relativeToCenterB = relativeToCenterC / relativeToCenterB;
                else
                    relativeToCenterB /= relativeToCenterC;
            }
            else
                relativeToCenterB = 0;

            if (rtrEb >= 0 && rtrDc >= 0)
            {
                if (rtrEb > rtrDc)
                    rtrEb = rtrDc / rtrEb;
                else
                    rtrEb /= rtrDc;
            }
            else
                rtrEb = 0;

            if (rtrAb >= 0 && rtrBc >= 0)
            {
                if (rtrAb > rtrBc)
                    rtrAb = rtrBc / rtrAb;
                else
                    rtrAb /= rtrBc;
            }
            else
                rtrAb = 0;


            distance = Math.Max(Math.Max(relativeToCenterE, relativeToCenterB), Math.Max(rtrAb, rtrEb));

            if (distance > 0 && newAR > 0)
            {



                // Same cubic easing and floor formula as CarveCave, so the value set next equals
                // CarveCave's offsetTop for this column.
                distance = 1 - distance;
                distance = distance * distance * distance;
                distance = (1 - distance) * height * newAR;




                int centerCaveGenHeight = (int)(baseHeight + linearFalloff3);

                

                //inside caverns can be cut a little deeper.
                caveFloorHeight = Math.Max(1, centerCaveGenHeight - (int)Math.Min(distance + 0.5f, height2));
                return true;
            }


            return false;
        }

        /// <summary>
        /// Looks for spawn spots in both cave sets, upper then deep, adding any found to
        /// mobSpawnPoints; both calls may carve into the same vlock.
        /// </summary>
        public virtual void GenerateCaveMobSpawn(VLockData vlock, List<Vector3i> mobSpawnPoints)
        {
            GenerateCaveMobSpawn(vlock, mobSpawnPoints, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_pinch);
            GenerateCaveMobSpawn(vlock, mobSpawnPoints, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_pinch);
            
        }

        /// <summary>
        /// Tests the cave floor under the vlock centre. If a cave passes there with a floor at
        /// level 8 or higher, it only carves an opening toward one side and adds no spawn. If no
        /// cave passes, it tests the centre of a neighbouring vlock on a side picked from
        /// coordinate parity. When that neighbour has a floor at 8 or higher and this vlock is
        /// mostly solid at that height, it digs a pocket and an opening toward the neighbour, sets
        /// a VoidSpawning voxel under the pocket centre and records that spot.
        /// </summary>
        protected virtual void GenerateCaveMobSpawn(VLockData vlock, List<Vector3i> mobSpawnPoints, float baseHeight, float maxHeight, int seed, float freq, int radius, float height, bool pinch)
        { 
            int x = vlock.VLockX;
            int z = vlock.VLockZ;

            
            // World position of the vlock's centre column, local (8, 8); its Y is set only when a
            // spawn is added.
            Vector3i center = new Vector3i(vlock.VLockX * 16 + 8, 0, vlock.VLockZ * 16 + 8);
            int cavefloor = 0;

            if (CaveFloor(center, baseHeight, maxHeight, seed, freq, radius, height, pinch, out cavefloor))
            {
                // Floors below level 8 are rejected here and in the neighbour test below.
                if (cavefloor < 8)
                    return;
                else
                {
                    //we are inside a wide open area, where mobs like to spawn.
                    //pick a cardinal direction and carve an opening.

                    int direction = (x & 1) + ((z & 1) * 2);

                    Vector3i neighbor = new Vector3i(vlock.VLockX * 16, 0, vlock.VLockZ * 16);

                    switch (direction)
                    {
                        case 0:
                            neighbor.Z -= 16;
                            break;
                        case 1:
                            neighbor.X += 16;
                            break;
                        case 2:
                            neighbor.X -= 16;
                            break;
                        case 3:
                            neighbor.Z += 16;
                            break;
                    }

                    // Parity picks the opening side from (x & 1) + (z & 1) * 2, so vlock (5, 2)
                    // gives 1 and opens east; 0 opens north toward lower z, 2 opens west and 3
                    // opens south.
                    switch (direction)
                    {
                        case 0:
                            CarveOpeningNorth(vlock, cavefloor);
                            break;
                        case 1:
                            CarveOpeningEast(vlock, cavefloor);
                            break;
                        case 2:
                            CarveOpeningWest(vlock, cavefloor);
                            break;
                        case 3:
                            CarveOpeningSouth(vlock, cavefloor);
                            break;
                    }
                }
            }
            else
            {
                // In this branch, parity picks a neighbour 16 world voxels away: 0 west, 1 north
                // toward lower z, 2 south and 3 east. The opening is later cut toward the same
                // side.
                Vector3i neighbor = center;

                int direction = (x & 1) + ((z & 1) * 2);

                switch (direction)
                {
                    case 0:
                        neighbor.X -= 16;
                        break;
                    case 1:
                        neighbor.Z -= 16;
                        break;
                    case 2:
                        neighbor.Z += 16;
                        break;
                    case 3:
                        neighbor.X += 16;
                        break;
                }

                if (CaveFloor(neighbor, baseHeight, maxHeight, seed, freq, radius, height, pinch, out cavefloor))
                {
                    // A floor of at least 8 also keeps the pocket, which reaches 5 levels below
                    // the floor, at level 3 or above.
                    if (cavefloor < 8)
                        return;
                    else
                    {
                        // Counts empty voxels on the 8 levels from cavefloor up, 2048 voxels in
                        // all. With more than 512 of them empty, a quarter, the vlock is too open
                        // and nothing is placed.
                        int checkBottom = (cavefloor + 8) * 256;
                        int bad = 0;

                        for (int i = cavefloor * 256; i < checkBottom; i++)
                        {
                            if (vlock.VoxelData[i] == 0)
                                bad++;
                        }
                        if (bad > 512)
                            return;

                        // The pocket comes first and then the opening, so the corridor joins the
                        // pocket centre to the edge facing the neighbour.
                        GeneratePocket(vlock, cavefloor);

                        switch (direction)
                        {
                            case 0:
                                CarveOpeningWest(vlock, cavefloor);
                                break;
                            case 1:
                                CarveOpeningNorth(vlock, cavefloor);
                                break;
                            case 2:
                                CarveOpeningSouth(vlock, cavefloor);
                                break;
                            case 3:
                                CarveOpeningEast(vlock, cavefloor);
                                break;
                        }
                        // Index 136 is local (8, 8) at level 0, and the walk goes down from the
                        // floor level while the voxel is empty. The pocket has just cleared levels
                        // cavefloor - 2 to cavefloor at (8, 8) and made cavefloor - 3 DiamondOre,
                        // squared distance 9 from seed 0, so the walk normally stops there and the
                        // marker replaces that shell voxel. The walk has no lower limit of its own
                        // and relies on a solid voxel below.
                        byte[] voxelData = vlock.VoxelData;
                        int voidSpawn = 136 + (cavefloor * 256);
                        while (voxelData[voidSpawn] == 0)
                        {
                            cavefloor -= 1;
                            voidSpawn -= 256;
                        }
                       
                        XenoStructure.SetVoxel(vlock, 8, cavefloor, 8, (byte)PrilerelContentProcesser.VoxelType.VoidSpawning);

                        // The spawn point keeps the world X and Z of the centre column, with Y at
                        // the marker's level.
                        center.Y = cavefloor;
                        mobSpawnPoints.Add(center);

                    }
                }
            }

            
            
        }

        /// <summary>
        /// Cuts a corridor from the vlock centre to its high-x edge at levels cavefloor and
        /// cavefloor + 1. Lane z = 8 is always cleared two high for x = 8..15. Side lanes z = 7 and
        /// z = 9 are cleared one high for noise below 0.5, two high for 0.5 up to 0.75, and not at
        /// all from 0.75 up.
        /// </summary>
        protected void CarveOpeningEast(VLockData vlock, int cavefloor)
        {
            // Start of the noise walk. Every opening method starts from this same point, so for a
            // given vlock the side-lane widths follow one fixed sequence, whichever side is cut.
            float vlockScaleX = vlock.VLockX * 0.15f;
            float vlockScaleZ = vlock.VLockZ * 0.25f;

            for (int x = 8; x <= 15; x++)
            {
                XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 8, 0);
                XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 8, 0);

                float linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 7, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 7, 0);
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 7, 0);
                    }
                }

                // Each sample moves the next sample point by the value just read, +x and -z, so
                // every width depends on all the samples before it.
                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

                linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 9, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 9, 0);
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 9, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

            }
        }

        /// <summary>
        /// Mirror of CarveOpeningEast toward the low-x edge: x runs 0..7, with the same lanes at z
        /// = 7, 8 and 9 and the same width rule and noise walk.
        /// </summary>
        protected void CarveOpeningWest(VLockData vlock, int cavefloor)
        {
            float vlockScaleX = vlock.VLockX * 0.15f;
            float vlockScaleZ = vlock.VLockZ * 0.25f;



            for (int x = 0; x <= 7; x++)
            {

                XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 8, 0);
                XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 8, 0);

                float linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 7, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 7, 0);
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 7, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

                linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 9, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 0, 9, 0);
                        XenoStructure.SetVoxel(vlock, x, cavefloor + 1, 9, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

            }
        }

        /// <summary>
        /// Corridor toward the low-z edge: z runs 0..7 along lane x = 8, with side lanes x = 7 and
        /// x = 9 following the same width rule and noise walk as CarveOpeningEast.
        /// </summary>
        protected void CarveOpeningNorth(VLockData vlock, int cavefloor)
        {
            float vlockScaleX = vlock.VLockX * 0.15f;
            float vlockScaleZ = vlock.VLockZ * 0.25f;



            for (int z = 0; z <= 7; z++)
            {

                XenoStructure.SetVoxel(vlock, 8, cavefloor + 0, z, 0);
                XenoStructure.SetVoxel(vlock, 8, cavefloor + 1, z, 0);

                float linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, 7, cavefloor + 0, z, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, 7, cavefloor + 0, z, 0);
                        XenoStructure.SetVoxel(vlock, 7, cavefloor + 1, z, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

                linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, 9, cavefloor + 0, z, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, 9, cavefloor + 0, z, 0);
                        XenoStructure.SetVoxel(vlock, 9, cavefloor + 1, z, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

            }
        }
        /// <summary>
        /// Corridor toward the high-z edge: z runs 8..15 along lane x = 8, with side lanes x = 7
        /// and x = 9 and the same width rule and noise walk.
        /// </summary>
        protected void CarveOpeningSouth(VLockData vlock, int cavefloor)
        {
            float vlockScaleX = vlock.VLockX * 0.15f;
            float vlockScaleZ = vlock.VLockZ * 0.25f;

            for (int z = 8; z <= 15; z++)
            {
                XenoStructure.SetVoxel(vlock, 8, cavefloor + 0, z, 0);
                XenoStructure.SetVoxel(vlock, 8, cavefloor + 1, z, 0);

                float linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, 7, cavefloor + 0, z, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, 7, cavefloor + 0, z, 0);
                        XenoStructure.SetVoxel(vlock, 7, cavefloor + 1, z, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

                linearFalloff2 = PerlinSimplexNoise.noise(vlockScaleX, vlockScaleZ);

                if (linearFalloff2 < 0.5f)
                {
                    XenoStructure.SetVoxel(vlock, 9, cavefloor + 0, z, 0);
                }
                else
                {
                    if (linearFalloff2 < 0.75f)
                    {
                        XenoStructure.SetVoxel(vlock, 9, cavefloor + 0, z, 0);
                        XenoStructure.SetVoxel(vlock, 9, cavefloor + 1, z, 0);
                    }
                }

                vlockScaleX += linearFalloff2;
                vlockScaleZ -= linearFalloff2;

            }
        }
        /// <summary>
        /// Each GeneratePocket call overwrites all five entries, so calls on one Biome instance
        /// must not overlap.
        /// </summary>
        private Vector3i[] seeds = new Vector3i[5];
        /// <summary>
        /// Hollows a lumpy cavity around local (8, cavefloor, 8) and lines it with DiamondOre. Five
        /// seed points on the floor level, the centre and four noise-shifted ones, are compared
        /// with every voxel on levels cavefloor - 5 to cavefloor + 5. A voxel whose squared
        /// distance to the nearest seed is 4 or less is emptied, 5 to 9 becomes DiamondOre, and
        /// anything farther is left alone.
        /// </summary>
        protected void GeneratePocket(VLockData vlock, int cavefloor)
        {


            Vector3i center = new Vector3i(8, cavefloor, 8);

            seeds[0] = center;

            for (int i = 1; i < 5; i++)
            {

                // The noise inputs mix the vlock coordinates with i, so each of the four seeds
                // moves differently, while the same vlock always gets the same pocket.
                float linearFalloff1 = PerlinSimplexNoise.noise((vlock.VLockX + i * 10) * 0.235f, (vlock.VLockZ - i * 10) * 0.875f);
                float linearFalloff2 = PerlinSimplexNoise.noise((vlock.VLockZ + i * 10) * 0.678f, (vlock.VLockX - i * 10) * 0.432f);

                // Offset of up to ±4 voxels: noise 0.9 gives 0.4 * 16 = 6.4, clamped to 4; noise
                // 0.6 gives 1.6, which the int cast below truncates to 1.
                float offset1 = (linearFalloff1 - 0.5f) * 16f;
                offset1 = Math.Min(4, Math.Max(-4, offset1));
                float offset2 = (linearFalloff2 - 0.5f) * 16f;
                offset2 = Math.Min(4, Math.Max(-4, offset2));

                // Seeds stay on level cavefloor, with x and z in 4..12, so the cleared core and
                // most of the shell fall inside the 0..15 range the loops cover.
                seeds[i] = center + new Vector3i((int)offset1, 0, (int)offset2);
            }


            Vector3i offset = new Vector3i();
            for (offset.Y = cavefloor - 5; offset.Y <= cavefloor + 5; offset.Y++)
            {
                for (offset.Z = 0; offset.Z <= 15; offset.Z++)
                {

                    for (offset.X = 0; offset.X <= 15; offset.X++)
                    {


                        // Larger than any squared distance inside the 16 by 11 by 16 box, so the
                        // first seed always replaces it.
                        int closest = 99999;



                        for (int i = 0; i < 5; i++)
                        {
                            closest = Math.Min(Vector3i.DistanceSquared(seeds[i], offset), closest);

                        }




                        // Radius about 2 is cleared. For example, (10, cavefloor + 1, 8) is
                        // squared distance 5 from the centre seed and becomes ore unless another
                        // seed is nearer.
                        if (closest <= 4)
                        {
                            XenoStructure.SetVoxel(vlock, offset.X, offset.Y, offset.Z, 0);
                        }
                        else if (closest <= 9)
                        {
                            XenoStructure.SetVoxel(vlock, offset.X, offset.Y, offset.Z, (byte)PrilerelContentProcesser.VoxelType.DiamondOre);
                        }
                    }


                }
            }



        }

        /// <summary>
        /// Clears the shafts in BoreHoles that reach into this vlock. Columns within 8 voxels of a
        /// shaft axis are emptied from the shaft's Y level up through level 127. Columns between 8
        /// and 10 voxels out get a ragged wall: voxels picked by 3D noise are cleared together with
        /// their neighbours above, below and, inside the vlock, to the sides.
        /// </summary>
        protected void CarveBoreHoles(VLockData vlock)
        {
            byte[] voxelData = vlock.VoxelData;
            float vlockScaleX = (vlock.VLockX % 16000) << 4;
            float vlockScaleZ = (vlock.VLockZ % 16000) << 4;

            foreach (Vector3 borePoint in BoreHoles)
            {
                // Skips shafts whose 10-voxel reach misses the vlock's x or z range. For example,
                // a shaft at x = 100 against vlock X = 6, which spans 96..111, passes because 110
                // >= 96 and 90 <= 112.
                if (borePoint.X + 10 < vlock.VLockX * 16 || borePoint.Z + 10 < vlock.VLockZ * 16 || borePoint.X - 10 > (vlock.VLockX + 1) * 16 || borePoint.Z - 10 > (vlock.VLockZ + 1) * 16)
                    continue;

                //Vlock loops
                for (float offsetZ = 0; offsetZ < 16; offsetZ++)
                {
                    for (float offsetX = 0; offsetX < 16; offsetX++)
                    {
                        float xd = (vlockScaleX + offsetX) - borePoint.X;
                        float zd = (vlockScaleZ + offsetZ) - borePoint.Z;

                        // Squared horizontal distance: 100 is the 10-voxel outer radius and 64 the
                        // 8-voxel inner one.
                        float distance = (xd * xd + zd * zd);

                        if (distance > 100)
                            continue;

                        if (distance <= 64)
                        {
                            int height = (int)borePoint.Y;
                            // Index of this column at the shaft's start level; it rises by 256 per
                            // level up to 127.
                            int boffset = (height * 256) + ((int)offsetZ * 16) + (int)offsetX;
                            for (; height < 128; height++)
                            {
                                vlock.VoxelData[boffset] = 0;
                                boffset += 256;
                            }
                        }
                        else
                        {
                            int height = (int)borePoint.Y;
                            int boffset = (height * 256) + ((int)offsetZ * 16) + (int)offsetX;
                            for (int bi = height; bi < 127; bi++)
                            {
                                // The noise varies with level, so the wall is cut in separate
                                // blobs rather than whole columns, and each hit clears a cross of
                                // seven voxels.
                                float linearFalloff3 = PerlinSimplexNoise.noise((vlockScaleX + offsetX) * 0.1f, bi * 0.15f, (vlockScaleZ + offsetZ) * 0.2f);

                                if (linearFalloff3 < 0.5)
                                {
                                    voxelData[boffset] = 0;
                                    voxelData[boffset - 256] = 0;
                                    voxelData[boffset + 256] = 0;

                                    // Side neighbours are cleared only inside the vlock, because
                                    // an index of ±1 or ±16 at its edge would land in another row
                                    // or column of this vlock.
                                    if (offsetX > 0)
                                        voxelData[boffset - 1] = 0;
                                    if (offsetX < 15)
                                        voxelData[boffset + 1] = 0;
                                    if (offsetZ > 0)
                                        voxelData[boffset - 16] = 0;
                                    if (offsetZ < 15)
                                        voxelData[boffset + 16] = 0;
                                }

                                boffset += 256;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
