/*
 * Builds GPU vertex and index buffers for a 16×16×16 block region that starts at chunk.Position.Y
 * in the centre of a 3×3 group of columns. FillChunk meshes blocks whose type is not translucent,
 * and FillChunkGlass meshes translucent cube blocks. Each call first has
 * VDataManager.FillVBufferLookups refill the per-column type and light arrays for chunk.Parent. It
 * then walks every block and emits a four-vertex quad for each face whose neighbour passes that
 * method's visibility test, shading every corner with AverageLight over four packed light samples.
 * Both methods write into the same preallocated scratch arrays from index zero, so calls on one
 * instance must not overlap, and only the filled prefix is uploaded to replace the chunk's
 * previous buffers.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Prilerel.World;
using Prilerel.Primitive;

namespace Prilerel.RenderProcessors
{
    /// <summary>
    /// Keeps reusable scratch storage so a chunk can be meshed without allocating vertex and index
    /// arrays on each call; the lookup arrays are handed to FillVBufferLookups by ref and come back
    /// filled for the chunk being built.
    /// </summary>
    class VertexBufferProcessor
    {
        /// <summary>
        /// Scratch vertex array shared by both fill methods; each call overwrites it from index 0
        /// and uploads only the first offset entries, so anything past that is left over from
        /// earlier calls.
        /// </summary>
        private VertexVOXPositionLightTexture[] ms_verts;
        /// <summary>
        /// Scratch index array holding six entries per quad; like ms_verts it is overwritten from 0
        /// on each call, and only the first indexOffset entries are uploaded.
        /// </summary>
        private ushort[] ms_indices;

        VLockData[] vlocks;
        /// <summary>
        /// Block types for the columns around the chunk, one array per slot. A slot is chosen by
        /// (column x &lt;&lt; 2) + column z, with each column coordinate 0..2, so only slots 0..2,
        /// 4..6 and 8..10 of the sixteen are indexed here; slot 5 is the centre column.
        /// </summary>
        byte[][] _vTypes = new byte[16][];
        /// <summary>
        /// Packed light per block, laid out exactly like _vTypes so the same slot and index read
        /// the light of the same cell; each ushort holds four 4-bit fields that AverageLight
        /// blends.
        /// </summary>
        ushort[][] _lights = new ushort[16][];
        byte[][] _radiation = new byte[16][];

        public VertexBufferProcessor()
        {
            // 49152 vertices is 12288 quads of four, and 49152 is below 65536, so every vertex
            // number fits both the ushort offset and a 16-bit index buffer.
            ms_verts = new VertexVOXPositionLightTexture[49152];
            // 73728 = 12288 × 6, matching the vertex array's quad capacity at two triangles per
            // quad.
            ms_indices = new ushort[73728];
        }

        // Averages four packed light values per channel and repacks them for the vertex.
        private static uint AverageLight(uint light1, uint light2, uint light3, uint light4)
        {
            // Each field is masked out of the four inputs and summed before shifting, because +
            // binds tighter than >>. The right shift divides the sum by four, rounding down, and
            // the left shift places the 0..15 average in the high nibble of one output byte. Input
            // bits 0–3 go to byte 3, and bits 4–7, 8–11 and 12–15 go to bytes 0, 1 and 2. Example:
            // two inputs of 0xF000 and two of 0 sum to 30 << 12; >> 14 gives 7, and << 20 gives
            // 0x00700000.
            return ((light1 & 0xF000u) + (light2 & 0xF000u) + (light3 & 0xF000u) + (light4 & 0xF000u) >> 14 << 20) +
                   ((light1 & 0xF00u) + (light2 & 0xF00u) + (light3 & 0xF00u) + (light4 & 0xF00u) >> 10 << 12) +
                   ((light1 & 0xF0u) + (light2 & 0xF0u) + (light3 & 0xF0u) + (light4 & 0xF0u) >> 6 << 4) +
                   ((light1 & 15u) + (light2 & 15u) + (light3 & 15u) + (light4 & 15u) >> 2 << 28);
        }

        /// <summary>
        /// Meshes the non-translucent blocks of the 16 layers starting at chunk.Position.Y into
        /// chunk.VertexFaceBuffer and chunk.IndexFaceBuffer. A face is emitted only when the
        /// neighbouring type is marked translucent, so faces buried between two such blocks produce
        /// no geometry. Returns true whenever faces were uploaded. With none, the old buffers are
        /// still released, and the result follows chunk.renderVertexFaceBuffer.
        /// </summary>
        public bool FillChunk(GraphicsDevice graphics, VDataManager data, VChunk chunk)
        {
            // Refreshes the shared lookup arrays for chunk.Parent before any read; without it the
            // loop would mesh from whatever columns the previous call loaded.
            data.FillVBufferLookups(ref _vTypes, ref _lights, ref _radiation, ref vlocks, chunk.Parent);
            
            // Next free vertex slot and next free index slot; they advance together by 4 and 6 per
            // emitted quad, and at the end they are the counts to upload.
            ushort offset = 0;
            int indexOffset = 0;

            int lookupKey;
            int blockKey;
            int layerKey;
            int blockKeyW0;
            int blockKeyDecr;
            int y, yEnd, baseY;
            // Per-type face texture coordinates, 24 per block type: four corners for each of the
            // six faces, in the face order used below.
            NormalizedShort2[] uvs = TerrainSystem.VET_TerrainSystem._blockFaceMapper.FaceUVs;
            // y is the absolute layer, used for lookups into the full column arrays, while baseY
            // is subtracted when packing positions so each vertex stores a height of 0..16 within
            // this region.
            y = (int)chunk.Position.Y;
            yEnd = y + 16;
            baseY = y;

            // Names 1..9 follow a 3×3 grid with x as the row and z as the column: 1 = (x-1, z-1),
            // 2 = (x-1, z), 3 = (x-1, z+1), 4 = (x, z-1), 6 = (x, z+1), 7 = (x+1, z-1), 8 = (x+1,
            // z), 9 = (x+1, z+1); 5 is the block itself and uses lookupKey and blockKey directly.
            int key1W1;int key2W1;int key3W1;
            int key4W1;           int key6W1;
            int key7W1;int key8W1;int key9W1;
            int index1;int index2;int index3;
            int index4;           int index6;
            int index7;int index8;int index9;

            // Light of the 3×3 neighbourhood on the layer below (lightDown), the block's own layer
            // and the layer above (lightUp); the own-layer centre is never read because it is the
            // block being meshed.
            ushort lightDown1;ushort lightDown2;ushort lightDown3;
            ushort lightDown4;ushort lightDown5;ushort lightDown6;
            ushort lightDown7;ushort lightDown8;ushort lightDown9;
            ushort light1;ushort light2;ushort light3;
            ushort light4;               ushort light6;
            ushort light7;ushort light8;ushort light9;
            ushort lightUp1;ushort lightUp2;ushort lightUp3;
            ushort lightUp4;ushort lightUp5;ushort lightUp6;
            ushort lightUp7;ushort lightUp8;ushort lightUp9;
            byte blockType;byte blockType2;
            uint light;

            // Walks 16 layers, then x and z across the centre column; the loop order only decides
            // the order of quads in the buffers, since no face depends on another.
            for (;y < yEnd; y++)
            {
                // Each layer of a column array holds 256 entries, 16 x-rows of 16 z-cells, so y <<
                // 8 is where the layer starts.
                layerKey = y << 8;
                // Offset to the same cell one layer up. At y = 127 it is 0, so "above" reads the
                // block's own non-translucent type, and the top face of that layer is never
                // emitted.
                blockKeyW0 = (y < 127) ? 256 : 0;
                // Offset one layer down; it is 0 at y = 0, so nothing is read below the column,
                // and the bottom face of layer 0 is skipped the same way.
                blockKeyDecr = (y > 0) ? -256 : 0;
                // x and z run 16..31, so the block lies in the centre column (x >> 4 = 1), while x
                // - 1 = 15 and x + 1 = 32 still land in neighbour columns 0 and 2 of the lookup
                // grid.
                for (int x = 16; x < 32; x++)
                {
                    for (int z = 16; z < 32; z++)
                    {
                        // Example: x = 16, z = 31 gives (1 << 2) + 1 = 5, the centre column.
                        lookupKey = ((x >> 4) << 2) + (z >> 4);
                        // Example: x = 18, z = 31 on y = 3 gives (2 << 4) + 15 + 768 = 815.
                        blockKey = ((x & 15) << 4) + (z & 15) + layerKey;
                        blockType = _vTypes[lookupKey][blockKey];

                        // Only blocks whose type is not translucent get faces here; translucent
                        // cube types are meshed by FillChunkGlass.
                        if (!VertexLightProcessor._translucentTypes[blockType])
                        {
                            // Type t owns uvs[(t - 1) * 24] through uvs[(t - 1) * 24 + 23]; for
                            // example, type 3 starts at 48.
                            int uvOffset = (blockType - 1) * 24;

                            // Column slot for each neighbour: at x = 16, x - 1 gives 15 >> 4 = 0,
                            // the lower-x column, and at x = 31, x + 1 gives 32 >> 4 = 2, so edge
                            // blocks read across into the adjacent column.
                            key1W1 = ((x - 1 >> 4) << 2) + (z - 1 >> 4);
                            key2W1 = ((x - 1 >> 4) << 2) + (z >> 4);
                            key3W1 = ((x - 1 >> 4) << 2) + (z + 1 >> 4);
                            key4W1 = ((x >> 4) << 2) + (z - 1 >> 4);
                            key6W1 = ((x >> 4) << 2) + (z + 1 >> 4);
                            key7W1 = ((x + 1 >> 4) << 2) + (z - 1 >> 4);
                            key8W1 = ((x + 1 >> 4) << 2) + (z >> 4);
                            key9W1 = ((x + 1 >> 4) << 2) + (z + 1 >> 4);

                            // Cell index inside that column: & 15 wraps the coordinate into 0..15,
                            // so x - 1 = 15 becomes row 15 of column 0, and x + 1 = 32 becomes row
                            // 0 of column 2.
                            index1 = ((x - 1 & 15) << 4) + (z - 1 & 15) + layerKey;
                            index2 = ((x - 1 & 15) << 4) + (z & 15) + layerKey;
                            index3 = ((x - 1 & 15) << 4) + (z + 1 & 15) + layerKey;
                            index4 = ((x & 15) << 4) + (z - 1 & 15) + layerKey;
                            index6 = ((x & 15) << 4) + (z + 1 & 15) + layerKey;
                            index7 = ((x + 1 & 15) << 4) + (z - 1 & 15) + layerKey;
                            index8 = ((x + 1 & 15) << 4) + (z & 15) + layerKey;
                            index9 = ((x + 1 & 15) << 4) + (z + 1 & 15) + layerKey;

                            // Lights one layer down; on layer 0, blockKeyDecr is 0, so these
                            // repeat the own-layer values.
                            lightDown1 = _lights[key1W1][index1 + blockKeyDecr];
                            lightDown2 = _lights[key2W1][index2 + blockKeyDecr];
                            lightDown3 = _lights[key3W1][index3 + blockKeyDecr];
                            lightDown4 = _lights[key4W1][index4 + blockKeyDecr];
                            lightDown5 = _lights[lookupKey][blockKey + blockKeyDecr];
                            lightDown6 = _lights[key6W1][index6 + blockKeyDecr];
                            lightDown7 = _lights[key7W1][index7 + blockKeyDecr];
                            lightDown8 = _lights[key8W1][index8 + blockKeyDecr];
                            lightDown9 = _lights[key9W1][index9 + blockKeyDecr];

                            // Own-layer lights of the eight surrounding cells feed the side faces;
                            // each side corner mixes two of these with two from the layer above or
                            // below.
                            light1 = _lights[key1W1][index1];
                            light2 = _lights[key2W1][index2];
                            light3 = _lights[key3W1][index3];
                            light4 = _lights[key4W1][index4];
                            light6 = _lights[key6W1][index6];
                            light7 = _lights[key7W1][index7];
                            light8 = _lights[key8W1][index8];
                            light9 = _lights[key9W1][index9];

                            // Lights one layer up, falling back to the own layer at y = 127
                            // because blockKeyW0 is 0 there.
                            lightUp1 = _lights[key1W1][index1 + blockKeyW0];
                            lightUp2 = _lights[key2W1][index2 + blockKeyW0];
                            lightUp3 = _lights[key3W1][index3 + blockKeyW0];
                            lightUp4 = _lights[key4W1][index4 + blockKeyW0];
                            lightUp5 = _lights[lookupKey][blockKey + blockKeyW0];
                            lightUp6 = _lights[key6W1][index6 + blockKeyW0];
                            lightUp7 = _lights[key7W1][index7 + blockKeyW0];
                            lightUp8 = _lights[key8W1][index8 + blockKeyW0];
                            lightUp9 = _lights[key9W1][index9 + blockKeyW0];

                            //Top
                            blockType2 = _vTypes[lookupKey][blockKey + blockKeyW0];
                            // Top face (face 0) is emitted when the cell directly above has a
                            // translucent type.
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            { 
                                // Each top corner averages the four cells above the block that
                                // touch it; this vertex sits at (x + 1, z), shared by cells 4, 5,
                                // 7 and 8 of the layer above.
                                light = AverageLight(lightUp4, lightUp5, lightUp7, lightUp8);
                                // Packs the z offset into bits 0–7, the height into bits 8–15, the
                                // x offset into bits 16–23 and a face number into the top byte (0
                                // for top). Example: x = 20, z = 17, y = baseY + 3 gives 1 + (4 <<
                                // 8) + (5 << 16) = 328705.
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16));
                                ms_verts[offset].Light.PackedValue = light;
                                // The four top corners take the type's first four UV entries, in
                                // the same vertex order.
                                ms_verts[offset].Texture = uvs[uvOffset];

                                light = AverageLight(lightUp1, lightUp2, lightUp4, lightUp5);
                                // Corner (x, z) on top is shared by cells 1, 2, 4 and 5 above; the
                                // next two corners move to z + 1, giving cells 2, 3, 5, 6 and then
                                // 5, 6, 8, 9.
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16));
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 1];

                                light = AverageLight(lightUp2, lightUp3, lightUp5, lightUp6);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16));
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 2];

                                light = AverageLight(lightUp5, lightUp6, lightUp8, lightUp9);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16));
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 3];

                                // Two triangles, (0,1,2) and (0,2,3), share the diagonal from
                                // corner 0 to corner 2; every face uses this pattern, so each
                                // face's corner order sets its winding.
                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                // Advancing only after a face is written keeps offset and
                                // indexOffset pointing at the next free slots.
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 1, toward x + 1: the neighbour tested is cell 8 on the block's
                            // layer.
                            blockType2 = _vTypes[key8W1][index8];
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            {
                                // Side corners average the cells just outside the face; for this
                                // corner at (x + 1, y, z), those are cells 7 and 8 on the block's
                                // layer and on the layer below.
                                light = AverageLight(light7, light8, lightDown7, lightDown8);
                                // 16777216 is 1 << 24, putting face number 1 in the top byte.
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 4];

                                // Upper corners of a side face swap the lower layer for the upper
                                // one: here, cells 7 and 8 on the layer above and on the block's
                                // layer.
                                light = AverageLight(lightUp7, lightUp8, light7, light8);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 5];

                                light = AverageLight(lightUp8, lightUp9, light8, light9);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 6];

                                light = AverageLight(light8, light9, lightDown8, lightDown9);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 7];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 2, toward z + 1, tests cell 6; its corners lie on the z + 1
                            // plane, and the top byte is 2 (33554432 = 2 << 24).
                            blockType2 = _vTypes[key6W1][index6];
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            {
                                // Corner (x + 1, y, z + 1) blends cells 9 and 6 on the own and
                                // lower layers, the two outside cells touching that edge.
                                light = AverageLight(light9, light6, lightDown9, lightDown6);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 33554432);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 8];

                                light = AverageLight(lightUp9, lightUp6, light9, light6);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 33554432);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 9];

                                light = AverageLight(lightUp6, lightUp3, light6, light3);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16) + 33554432);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 10];

                                light = AverageLight(light6, light3, lightDown6, lightDown3);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 33554432);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 11];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            //Bottom
                            blockType2 = _vTypes[lookupKey][blockKey + blockKeyDecr];
                            // Bottom face (face 3, 50331648 = 3 << 24) is emitted when the cell
                            // directly below is translucent; its corners sit at height y - baseY
                            // and blend lights from the layer below.
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            {
                                // Corner (x, z) under the block touches cells 1, 2, 4 and 5 of the
                                // lower layer.
                                light = AverageLight(lightDown4, lightDown5, lightDown1, lightDown2);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 50331648);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 12];

                                light = AverageLight(lightDown7, lightDown8, lightDown4, lightDown5);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 50331648);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 13];

                                light = AverageLight(lightDown8, lightDown9, lightDown5, lightDown6);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 50331648);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 14];

                                light = AverageLight(lightDown5, lightDown6, lightDown2, lightDown3);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 50331648);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 15];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 4 (67108864 = 4 << 24) faces x - 1 and tests cell 2; its
                            // corners lie on the x plane and blend cells 1, 2 and 3 across the
                            // three layers.
                            blockType2 = _vTypes[key2W1][index2];
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            {
                                light = AverageLight(light3, light2, lightDown3, lightDown2);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 16];

                                light = AverageLight(lightUp3, lightUp2, light3, light2);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 17];

                                light = AverageLight(lightUp2, lightUp1, light2, light1);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 18];

                                light = AverageLight(light2, light1, lightDown2, lightDown1);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 19];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 5 (83886080 = 5 << 24) faces z - 1 and tests cell 4; its
                            // corners lie on the z plane and blend cells 1, 4 and 7.
                            blockType2 = _vTypes[key4W1][index4];
                            if (VertexLightProcessor._translucentTypes[blockType2])
                            {
                                light = AverageLight(light1, light4, lightDown1, lightDown4);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 83886080);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 20];

                                light = AverageLight(lightUp1, lightUp4, light1, light4);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16) + 83886080);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 21];

                                light = AverageLight(lightUp4, lightUp7, light4, light7);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 83886080);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 22];

                                light = AverageLight(light4, light7, lightDown4, lightDown7);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 83886080);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 23];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }
                        }
                    }
                }
            }



            // The old buffers are disposed and cleared before the empty check, so a chunk that has
            // lost all its faces ends with no face buffers at all.
            if (chunk.VertexFaceBuffer != null)
            {
                chunk.VertexFaceBuffer.Dispose();
                chunk.VertexFaceBuffer = null;
            }

            if (chunk.IndexFaceBuffer != null)
            {
                chunk.IndexFaceBuffer.Dispose();
                chunk.IndexFaceBuffer = null;
            }
            // VBSize is reset only here; FillChunkGlass adds its sizes on top without resetting,
            // so the total covers both meshes when this method runs first.
            chunk.VBSize = 0;

            // With no faces, nothing is uploaded, and the return value depends on whether
            // chunk.renderVertexFaceBuffer is set, not on the buffers just disposed.
            if (indexOffset == 0)
            {
                if(chunk.renderVertexFaceBuffer != null) return true;
                return false;
            }

            // Sized to exactly offset vertices, so the buffer holds only the filled prefix of
            // ms_verts; WriteOnly means the data is not read back.
            chunk.VertexFaceBuffer = new VertexBuffer(graphics, VertexVOXPositionLightTexture.VertexDeclaration, offset,
                BufferUsage.WriteOnly);
            // Copies ms_verts[0..offset) to the GPU, after which the scratch array is free for the
            // next call.
            chunk.VertexFaceBuffer.SetData(ms_verts, 0, offset);
            // Size bookkeeping counts 12 bytes per vertex and 2 bytes per index.
            chunk.VBSize += offset*12;

            // 16-bit indices match the ushort vertex numbers written into ms_indices.
            chunk.IndexFaceBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits,
                                                indexOffset, BufferUsage.WriteOnly);
            chunk.IndexFaceBuffer.SetData(ms_indices, 0, indexOffset);
            chunk.VBSize += indexOffset * 2;

            return true;
        }





        /// <summary>
        /// Meshes translucent, non-model cube blocks into the chunk's glass buffers. Unlike
        /// FillChunk, it draws a face whenever the neighbour is empty, a model or any other type,
        /// so only faces between two blocks of the same type are hidden. It shares the scratch
        /// arrays, lookups, corner lighting and face layout with FillChunk.
        /// </summary>
        public bool FillChunkGlass(GraphicsDevice graphics, VDataManager data, VChunk chunk)
        {
            // Reloads the same lookups as FillChunk, so this method's reads do not depend on state
            // left by an earlier call.
            data.FillVBufferLookups(ref _vTypes, ref _lights, ref _radiation, ref vlocks, chunk.Parent);
            
            ushort offset = 0;
            int indexOffset = 0;

            int lookupKey;
            int blockKey;
            int layerKey;
            int blockKeyW0;
            int blockKeyDecr;
            int y, yEnd, baseY;
            NormalizedShort2[] uvs = TerrainSystem.VET_TerrainSystem._blockFaceMapper.FaceUVs;
            y = (int)chunk.Position.Y;
            yEnd = y + 16;
            baseY = y;

            int key1W1; int key2W1; int key3W1;
            int key4W1; int key6W1;
            int key7W1; int key8W1; int key9W1;
            int index1; int index2; int index3;
            int index4; int index6;
            int index7; int index8; int index9;

            ushort lightDown1; ushort lightDown2; ushort lightDown3;
            ushort lightDown4; ushort lightDown5; ushort lightDown6;
            ushort lightDown7; ushort lightDown8; ushort lightDown9;
            ushort light1; ushort light2; ushort light3;
            ushort light4; ushort light6;
            ushort light7; ushort light8; ushort light9;
            ushort lightUp1; ushort lightUp2; ushort lightUp3;
            ushort lightUp4; ushort lightUp5; ushort lightUp6;
            ushort lightUp7; ushort lightUp8; ushort lightUp9;
            byte blockType; byte blockType2;
            uint light;

            // Same traversal as FillChunk: absolute layers y for lookups, with x and z running
            // 16..31 in the centre column.
            for (; y < yEnd; y++)
            {
                layerKey = y << 8;
                blockKeyW0 = (y < 127) ? 256 : 0;
                blockKeyDecr = (y > 0) ? -256 : 0;
                for (int x = 16; x < 32; x++)
                {
                    for (int z = 16; z < 32; z++)
                    {
                        lookupKey = ((x >> 4) << 2) + (z >> 4);
                        blockKey = ((x & 15) << 4) + (z & 15) + layerKey;
                        blockType = _vTypes[lookupKey][blockKey];

                        // Type 0 is excluded, which keeps uvOffset non-negative. Models are
                        // excluded because they are not drawn as cubes here.
                        // A block is only built while the scratch arrays still have room for all
                        // six of its quads (24 vertices).
                        if (VertexLightProcessor._translucentTypes[blockType] && blockType != 0 && !VertexLightProcessor._isModel[blockType] && offset <= ms_verts.Length - 24)
                        {
                            // Type 0 never reaches this line, so the offset is at least 0; each
                            // type's 24 UV entries follow the same face order as in FillChunk.
                            int uvOffset = (blockType - 1) * 24;

                            key1W1 = ((x - 1 >> 4) << 2) + (z - 1 >> 4);
                            key2W1 = ((x - 1 >> 4) << 2) + (z >> 4);
                            key3W1 = ((x - 1 >> 4) << 2) + (z + 1 >> 4);
                            key4W1 = ((x >> 4) << 2) + (z - 1 >> 4);
                            key6W1 = ((x >> 4) << 2) + (z + 1 >> 4);
                            key7W1 = ((x + 1 >> 4) << 2) + (z - 1 >> 4);
                            key8W1 = ((x + 1 >> 4) << 2) + (z >> 4);
                            key9W1 = ((x + 1 >> 4) << 2) + (z + 1 >> 4);

                            index1 = ((x - 1 & 15) << 4) + (z - 1 & 15) + layerKey;
                            index2 = ((x - 1 & 15) << 4) + (z & 15) + layerKey;
                            index3 = ((x - 1 & 15) << 4) + (z + 1 & 15) + layerKey;
                            index4 = ((x & 15) << 4) + (z - 1 & 15) + layerKey;
                            index6 = ((x & 15) << 4) + (z + 1 & 15) + layerKey;
                            index7 = ((x + 1 & 15) << 4) + (z - 1 & 15) + layerKey;
                            index8 = ((x + 1 & 15) << 4) + (z & 15) + layerKey;
                            index9 = ((x + 1 & 15) << 4) + (z + 1 & 15) + layerKey;

                            lightDown1 = _lights[key1W1][index1 + blockKeyDecr];
                            lightDown2 = _lights[key2W1][index2 + blockKeyDecr];
                            lightDown3 = _lights[key3W1][index3 + blockKeyDecr];
                            lightDown4 = _lights[key4W1][index4 + blockKeyDecr];
                            lightDown5 = _lights[lookupKey][blockKey + blockKeyDecr];
                            lightDown6 = _lights[key6W1][index6 + blockKeyDecr];
                            lightDown7 = _lights[key7W1][index7 + blockKeyDecr];
                            lightDown8 = _lights[key8W1][index8 + blockKeyDecr];
                            lightDown9 = _lights[key9W1][index9 + blockKeyDecr];

                            light1 = _lights[key1W1][index1];
                            light2 = _lights[key2W1][index2];
                            light3 = _lights[key3W1][index3];
                            light4 = _lights[key4W1][index4];
                            light6 = _lights[key6W1][index6];
                            light7 = _lights[key7W1][index7];
                            light8 = _lights[key8W1][index8];
                            light9 = _lights[key9W1][index9];

                            lightUp1 = _lights[key1W1][index1 + blockKeyW0];
                            lightUp2 = _lights[key2W1][index2 + blockKeyW0];
                            lightUp3 = _lights[key3W1][index3 + blockKeyW0];
                            lightUp4 = _lights[key4W1][index4 + blockKeyW0];
                            lightUp5 = _lights[lookupKey][blockKey + blockKeyW0];
                            lightUp6 = _lights[key6W1][index6 + blockKeyW0];
                            lightUp7 = _lights[key7W1][index7 + blockKeyW0];
                            lightUp8 = _lights[key8W1][index8 + blockKeyW0];
                            lightUp9 = _lights[key9W1][index9 + blockKeyW0];

                            //Top
                            blockType2 = _vTypes[lookupKey][blockKey + blockKeyW0];
                            // Top face of a glass block is drawn unless the block above has the
                            // same type; at y = 127, blockKeyW0 is 0, the cell above is the block
                            // itself, and the face is skipped.
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(lightUp4, lightUp5, lightUp7, lightUp8);
                                // Position and light packing are identical to FillChunk's top
                                // face, so both meshes share one vertex layout.
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16));
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset];

                                light = AverageLight(lightUp1, lightUp2, lightUp4, lightUp5);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16));
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 1];

                                light = AverageLight(lightUp2, lightUp3, lightUp5, lightUp6);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16));
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 2];

                                light = AverageLight(lightUp5, lightUp6, lightUp8, lightUp9);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16));
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 3];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 1, toward x + 1, is hidden only against a neighbour of the same
                            // type. Example: type 5 beside type 5 hides it, while type 5 beside 0
                            // or type 7 draws it.
                            blockType2 = _vTypes[key8W1][index8];
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(light7, light8, lightDown7, lightDown8);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 4];

                                light = AverageLight(lightUp7, lightUp8, light7, light8);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 5];

                                light = AverageLight(lightUp8, lightUp9, light8, light9);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 6];

                                light = AverageLight(light8, light9, lightDown8, lightDown9);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 16777216);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 7];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 2, toward z + 1, tests cell 6, as in FillChunk.
                            blockType2 = _vTypes[key6W1][index6];
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(light9, light6, lightDown9, lightDown6);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 33554432);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 8];

                                light = AverageLight(lightUp9, lightUp6, light9, light6);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 33554432);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 9];

                                light = AverageLight(lightUp6, lightUp3, light6, light3);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16) + 33554432);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 10];

                                light = AverageLight(light6, light3, lightDown6, lightDown3);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 33554432);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 11];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            //Bottom
                            blockType2 = _vTypes[lookupKey][blockKey + blockKeyDecr];
                            // Bottom face; at y = 0, blockKeyDecr is 0, so the block compares with
                            // itself and the face is skipped.
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(lightDown4, lightDown5, lightDown1, lightDown2);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 50331648);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 12];

                                light = AverageLight(lightDown7, lightDown8, lightDown4, lightDown5);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 50331648);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 13];

                                light = AverageLight(lightDown8, lightDown9, lightDown5, lightDown6);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 + 1 << 16) + 50331648);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 14];

                                light = AverageLight(lightDown5, lightDown6, lightDown2, lightDown3);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 50331648);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 15];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 4, toward x - 1, tests cell 2 and uses UV entries 16..19, as in
                            // FillChunk.
                            blockType2 = _vTypes[key2W1][index2];
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(light3, light2, lightDown3, lightDown2);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 16];

                                light = AverageLight(lightUp3, lightUp2, light3, light2);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + 1 + (y - baseY + 1 << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 17];

                                light = AverageLight(lightUp2, lightUp1, light2, light1);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 18];

                                light = AverageLight(light2, light1, lightDown2, lightDown1);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 67108864);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 19];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }

                            // Face 5, toward z - 1, tests cell 4 and uses UV entries 20..23, the
                            // last of the type's 24.
                            blockType2 = _vTypes[key4W1][index4];
                            if (VertexLightProcessor._isModel[blockType2] || blockType2 == 0 || blockType2 != blockType)
                            {
                                light = AverageLight(light1, light4, lightDown1, lightDown4);
                                ms_verts[offset].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 << 16) + 83886080);
                                ms_verts[offset].Light.PackedValue = light;
                                ms_verts[offset].Texture = uvs[uvOffset + 20];

                                light = AverageLight(lightUp1, lightUp4, light1, light4);
                                ms_verts[offset + 1].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 << 16) + 83886080);
                                ms_verts[offset + 1].Light.PackedValue = light;
                                ms_verts[offset + 1].Texture = uvs[uvOffset + 21];

                                light = AverageLight(lightUp4, lightUp7, light4, light7);
                                ms_verts[offset + 2].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY + 1 << 8) + (x - 16 + 1 << 16) + 83886080);
                                ms_verts[offset + 2].Light.PackedValue = light;
                                ms_verts[offset + 2].Texture = uvs[uvOffset + 22];

                                light = AverageLight(light4, light7, lightDown4, lightDown7);
                                ms_verts[offset + 3].Pos_w.PackedValue = (uint)(z - 16 + (y - baseY << 8) + (x - 16 + 1 << 16) + 83886080);
                                ms_verts[offset + 3].Light.PackedValue = light;
                                ms_verts[offset + 3].Texture = uvs[uvOffset + 23];

                                ms_indices[indexOffset] = offset;
                                ms_indices[indexOffset + 1] = (ushort)(offset + 1);
                                ms_indices[indexOffset + 2] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 3] = offset;
                                ms_indices[indexOffset + 4] = (ushort)(offset + 2);
                                ms_indices[indexOffset + 5] = (ushort)(offset + 3);
                                offset += 4;
                                indexOffset += 6;
                            }
                        }
                    }
                }
            }



            // Only the glass buffers are replaced here; the buffers built by FillChunk are left as
            // they are.
            if (chunk.VertexFaceBufferGlass != null)
            {
                chunk.VertexFaceBufferGlass.Dispose();
                chunk.VertexFaceBufferGlass = null;
            }

            if (chunk.IndexFaceBufferGlass != null)
            {
                chunk.IndexFaceBufferGlass.Dispose();
                chunk.IndexFaceBufferGlass = null;
            }

            // With no glass faces, the return value depends on whether
            // chunk.renderVertexFaceBufferGlass is set.
            if (indexOffset == 0)
            {
                if(chunk.renderVertexFaceBufferGlass != null) return true;
                return false;
            }

            // Sized to offset vertices; the per-block capacity test admits a block only at offset
            // ≤ 49128, so offset never passes 49152.
            chunk.VertexFaceBufferGlass = new VertexBuffer(graphics, VertexVOXPositionLightTexture.VertexDeclaration, offset,
                BufferUsage.WriteOnly);
            chunk.VertexFaceBufferGlass.SetData(ms_verts, 0, offset);
            // Adds onto the size recorded by FillChunk, at the same 12 bytes per vertex and 2 per
            // index.
            chunk.VBSize += offset * 12;

            chunk.IndexFaceBufferGlass = new IndexBuffer(graphics, IndexElementSize.SixteenBits,
                                                indexOffset, BufferUsage.WriteOnly);
            // Uploads only the filled index prefix; the rest of ms_indices holds data from earlier
            // calls.
            chunk.IndexFaceBufferGlass.SetData(ms_indices, 0, indexOffset);
            chunk.VBSize += indexOffset * 2;

            // True whenever glass geometry was uploaded.
            return true;
        }
    }
}
