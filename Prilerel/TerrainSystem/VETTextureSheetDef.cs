/*
 * Settable description of a terrain texture sheet: its SheetStyle, pixel size, tile grid, tile
 * size and gutter, a matching set of NormSpec_ size, tile and gutter values, and lists of voxel
 * texture definitions and per-voxel tile entries.
 */
using System.Collections.Generic;

namespace Prilerel.TerrainSystem
{
	public class VETTextureSheetDef 
	{
        public enum SheetStyle
        {
            NORMAL_ALIGNED,
            COLOR62,
            COLOR126,
            NORMAL_UNALIGNED
        };

        public string TextureSetName { get; set; }

        public SheetStyle Style { get; set; }

        public int SheetWidth { get; set; }
        public int SheetHeight { get; set; }

        public int TilesWide { get; set; }
        public int TilesHigh { get; set; }
        
        public int TileSize { get; set; }

        public int GutterWidth { get; set; }

        public int NormSpec_SheetWidth { get; set; }
        public int NormSpec_SheetHeight { get; set; }

        public int NormSpec_TileSize { get; set; }

        public int NormSpec_GutterWidth { get; set; }



        public List<VoxelTextureDef> VoxTextureDefs { get; set; }
        public List<VoxelTextureTile> VoxelTextureTiles { get; set; }
	}
}
