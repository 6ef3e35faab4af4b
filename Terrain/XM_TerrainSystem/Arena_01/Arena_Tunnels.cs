/*
 * Generates the arena tunnel terrain for one 16 by 16 block column at a time. Three Perlin simplex
 * noise samples at different frequencies feed FillColumn for each column. Cave sets and bore holes
 * are then carved into the filled block when they are enabled. CenterSeed turns a cell-noise point
 * into world origin coordinates by dividing by the pillar frequency.
 */
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.World;
using Terrain.XM_TerrainSystem.Biome_01;


namespace Terrain.XM_TerrainSystem.Arena_01
{
    public class Arena_Tunnels : Biome
    {
        //Voxel heights to reduce noise height calcs
        public const float PillarFloor = 10;
        public const float PillarLip = 90;
        public const float CenterPillarFrequency = 0.0075f;
        /// <summary>
        /// The floor and lip constants are passed to the Biome base as its height bounds.
        /// </summary>
        public Arena_Tunnels(RockMap rockMap, MapSetup mapSetup)
            : base("ArenaTunnels", "1.0", mapSetup, null, rockMap, PillarFloor, PillarLip)
        {
        }

        public static void CenterSeed(int worldSeed, out int originX, out int originZ)
        {
            var center = Vector2.Zero;
            CellNoise.CellNoise2DFuncSelectBiome(0, 0, 123, ref center);
            // Dividing by the frequency scales from noise space to world space, so a noise x of
            // 0.3 gives an originX of 0.3 / 0.0075 = 40, truncated toward zero.
            originX = (int)(center.X / CenterPillarFrequency);
            originZ = (int)(center.Y / CenterPillarFrequency);
        }

        public override void GenerateBiomeTerrain(Prilerel.Primitive.VLockData vlock, float offsetX, float offsetZ, float dc0, float dc1, byte ignore_blendSurfaceType)
        {
            // The C# remainder keeps the sign of the dividend, so a negative VLockX gives a
            // negative rx. Multiplying by 16 turns the block index into the world coordinate of
            // its first column.
            float rx = (vlock.VLockX % 16000) * 16;
            float rz = (vlock.VLockZ % 16000) * 16;
            for (float z = 0; z < 16; z++)
            {
                for (float x = 0; x < 16; x++)
                {
                    float noisefilled = PerlinSimplexNoise.noise((rx + x) * 0.1f, (rz + z) * 0.1f);
                    float noisesub = PerlinSimplexNoise.noise((rx + x) * 0.02f, (rz + z) * 0.02f);
                    // The three samples differ only in frequency: the first has the finest detail,
                    // the second is coarser, and the third varies the slowest and sets the level
                    // height.
                    float noiselevelheight = PerlinSimplexNoise.noise((rx + x) * 0.015f, (rz + z) * 0.015f);
                    // The height swings around 100 by five times the slow noise and is truncated,
                    // so a noise value of 0.4 gives int(102.0) = 102.
                    int lvlheight = (int)(100 + (noiselevelheight * 5));
                    FillColumn(vlock, (int)x, (int)z, lvlheight, noisefilled, noisesub, noiselevelheight, lvlheight + 2, 3);
                }
            }

            // Caves are carved after every column is filled, so they cut into the finished solid
            // terrain.
            if (CaveSetEnabled)
            {
                CarveCaveArena(vlock, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1, Cave_light2, Cave_pinch);
            }

            if (CaveSetDeepEnabled)
            {
                CarveCaveArena(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);
            }

            if (BoreHoles != null)
            {
                CarveBoreHoles(vlock);
            }
        }
    }
}
