/*
 * Kinds of terrain structure, with None = 0 as the default value.
 */
namespace Terrain.XM_TerrainSystem
{
    public enum StructureType
    {
        None = 0,
        CrashSite,
        BotTower1,
        BotPilon,
        TPTest
    }
}
