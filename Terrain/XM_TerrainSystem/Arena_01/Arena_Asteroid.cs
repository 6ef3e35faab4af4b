/*
 * Generates asteroid-field terrain. InitRoidGrid draws large, medium and small ellipsoid asteroids
 * from an LCG seeded by the map seed and files them in a static grid, keyed by the 16-voxel cell
 * of each centre (x, then z). GenerateBiomeTerrain fills one 16x16 voxel block by testing every
 * asteroid in the surrounding cells against that block. The grid and the setup values that built
 * it are static and shared, so InitRoidGrid must run before any block is generated. Surfaces are
 * roughened with simplex noise, and each solid voxel's material depends on its depth inside the
 * undistorted ellipsoid.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using Prilerel.Maps;
using Prilerel.Primitive;
using PrilerelContentProcesser;
using Prilerel.GameObjects;
using Prilerel.World;

namespace Terrain.XM_TerrainSystem.Arena_01
{
    using Biome_01;
    public class Arena_Asteroid : Biome
    {

        /// <summary>
        /// These record the setup the current grid was built from. While _roidList is still null,
        /// the first InitRoidGrid call builds the grid whatever these hold.
        /// </summary>
        private static int _initSeed = -1;
        private static int _smallCount = -1;
        private static int _medCount = -1;
        private static int _largeCount = -1;
        private static MapSetup.MapSize? _mapSize = null;

        public Arena_Asteroid(RockMap rockMap, MapSetup mapSetup) : 
            base("ArenaAsteroid", "1.0", mapSetup, null, rockMap ,AsteroidBottom,AsteroidTop){}

        public const float AsteroidBottom = 1.0f;
        public const float AsteroidTop = 110.0f;

        /// <summary>
        /// Ignores the seed and always reports the origin 0,0,0.
        /// </summary>
        public static void CenterSeed(int worldSeed, out int originX, out int originY, out int originZ)
        {
            originX = 0;
            originY = 0;
            originZ = 0;
        }

        /// <summary>
        /// Maps a centre's cell x (voxel x / 16) to its cell z, and from there to the asteroids
        /// centred in that cell.
        /// </summary>
        private static Dictionary<int,Dictionary<int,List<Asteroid>>> _roidList = null;
        /// <summary>
        /// Builds the asteroid grid once per seed, map size and size counts; a repeat call with the same
        /// setup keeps the existing grid, so every block sees identical asteroids.
        /// </summary>
        public static void InitRoidGrid(MapSetup mapSetup)
        {
            if (_roidList != null && _initSeed == mapSetup.Seed && _mapSize == mapSetup.Size && _smallCount == mapSetup.SmallRoidCount && _medCount == mapSetup.MediumRoidCount && _largeCount == mapSetup.LargeRoidCount)
                return;

            _largeCount = mapSetup.LargeRoidCount;
            _medCount = mapSetup.MediumRoidCount;
            _smallCount = mapSetup.SmallRoidCount;
            _initSeed = mapSetup.Seed;
            _mapSize = mapSetup.Size;

            int min = 0;
            int max = 0;

            // Centres fall between cells min and max on both x and z. For example, Large places
            // them at voxels 80 to 431 (cells 5 to 26), Medium at cells 8 to 23 and Small at cells
            // 11 to 20.
            if (mapSetup.Size == MapSetup.MapSize.Large)
            {
                min = 5;
                max = 27;
            }
            else if (mapSetup.Size == MapSetup.MapSize.Medium)
            {
                min = 8;
                max = 24;
            }
            else
            {
                min = 11;
                max = 21;
            }

            _roidList = new Dictionary<int, Dictionary<int, List<Asteroid>>>();

            // A single LCG state runs through every draw in a fixed order, so the same seed and
            // counts always give the same asteroids. Adding, removing or reordering a draw shifts
            // every asteroid that follows.
            uint seed = (uint)_initSeed;
            for (int n = 0; n < 3; n++)
            {
                int count = 0;
                int baseSize = 0;
                int incSize = 0;
                switch (n)
                {
                    case 0:
                        count = _largeCount;
                        baseSize = 48;
                        incSize = 16;
                        break;
                    case 1:
                        count = _medCount;
                        baseSize = 32;
                        incSize = 16;
                        break;
                    case 2:
                        count = _smallCount;
                        baseSize = 20;
                        incSize = 10;
                        break;
                }
                for (int i = 0; i < count; i++)
                {
                    seed = CellNoise.lcgRandom(seed);
                    Asteroid currentroid;
                    currentroid.x = min * 16 + (int)(seed % ((max - min) * 16));
                    seed = CellNoise.lcgRandom(seed);
                    currentroid.z = min * 16 + (int)(seed % ((max - min) * 16));
                    seed = CellNoise.lcgRandom(seed);
                    // Centre height ranges from 16 to 111.
                    currentroid.y = 16 + (int)((seed % 96));
                    seed = CellNoise.lcgRandom(seed);
                    // incSize % 16 is 0 when incSize is 16 and 10 when it is 10, so size comes out
                    // as 48, 32 and 30 for large, medium and small.
                    int size = baseSize + (incSize) % 16;
                    // The x and z half-axes are size/2 to size-1 and the y half-axis is size/4 to
                    // 3*size/4-1, in integer maths. They are redrawn until the sum of their
                    // squares is at most size*size*10/8. For size 48 that means 24..47, 12..35 and
                    // a limit of 2880.
                    do
                    {
                        seed = CellNoise.lcgRandom(seed);
                        int boundDX = (int)((size / 2) + (seed % ((size / 2))));
                        seed = CellNoise.lcgRandom(seed);
                        int boundDZ = (int)((size / 2) + (seed % ((size / 2))));
                        seed = CellNoise.lcgRandom(seed);
                        int boundDY = (int)((size / 4) + (seed % ((size / 2))));
                        currentroid.boundDX = boundDX;
                        currentroid.boundDZ = boundDZ;
                        currentroid.boundDY = boundDY;
                        currentroid.a2 = boundDX * boundDX;
                        currentroid.b2 = boundDZ * boundDZ;
                        currentroid.c2 = boundDY * boundDY;
                    } while (currentroid.a2 + currentroid.b2 + currentroid.c2 > size * size * 10 / 8 );

                    // c2 is an exact square, so this sets the y bound to boundDY + 1. c2, and with
                    // it the shape, stays the same; only the y scan range grows by one.
                    currentroid.boundDY = (int)(Math.Sqrt(currentroid.c2) + 1);

                    // Files the asteroid under its centre's cell, creating the x row and the z
                    // list the first time each is used.
                    Dictionary<int, List<Asteroid>> rows = null;
                    if (!_roidList.TryGetValue(currentroid.x / 16, out rows))
                    {
                        rows = new Dictionary<int, List<Asteroid>>();
                        _roidList[currentroid.x / 16] = rows;
                    }
                    List<Asteroid> asteroids = null;
                    if( !rows.TryGetValue(currentroid.z / 16,out asteroids))
                    {
                        asteroids = new List<Asteroid>();
                        rows[currentroid.z / 16] = asteroids;
                    }
                    asteroids.Add(currentroid);
                }
            }
        }


        /// <summary>
        /// _roidList must already be built by InitRoidGrid; while it is null, the first lookup
        /// below throws.
        /// </summary>
        public override void GenerateBiomeTerrain(VLockData vlock, float offsetX, float offsetY, float offsetZ, float dc0, byte dc1)
        {
            byte[] voxelData = vlock.VoxelData;

            // VLockX/Z in chunk units
            float lockXi = vlock.VLockX % 16000 * 16;
            // This is the block's voxel-space origin: its index (after % 16000) times 16. For
            // example, VLockX 7 gives x 112.
            float lockZi = vlock.VLockZ % 16000 * 16;

            // Clearing first means any voxel no asteroid reaches ends up 0, whatever the array
            // held before.
            System.Array.Clear(voxelData, 0, voxelData.Length);

            // Searches the 9x9 cells around this block. The widest half-axis is 47 voxels, under
            // three cells, so no asteroid centred outside this neighbourhood can reach the block.
            for (int cx = -4; cx <= 4; cx++)
            {
                for (int cz = -4; cz <= 4; cz++)
                {
                    Dictionary<int, List<Asteroid>> rows = null;
                    List<Asteroid> roids = null;
                    // The ushort cast turns a negative neighbour index into a key near 65535,
                    // which no bucket uses, so that cell is skipped.
                    int xRow = (ushort)(vlock.VLockX + cx);
                    int zRow = (ushort)(vlock.VLockZ + cz);
                    if(!_roidList.TryGetValue(xRow, out rows))
                        continue;
                    if (!rows.TryGetValue(zRow, out roids))
                        continue;
                    for (int v = 0; v < roids.Count; v++)
                    {
                        float x = roids[v].x;
                        float y = roids[v].y;
                        float z = roids[v].z;
                        float a2 = roids[v].a2;
                        float b2 = roids[v].b2;
                        float c2 = roids[v].c2;
                        float bdx = roids[v].boundDX;
                        float bdy0 = roids[v].boundDY;
                        float bdz = roids[v].boundDZ;

                        // Skips asteroids whose x or z extent misses the block's 16-voxel span.
                        // Survivors have their box clipped to the block and their y range clipped
                        // to 2..120.
                        float rx0 = x - bdx;
                        float rx1 = x + bdx;
                        if (rx0 > lockXi + 15 || rx1 < lockXi) continue;
                        float rz0 = z - bdz;
                        float rz1 = z + bdz;
                        if (rz0 > lockZi + 15 || rz1 < lockZi) continue;
                        float ry0 = y - bdy0;
                        float ry1 = y + bdy0;

                        ry0 = Math.Max(2, ry0);
                        ry1 = Math.Min(120, ry1);
                        rx0 = Math.Max(rx0, lockXi);
                        rx1 = Math.Min(rx1, lockXi + 15);
                        rz0 = Math.Max(rz0, lockZi);
                        rz1 = Math.Min(rz1, lockZi + 15);

                        // voxelData is indexed as y*256 + z*16 + x, with x and z local to the
                        // block. cridx2 starts at the clipped bottom layer and steps 256 per y,
                        // cz2 steps 16 per z row, and cridx steps once per x whether or not the
                        // voxel is set, which keeps it aligned.
                        int cridx2 = ((int)ry0) * 16 * 16;
                        for (float cy = ry0; cy <= ry1; cy++)
                        {
                            int cz2 = (int)(rz0 - lockZi) * 16;
                            for (float cz2i = rz0; cz2i <= rz1; cz2i++)
                            {
                                int cridx = cridx2 + cz2 + (int)(rx0 - lockXi);

                                for (float cx2 = rx0; cx2 <= rx1; cx2++)
                                {
                                    float dx = cx2 - x;
                                    float dz = cz2i - z;
                                    float dy = cy - y;
                                    // ov0 is the normalised ellipsoid distance: 0 at the centre
                                    // and 1 on the surface. For example, dx = boundDX with dy = dz
                                    // = 0 gives 1, which fails the 0.9 test.
                                    float ov0 = dx * dx / a2 + dz * dz / b2 + dy * dy / c2;
                                    //To allow asteroids to be less spherical, need to offset the
                                    // x,y,z points when cmp'ing the ellipse, we will add a consistant noise offset based on 
                                    // where we are on the map x,y,z.
                                    if (ov0 <= 0.9f)
                                    {
                                        // Each offset is pushed along its own sign by 8 times a 2D
                                        // noise taken from the other two coordinates. This makes
                                        // the surface bulge or dent, while neighbouring voxels
                                        // still get similar offsets.
                                        if (dx < 0)
                                            dx -= (PerlinSimplexNoise.noise(cz2i/*Z*/ * 0.05f, cy /*Y*/ * 0.05f) * 8);
                                        else
                                            dx += (PerlinSimplexNoise.noise(cz2i/*Z*/ * 0.05f, cy /*Y*/ * 0.05f) * 8);
                                        if (dz < 0)
                                            dz -= (PerlinSimplexNoise.noise(cx2 /*X*/ * 0.05f, cy /*Y*/ * 0.05f) * 8);
                                        else
                                            dz += (PerlinSimplexNoise.noise(cx2 /*X*/ * 0.05f, cy /*Y*/ * 0.05f) * 8);
                                        if (dy < 0)
                                            dy -= (PerlinSimplexNoise.noise(cx2 /*X*/ * 0.05f, cz2i /*Z*/ * 0.05f) * 8);
                                        else
                                            dy += (PerlinSimplexNoise.noise(cx2 /*X*/ * 0.05f, cz2i /*Z*/ * 0.05f) * 8);
                                        // The undistorted value is kept for choosing material, so
                                        // the material layers follow the smooth ellipsoid and only
                                        // the outline is noisy.
                                        float ov1copy = ov0;
                                        ov0 = dx * dx / a2 + dz * dz / b2 + dy * dy / c2;
                                        // A fine 3D noise scaled by 0.1 then nudges the distorted
                                        // value, and only points still at or below 0.7 become
                                        // solid.
                                        if (ov0 < 0.8f)
                                        {
                                            ov0 += PerlinSimplexNoise.noise(cx2 /*X*/ * 0.2f, cz2i /*Z*/ * 0.2f, cy /*Y*/ * 0.2f) * 0.1f;
                                            if (ov0 <= 0.7f)
                                            {
                                                // An undistorted distance up to 0.2 gives Rock,
                                                // below 0.3 gives AsteroidRock, and anything else
                                                // gives AsteroidCrust. For example, the centre (0)
                                                // is Rock.
                                                if (ov1copy <= 0.2f)
                                                    voxelData[cridx] = (byte)VoxelType.Rock;
                                                else if (ov1copy < 0.3f)
                                                    voxelData[cridx] = (byte)VoxelType.AsteroidRock;
                                                else
                                                    voxelData[cridx] = (byte)VoxelType.AsteroidCrust;
                                            }
                                        }
                                    }
                                    cridx++;
                                }
                                cz2 += 16;
                            }
                            cridx2 += 16 * 16;
                        }
                    }
                }//z
            }//x
        }
    }

}
