using PrilerelContentProcesser;
using Xunit;

namespace XenoSquad.Tests
{
    public class ContentDataTests
    {
        [Fact]
        public void VoxelTypeRemap_MapsOldBytesByName()
        {
            VoxelType[] remap = VoxelTypeRemap.gs_remap;
            Assert.Equal(256, remap.Length);
            Assert.Equal(VoxelType.ASH, remap[(byte)VoxelType_OLD.ASH]);
            Assert.Equal(VoxelType.REGOLITH_RED_CAPPED, remap[(byte)VoxelType_OLD.REGOLITH_RED_CAPPED]);
            // a byte that names no old member keeps its number
            Assert.Equal((VoxelType)200, remap[200]);
        }
    }
}
