/*
 * Checks data that the content pipeline and game loaders depend on. The first check covers the
 * 256-entry table that maps old voxel bytes to current VoxelType values by member name. The rest
 * run inside TestGame's running game and cover the fonts, voxel type codex, items and every active
 * map that loading produces.
 */
using PrilerelContentProcesser;
using Xunit;

namespace XenoSquad.Tests
{
    public class ContentDataTests
    {
        [Fact]
        public void VoxelTypeRemap_MapsOldBytesByName()
        {
            // The table is indexed by old byte value, and an old member's byte must give the new
            // member with the same name.
            VoxelType[] remap = VoxelTypeRemap.gs_remap;
            Assert.Equal(256, remap.Length);
            Assert.Equal(VoxelType.ASH, remap[(byte)VoxelType_OLD.ASH]);
            Assert.Equal(VoxelType.REGOLITH_RED_CAPPED, remap[(byte)VoxelType_OLD.REGOLITH_RED_CAPPED]);
            // a byte that names no old member keeps its number
            Assert.Equal((VoxelType)200, remap[200]);
        }
    }
}

namespace XenoSquad.Tests
{
    using Microsoft.Xna.Framework;
    using Prilerel.Items;
    using Prilerel.Screens;

    /// <summary>What the game's own loaders read from Content/ when XenoSquadGame loads.</summary>
    [Collection("Game")]
    public class ContentLoadTests
    {
        [Fact]
        public void LoadContent_ReadsFontsVoxelTypesItemsAndEveryActiveMap()
        {
            TestGame.OnGame(() =>
            {
                Assert.NotNull(GameFonts.TinyFont);
                Assert.NotNull(GameFonts.LargeFont);

                // The loader the game ran (other tests swap the game's static codex for their own).
                var codex = new Terrain.XM_TerrainSystem.Xenominer_VoxelTypeCodex();
                // Reads from the same Content manager the game loaded.
                codex.Initialize(TestGame.Game.Content);
                Assert.True(codex.IsLight[(int)VoxelType.LIGHT]);
                Assert.False(codex.IsLight[(int)VoxelType.LIGHT_BASALT]);
                Assert.True(codex.Walkable[(int)VoxelType.NONE]);
                Assert.False(codex.Walkable[(int)VoxelType.LIGHT_BASALT]);
                Assert.Equal("Light", codex.DisplayName[(int)VoxelType.LIGHT]);

                Assert.NotNull(ItemFactory.GetItem("Rifle"));
                // A found item must also have a non-empty bounds rectangle.
                Assert.NotEqual(Rectangle.Empty, ItemFactory.GetBounds("Rifle"));

                Assert.NotEmpty(XenoSquadMaps.GetSinglePlayerMaps());
                Assert.NotEmpty(XenoSquadMaps.ActiveMapSettings);
                foreach (XenoSquadMaps.ActiveMap active in XenoSquadMaps.ActiveMapSettings)
                {
                    // Each active map is looked up by its ID with 0 as the second argument and
                    // must both resolve and load. The map's name labels any failure.
                    Prilerel.Maps.MapSetup map = XenoSquadMaps.GetMap(active.ID, 0);
                    Assert.NotNull(map);
                    Assert.True(XenoSquadMaps.LoadMap(map), active.Name);
                }
            });
        }
    }
}
