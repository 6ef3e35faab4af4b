using XenoSquad.XM_TerrainSystem.Arena_01;

namespace Terrain.XM_TerrainSystem
{
    /// <summary>
    /// MapSetup.BiomeType values of the arena biomes, by name: the same numbers as
    /// ArenaTerrainGenerator.ArenaBiomeType, the index of the biome that generates the map.
    /// </summary>
    public enum TerrainBiomes
    {
        Arena_Crater = (int)ArenaTerrainGenerator.ArenaBiomeType.Crater,
        Arena_Pillars = (int)ArenaTerrainGenerator.ArenaBiomeType.Pillars,
        Arena_Tunnels = (int)ArenaTerrainGenerator.ArenaBiomeType.Tunnels
    }
}
