/*
 * Generates one 16 × 16 column tile of a vlock for a crater biome. For each column it blends cell
 * noise and simplex noise into a height, picks a fill offset and surface voxel, and fills the
 * column. It also distributes ore and sometimes stacks light-emitting voxels. The corner values
 * ul, ur, ll and lr are interpolated across the tile. Where the interpolated value is nonzero, it
 * pulls the depth toward about 64 and can switch the surface to blendSurfaceType. After all
 * columns are filled, two cave layers and a blended crater-hole layer are carved.
 */
using Prilerel;
using Prilerel.Primitive;
using Prilerel.World;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem.Biome_01
{
    public class Biome_Crater : Biome
    {
        /// <summary>
        /// Passes the crater floor and lip constants to the base and picks the light voxels used by
        /// both cave layers.
        /// </summary>
        public Biome_Crater(OreMap oreMap, RockMap rockMap) : base("Crater", "1.0", oreMap, rockMap, CraterFloor, CraterLip)
        {
            Cave_light1 = VoxelType.LumiMosaicPink16OrgReg;
            Cave_light2 = VoxelType.LumiMosaicOrange16RedOrg;
            CaveDeep_light1 = VoxelType.LumiMosaicPink16OrgReg;
            CaveDeep_light2 = VoxelType.LumiMosaicLight14PapayaRegFlat;
        }

        public override VoxelType SurfaceType
        { get { return VoxelType.MedTileNoRoof; } }




        public const float CraterFloor = 40f;
        public const float CraterLip = 80f;


        /// <summary>
        /// Index v walks columns with yStep as the outer loop. This matches voxelData being laid
        /// out as 256-byte layers, indexed as v + depth × 256.
        /// </summary>
        public override void GenerateBiomeTerrain(VLockData vlock, float ul, float ur, float ll, float lr, byte blendSurfaceType)
        {
            var voxelData = vlock.VoxelData;

            // Tile origin in world units. For example, VLockX 3 gives x = 48. C# % keeps the sign,
            // so negative coordinates stay negative.
            var x = (vlock.VLockX % 16000) * 16;
            var z = (vlock.VLockZ % 16000) * 16;

            int indx = 0;

            byte surfType = (byte)SurfaceType;

            float height = _maxHeight - _baseHeight;

            int v = 0;

            for (float yStep = 0; yStep < 16; yStep++)
            {
                // Interpolates the corner values down the left and right edges in sixteenths. At
                // yStep 15 it reaches only 15/16 of the way to ll and lr.
                float uli = ul + ((ll - ul) * yStep * 0.0625f);
                float uri = ur + ((lr - ur) * yStep * 0.0625f);

                for (float xStep = 0; xStep < 16; xStep++)
                {
                    float surfaceLevel = uli + ((uri - uli) * xStep * 0.0625f);

                    float heightFactor = PerlinSimplexNoise.noise((x + xStep) * 0.1f, (z + yStep) * 0.1f);
                    float heightFactor2 = PerlinSimplexNoise.noise((x + xStep) * 0.02f, (z + yStep) * 0.02f);
                    float heightFactor3 = PerlinSimplexNoise.noise((x + xStep) * 0.015f, (z + yStep) * 0.015f);

                    float cellNoise = CellNoise.CellNoise2DFuncCraterFast2((x + xStep) * 0.004f, (z + yStep) * 0.004f, 123);
                    float cellNoise2 = CellNoise.CellNoise2DFuncCraterFast2((x + xStep) * 0.025f, (z + yStep) * 0.025f, 12);
                    // Perturbs the coarse cell noise by simplex noise, raises it to the 8th power
                    // by three squarings, and inverts it. For example, 0.9 becomes about 0.43 and
                    // then about 0.57.
                    float cellNoise1 = cellNoise + (1 - cellNoise) * heightFactor * cellNoise;
                    cellNoise1 *= cellNoise1;
                    cellNoise1 *= cellNoise1;
                    cellNoise1 *= cellNoise1;
                    cellNoise1 = 1 - cellNoise1;
                    cellNoise2 = 1 - cellNoise2;

                    // Mixes in the finer inverted cell noise at 0.1 weight, plus a low-frequency
                    // simplex term.
                    cellNoise1 = (0.9f - heightFactor2 * 0.15f) * cellNoise1 + (cellNoise2 * 0.1f) + heightFactor2 * 0.15f;

                    float terrainHeight = cellNoise1 * height;

                    // Applies the same 8th-power inversion to the raw cell noise. The squared gap
                    // between this and cellNoise1 measures how far a column lies from the inner
                    // crater shape.
                    float cellNoise3d = cellNoise;
                    cellNoise3d *= cellNoise3d;
                    cellNoise3d *= cellNoise3d;
                    cellNoise3d *= cellNoise3d;
                    float innerCrater = 1 - cellNoise3d;

                    // indx is the offset below finalDepth used for filling, and it also selects
                    // the ore path. It starts at 2 and becomes 6 away from the inner shape or
                    // where cellNoise is below 0.8. A band of 0.01 to 0.035 becomes 3, with
                    // CraterDirt one unit lower. Otherwise indx becomes 0 where cellNoise is below
                    // 0.98.
                    indx = 2;
                    float cell1dist = cellNoise1 - innerCrater;
                    cell1dist *= cell1dist;

                    surfType = (byte)SurfaceType;
                    if (cell1dist > 0.075f || cellNoise < 0.8f)
                    {
                        indx = 6;
                        if (cell1dist < 0.035f && cell1dist > 0.01f && cellNoise > 0.3f + heightFactor * 0.25f)
                        {
                            indx = 3;
                            surfType = (byte)VoxelType.CraterDirt;
                            terrainHeight -= 1;
                        }
                    }
                    else if (cellNoise < 0.98f)
                    {
                        indx = 0;
                    }

                    // Converts the terrain height into a depth measured down from _maxHeight.
                    float depth = _maxHeight - terrainHeight;

                    // In blended areas indx is forced to 3. Above 0.95 the surface always switches
                    // to the blend type. Between 0.75 and 0.95 it switches only when heightFactor
                    // × 0.2 is below surfaceLevel - 0.75; for example, at 0.85 heightFactor must
                    // be under 0.5.
                    if (surfaceLevel != 0)
                    {
                        indx = 3;
                        surfType = (byte)SurfaceType;
                        if (surfaceLevel > 0.95f)
                        {
                            surfType = blendSurfaceType;
                        }
                        else if (surfaceLevel > 0.75f)
                        {
                            if (heightFactor * 0.2f < surfaceLevel - 0.75f)
                            {
                                surfType = blendSurfaceType;
                            }
                        }

                        float stoneFactor = PerlinSimplexNoise.noise((x + xStep) * 0.03f, (z + yStep) * 0.03f);
                        float overallFactor = heightFactor3 * 0.22f + stoneFactor * 0.11f;
                        overallFactor = overallFactor * overallFactor * 2 * CraterFloor;
                        // Moves the depth linearly toward 64 plus a small noise term, weighted by
                        // surfaceLevel. For example, depth 50, a term of 2 and a surfaceLevel of
                        // 0.5 give 58.
                        depth += (64f + overallFactor - depth) * surfaceLevel;
                    }

                    int finalDepth = (int)depth;

                    // indx 0 uses the FillColumn overload without a surface voxel. Other values
                    // pass finalDepth - indx together with finalDepth and surfType.
                    if (indx == 0)
                    {
                        FillColumn(vlock, (int)xStep, (int)yStep, finalDepth, heightFactor, heightFactor2, heightFactor3);
                    }
                    else
                    {
                        FillColumn(vlock, (int)xStep, (int)yStep, finalDepth - indx, heightFactor, heightFactor2, heightFactor3, finalDepth, surfType);
                    }



                    // Columns with indx 6 distribute ore from _baseHeight; all others start from
                    // the column's own depth.
                    if (indx == 6)
                    {
                        DistributeOre(vlock, (int)_baseHeight, (int)(x + xStep), (int)(z + yStep));
                    }
                    else
                    {
                        DistributeOre(vlock, finalDepth, (int)(x + xStep), (int)(z + yStep));
                    }




                    // The terrain factor uses swapped x and z to get a pattern that differs from
                    // cellNoise2. Starting below 0.08 and stepping by 0.04 until it reaches 0.1,
                    // the loop writes 1 to 3 voxels downward. For example, 0.0 writes 3 voxels and
                    // 0.07 writes 1. Each voxel is also registered as a light source at tile-local
                    // coordinates.
                    if (cellNoise2 > 0.4f && cellNoise < 0.6f)
                    {
                        float terrainFactor = CellNoise.CellNoise2DFuncCraterFast2((z + yStep) * 0.025f, (x + xStep) * 0.025f, 12);
                        if (terrainFactor < 0.08f)
                        {
                            VoxelType surfaceType = VoxelType.StalactLmngBlueBlkLumiRows;
                            if (heightFactor2 > 0.5f)
                            {
                                surfaceType = VoxelType.StalactOrgGreenLumiRows;
                            }
                            while (terrainFactor < 0.1f)
                            {
                                voxelData[v + finalDepth * 256] = (byte)surfaceType;
                                VoxLight newLight;
                                VoxLight.GetVoxLight(surfaceType, out newLight, new Vector3i((int)xStep, finalDepth, (int)yStep));
                                vlock.SetLightSource_PreWorldCoord(newLight);
                                finalDepth -= 1;
                                terrainFactor += 0.04f;
                            }
                        }
                    }


                    // Advances to the next column in layer order, matching the xStep inner loop.
                    v++;
                }
            }

            // Caves are carved after every column is filled, so they cut through the terrain and
            // ore already placed.
            CarveCave(vlock, Cave_baseHeight, Cave_maxHeight, Cave_Seed, Cave_Freq, Cave_radius, Cave_height, Cave_light1, Cave_light2, Cave_pinch);

            CarveCave(vlock, CaveDeep_baseHeight, CaveDeep_maxHeight, CaveDeep_Seed, CaveDeep_Freq, CaveDeep_radius, CaveDeep_height, CaveDeep_light1, CaveDeep_light2, CaveDeep_pinch);

            // Uses the same corner values as the surface blend, so the crater holes follow the
            // blended area.
            CarveCave_Blended(vlock, 12f, 32f, 7289, 0.008f, 18, 8f, VoxelType.CraterHole1, VoxelType.CraterHole2, ul, ur, ll, lr);
        }
    }
}
