#region using

using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.World;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using PrilerelContentProcesser;

using Terrain.XM_TerrainSystem.Biome_01;

#endregion

namespace Terrain
{
    namespace XM_TerrainSystem
    {
        namespace Arena_01
        {
            public class Arena_Crater : Biome
            {
                public const float CraterWallNoiseFrequency = 0.075f;   // Frequency of domination.
                public const float CraterIceFraction = 0.85f;

                private float CraterFloor = 20f;
                private float CraterLip   = 110f;
                private float CraterFrequency = 0.00175f;

                public Arena_Crater(RockMap rockMap, MapSetup mapSetup) : base("ArenaCrater", "1.0", mapSetup, null, rockMap, mapSetup.CraterFloor, mapSetup.CraterLip)
                {
                    CraterFloor = mapSetup.CraterFloor;
                    CraterLip   = mapSetup.CraterLip;
                    CraterFrequency = mapSetup.CraterFrequency;   // 0.00175f
                }

                public static void CenterSeed(int worldSeed, out int originX, out int originZ, float craterFrequency)
                {
                    Vector2 ret = Vector2.Zero;

                    // Find crater center.
                    CellNoise.CellNoise2DFuncCraterFast_Center(0f, 0f, 123, ref ret);
                    // Converts the center from noise space back to block coordinates by undoing
                    // the frequency scale. The noise call uses a fixed seed of 123, the same one
                    // used for heightVar1, not worldSeed.
                    originX = (int)(ret.X / craterFrequency);
                    originZ = (int)(ret.Y / craterFrequency);
                }

