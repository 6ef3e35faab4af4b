/*
 * Fills a 17-layer grid of 16-by-16 rock-type bytes from a world seed. Init first sets the bottom
 * two layers to 8 and all the rest to 62. It then stamps three kinds of features in turn:
 * plus-shaped caverns, small balls of value 2 and vertical columns of value 7, so a later stamp
 * overwrites an earlier one where they overlap. Every count, position and kind comes from one
 * running value, started from the seed and advanced with CellNoise.lcgRandom, so adding or
 * reordering a draw shifts every feature after it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.World;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    public class RockMap
    {
        public RockMap()
        {
            // 4352 bytes, stored layer by layer: index = layer*256 + row*16 + col, so layer 3, row
            // 2, col 5 is 805.
            RockLayers = new byte[HALF_CHUNKS_HIGH * HALF_CHUNKS_WIDE * HALF_CHUNKS_WIDE];
        }

        public byte[] RockLayers;
        public const int HALF_CHUNKS_HIGH = 17;
        public const int HALF_CHUNKS_WIDE = 16;


        public void Init(int worldSeed)
        {

            // 512 is 2 * 256 cells, the size of two whole layers.
            for (int x = 0; x < 512; x++)
            { // layer 0 & 1 = Ice blocks
                RockLayers[x] = 8;
            }

            for (int x = 512; x < HALF_CHUNKS_HIGH * HALF_CHUNKS_WIDE * HALF_CHUNKS_WIDE; x++)
            {
                RockLayers[x] = 62;
            }
            uint randR = (uint)worldSeed;
            randR = CellNoise.lcgRandom(randR);
            // The remainder is 0 to 4, so there are 5 to 9 caverns.
            int xCaverns = (int)(5 + (randR % 5));
            for (int x = 0; x < xCaverns; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int centerCol = (int)(randR % HALF_CHUNKS_WIDE);
                randR = CellNoise.lcgRandom(randR);
                int centerLayer = 0;
                // Because 16 is a multiple of 4, randR % 4 equals cavernKind % 4, so the layer
                // follows from the kind. For example, kind 14 gives layer 14, kind 12 gives layer
                // 8 and kind 3 gives layer 7.
                int cavernKind = (int)(randR % 16);
                // The value left from drawing cavernKind also gives the layer offset, so layer and kind are
                // linked.
                if (cavernKind >= 14)
                { // under ocean caverns
                    centerLayer = 12 + (int)(randR % 4);
                }
                else if (cavernKind >= 11)
                { // normal caverns
                    centerLayer = 8 + (int)(randR % 4);
                }
                else if (cavernKind >= 7)
                { // lava out of mounts caverns
                    centerLayer = 4 + (int)(randR % 4);
                }
                else
                { // underground caverns
                    centerLayer = 4 + (int)(randR % 4);
                }

                randR = CellNoise.lcgRandom(randR);
                int centerRow = (int)(randR % HALF_CHUNKS_WIDE);
                for (int dLayer = -2; dLayer <= 2; dLayer++)
                {
                    for (int dRow = -1; dRow <= 1; dRow++)
                    {
                        for (int dCol = -1; dCol <= 1; dCol++)
                        {
                            // Keeps only the centre and its four side neighbours in each layer,
                            // giving a plus shape across five layers.
                            if ((dCol * dCol) + (dRow * dRow) > 1) continue;
                            // Clamps the layer to 0..16, the last valid layer since there are 17,
                            // so cells past the top pile onto layer 16. For example, centre 15
                            // with dLayer 2 lands on 16 instead of leaving the array.
                            int layer = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), centerLayer + dLayer));
                            // Rows and columns wrap around: column 15 plus 1 becomes 0, and adding
                            // 16 first keeps -1 from going negative before the modulo.
                            int col = (centerCol + dCol + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int row = (centerRow + dRow + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int index = (layer * HALF_CHUNKS_WIDE * HALF_CHUNKS_WIDE) + (row * HALF_CHUNKS_WIDE) + (col + 0);
                            RockLayers[index] = 8;
                        }
                    }
                }
            }

            randR = CellNoise.lcgRandom(randR);
            // 10 to 29 balls.
            int xBump = (int)(10 + (randR % 20));
            for (int x = 0; x < xBump; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int centerCol = (int)(randR % HALF_CHUNKS_WIDE);
                randR = CellNoise.lcgRandom(randR);
                int centerLayer = (int)(randR % HALF_CHUNKS_HIGH);
                randR = CellNoise.lcgRandom(randR);
                int centerRow = (int)(randR % HALF_CHUNKS_WIDE);
                for (int dLayer = -2; dLayer <= 2; dLayer++)
                {
                    for (int dRow = -2; dRow <= 2; dRow++)
                    {
                        for (int dCol = -2; dCol <= 2; dCol++)
                        {
                            // Keeps cells whose squared distance from the centre is at most 4, a
                            // rough ball of radius 2.
                            if ((dCol * dCol) + (dRow * dRow) + (dLayer * dLayer) > 4) continue;
                            int layer = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), centerLayer + dLayer));
                            int col = (centerCol + dCol + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int row = (centerRow + dRow + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                            int index = (layer * HALF_CHUNKS_WIDE * HALF_CHUNKS_WIDE) + (row * HALF_CHUNKS_WIDE) + (col + 0);
                            RockLayers[index] = 2;
                        }
                    }
                }
            }
            randR = CellNoise.lcgRandom(randR);
            // 20 to 59 columns.
            int xStone = (int)(20 + (randR % 40));
            for (int x = 0; x < xStone; x++)
            {
                randR = CellNoise.lcgRandom(randR);
                int centerCol = (int)(randR % HALF_CHUNKS_WIDE);
                randR = CellNoise.lcgRandom(randR);
                int centerLayer = (int)(randR % HALF_CHUNKS_HIGH);
                randR = CellNoise.lcgRandom(randR);
                int centerRow = (int)(randR % HALF_CHUNKS_WIDE);
                // Each column is one cell wide and spans up to 11 layers around centerLayer.
                // Layers past either end are clamped onto layer 0 or layer 16.
                for (int dLayer = -5; dLayer <= 5; dLayer++)
                {
                    int layer = Math.Max(0, Math.Min((HALF_CHUNKS_WIDE), centerLayer + dLayer));
                    int col = (centerCol + 0 + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                    int row = (centerRow + 0 + HALF_CHUNKS_WIDE) % HALF_CHUNKS_WIDE;
                    int index = (layer * HALF_CHUNKS_WIDE * HALF_CHUNKS_WIDE) + (row * HALF_CHUNKS_WIDE) + (col + 0);
                    RockLayers[index] = 7;
                }
            }
        }
    }
}
