using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.World;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    /// <summary>
    /// A 17 by 16 by 16 table of rock types made from a world seed; the same seed always gives the
    /// same table.
    /// </summary>
    public class RockMap
    {
        public RockMap()
        {
            // 4352 = 17 * 16 * 16, laid out as layer*256 + row*16 + column.
            RockLayers = new byte[4352];
        }

        public byte[] RockLayers;
        public const int HALF_CHUNKS_HIGH = 17;
        public const int HALF_CHUNKS_WIDE = 16;


        public void Init(int worldSeed)
        {

            // The first 512 entries are the two lowest layers, each 256 entries.
            for (int x = 0; x < 512; x++)
            { // layer 0 & 1 = Ice blocks
                RockLayers[x] = 8;
            }

            for (int x = 512; x < 4352; x++)
            {
                RockLayers[x] = 62;
            }
            uint randR = (uint)worldSeed;
            randR = CellNoise.lcgRandom(randR);
            // From 5 to 9 caverns; each draw calls lcgRandom again, so the order of draws fixes
            // the output for a seed.
            int xCaverns = (int)(5 + (randR % 5));
            for (int x = 0; x < xCaverns; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int i = (int)(randR % 16);
                randR = CellNoise.lcgRandom(randR);
                int j = (int)0;
                int k = (int)(randR % 16);
                // The value left from drawing k also gives the layer offset, so layer and kind are
                // linked.
                if (k >= 14)
                { // under ocean caverns
                    j = 12 + (int)(randR % 4);
                }
                else if (k >= 11)
                { // normal caverns
                    j = 8 + (int)(randR % 4);
                }
                else if (k >= 7)
                { // lava out of mounts caverns
                    j = 4 + (int)(randR % 4);
                }
                else
                { // underground caverns
                    j = 4 + (int)(randR % 4);
                }

                randR = CellNoise.lcgRandom(randR);
                int l = (int)(randR % 16);
                for (int j2 = -2; j2 <= 2; j2++)
                {
                    for (int l2 = -1; l2 <= 1; l2++)
                    {
                        for (int k3 = -1; k3 <= 1; k3++)
                        {
                            // Keeps only the centre and its four side cells, a plus shape in each
                            // layer, over five layers.
                            if ((k3 * k3) + (l2 * l2) > 1) continue;
                            // The layer is clamped to 0 through 16, the 17 layers; rows and
                            // columns wrap at 16.
                            int j4 = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), j + j2));
                            int l4 = (i + k3 + 16) % 16;
                            int j5 = (l + l2 + 16) % 16;
                            int i6 = (j4 * 16 * HALF_CHUNKS_WIDE) + (j5 * HALF_CHUNKS_WIDE) + (l4 + 0);
                            RockLayers[i6] = 8;
                        }
                    }
                }
            }

            randR = CellNoise.lcgRandom(randR);
            // From 10 to 29 bumps, each roughly a ball of radius 2.
            int xBump = (int)(10 + (randR % 20));
            for (int x = 0; x < xBump; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int i4 = (int)(randR % HALF_CHUNKS_WIDE);
                randR = CellNoise.lcgRandom(randR);
                int j4 = (int)0;
                j4 = (int)(randR % 17);
                randR = CellNoise.lcgRandom(randR);
                int k5 = (int)(randR % HALF_CHUNKS_WIDE);
                for (int j6 = -2; j6 <= 2; j6++)
                {
                    for (int k6 = -2; k6 <= 2; k6++)
                    {
                        for (int l6 = -2; l6 <= 2; l6++)
                        {
                            if ((l6 * l6) + (k6 * k6) + (j6 * j6) > 4) continue;
                            int i9 = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), j4 + j6));
                            int k9 = (i4 + l6 + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int i10 = (k5 + k6 + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int k10 = (i9 * 16 * HALF_CHUNKS_WIDE) + (i10 * HALF_CHUNKS_WIDE) + (k9 + 0);
                            RockLayers[k10] = 2;
                        }
                    }
                }
            }
            randR = CellNoise.lcgRandom(randR);
            // From 20 to 59 vertical columns, each 11 cells tall and clamped at the top and bottom
            // layers.
            int xStone = (int)(20 + (randR % 40));
            for (int x = 0; x < xStone; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int j5 = (int)(randR % HALF_CHUNKS_WIDE);
                randR = CellNoise.lcgRandom(randR);
                int k6 = (int)0;
                k6 = (int)(randR % 17);
                randR = CellNoise.lcgRandom(randR);
                int l6 = (int)(randR % 16);
                for (int k8 = -5; k8 <= 5; k8++)
                {
                    int k7 = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), k6 + k8));
                    int l7 = (j5 + 0 + 16) % 16;
                    int i8 = (l6 + 0 + 16) % 16;
                    int k8i = (k7 * 16 * HALF_CHUNKS_WIDE) + (i8 * HALF_CHUNKS_WIDE) + (l7 + 0);
                    RockLayers[k8i] = 7;
                }
            }
        }
    }
}
