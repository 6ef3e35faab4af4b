/**
* Block Face Mapper
* Maps pair(subBlock, voxelface) to a unit square in UV space.
**/

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace Prilerel.TerrainSystem
{
    /// <summary>
    /// Builds a table of texture coordinates for block faces. The factory picks a subclass from the
    /// sheet style, and each subclass fills FaceUVs with 24 entries per block: four corners for
    /// each of six faces, in the order top, front, right, bottom, back, left. Corner c of face f of
    /// block b sits at index b * 24 + f * 4 + c. The corners run low x/high y, low x/low y, high
    /// x/low y, then high x/high y. Every value is inset from its tile's edges and rounded to a
    /// multiple of 1/32768 before being packed into NormalizedShort2.
    /// </summary>
    public class BlockFaceMapper
    {
        /// <summary>
        /// The aligned sheet is 3 block columns by 18 rows, which gives 54 blocks and 1296 UV
        /// entries.
        /// </summary>
        private const int NORMAL_BLOCKS_WIDE = 3;
        private const int NORMAL_BLOCKS_HIGH = 18;

        /// <summary>
        /// Both COLOR62 and NORMAL_UNALIGNED use the tile-list mapper. Any other style returns
        /// null, so callers must handle a missing mapper.
        /// </summary>
        public static BlockFaceMapper AllocateBlockFaceMapper(VETTextureSheetDef def)
        {
            switch (def.Style)
            {
                case VETTextureSheetDef.SheetStyle.NORMAL_ALIGNED:
                    return new BlockFaceMapperNormal(NORMAL_BLOCKS_WIDE, NORMAL_BLOCKS_HIGH);
                case VETTextureSheetDef.SheetStyle.COLOR62:
                    return new BlockFaceMapperColor62(def);
                case VETTextureSheetDef.SheetStyle.NORMAL_UNALIGNED:
                    return new BlockFaceMapperColor62(def);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The subclass constructor fills this array once, and each block owns 24 consecutive
        /// entries.
        /// </summary>
        public NormalizedShort2[] FaceUVs;
    }

    /// <summary>
    /// Looks up each of a tile entry's six faces in a sheet of equal square tiles described by def,
    /// so every face of a block can use a different tile.
    /// </summary>
    class BlockFaceMapperColor62 : BlockFaceMapper
    {
        public BlockFaceMapperColor62(VETTextureSheetDef def)
        {
            // The array is sized from the last tile after sorting, so the tiles' ordering must put
            // the largest VoxelIndex last. Sort also reorders def's own list, and an empty list
            // makes the index -1 and throws.
            def.VoxelTextureTiles.Sort();
            // Example: a highest VoxelIndex of 9 gives 10 * 6 = 60 faces and 240 entries. Indices
            // that no tile names keep zero coordinates.
            int totalBlocks = (def.VoxelTextureTiles[def.VoxelTextureTiles.Count - 1].VoxelIndex + 1) * 6;

            FaceUVs = new NormalizedShort2[totalBlocks * 4];

            // Arbitrarily mapping the Top to +z here
            // The Y coordinates hit here are both the minimum and maximum Y value
            // for the TOP of the face. We need only sample 4 points because the 
            // coordinates are aligned.
            int tileYCoord, tileXCoord;
            float u_lowY, v_lowX, u_highY, v_highX;
            foreach(VoxelTextureTile tile in def.VoxelTextureTiles)
            {
                // Tile indices are row-major, so with TilesWide 16 index 37 is row 2, column 5.
                tileYCoord = tile.TopIndex / def.TilesWide;
                tileXCoord = tile.TopIndex % def.TilesWide;

                // Each edge is pulled in by one texel plus the gutter. Example: with TileSize 64,
                // GutterWidth 2, SheetHeight 1024 and row 2, low y = (128 + 3) / 1024 ≈ 0.1279 and
                // high y = (192 - 3) / 1024 ≈ 0.1846.
                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;
                
                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                // Adding 0.5 before truncating rounds each value to the nearest multiple of
                // 1/32768. On a 1024-texel sheet every texel edge already falls on such a
                // multiple, since 32768 / 1024 = 32, so 189/1024 stays 6048/32768.
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The top face fills entries 0 to 3 of the block, with the x value first and then
                // y.
                FaceUVs[tile.VoxelIndex * 24 + 0] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 1] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 2] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 3] = new NormalizedShort2(v_highX, u_highY);

                // Arbitrarily mapping the Front to +y here
                // The Y coordinates hit here are both the minimum and maximum Y value
                // for the FRONT of the face. We need only sample 4 points because the
                // coordinates are aligned.
                tileYCoord = tile.FrontIndex / def.TilesWide;
                // Front repeats the top's steps on FrontIndex. Every face copies the same
                // arithmetic, so any change to the insets or rounding must be made in all six
                // places.
                tileXCoord = tile.FrontIndex % def.TilesWide;

                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;

                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The front corners fill entries 4 to 7 in the same corner order as the top.
                FaceUVs[tile.VoxelIndex * 24 + 4] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 5] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 6] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 7] = new NormalizedShort2(v_highX, u_highY);

                // Arbitrarily mapping the Right to +x here
                // The Y coordinates hit here are both the minimum and maximum Y value
                // for the RIGHT of the face. We need only sample 4 points because the
                // coordinates are aligned.
                tileYCoord = tile.RightIndex / def.TilesWide;
                // Right uses RightIndex with the same row and column split.
                tileXCoord = tile.RightIndex % def.TilesWide;

                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;

                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The right corners fill entries 8 to 11.
                FaceUVs[tile.VoxelIndex * 24 + 8] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 9] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 10] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 11] = new NormalizedShort2(v_highX, u_highY);

                // Arbitrarily mapping the Bottom to -z here
                // The Y coordinates hit here are both the minimum and maximum Y value
                // for the BOTTOM of the face. We need only sample 4 points because the 
                // coordinates are aligned.
                tileYCoord = tile.BottomIndex / def.TilesWide;
                // Bottom uses BottomIndex with the same row and column split.
                tileXCoord = tile.BottomIndex % def.TilesWide;

                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;

                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The bottom corners fill entries 12 to 15.
                FaceUVs[tile.VoxelIndex * 24 + 12] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 13] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 14] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 15] = new NormalizedShort2(v_highX, u_highY);

                // Arbitrarily mapping the Back to -y here
                // The Y coordinates hit here are both the minimum and maximum Y value
                // for the BACK of the face. We need only sample 4 points because the 
                // coordinates are aligned.
                tileYCoord = tile.BackIndex / def.TilesWide;
                // Back uses BackIndex with the same row and column split.
                tileXCoord = tile.BackIndex % def.TilesWide;

                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;

                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The back corners fill entries 16 to 19.
                FaceUVs[tile.VoxelIndex * 24 + 16] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 17] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 18] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 19] = new NormalizedShort2(v_highX, u_highY);

                // Arbitrarily mapping the Left to -x here
                // The Y coordinates hit here are both the minimum and maximum Y value
                // for the LEFT of the face. We need only sample 4 points because the
                // coordinates are aligned.
                tileYCoord = tile.LeftIndex / def.TilesWide;
                // Left uses LeftIndex with the same row and column split.
                tileXCoord = tile.LeftIndex % def.TilesWide;

                u_lowY = (float)(tileYCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetHeight;
                u_highY = (float)((tileYCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetHeight;
                v_lowX = (float)(tileXCoord * def.TileSize + 1 + def.GutterWidth) / def.SheetWidth;
                v_highX = (float)((tileXCoord + 1) * def.TileSize - 1 - def.GutterWidth) / def.SheetWidth;

                // clamp the fractional remainder here via typecast.
                // This will make texture borders show.
                u_lowY = (float)(int)(u_lowY * 32768d + 0.5) / 32768;
                u_highY = (float)(int)(u_highY * 32768d + 0.5) / 32768;
                v_lowX = (float)(int)(v_lowX * 32768d + 0.5) / 32768;
                v_highX = (float)(int)(v_highX * 32768d + 0.5) / 32768;

                // The left corners fill entries 20 to 23, which completes the block's 24.
                FaceUVs[tile.VoxelIndex * 24 + 20] = new NormalizedShort2(v_lowX, u_highY);
                FaceUVs[tile.VoxelIndex * 24 + 21] = new NormalizedShort2(v_lowX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 22] = new NormalizedShort2(v_highX, u_lowY);
                FaceUVs[tile.VoxelIndex * 24 + 23] = new NormalizedShort2(v_highX, u_highY);
            }
        }
    }

    /// <summary>
    /// Maps a fixed grid in which each block cell holds its six faces side by side, each face
    /// taking one sixth of the cell's width and the cell's full height.
    /// </summary>
    class BlockFaceMapperNormal : BlockFaceMapper
    {
        public BlockFaceMapperNormal(int sheetBlocksWide, int sheetBlocksHigh)
        {
            // Example: 3 wide by 18 high gives 54 blocks and 54 * 24 = 1296 entries.
            int numBlocks = sheetBlocksHigh * sheetBlocksWide;
            int numVerts = numBlocks * 6 * 4;

            FaceUVs = new NormalizedShort2[numVerts];

            // Both offsets equal one eightieth of a face's width or height, and the _in offsets
            // add eight more, so each face is inset by 9/80 of its size on every side.
            float y_offset = (1f / (sheetBlocksHigh * 80));
            float x_offset = (1f / (sheetBlocksWide * 80 * 6));

            float x_offset_in = 8f / (sheetBlocksWide * 6 * 80);
            float y_offset_in = 8f / (sheetBlocksHigh * 80);

            // blockIndex counts row by row, so on a 3-wide sheet block n is at row n / 3, column n
            // % 3.
            int blockIndex = 0;

            for (int blockY = 0; blockY < sheetBlocksHigh; blockY++)
            {
                // Example with 18 rows, row 0: the inset is 9/1440 = 0.00625, so v_low = 0.00625
                // and v_high = 1/18 - 0.00625 ≈ 0.04931.
                float v_low = ((float)blockY) / sheetBlocksHigh + y_offset + y_offset_in;
                float v_high = ((float)(blockY + 1)) / sheetBlocksHigh - y_offset - y_offset_in;

                for (int blockX = 0; blockX < sheetBlocksWide; blockX++)
                {
                    // Inside a cell the faces run left to right as top, front, right, bottom,
                    // back, left. Example with 3 columns, column 0: each face is 1/18 wide and the
                    // inset is again 0.00625, so the top spans 0.00625 to about 0.04931.
                    float u_low_Top = ((float)blockX) / sheetBlocksWide + x_offset + x_offset_in;
                    float u_high_Top = ((float)blockX) / sheetBlocksWide + (1f / (6 * sheetBlocksWide)) - x_offset - x_offset_in;

                    float u_low_Front = ((float)blockX) / sheetBlocksWide + (1f / (6 * sheetBlocksWide)) + x_offset + x_offset_in;
                    float u_high_Front = ((float)blockX) / sheetBlocksWide + (2f / (6 * sheetBlocksWide)) - x_offset - x_offset_in;

                    float u_low_Right = ((float)blockX) / sheetBlocksWide + (2f / (6 * sheetBlocksWide)) + x_offset + x_offset_in;
                    float u_high_Right = ((float)blockX) / sheetBlocksWide + (3f / (6 * sheetBlocksWide)) - x_offset - x_offset_in;

                    float u_low_Bottom = ((float)blockX) / sheetBlocksWide + (3f / (6 * sheetBlocksWide)) + x_offset + x_offset_in;
                    float u_high_Bottom = ((float)blockX) / sheetBlocksWide + (4f / (6 * sheetBlocksWide)) - x_offset - x_offset_in;

                    float u_low_Back = ((float)blockX) / sheetBlocksWide + (4f / (6 * sheetBlocksWide)) + x_offset + x_offset_in;
                    float u_high_Back = ((float)blockX) / sheetBlocksWide + (5f / (6 * sheetBlocksWide)) - x_offset - x_offset_in;

                    float u_low_Left = ((float)blockX) / sheetBlocksWide + (5f / (6 * sheetBlocksWide)) + x_offset + x_offset_in;
                    // The left face's high edge uses the whole cell width 1/sheetBlocksWide, which
                    // is six sixths of the cell.
                    float u_high_Left = ((float)blockX) / sheetBlocksWide + (1f / sheetBlocksWide) - x_offset - x_offset_in;

                    // v_low and v_high are rounded again for each column, but rounding a value
                    // that is already a multiple of 1/32768 returns the same value, so each row
                    // keeps fixed values.
                    v_low = (float)((int)(v_low * 32768d + 0.5) / 32768d);
                    v_high = (float)((int)(v_high * 32768d + 0.5) / 32768d);
                    u_low_Top = (float)((int)(u_low_Top * 32768d + 0.5) / 32768d);
                    u_high_Top = (float)((int)(u_high_Top * 32768d + 0.5) / 32768d);
                    u_low_Front = (float)((int)(u_low_Front * 32768d + 0.5) / 32768d);
                    u_high_Front = (float)((int)(u_high_Front * 32768d + 0.5) / 32768d);
                    u_low_Right = (float)((int)(u_low_Right * 32768d + 0.5) / 32768d);
                    u_high_Right = (float)((int)(u_high_Right * 32768d + 0.5) / 32768d);
                    u_low_Bottom = (float)((int)(u_low_Bottom * 32768d + 0.5) / 32768d);
                    u_high_Bottom = (float)((int)(u_high_Bottom * 32768d + 0.5) / 32768d);
                    u_low_Back = (float)((int)(u_low_Back * 32768d + 0.5) / 32768d);
                    u_high_Back = (float)((int)(u_high_Back * 32768d + 0.5) / 32768d);
                    u_low_Left = (float)((int)(u_low_Left * 32768d + 0.5) / 32768d);
                    u_high_Left = (float)((int)(u_high_Left* 32768d + 0.5) / 32768d);

                    // The entry offsets 0 to 23 and the corner order match BlockFaceMapperColor62,
                    // so both mappers index FaceUVs the same way.
                    FaceUVs[(blockIndex * 24) + 0] = new NormalizedShort2(u_low_Top, v_high);
                    FaceUVs[(blockIndex * 24) + 1] = new NormalizedShort2(u_low_Top, v_low);
                    FaceUVs[(blockIndex * 24) + 2] = new NormalizedShort2(u_high_Top, v_low);
                    FaceUVs[(blockIndex * 24) + 3] = new NormalizedShort2(u_high_Top, v_high);

                    FaceUVs[(blockIndex * 24) + 4] = new NormalizedShort2(u_low_Front, v_high);
                    FaceUVs[(blockIndex * 24) + 5] = new NormalizedShort2(u_low_Front, v_low);
                    FaceUVs[(blockIndex * 24) + 6] = new NormalizedShort2(u_high_Front, v_low);
                    FaceUVs[(blockIndex * 24) + 7] = new NormalizedShort2(u_high_Front, v_high);

                    FaceUVs[(blockIndex * 24) + 8] = new NormalizedShort2(u_low_Right, v_high);
                    FaceUVs[(blockIndex * 24) + 9] = new NormalizedShort2(u_low_Right, v_low);
                    FaceUVs[(blockIndex * 24) + 10] = new NormalizedShort2(u_high_Right, v_low);
                    FaceUVs[(blockIndex * 24) + 11] = new NormalizedShort2(u_high_Right, v_high);

                    FaceUVs[(blockIndex * 24) + 12] = new NormalizedShort2(u_low_Bottom, v_high);
                    FaceUVs[(blockIndex * 24) + 13] = new NormalizedShort2(u_low_Bottom, v_low);
                    FaceUVs[(blockIndex * 24) + 14] = new NormalizedShort2(u_high_Bottom, v_low);
                    FaceUVs[(blockIndex * 24) + 15] = new NormalizedShort2(u_high_Bottom, v_high);

                    FaceUVs[(blockIndex * 24) + 16] = new NormalizedShort2(u_low_Back, v_high);
                    FaceUVs[(blockIndex * 24) + 17] = new NormalizedShort2(u_low_Back, v_low);
                    FaceUVs[(blockIndex * 24) + 18] = new NormalizedShort2(u_high_Back, v_low);
                    FaceUVs[(blockIndex * 24) + 19] = new NormalizedShort2(u_high_Back, v_high);

                    FaceUVs[(blockIndex * 24) + 20] = new NormalizedShort2(u_low_Left, v_high);
                    FaceUVs[(blockIndex * 24) + 21] = new NormalizedShort2(u_low_Left, v_low);
                    FaceUVs[(blockIndex * 24) + 22] = new NormalizedShort2(u_high_Left, v_low);
                    FaceUVs[(blockIndex * 24) + 23] = new NormalizedShort2(u_high_Left, v_high);

                    // Only entries whose index is below sheetBlocksWide * sheetBlocksHigh * 24 are
                    // written, which exactly fills the array.
                    blockIndex++;
                }
            }
        }
    }
}
