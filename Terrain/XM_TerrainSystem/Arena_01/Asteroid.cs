/*
 * Plain integer record: a position x, y, z, the a2, b2, c2 values and per-axis bound extents.
 */
namespace Terrain.XM_TerrainSystem.Arena_01
{
    internal struct Asteroid
    {
        public int x;
        public int y;
        public int z;
        public int a2;
        public int b2;
        public int c2;
        public int boundDX;
        public int boundDY;
        public int boundDZ;
    }
}
