/*
 * Biome terrain variant that maps vlock column coordinates to biome ids through cellular noise and
 * derives blend weights near biome borders. Initialize stores the world seed, seeds the ore and
 * rock maps, searches for a spawn point inside the Craters biome and registers a crash site there.
 * SelectBiome is the building block for both helpers. GetBiomeWeight samples it over a window
 * around four corner cells, and SelectSpawnPoint combines the two to find an unblended crater
 * cell. VLockGenerated then builds each listed structure into any generated vlock it tests inside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Terrain.XM_TerrainSystem.Biome_01;
using Prilerel;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;

namespace Terrain.XM_TerrainSystem
{
    public class XenominerBiome_TerrainSystem : Xenominer_TerrainSystem
    {
        /// <summary>
        /// Coordinates are scaled by 0.025 before the noise lookup, so 40 vlocks span one noise
        /// unit on each axis.
        /// </summary>
        private const float _biomeX = 0.025f;
        private const float _biomeZ = 0.025f;

        public const float BiomeNeutral = 64.0f;

        public enum BiomeType
        {
            BadLands = 0,
            Craters,
            Plateaus,
            SkyIslands,
            Count
        }
        protected int _worldSeed;

        /// <summary>
        /// Half-width of the sampling window in GetBiomeWeight; its square, 16, is the squared
        /// distance at which a corner's blend weight reaches zero.
        /// </summary>
        private static int blendRadius = 4;

        public OreMap OreDistributionMap { get; private set; }
        public RockMap RockDistributionMap { get; private set; }

        protected List<XenoStructure> _worldStructs = new List<XenoStructure>();

        public XenominerBiome_TerrainSystem()
            : base()
        {
            _TerrainVersion = TerrainVersion.BIOME_1;
        }

        public override void Initialize(MapSetup worldSetup)
        {
            _terrainGeneratorA = new BiomeTerrainGenerator(this);
            _terrainGeneratorB = new BiomeTerrainGenerator(this);

            // Must be assigned before SelectSpawnPoint below, since every SelectBiome call feeds
            // this seed to the noise.
            _worldSeed = worldSetup.Seed;
            OreDistributionMap = new OreMap();
            OreDistributionMap.Init(_worldSeed);

            RockDistributionMap = new RockMap();
            RockDistributionMap.Init(_worldSeed);

            // Set random inital positions
            GlobalHelpers.SpawnPoint = SelectSpawnPoint(BiomeType.Craters);
            // SelectSpawnPoint always returns Y = 0, so a fixed height is applied here.
            GlobalHelpers.SpawnPoint.Y = 120;

            CrashSite crashStruct = new CrashSite(GlobalHelpers.SpawnPoint);
            _worldStructs.Add(crashStruct);
        }

        public override void VLockGenerated(VLockData vlock)
        {
            foreach (XenoStructure worldStruct in _worldStructs)
            {
                if (worldStruct.TestLocationInVlock(vlock))
                {
                    worldStruct.BuildStructure(vlock, this);
                }
            }
        }

        /// <summary>
        /// The noise call fills pointPos with a feature point; its coordinates are each scaled by
        /// 1000, truncated, summed and reduced modulo range. Example: pointPos (0.1234, 0.5678)
        /// gives 123 + 567 = 690, and 690 % 4 = 2, Plateaus. nearestDist receives the noise call's
        /// return value.
        /// </summary>
        public int SelectBiome(int vlckX, int vlckZ, int range, out float nearestDist)
        {
            Vector2 pointPos = Vector2.Zero;
            nearestDist = CellNoise.CellNoise2DFuncSelectBiome(
                (float)vlckX * _biomeX,
                (float)vlckZ * _biomeZ,
                _worldSeed,
                ref pointPos);

            int biome = ((int)(pointPos.X * 1000) + (int)(pointPos.Y * 1000)) % range;
            return biome;
        }

        public int SelectBiome(int vlckX, int vlckZ, int range)
        {
            Vector2 pointPos = Vector2.Zero;
            float dist = CellNoise.CellNoise2DFuncSelectBiome(
                (float)vlckX * _biomeX,
                (float)vlckZ * _biomeZ,
                _worldSeed,
                ref pointPos);

            int biome = ((int)(pointPos.X * 1000) + (int)(pointPos.Y * 1000)) % range;
            return biome;
        }

        /// <summary>
        /// Corners mid, r, u and d are the cells at (x,z), (x+1,z), (x,z+1) and (x+1,z+1), and ul,
        /// ur, ll and lr are derived from them in that order. blendID only ever decreases to the
        /// smallest biome id in the window, so the caller's starting value caps it.
        /// </summary>
        public void GetBiomeWeight(int x, int z, int biomeTypes, ref float ul, ref float ur, ref float ll, ref float lr, ref int blendID)
        {
            int mid = this.SelectBiome(x, z, biomeTypes);
            int r = this.SelectBiome(x + 1, z, biomeTypes);
            int u = this.SelectBiome(x, z + 1, biomeTypes);
            int d = this.SelectBiome(x + 1, z + 1, biomeTypes);

            // Sentinels larger than any squared offset the window can produce (at most 50), so a
            // corner with no differing biome nearby keeps its sentinel and gets weight 0.
            int dm = 100000;
            int dr = 100000;
            int du = 100000;
            int dd = 100000;

            // Offsets run from -4 to 5 so the window also covers the +1 neighbours; each corner
            // measures squared distance from its own cell by subtracting 1 from the matching
            // offset.
            for (int iZ = -blendRadius; iZ <= blendRadius + 1; iZ++)
            {
                for (int iX = -blendRadius; iX <= blendRadius + 1; iX++)
                {
                    int biome = this.SelectBiome(x + iX, z + iZ, biomeTypes);
                    blendID = Math.Min(biome, blendID);

                    if (biome != mid)
                    {
                        int val = iZ * iZ + iX * iX;
                        if (val < dm) dm = val;
                    }
                    if (biome != r)
                    {
                        int val = iZ * iZ + (iX - 1) * (iX - 1);
                        if (val < dr) dr = val;
                    }
                    if (biome != u)
                    {
                        int val = (iZ - 1) * (iZ - 1) + iX * iX;
                        if (val < du) du = val;
                    }
                    if (biome != d)
                    {
                        int val = (iZ - 1) * (iZ - 1) + (iX - 1) * (iX - 1);
                        if (val < dd) dd = val;
                    }
                }
            }

            ul = 0.0f;
            // Each corner's weight is 1 within squared distance 2, falls linearly to 0 at 16, and
            // is 0 beyond that. Example: dm = 9 gives 1 - 7/14 = 0.5.
            if (dm < blendRadius * blendRadius)
            {
                if (dm <= 2) ul = 1.0f;
                else
                {
                    ul = 1.0f - (float)(dm - 2) / (float)(blendRadius * blendRadius - 2);
                }
            }

            ur = 0.0f;
            if (dr < blendRadius * blendRadius)
            {
                if (dr <= 2) ur = 1.0f;
                else
                {
                    ur = 1.0f - (float)(dr - 2) / (float)(blendRadius * blendRadius - 2);
                }
            }

            ll = 0.0f;
            if (du < blendRadius * blendRadius)
            {
                if (du <= 2) ll = 1.0f;
                else
                {
                    ll = 1.0f - (float)(du - 2) / (float)(blendRadius * blendRadius - 2);
                }
            }

            lr = 0.0f;
            if (dd < blendRadius * blendRadius)
            {
                if (dd <= 2) lr = 1.0f;
                else
                {
                    lr = 1.0f - (float)(dd - 2) / (float)(blendRadius * blendRadius - 2);
                }
            }
        }

        protected Vector3i SelectSpawnPoint(BiomeType biomeType)
        {
            Vector3i point = new Vector3i(0, 0, 0);
            float tester = 0;
            float ur = tester, ul = tester, lr = tester, ll = tester;

            for (int z = 4000; z < 5000; z += 10)
            {
                for (int x = 4000; x < 5000; x += 10)
                {
                    int biome = SelectBiome(z, x, 4);
                    int blendID = 0;

                    // Weights summing to zero mean no corner lies within the blend radius of a
                    // different biome.
                    GetBiomeWeight(z, x, 4, ref ul, ref ur, ref ll, ref lr, ref blendID);

                    // Break out if no blending and we have our biome type
                    if (ul + ur + ll + lr == 0)
                    {
                        if (biome == (int)biomeType)
                        {
                            // Around a matching cell, searches a 41 by 41 block for a cell of the
                            // same biome that is also unblended and whose centre has crater noise
                            // at or below 0.2; the first one found is returned.
                            for (int y = -20; y <= 20; y++)
                            {
                                for (int w = -20; w <= 20; w++)
                                {
                                    int checkBiome = SelectBiome(z + y, x + w, 4);

                                    if (checkBiome == (int)biomeType)
                                    {
                                        GetBiomeWeight(z + y, x + w, 4, ref ul, ref ur, ref ll, ref lr, ref blendID);

                                        if (ul + ur + ll + lr == 0)
                                        {
                                            float value = CellNoise.CellNoise2DFuncCraterFast2(((z + y) * 16 + 8) * 0.004f, ((x + w) * 16 + 8) * 0.004f, 123);

                                            if (value <= 0.2f)
                                            {
                                                // Converts the cell index to the centre of its
                                                // 16-unit span: cell 4010 becomes 4010 * 16 + 8 =
                                                // 64168.
                                                point = new Vector3i((z + y) * 16 + 8, 0, (x + w) * 16 + 8);

                                                // Done search for valid position
                                                return point;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Any unblended cell, matching or not, pushes both counters ahead by 20. x
                        // then takes its usual step of 10, and the new z also applies to the rest
                        // of the current row.
                        z += 20;
                        x += 20;
                    }
                }
            }

            // Falls back to the origin when the scan finds no qualifying cell.
            return point;
        }
    }
}