                public override void GenerateBiomeTerrain(VLockData vlock, float offsetX, float offsetZ, float dc0, float dc1,
                    byte ignore_blendSurfaceType)
                {
                    byte[] VoxelData = vlock.VoxelData;

                    // World block coordinates of this 16x16 column. The VLock index is wrapped at
                    // 16000 first, so the noise input stays bounded.
                    var wf = vlock.VLockX % 16000 * 16;
                    var wh = vlock.VLockZ % 16000 * 16;

                    int surface = 0;
                    byte selectGeo = 1;
                    float maxCraterHeight = _maxHeight - _baseHeight;

                    int index2d = 0;
                    for (var z = 0.0f; z < 16; z++)
                        for (var x = 0.0f; x < 16; x++)
                        {
                            float rockHeight = PerlinSimplexNoise.noise(((wf + x) * 0.1f), ((wh + z) * 0.1f));
                            float noiseVar1 = PerlinSimplexNoise.noise(((wf + x) * 0.02f), ((wh + z) * 0.02f));
                            float noiseVar2 = PerlinSimplexNoise.noise(((wf + x) * 0.015f), ((wh + z) * 0.015f));

                            float heightVar1 = CellNoise.CellNoise2DFuncCraterFast2(((wf + x + offsetX) * CraterFrequency), ((wh + z + offsetZ) * CraterFrequency), 123/*worldseed*/);  // Overall crater shape.
                            float heightVar2 = CellNoise.CellNoise2DFuncCraterFast2(((wf + x) * 0.025f), ((wh + z) * 0.025f), 12); // Detailed crater shape
                            float heightVar3 = PerlinSimplexNoise.noise(((wf + x) * CraterWallNoiseFrequency), ((wh + z) * CraterWallNoiseFrequency));            // The fractal contour of the Crater edge.

                            // This combines heightvar1 and heightvar3 so the contour of the edge fits to the terrain.
                            // this is needed as the crater edge contours tend to jut out the edge of the terrain if they are not matched.
                            // this combines both to fit better.
                            float heightVar = heightVar1 + (1f - heightVar1) * heightVar3 * heightVar1;
                            // Three squarings raise the value to the 8th power. This keeps the
                            // floor flat and pushes the rise sharply toward the rim. For example,
                            // 0.9 becomes about 0.43.
                            heightVar *= heightVar;
                            heightVar *= heightVar;
                            heightVar *= heightVar;
                            // Inverted so that a higher value means a lower floor, because the
                            // final height is measured down from _maxHeight.
                            heightVar = 1f - heightVar;

                            heightVar2 = 1f - heightVar2;

                            // giving the crater edge a minor variation to the terrain shape.
                            // This is done as as all maps had a distinct concentric circular shape about them.
                            // The variation gives the map a more unique shape.
                            // While not perfect, the reduction in the heightVar2 component somewhat counters this.
                            heightVar = heightVar * (0.9f - (noiseVar1 * CraterWallNoiseFrequency)) + heightVar2 * 0.05f + (noiseVar1 * CraterWallNoiseFrequency);

                            float cheight = heightVar * maxCraterHeight; // Max crater bottom height. This is the base terrain height.

                            float heightVar4 = heightVar1;
                            heightVar4 *= heightVar4;
                            heightVar4 *= heightVar4;
                            heightVar4 *= heightVar4;
                            heightVar4 = 1f - heightVar4;

                            surface = 2;

                            // The squared difference between the contoured shape and the plain
                            // shape. It is large where the contour noise bends the wall, and that
                            // difference is what picks out ice and rift areas.
                            float heightVar5 = heightVar - heightVar4;
                            heightVar5 *= heightVar5;

                            selectGeo = 3; // Snow.
                            // Here reside all the modifications to the base terrain, which result in ice fields, deep rifts, the gypsum beds
                            if (heightVar5 > CraterWallNoiseFrequency || heightVar1 < CraterIceFraction)
                            {
                                // surface is the depth of the top-material layer that FillColumn
                                // places above height - surface. A value of 0 means a plain rock
                                // column.
                                surface = 6;
                                // This creates the rift in the terrain, which appears to work quite well.
                                if (heightVar5 < 0.035f && heightVar5 > 0.01f && heightVar1 > (0.3f + heightVar3 * 0.25f))
                                {
                                    surface = 3;
                                    selectGeo = 1;       // Gravel.
                                    // Rift cells sit one block lower than their neighbours.
                                    cheight--;
                                }
                            }
                            else if (heightVar1 < 0.98f)
                                surface = 0;

                            var curheight = _maxHeight - cheight;
                            var height = (int)curheight;

                            if (surface == 0)
                                FillColumn(vlock, (int)x, (int)z, height, rockHeight, noiseVar1, noiseVar2);
                            else
                                FillColumn(vlock, (int)x, (int)z, height - surface, rockHeight, noiseVar1, noiseVar2, height, selectGeo);

                            // The height is stored as a byte, so it must stay within 0..255.
                            vlock.HeightMap[index2d] = (byte)height;

                            if (heightVar2 > 0.4f && heightVar1 < 0.6f)
                            {
                                var ice = CellNoise.CellNoise2DFuncCraterFast2(((wh + z) * 0.025f), ((wf + x) * 0.025f), 12);
                                if (ice < 0.08f) // Put flame on top surface of crater.
                                {
                                    var vtype = VoxelType.Flame;
                                    if (noiseVar1 > 0.5f)
                                        vtype = VoxelType.Flame_E;

                                    // Place several flames, one atop another.
                                    while (ice < 0.1f)
                                    {
                                        // The voxel index is x + z*16 + y*256, so height << 8
                                        // selects the y slice above this column cell.
                                        VoxelData[index2d + (int)(height << 8)] = (byte)vtype;
                                        VoxLight light;
                                        VoxLight.GetVoxLight(vtype, out light, new Vector3i((int)x, height, (int)z));
                                        vlock.SetLightSource_PreWorldCoord(light);
                                        // Each flame is placed one block lower down the column.
                                        height--;
                                        ice += 0.04f;
                                    }
                                }
                            }
                            index2d++;
                        }

                    // Caves are carved after every column is filled, so they cut through the
                    // surface and ore already placed.
                    if (CaveSetEnabled )
                        CarveCaveArena(vlock, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1, Cave_light2, Cave_pinch);

                    if (CaveSetDeepEnabled )
                        CarveCaveArena(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);

                    if (BoreHoles != null)
                        CarveBoreHoles(vlock);
                }
            }
        }
    }
}
