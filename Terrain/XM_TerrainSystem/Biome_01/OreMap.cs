/*
 * Builds ten 64 by 64 grids of ore type codes from a world seed. The constructor allocates the
 * grids, zero-filled, and Init must run afterwards to fill them. For each layer and ore type, Init
 * turns that layer's frequency into a budget of cells, then repeatedly picks a centre from the
 * seeded generator and stamps a rectangle shaped by the type's distribution until the budget is
 * spent. OreTypes, DistTypes and the columns of OreFrequency line up by index.
 */
namespace Terrain.XM_TerrainSystem
{
    #region using


    #endregion

    namespace Biome_01
    {

        public class OreMap
        {
            #region Ore

            /// <summary>
            /// Each value selects the half-extents of the rectangle stamped in Init; CLUMP has no
            /// case there, so it reuses the extents left by the previous placement, which are 0 and
            /// 0 at the start of Init.
            /// </summary>
            protected enum DistType
            {
                VEIN_CLUMP, LONG_VEIN, LARGE_CLUMP, VEIN, CLUMP, ISO
            }

            /// <summary>
            /// Layers must not exceed the nine... rows of OreFrequency, since Init reads row o for
            /// every layer.
            /// </summary>
            public int Layers;
            public int LayerX = 64;
            public int LayerZ = 64;

            /// <summary>
            /// Code written into a cell for the ore type at the same index; cells left at 0 hold no
            /// ore.
            /// </summary>
            public   byte[] OreTypes = new byte[] { 10, 11, 12, 13, 14, 15, 18, 16, 17 };


            // From Xenominer_TerrainSystem
            protected DistType[] DistTypes = new DistType[] { DistType.VEIN_CLUMP, DistType.LONG_VEIN, DistType.LARGE_CLUMP, 
                DistType.VEIN, DistType.VEIN, DistType.CLUMP,
                DistType.ISO, DistType.LARGE_CLUMP, DistType.ISO};

            // From Xenominer_TerrainSystem
            public    float[,] OreFrequency = new float[,] {
                // Raw Crystal, Energy Crystal, Organic Matter, Platinum, Iridium, Titanium, Uranium, Gold, Diamond
                { 0.10f,      0.03f,           0.005f,          0.00f,    0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 2100
                { 0.08f,      0.02f,           0.010f,          0.00f,    0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 2300
                { 0.06f,      0.01f,           0.030f,          0.005f,   0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 2500
                { 0.06f,      0.00f,           0.010f,          0.010f,   0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 2700
                { 0.04f,      0.00f,           0.000f,          0.020f,   0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 2900
                { 0.02f,      0.00f,           0.000f,          0.010f,   0.00f,  0.00f,    0.00f,   0.00f, 0.00f, }, // 3100
                { 0.01f,      0.00125f,        0.000f,          0.00125f, 0.01f,  0.01f,    0.00f,   0.00f, 0.00f, }, // 3500
                { 0.00f,      0.00125f,        0.005f,          0.00125f, 0.02f,  0.03f,    0.01f,   0.00f, 0.00f, }, // 3500
                { 0.00f,      0.00f,           0.00125f,        0.005f,   0.01f,  0.01f,    0.01f,   0.01f, 0.0025f,}, // 3500
                { 0.00f,      0.00f,           0.000f,          0.005f,   0.00f,  0.00f,    0.02f,   0.005f,0.005f,},}; // 4000

            #endregion

            /// <summary>
            /// One flat array per layer, indexed as z * LayerX + x.
            /// </summary>
            public byte[][] OreLayers;

            // Initialize ore layers, using a distrubution method simliar to what's used in xenominer.
            public OreMap()
            {
                Layers = 10;
                OreLayers = new byte[Layers][];
                for (int i = 0; i < Layers; i++)
                    OreLayers[i] = new byte[ LayerX * LayerZ ];
            }

            public void Init(int worldSeed)
            {
                var vd = 0; int hd = 0;
                // The seed is threaded through every draw, so each placement depends on all the
                // draws before it.
                uint seed = (uint)worldSeed;
                for (int o = 0; o < Layers; o++)
                {
                    for (int t = 0; t < OreTypes.Length; t++)
                    {
                        // Budget of cells for this ore in this layer, truncated: 0.10 gives 0.10 *
                        // 4096 = 409.6, so 409; 0.00125 gives 5.
                        int veins = (int)(OreFrequency[o, t] * LayerX * LayerZ);
                        while (veins != 0)
                        {
                            seed = Prilerel.World.CellNoise.lcgRandom(seed);
                            // Scales the draw to 0..63 and rounds: a draw at half of uint.MaxValue
                            // gives 31.5 + 0.5, so 32.
                            var x = (int)((LayerX - 1) * ((float)seed / uint.MaxValue) + 0.5f);
                            seed = Prilerel.World.CellNoise.lcgRandom(seed);
                            var z = (int)((LayerZ - 1) * ((float)seed / uint.MaxValue) + 0.5f);
                            // hd is the horizontal half-width along x and vd the half-height along
                            // z; a coin flip on the low bit picks the orientation, so VEIN_CLUMP
                            // covers 5 by 13 or 13 by 5 cells.
                            switch (DistTypes[t])
                            {
                                case DistType.VEIN_CLUMP:
                                    seed = Prilerel.World.CellNoise.lcgRandom(seed);
                                    if ((seed & 1) == 1) { hd = 2; vd = 6; }
                                    else { hd = 6; vd = 2; }
                                    break;
                                case DistType.LONG_VEIN:
                                    seed = Prilerel.World.CellNoise.lcgRandom(seed);
                                    if ((seed & 1) == 1) { hd = 0; vd = 5; }
                                    else { hd = 5; vd = 0; }
                                    break;
                                case DistType.LARGE_CLUMP:
                                    seed = Prilerel.World.CellNoise.lcgRandom(seed);
                                    if ((seed & 1) == 1) { hd = 1; vd = 2; }
                                    else { hd = 2; vd = 1; }
                                    break;
                                case DistType.VEIN:
                                    seed = Prilerel.World.CellNoise.lcgRandom(seed);
                                    if ((seed & 1) == 1) { hd = 0; vd = 3; }
                                    else { hd = 3; vd = 0; }
                                    break;
                                case DistType.ISO:
                                    // ISO draws no new value and flips on the low bit left by the
                                    // z draw, giving a line of 3 cells.
                                    if ((seed & 1) == 1) { hd = 0; vd = 1; }
                                    else { hd = 1; vd = 0; }
                                    break;
                            }

                            // Each written cell spends one unit of the budget, overlaps included,
                            // and both loops stop as soon as it reaches 0, so the last rectangle
                            // can be cut short.
                            for (var j = -vd; j <= vd && veins != 0; j++)
                                for (var k = -hd; k <= hd && veins != 0; veins--, k++)
                                {
                                    // Adding LayerX before the modulo wraps negative offsets
                                    // around the grid: x = 0 with k = -2 gives 62.
                                    int xi = (x + k + LayerX) % LayerX;
                                    int zi = (z + j + LayerZ) % LayerZ;
                                    // Later ore types in the same layer overwrite cells written by
                                    // earlier ones.
                                    OreLayers[o][zi * LayerX + xi] = OreTypes[t];
                                }
                        }
                    }
                }
            }
        }

    }
}
