/*
 * Generates arena terrain of basalt pillars rising from a rolling basalt floor, written column by
 * column into a 16×16 chunk's voxel and height arrays. GenerateBiomeTerrain samples Perlin noise
 * for detail, width and roughness, and cell noise for the distance to the nearest pillar centre.
 * It then picks plain floor, a sloped skirt, a pillar body or a notched pillar rim. It hands the
 * chosen heights to FillColumn or FillColumn_Split. The map seed taken in the constructor drives
 * the cell noise, so the same seed places pillars in the same spots.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.World;
using PrilerelContentProcesser;
using Terrain.XM_TerrainSystem.Biome_01;

namespace Terrain.XM_TerrainSystem.Arena_01
{
    public class Arena_Pillars : Biome
    {
        public const float PillarFloor = 10;
        public const float PillarLip = 90;
        public const float StepingPillarFrequency = .025f;
        public const float StepingPillarDiameter = 1;

        private int worldSeed = 1111;

        public Arena_Pillars(RockMap rockMap, MapSetup mapSetup)
            : base("ArenaPillars", "1.0", mapSetup, null, rockMap, PillarFloor, PillarLip)
        {
            // Replaces the field's default so pillar placement follows the map's seed.
            worldSeed = mapSetup.Seed;
        }

        public static void CenterSeed(int worldSeed, out int originX, out int originZ)
        {
            Vector2 seepBlock = Vector2.Zero;
            // Evaluates the cell noise at the origin. Dividing the returned cell point by the
            // frequency converts it from noise space back to world columns, giving the centre of
            // the pillar cell around (0, 0).
            CellNoise.CellNoise2DFuncSelectBiome(0, 0, worldSeed, ref seepBlock);
            originX = (int)(seepBlock.X / StepingPillarFrequency);
            originZ = (int)(seepBlock.Y / StepingPillarFrequency);
        }


        public override void GenerateBiomeTerrain(VLockData vlock, float offsetX, float offsetZ, float dc0, float dc1, byte ignore_blendSurfaceType)
        {
            int h = 0;
            // The chunk index is wrapped modulo 16000 and then scaled by 16 columns per chunk, so
            // the noise coordinates repeat every 16000 chunks.
            float sx = vlock.VLockX % 16000 * 16 + offsetX;
            float sz = vlock.VLockZ % 16000 * 16 + offsetZ;
            Vector2 block = Vector2.Zero;
            for (float z = 0; z < 16; z++)
            {
                for (float x = 0; x < 16; x++)
                {
                    float diffPillar = PerlinSimplexNoise.noise((sx + x) * .2f, (sz + z) * .2f);
                    float width = PerlinSimplexNoise.noise((sx + x) * .1f, (sz + z) * .1f);
                    float roughness = PerlinSimplexNoise.noise((sx + x) * .02f, (sz + z) * .02f);

                    // The base floor rises with the square of the width noise. The dark basalt
                    // line below uses whichever is higher, the roughness floor or this plain
                    // height.
                    float plainHight = PillarFloor + width * width * 8;

                    float pillarFloor = PillarFloor + roughness * 16;
                    pillarFloor = Math.Max(plainHight, pillarFloor);

                    // Roughness jitters the sample point so pillar outlines are not perfect
                    // circles. The call returns the distance to the nearest cell point and writes
                    // that point into block.
                    float dist = CellNoise.CellNoise2DFuncSelectBiome(
                        (sx + x + roughness * 8) * StepingPillarFrequency,
                        (sz + z + roughness * 8) * StepingPillarFrequency,
                        worldSeed, ref block);

                    // After scaling, a distance under 2 lies inside a pillar and 2 to 3 is its
                    // sloped skirt.
                    dist *= 20; //radius of pillars
                    // Converts the cell point back to world columns so it can be compared with the
                    // cave bounds and with this column's position.
                    block /= StepingPillarFrequency;

                    // Pillars appear only when their cell centre lies inside the base biome's cave
                    // bounds, converted from chunks to columns. Columns belonging to other cells
                    // get plain floor.
                    if (block.X > caveMinVlockXZ * 16 && block.X < caveMaxVlockXZ * 16
                        && block.Y > caveMinVlockXZ * 16 && block.Y < caveMaxVlockXZ * 16
                        && dist < StepingPillarDiameter + 2)
                    {
                        var effect = PerlinSimplexNoise.noise((block.X), (block.Y)) * 4 - PillarFloor;
                        Vector2 vectorToPillar = new Vector2(block.X - (sx + x), block.Y - (sz + z));
                        float distance = vectorToPillar.Length();
                        if (distance != 0)
                        {
                            // Normalises the direction to the pillar centre. The guard avoids
                            // dividing by zero on the centre column itself.
                            vectorToPillar /= distance;
                        }
                        float effectAngle = PerlinSimplexNoise.noise(
                            vectorToPillar.X * 2 + effect * 1,
                            vectorToPillar.Y * 2 - effect * 1);
                        float effect2 = PerlinSimplexNoise.noise(
                            vectorToPillar.Y * 5 - effect * .5f,
                            vectorToPillar.X * 3 + effect * .5f
                            );

                        if (dist < StepingPillarDiameter + 1)
                        {
                            dist /= 2;
                            // The top sits near PillarLip and drops with the fourth power of half
                            // the distance. For example, a scaled distance of 1.6 halves to 0.8,
                            // and 0.8^4 = 0.41 multiplies the angular noise terms.
                            plainHight = PillarLip + effect - dist * dist * dist * dist * (effectAngle * effectAngle * 32 + effect2 * 8 + diffPillar * 4);

                            // Only the outer ring of the pillar (scaled distance above 1) can get
                            // a notch.
                            if (dist * 2 > StepingPillarDiameter)
                            {
                                // A top of 80 gives edge = 16 - 10 + width²*4 = 6 or more. That
                                // yields a notch from max(30, 60 - 6) = 54 up to min(80, 66) = 66.
                                float edge = 16 - (PillarLip - plainHight) + width * width * 4;
                                if (edge > 0)
                                {
                                    int botEdge = (int)Math.Max(30, plainHight * .75f - edge);
                                    int topEdge = (int)Math.Min(plainHight, plainHight * .75f + edge);

                                    FillColumn_Split(vlock, (int)x, (int)z, (int)plainHight, (int)pillarFloor, botEdge, topEdge);
                                }
                                else
                                {
                                    FillColumn(vlock, (int)x, (int)z, (int)plainHight, (int)pillarFloor);
                                }
                            }
                            else
                            {
                                FillColumn(vlock, (int)x, (int)z, (int)plainHight, (int)pillarFloor);
                            }
                        }
                        else
                        {
                            // The skirt rises linearly toward the pillar. At a scaled distance of
                            // 2.5 the noise sum is multiplied by (3 - 2.5) * 2/3 = 1/3.
                            plainHight += ((StepingPillarDiameter + 2) - dist) * (2f / (StepingPillarDiameter + 2)) * (roughness * 16 + width * width * 8 + diffPillar * 4 + 10);
                            pillarFloor += 5 + width * 4;
                            FillColumn(vlock, (int)x, (int)z, (int)plainHight, (int)pillarFloor);
                        }
                    }
                    else
                    {
                        FillColumn(vlock, (int)x, (int)z, (int)plainHight, (int)pillarFloor);
                    }

                    h++;
                }
            }
        }
        protected void FillColumn(VLockData vlock, int x, int z, int h, int darkBasaltLine)
        {
            // Indexes the column's bottom cell. Each vertical level is a 256-byte 16×16 layer, so
            // level i sits at this index plus i*256.
            int stride = z * 16 + x;

            byte[] localHeightMap = vlock.HeightMap;
            byte[] voxelData = vlock.VoxelData;

            // The height is stored as a byte, so it is truncated to 0..255.
            localHeightMap[stride] = (byte)h;
            voxelData[stride] = (byte)VoxelType.BEDROCK;
            stride += 256;
            // Level 0 is bedrock, levels 1 through the dark basalt line (capped at h) are dark
            // basalt, and light basalt fills the rest up to h.
            for (int i = 1; i <= darkBasaltLine && i <= h; i++)
            {
                voxelData[stride] = (byte)VoxelType.DARK_BASALT;
                stride += 256;
            }
            for (int i = darkBasaltLine + 1; i <= h; i++)
            {
                voxelData[stride] = (byte)VoxelType.LIGHT_BASALT;
                stride += 256;
            }

            //Clear the rest of the block above the heightmap for dirty editing
            for (int i = h + 1; i < 128; i++)
            {
                // The clear loop stops at level 127, so the column holds 128 levels.
                voxelData[stride] = 0;
                stride += 256;
            }
        }

        protected void FillColumn_Split(VLockData vlock, int x, int z, int h, int darkBasaltLine, int splitBottom, int splitTop)
        {
            int stride = z * 16 + x;

            // Raising h to the dark basalt line lets the dark basalt loop run uncapped.
            h = Math.Max(h, darkBasaltLine);

            byte[] voxelData = vlock.VoxelData;
            vlock.HeightMap[stride] = (byte)h;

            voxelData[stride] = (byte)VoxelType.BEDROCK;
            stride += 256;
            for (int i = 1; i <= darkBasaltLine; i++)
            {
                voxelData[stride] = (byte)VoxelType.DARK_BASALT;
                stride += 256;
            }
            for (int i = darkBasaltLine + 1; i <= h; i++)
            {
                voxelData[stride] = (byte)VoxelType.LIGHT_BASALT;
                stride += 256;
            }

            //Clear the rest of the block above the heightmap for dirty editing
            for (int i = h + 1; i < 128; i++)
            {
                voxelData[stride] = 0;
                stride += 256;
            }

            //Split in stone
            if (splitTop != splitBottom)
            {
                stride = z * 16 + x + (splitBottom * 256);
                for (; splitBottom <= splitTop; splitBottom++)
                {
                    voxelData[stride] = 0;
                    stride += 256;
                }
            }
        }
    }
}
