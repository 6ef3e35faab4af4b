/*
 * Computes per-voxel light and radiation levels for one 16×16×128 column and the eight columns
 * around it, held as flat arrays indexed x + z·16 + y·256. A light value packs red, green, blue
 * and sun into four 4-bit fields, and radiation is a separate byte per voxel. PropInternal gets
 * the neighbourhood buffers, then either runs a full pass or replays the queued voxel edits. A
 * full pass seeds the sky, radioactive sources, sun and coloured sources and spreads each by
 * breadth-first flood fill, losing one level per step. An edit clears the affected spread,
 * collects the still-lit border as seeds and floods again. Both paths flag touched 16-high chunks
 * in _dirty and copy the flags onto the chunks at the end, and SetLookups must run first because
 * every test reads its static tables.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.World;
using Prilerel.TerrainSystem;

namespace Prilerel.RenderProcessors
{
    /// <summary>
    /// Instances own the scratch queues and the neighbourhood buffer references that are refilled
    /// on each call; the per-type lookup tables are static and shared by every instance.
    /// </summary>
    public class VertexLightProcessor
    {
        /// <summary>
        /// Fields of one ushort light value, red in the top nibble down to sun in the lowest, each
        /// 0–15. Channels are compared and replaced under these masks without touching the others;
        /// for example 0x3A0F holds red 3, green 10, blue 0 and sun 15.
        /// </summary>
        public const ushort RED_MASK        = 0b1111_0000_0000_0000;
        public const ushort GREEN_MASK      = 0b0000_1111_0000_0000;
        public const ushort BLUE_MASK       = 0b0000_0000_1111_0000;
        public const ushort SUN_MASK        = 0b0000_0000_0000_1111;

        /// <summary>
        /// Radiation level 3; SetLightHeights writes the same number literally above the radiation
        /// height, and SeedRadPropQueue_SetVoxel records this value as the pre-clear radiation of
        /// column entries.
        /// </summary>
        public const byte RADIATION_AIR = 3;

        /// <summary>
        /// Per-type lookups copied by SetLookups and indexed by the byte type read from _vTypes:
        /// _translucentTypes lets light through, _radiationTranslucentTypes lets radiation through,
        /// _isLight marks emitters and _radioActivity gives a source's radiation level, 0 meaning
        /// none.
        /// </summary>
        public static bool[] _translucentTypes;
        public static bool[] _radiationTranslucentTypes;
        public static bool[] _isLight;
        public static bool[] _isModel;
        public static ushort[] _lightColors;
        public static byte[] _radioActivity;

        /// <summary>
        /// Shared flood-fill queue of (slot, voxel index) pairs. Entries are never removed, so
        /// after a pass indices 0.._queueEnd still list every voxel that was seeded or raised, and
        /// MarkDirtyChunks walks exactly that range.
        /// </summary>
        ushort[] _lightQueue = new ushort[294912];
        ushort[] _dirtySeedQueue = new ushort[202752];
        /// <summary>
        /// Read and write positions in _lightQueue, counted in array elements and stepping by 2;
        /// the seeding routines reset both to 0 before writing.
        /// </summary>
        int _queueStart;
        int _queueEnd;
        /// <summary>
        /// Read and write positions in _dirtySeedQueue, stepping by 3 because each entry is a
        /// (slot, voxel index, value before clearing) triple.
        /// </summary>
        int _queueStartDirty;
        int _queueEndDirty;

        /// <summary>
        /// Neighbourhood buffers in a 4×4 grid of slots addressed (slot z &lt;&lt; 2) + slot x, so
        /// a coordinate modX in 0–47 maps to slot column modX &gt;&gt; 4 by shifts alone. The code
        /// treats slot 5 (z 1, x 1) as the column being processed.
        /// </summary>
        byte[][] _vTypes = new byte[4 * 4][];
        ushort[][] _lights = new ushort[4 * 4][];
        byte[][] _radiation = new byte[4 * 4][];
        /// <summary>
        /// VLockData of each slot; PromoteDirtyChunks uses it to reach the Chunks whose Dirty flag
        /// it sets.
        /// </summary>
        VLockData[] vlocks = new VLockData[4 * 4];
        /// <summary>
        /// One flag per 16-high chunk of each slot (8 chunks cover y 0–127). Only the nine slots
        /// whose row and column are 0–2 get arrays, so every slot index written here must lie in
        /// that 3×3 block.
        /// </summary>
        bool[][] _dirty = new bool[4 * 4][];

        /// <summary>
        /// Reused across calls: PopSetVoxelCommands fills it and PropInternal clears it after the
        /// commands are applied.
        /// </summary>
        List<SetVoxelCommand> _tmpVoxCommands = new List<SetVoxelCommand>();


        /// <summary>
        /// Allocates dirty flags for the 3×3 block only, with i as slot row and j as slot column,
        /// which gives slots 0, 1, 2, 4, 5, 6, 8, 9 and 10.
        /// </summary>
        public VertexLightProcessor() {
            for(int i = 0; i < 3; i++) {
                for(int j = 0; j < 3; j++) {
                    _dirty[i * 4 + j] = new bool[8];
                }
            }
        }

        /// <summary>
        /// Resets the nine allocated flag arrays at the start of each PropInternal, so the flags
        /// promoted at the end come only from this call.
        /// </summary>
        void ClearDirty() {
            for(int i = 0; i < 3; i++) {
                for(int j = 0; j < 3; j++) {
                    Array.Clear(_dirty[i * 4 + j], 0, 8);
                }
            }
        }

        /// <summary>
        /// For each pair written to _lightQueue in the current pass, flags the chunks holding y -
        /// 1, y and y + 1 in each of the 3×3 columns around the voxel. The same chunk can be
        /// flagged several times, which is harmless.
        /// </summary>
        void MarkDirtyChunks() {
            for(int j = 0; j < _queueEnd; j += 2) {
                int vlock = _lightQueue[j];
                int vox = _lightQueue[j + 1];

                // Rebuilds slot-grid coordinates from slot and index: slot 5 with vox 4643 (x 3, z
                // 2, y 18) gives modX 3 + 16 = 19 and modZ 2 + 16 = 18.
                int modX = (vox & 0b0000_0000_0000_1111) + ((vlock & 3) << 4);
                int voxY = vox >> 8;                                   
                int modZ = ((vox >> 4) & 0b1111) + ((vlock >> 2) << 4);
                
                // Entries are expected to have y ≥ 1, since (0 - 1) >> 4 is -1. For y 16 the
                // chunks are 0 for y - 1 and 1 for y and y + 1.
                int chunkY = (voxY - 1) >> 4;
                for(int i = -1; i <= 1; i++) {
                    for(int k = -1; k <= 1; k++) {
                        // A step past a slot edge moves into the next slot: modZ 18 with modX 16
                        // and k = -1 gives (18 >> 4 << 2) + (15 >> 4) = 4 + 0 = slot 4 rather than
                        // 5.
                        int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                        _dirty[neighVlock][chunkY] = true;
                    }
                }

                chunkY = voxY >> 4;                                            
                for(int i = -1; i <= 1; i++) {
                    for(int k = -1; k <= 1; k++) {
                        int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                        _dirty[neighVlock][chunkY] = true;
                    }
                }

                chunkY = (voxY + 1) >> 4;
                // Only y = 127 reaches this bound, because (127 + 1) >> 4 = 8 lies past the eight
                // flags.
                if(chunkY < 8) {
                    for(int i = -1; i <= 1; i++) {
                        for(int k = -1; k <= 1; k++) {
                            int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                            _dirty[neighVlock][chunkY] = true;
                        }
                    }
                }
            }       // for j
        }

        /// <summary>
        /// Flags chunks the way MarkDirtyChunks does, but only for removal-queue voxels whose value
        /// after the refill differs from the recorded one, so a clear that the refill fully
        /// restores flags nothing. Light comparisons use the whole ushort; between recording and
        /// testing only the processed channel is changed, so only that channel can make them
        /// differ.
        /// </summary>
        void TestDirtyVlocks_DirtyQueue(bool radiation = false) {
            for(int j = 0; j < _queueEndDirty; j += 3) {
                int vlock = _dirtySeedQueue[j];
                int vox = _dirtySeedQueue[j + 1];

                // Slot j+2 holds the light (with radiation set, the radiation) value before
                // clearing. If the refill puts back the same value, the look has not changed.
                if((radiation ? _radiation[vlock][vox] : _lights[vlock][vox]) != _dirtySeedQueue[j + 2]) {
                    int modX = (vox & 0b0000_0000_0000_1111) + ((vlock & 3) << 4);
                    int voxY = vox >> 8;
                    int modZ = ((vox >> 4) & 0b1111) + ((vlock >> 2) << 4);

                    int chunkY = (voxY - 1) >> 4;
                    for(int i = -1; i <= 1; i++) {
                        for(int k = -1; k <= 1; k++) {
                            int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                            _dirty[neighVlock][chunkY] = true;
                        }
                    }

                    chunkY = voxY >> 4;
                    for(int i = -1; i <= 1; i++) {
                        for(int k = -1; k <= 1; k++) {
                            int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                            _dirty[neighVlock][chunkY] = true;
                        }
                    }

                    chunkY = (voxY + 1) >> 4;
                    if(chunkY < 8) {
                        for(int i = -1; i <= 1; i++) {
                            for(int k = -1; k <= 1; k++) {
                                int neighVlock = (((modZ + i) >> 4) << 2) + ((modX + k) >> 4);

                                _dirty[neighVlock][chunkY] = true;
                            }
                        }
                    }
                }   // if light != seed
            }   // for j
        }   

        /// <summary>
        /// Flags every chunk in the 3×3×3 block around (x, y, z), given in slot-grid coordinates
        /// (16–31 inside slot 5). The edit helpers call it first, so the chunks around a changed
        /// voxel are flagged even when no light value moves.
        /// </summary>
        void DirtyNeighbors(int x, int y, int z)
        {
            for(int i = -1; i <= 1; i++) {
                for(int j = -1; j <= 1; j++) {
                    for(int k = -1; k <= 1; k++) {
                        int neighVlock = (((z + j) >> 4) << 2) + ((x + k) >> 4);
                        int yy = (y + i) >> 4;

                        // Only the upper bound is checked here: y + 1 = 128 would give chunk 8.
                        if(yy < 8) {
                            _dirty[neighVlock][yy] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies local flags onto the slot chunks. It only ever sets Dirty to true, so a flag
        /// raised elsewhere is never cleared here.
        /// </summary>
        void PromoteDirtyChunks() {
            for(int i = 0; i < 3; i++) {
                for(int j = 0; j < 3; j++) {
                    for(int k = 0; k < 8; k++) {
                        if(_dirty[i * 4 + j][k]) {
                            vlocks[i * 4 + j].Chunks[k].Dirty = true;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Stores the codex arrays in statics shared by all instances. SetLightHeights and every
        /// pass index them without null checks, so this must run first.
        /// </summary>
        public static void SetLookups(VoxelTypeCodex codex) {
            _translucentTypes = codex.Translucent;
            _radiationTranslucentTypes = codex.RadiationTranslucent;
            _radioActivity = codex.RadioActivity;
            _isLight = codex.IsLight;
            _isModel = codex.IsModel;
            _lightColors = codex.LightColor;
        }

        /// <summary>
        /// Initial sky pass for one column. For each x = i, z = j it walks down from y 127. Voxels
        /// above the first non-zero type get radiation 3, and that voxel becomes the radiation
        /// height. Voxels above the first non-translucent type get sun 15, and that voxel becomes
        /// the terrain height.
        /// </summary>
        public static void SetLightHeights(VLockData vlock) {
            byte[] vd = vlock.VoxelData;
            ushort[] ld = vlock.LightData;
            byte[] rd = vlock.RadiationData;

            for(int i = 0; i < 16; i++) {
                for (int j = 0; j < 16; j++) {
                    bool radPassed = false;
                    // Starts at the top of the column and drops 256 per step; for example i 3, j 2
                    // gives 3 + 32 + 32512 = 32547.
                    int vox = (j << 4) + i + 256 * 127;
                    for (int y = 127; y >= 0; y--) {
                        if(!radPassed) {
                            if(vd[vox] != 0) {
                                vlock.SetRadiationHeight(i, j, y);
                                radPassed = true;
                            }
                            else {
                                rd[vox] = 3;
                            }
                        }

                        // This runs after the radiation check on the same voxel, so a first
                        // non-zero voxel that is also opaque gets both heights at the same y. The
                        // break ends the radiation walk too, and the height voxel itself is left
                        // unlit. A column that is all translucent type 0 down to y 0 records
                        // neither height.
                        if(!_translucentTypes[vd[vox]]) {
                            vlock.SetTerrainHeight(i, j, y);
                            break;
                        }

                        // Assigns the whole ushort: sun 15 and red, green and blue 0, overwriting
                        // any colour held before.
                        ld[vox] = 15;

                        vox -= 256;
                    }
                }
            }
        }


        // internal vertex light prop
        public void PropInternal(VDataManager data, VLockData vd) {
            // Fills the slot buffers for vd's neighbourhood; every later step reads and writes
            // only through them.
            data.FillVBufferLookups(ref _vTypes, ref _lights, ref _radiation, ref vlocks, vd);
            ClearDirty();

            // A column not yet lit gets the full pass, and a lit one only replays the edits queued
            // since the last call.
            if(!vd.IsLit) {
                PropLightPass(data, vd);
            }
            else {        // Process any SetVoxel commands
                vd.PopSetVoxelCommands(ref _tmpVoxCommands);

                if(_tmpVoxCommands.Count != 0) {
                    // Commands run in the order popped, each seeing the buffers as the previous
                    // one left them, and FinalizeCommand runs after that command's lighting has
                    // been applied. A command whose type matches the current voxel is still
                    // finalized.
                    foreach(SetVoxelCommand svc in _tmpVoxCommands) {
                        ProcessSetVoxelCommand(svc, vd);
                        svc.FinalizeCommand();
                    }
                    _tmpVoxCommands.Clear();
                }
            }

            // Runs on both paths after all flood fills, so every flag set during this call reaches
            // the chunks.
            PromoteDirtyChunks();
        }

        /// <summary>
        /// Full light build for slot 5 in a fixed order: sky radiation, radioactive sources, sun,
        /// then red, green and blue sources. Each stage resets the shared queue before seeding, so
        /// no stage sees another stage's entries. It ends by flagging all eight chunks of the
        /// column.
        /// </summary>
        void PropLightPass(VDataManager data, VLockData vd) {
            // seed radiation
            SeedRadiation(vd);
            PropRadiation();

            // Column origin in world units; subtracting it from a source's world X/Z gives its
            // 0–15 offset inside slot 5.
            int posX = (int)vd.Position.X;
            int posZ = (int)vd.Position.Z;

            // seed radiation
            _queueStart = 0;
            _queueEnd = 0;

            // LightSources holds eight lists and every one is scanned.
            for(int i = 0; i < 8; i++) {
                List<VoxLight> lights = vd.LightSources[i];
                foreach(VoxLight light in lights) {
                    // Only radioactive sources seed here, and only when their level beats what sky
                    // seeding already left in that voxel.
                    int rad = _radioActivity[light.VoxType];
                    if(rad != 0) {
                        int modX = light.Position.X - posX;
                        int modZ = light.Position.Z - posZ;
                        int y = light.Position.Y;

                        // Example: offset x 4, z 9, y 60 gives 4 + 144 + 15360 = 15508.
                        int vox = modX + (modZ << 4) + (y << 8);
                        int radColor = _radiation[5][vox];


                        if(rad > radColor) {
                            // Written before queuing, so PropRadiation spreads from the new level.
                            _radiation[5][vox] = (byte)rad;

                            _lightQueue[_queueEnd] = 5;
                            _lightQueue[_queueEnd + 1] = (ushort)vox;
                            _queueEnd += 2;
                        }
                    }
                }
            }   // for(int i = 0; i < 8; i++)
            // Skipped when no source raised a value.
            if(_queueEnd != 0) {
                // prop radiation
                PropRadiation();

                // MarkDirtyChunks
                MarkDirtyChunks();
            }   // if(_queueEnd != 0)

            // seed sunlight
            SeedSunlight(vd);
            // The sun channel uses shift 0, so each step lowers the level by 1.
            PropLight_Masked(SUN_MASK, 0);
            MarkDirtyChunks();

            // seed color light
            posX = (int)vd.Position.X;
            posZ = (int)vd.Position.Z;

            // Three rounds, red (0xF000, shift 12), green (0x0F00, 8) and blue (0x00F0, 4);
            // sources never seed the sun nibble.
            int mask = RED_MASK;
            int maskShift = 12;
            for(int i = 0; i < 3; i++) {
                _queueStart = 0;
                _queueEnd = 0;

                for(int j = 0; j < 8; j++) {
                    List<VoxLight> lights = vd.LightSources[j];

                    foreach(VoxLight light in lights) {
                        int modX = light.Position.X - posX;
                        int modZ = light.Position.Z - posZ;
                        int y = light.Position.Y;

                        int vox = modX + (modZ << 4) + (y << 8);
                        // Both sides are masked to the same nibble, so they compare without
                        // shifting: red 12 (0xC000) beats red 3 (0x3000).
                        int rgbx = _lights[5][vox];
                        int rgbxComp = rgbx & mask;
                        int rgbxb = light.Color.PackAsColor_RGBX() & mask;

                        if(rgbxb > rgbxComp) {
                            // Replaces only this channel: 0x3A0F with red 0xC000 becomes 0x0A0F +
                            // 0xC000 = 0xCA0F.
                            int rgbxf = (rgbx & ~mask) + rgbxb;
                            _lights[5][vox] = (ushort)rgbxf;

                            _lightQueue[_queueEnd] = 5;
                            _lightQueue[_queueEnd + 1] = (ushort)vox;
                            _queueEnd += 2;
                        }
                    }
                }

                if(_queueEnd != 0) {
                    PropLight_Masked(mask, maskShift);

                    MarkDirtyChunks();
                }

                mask >>= 4;
                maskShift -= 4;
            }

            // Mark all chunks of this vlock as dirty
            for(int i = 0; i < 8; i++) {
                _dirty[5][i] = true;
            }
        }

        /// <summary>
        /// Seeds sky radiation sideways. For each column of slot 5 (j is modZ, k is modX, both
        /// 16–31) it scans up from one above the radiation height and queues a voxel when a
        /// horizontal neighbour is radiation-translucent and not at 15. Neighbours are tested z -
        /// 1, z + 1, x - 1, x + 1 through nested else branches, so each voxel is queued at most
        /// once.
        /// </summary>
        void SeedRadiation(VLockData vd) {
            _queueStart = 0;
            _queueEnd = 0;

            int i = 0;
            // i counts columns in z-major order, so it equals (z << 4) + x of the column used as
            // height-map key; for example j 18, k 21 gives i = 2·16 + 5 = 37.
            for(int j = 16; j < 32; j++) {
                for(int k = 16; k < 32; k++) {
                    // Scans y up to 126; y 127 is never seeded here.
                    for(int vert = vd.RadiationHeightMap[i] + 1; vert < 127; vert++) {
                        int yAdd = vert << 8;
                        int voxA = ((j & 15) << 4) + (k & 15) + yAdd;
                        // The z - 1 neighbour; at j = 16 it falls in slot row 0, for example k 20
                        // gives slot (15 >> 4 << 2) + (20 >> 4) = 1 and local z 15.
                        int vlockB = ((j - 1) >> 4 << 2) + (k >> 4);
                        int voxB = (((j - 1) & 15) << 4) + (k & 15) + yAdd;

                        int rgbxB = _radiation[vlockB][voxB];
                        // Translucency here uses the radiation table, not the light one.
                        bool translucentB = _radiationTranslucentTypes[_vTypes[vlockB][voxB]];

                        if(translucentB && rgbxB != 15) {
                            _lightQueue[_queueEnd] = 5;
                            _queueEnd++;
                            _lightQueue[_queueEnd] = (ushort)voxA;
                            _queueEnd++;
                        }
                        else {
                            int vlockC = ((j + 1) >> 4 << 2) + (k >> 4);
                            int voxC = (((j + 1) & 15) << 4) + (k & 15) + yAdd;

                            int rgbxC = _radiation[vlockC][voxC];
                            bool translucentC = _radiationTranslucentTypes[_vTypes[vlockC][voxC]];

                            if(translucentC && rgbxC != 15) {
                                _lightQueue[_queueEnd] = 5;
                                _queueEnd++;
                                _lightQueue[_queueEnd] = (ushort)voxA;
                                _queueEnd++;
                            }
                            else {
                                int vlockD = (j >> 4 << 2) + ((k - 1) >> 4);
                                int voxD = ((j & 15) << 4) + ((k - 1) & 15) + yAdd;

                                int rgbxD = _radiation[vlockD][voxD];
                                bool translucentD = _radiationTranslucentTypes[_vTypes[vlockD][voxD]];

                                if(translucentD && rgbxD != 15) {
                                    _lightQueue[_queueEnd] = 5;
                                    _queueEnd++;
                                    _lightQueue[_queueEnd] = (ushort)voxA;
                                    _queueEnd++;
                                }
                                else {
                                    int vlockE = (j >> 4 << 2) + ((k + 1) >> 4);
                                    int voxE = ((j & 15) << 4) + ((k + 1) & 15) + yAdd;

                                    int rgbxE = _radiation[vlockE][voxE];
                                    bool translucentE = _radiationTranslucentTypes[_vTypes[vlockE][voxE]];

                                    if(translucentE && rgbxE != 15) {
                                        _lightQueue[_queueEnd] = 5;
                                        _queueEnd++;
                                        _lightQueue[_queueEnd] = (ushort)voxA;
                                        _queueEnd++;
                                    }
                                    else if(rgbxB >= 3 && rgbxC >= 3 && rgbxE >= 3 && rgbxD >= 3) {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Breadth-first radiation flood. Each of the six neighbours that is radiation-translucent
        /// and below this voxel's value minus one is raised to that value and queued. Values only
        /// rise, so a voxel is requeued only when improved, and the loop ends when the read
        /// position meets the write position. Example: a source of 5 gives 4, 3, 2, 1 over four
        /// steps, and a voxel at 1 raises nothing.
        /// </summary>
        void PropRadiation() {
            while(_queueStart != _queueEnd) {
                int vlock = _lightQueue[_queueStart];
                int vox = _lightQueue[_queueStart + 1];

                // Keeps the y part of vox (y × 256) so horizontal neighbour indices are rebuilt at
                // the same height.
                int yAdd = vox & 0b1111_1111_0000_0000;
                _queueStart += 2;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                int lightA = _radiation[vlock][vox];
                // A voxel at 0 offers 0, which raises nothing because the comparisons are strict.
                int radMinusOne = lightA != 0 ? lightA - 1 : 0;

                // Vertical neighbours stay in the same slot. Up stops at y 127 and down needs y >
                // 1, so propagation never writes y 0.
                if(y < 127) {              // y + 1
                    int voxN = vox + 256;        // vox up y one

                    if(_radiationTranslucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxA = _radiation[vlock][voxN];
                        int rgbxComp = rgbxA;

                        if(rgbxComp < radMinusOne) {
                            rgbxComp = radMinusOne;

                            _radiation[vlock][voxN] = (byte)rgbxComp;

                            _lightQueue[_queueEnd] = (ushort)vlock;
                            _lightQueue[_queueEnd + 1] = (ushort)voxN;
                            _queueEnd += 2;
                        }
                    }
                }

                if(y > 1) {                            // y - 1
                    int voxN = vox - 256;              // down y one

                    if(_radiationTranslucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxA = _radiation[vlock][voxN];
                        int rgbxComp = rgbxA;

                        if(rgbxComp < radMinusOne) {
                            rgbxComp = radMinusOne;

                            _radiation[vlock][voxN] = (byte)rgbxComp;

                            _lightQueue[_queueEnd] = (ushort)vlock;
                            _lightQueue[_queueEnd + 1] = (ushort)voxN;
                            _queueEnd += 2;
                        }
                    }
                }

                // Horizontal steps can cross into a neighbouring slot: modZ 16 minus one is 15,
                // which gives slot row 0 and local z 15.
                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                         // modZ - 1
                vox = (((modZ - 1) & 15) << 4) + (modX & 15) + yAdd;      // down z one

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxA = _radiation[vlock][vox];
                    int rgbxComp = rgbxA;

                    if(rgbxComp < radMinusOne) {
                        rgbxComp = radMinusOne;

                        _radiation[vlock][vox] = (byte)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                             // modZ + 1
                vox = (((modZ + 1) & 15) << 4) + (modX & 15) + yAdd;          // up z one

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxA = _radiation[vlock][vox];
                    int rgbxComp = rgbxA;

                    if(rgbxComp < radMinusOne) {
                        rgbxComp = radMinusOne;

                        _radiation[vlock][vox] = (byte)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                         // modX + 1
                vox = ((modZ & 15) << 4) + ((modX + 1) & 15) + yAdd;          // up x one

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxA = _radiation[vlock][vox];
                    int rgbxComp = rgbxA;

                    if(rgbxComp < radMinusOne) {
                        rgbxComp = radMinusOne;

                        _radiation[vlock][vox] = (byte)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                           // modX - 1
                vox = ((modZ & 15) << 4) + ((modX - 1) & 15) + yAdd;          // down x one

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxA = _radiation[vlock][vox];
                    int rgbxComp = rgbxA;

                    if(rgbxComp < radMinusOne) {
                        rgbxComp = radMinusOne;

                        _radiation[vlock][vox] = (byte)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }
            }   // while(_queueStart != _queueEnd)
        }

        /// <summary>
        /// Sunlight counterpart of SeedRadiation. For each column of slot 5 it scans up from one
        /// above the terrain height and queues a voxel next to a translucent neighbour whose full
        /// light value is not exactly 15. PropLight_Masked(SUN_MASK, 0) then spreads the queued
        /// voxels' sun sideways.
        /// </summary>
        void SeedSunlight(VLockData vd) {
            _queueStart = 0;
            _queueEnd = 0;

            int i = 0;
            for(int j = 16; j < 32; j++) {
                for(int k = 16; k < 32; k++) {
                    for(int vert = vd.HeightMap[i] + 1; vert < 127; vert++) {
                        int yAdd = vert << 8;
                        int voxA = ((j & 15) << 4) + (k & 15) + yAdd;
                        int vlockB = ((j - 1) >> 4 << 2) + (k >> 4);
                        int voxB = (((j - 1) & 15) << 4) + (k & 15) + yAdd;

                        int rgbxB = _lights[vlockB][voxB];
                        bool translucentB = _translucentTypes[_vTypes[vlockB][voxB]];

                        // The != 15 test is on the whole ushort, so a neighbour with full sun plus
                        // any colour still counts as able to take light.
                        if(translucentB && rgbxB != 15) {
                            _lightQueue[_queueEnd] = 5;
                            _queueEnd++;
                            _lightQueue[_queueEnd] = (ushort)voxA;
                            _queueEnd++;
                        }
                        else {
                            int vlockC = ((j + 1) >> 4 << 2) + (k >> 4);
                            int voxC = (((j + 1) & 15) << 4) + (k & 15) + yAdd;

                            int rgbxC = _lights[vlockC][voxC];
                            bool translucentC = _translucentTypes[_vTypes[vlockC][voxC]];

                            if(translucentC && rgbxC != 15) {
                                _lightQueue[_queueEnd] = 5;
                                _queueEnd++;
                                _lightQueue[_queueEnd] = (ushort)voxA;
                                _queueEnd++;
                            }
                            else {
                                int vlockD = (j >> 4 << 2) + ((k - 1) >> 4);
                                int voxD = ((j & 15) << 4) + ((k - 1) & 15) + yAdd;

                                int rgbxD = _lights[vlockD][voxD];
                                bool translucentD = _translucentTypes[_vTypes[vlockD][voxD]];

                                if(translucentD && rgbxD != 15) {
                                    _lightQueue[_queueEnd] = 5;
                                    _queueEnd++;
                                    _lightQueue[_queueEnd] = (ushort)voxA;
                                    _queueEnd++;
                                }
                                else {
                                    int vlockE = (j >> 4 << 2) + ((k + 1) >> 4);
                                    int voxE = ((j & 15) << 4) + ((k + 1) & 15) + yAdd;

                                    int rgbxE = _lights[vlockE][voxE];
                                    bool translucentE = _translucentTypes[_vTypes[vlockE][voxE]];

                                    if(translucentE && rgbxE != 15) {
                                        _lightQueue[_queueEnd] = 5;
                                        _queueEnd++;
                                        _lightQueue[_queueEnd] = (ushort)voxA;
                                        _queueEnd++;
                                    }
                                    else if((rgbxB + rgbxC + rgbxE + rgbxD) == 0b0000_0011_1100) {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Same flood as PropRadiation on one 4-bit channel of _lights, gated by _translucentTypes.
        /// maskOne is one unit of that channel, so subtracting it lowers the level by 1 without
        /// borrowing from the next field; the non-zero guard keeps it from going below 0.
        /// </summary>
        void PropLight_Masked(int lightMask, int maskShift) {
            int maskOne = 1 << maskShift;
            int antiMask = ~lightMask;

            while(_queueStart != _queueEnd) {
                int vlock = _lightQueue[_queueStart];
                int vox = _lightQueue[_queueStart + 1];

                int yAdd = vox & 0b1111_1111_0000_0000;
                _queueStart += 2;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                // Red example: lightA 0x9000 gives lightMinusOne 0x8000. A translucent neighbour
                // at 0x2A0F has red 0x2000 < 0x8000 and becomes 0x8A0F.
                int lightA = _lights[vlock][vox] & lightMask;
                int lightMinusOne = lightA != 0 ? lightA - maskOne : 0;

                if(y < 127) {
                    int voxN = vox + 256;

                    if(_translucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxB = _lights[vlock][voxN];
                        int rgbxComp = rgbxB & lightMask;

                        if(rgbxComp < lightMinusOne) {
                            rgbxComp = lightMinusOne;
                            // Merges the new channel with the neighbour's other three channels
                            // unchanged.
                            rgbxComp |= rgbxB & antiMask;

                            _lights[vlock][voxN] = (ushort)rgbxComp;

                            _lightQueue[_queueEnd] = (ushort)vlock;
                            _lightQueue[_queueEnd + 1] = (ushort)voxN;
                            _queueEnd += 2;
                        }
                    }
                }

                if(y > 1) {
                    int voxN = vox - 256;

                    if(_translucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxB = _lights[vlock][voxN];
                        int rgbxComp = rgbxB & lightMask;

                        if(rgbxComp < lightMinusOne) {
                            rgbxComp = lightMinusOne;
                            rgbxComp |= rgbxB & antiMask;

                            _lights[vlock][voxN] = (ushort)rgbxComp;

                            _lightQueue[_queueEnd] = (ushort)vlock;
                            _lightQueue[_queueEnd + 1] = (ushort)voxN;
                            _queueEnd += 2;
                        }
                    }
                }

                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                 // z - 1
                vox = ((((modZ - 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightMinusOne) {
                        rgbxComp = lightMinusOne;
                        rgbxComp |= rgbxB & antiMask;

                        _lights[vlock][vox] = (ushort)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                 // z + 1
                vox = ((((modZ + 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightMinusOne) {
                        rgbxComp = lightMinusOne;
                        rgbxComp |= rgbxB & antiMask;

                        _lights[vlock][vox] = (ushort)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                 // x - 1 
                vox = (((modZ & 15) << 4) + ((modX - 1) & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightMinusOne) {
                        rgbxComp = lightMinusOne;
                        rgbxComp |= rgbxB & antiMask;

                        _lights[vlock][vox] = (ushort)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                 // x + 1 
                vox = (((modZ & 15) << 4) + ((modX + 1) & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightMinusOne) {
                        rgbxComp = lightMinusOne;
                        rgbxComp |= rgbxB & antiMask;

                        _lights[vlock][vox] = (ushort)rgbxComp;

                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }
                }
            }       // while(_queueStart != _queueEnd)
        }

        /// <summary>
        /// Applies one voxel edit to slot 5 and updates light and radiation around it. The new type
        /// is written to _vTypes before any seeding helper runs, so their translucency checks
        /// already see the new voxel.
        /// </summary>
        void ProcessSetVoxelCommand(SetVoxelCommand svc, VLockData vd) {
            // Reduces world x/z to slot-grid 16–31: world x 37 gives 5 + 16 = 21, and world x -3
            // gives (-3 & 15) + 16 = 29.
            int x = (svc.Position.X & 15) + 16;
            int z = (svc.Position.Z & 15) + 16;
            int y = svc.Position.Y;

            int vlock = 5;
            // The & 15 strips the +16 again, giving the index inside slot 5.
            int vox = ((z & 15) << 4) + (x & 15) + (y << 8); ;
            byte prevType = _vTypes[vlock][vox];
            

            if(prevType == svc.VType) {
                return;
            }

            // Air and water are handled as removals. A removed light clears its own red, green,
            // blue and radiation spread. Any other removed voxel lets the neighbours' light and
            // radiation flow into the opened spot.
            if(svc.VType == (int)PrilerelContentProcesser.VoxelType.Air ||
                svc.VType == (int)PrilerelContentProcesser.VoxelType.Water) {
                if(_isLight[prevType]) {
                    vd.RemoveLightSource(svc.Position);

                    _vTypes[vlock][vox] = svc.VType;

                    SeedPropQueue_RemoveLight(x, y, z);
                    SeedPropQueue_RemoveRadLight(x, y, z);
                }
                else {
                    _vTypes[vlock][vox] = svc.VType;

                    SeedPropQueue_RemoveVoxel(x, y, z, vd);
                    SeedRadPropQueue_RemoveVoxel(x, y, z, vd);
                }
            }
            else {
                _vTypes[vlock][vox] = svc.VType;  // set actual _vtype

                if(_isLight[svc.VType]) {
                    VoxLight vl;
                    // Model lights take their colour from the command; other lights keep the
                    // colour GetVoxLight gives for the type.
                    if(VET_TerrainSystem._voxelCodex.IsModel[svc.VType]) {
                        VoxLight.GetVoxLight((PrilerelContentProcesser.VoxelType)svc.VType,
                            out vl, svc.Position);

                        vl.Color = svc.Color;

                        vd.SetLightSource(vl);
                    }
                    else {
                        VoxLight.GetVoxLight((PrilerelContentProcesser.VoxelType)svc.VType,
                            out vl, svc.Position);

                        vd.SetLightSource(vl);
                    }

                    // Raises red, green and blue from the new source; the sun channel is not
                    // touched here.
                    SeedPropQueue_Light(vox, vl);
                    // A radioactive source seeds its own level; otherwise the new voxel goes
                    // through the same radiation blocking step as any placed voxel.
                    if(_radioActivity[vl.VoxType] != 0) {
                        SeedPropQueue_Rad(vox, vl);
                    }
                    else {
                        SeedRadPropQueue_SetVoxel(x, y, z, svc.VType, vd);
                    }
                }
                else {
                    // Each helper does nothing beyond flagging chunks when the new type lets that
                    // kind of light through.
                    SeedPropQueue_SetVoxel(x, y, z, svc.VType, vd);
                    SeedRadPropQueue_SetVoxel(x, y, z, svc.VType, vd);
                }
            }
        }

        /// <summary>
        /// For red, green and blue in turn, if the source's packed channel exceeds the voxel's
        /// current one, writes it, floods that channel and flags touched chunks. Channels the voxel
        /// already holds at least as brightly, or that the source does not emit, are skipped.
        /// Propagation checks only the voxels it spreads into, so the source voxel need not be
        /// translucent.
        /// </summary>
        void SeedPropQueue_Light(int vox, VoxLight light) {
            int rgbxFullMask = RED_MASK;
            int maskShift = 12;

            for(int i = 0; i < 3; i++) {
                int lightA = _lights[5][vox];
                int rgbxA = lightA & rgbxFullMask;
                int rgbxB = light.Color.PackAsColor_RGBX() & rgbxFullMask;

                if(rgbxB <= rgbxA) {
                    rgbxFullMask >>= 4;
                    maskShift -= 4;
                    continue;
                }

                int antiMask = ~rgbxFullMask;
                int rgbxFinal = (lightA & antiMask) + rgbxB;

                _queueStart = 0;
                _queueEnd = 0;

                _lights[5][vox] = (ushort)rgbxFinal;

                _lightQueue[_queueEnd] = 5;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;

                PropLight_Masked(rgbxFullMask, maskShift);

                MarkDirtyChunks();

                rgbxFullMask >>= 4;
                maskShift -= 4;
            }       // for(int i = 0; i < 3; i++)
        }

        /// <summary>
        /// Writes the type's radioactivity into the voxel unconditionally, even over a higher
        /// value, then floods and flags chunks.
        /// </summary>
        void SeedPropQueue_Rad(int vox, VoxLight light) {
            _queueStart = 0;
            _queueEnd = 0;

            _radiation[5][vox] = (byte)_radioActivity[light.VoxType];

            _lightQueue[_queueEnd] = 5;
            _lightQueue[_queueEnd + 1] = (ushort)vox;
            _queueEnd += 2;

            PropRadiation();

            MarkDirtyChunks();
        }

        /// <summary>
        /// Relights after a voxel is opened. It first restores direct sun down the column when the
        /// voxel above holds full sun, then seeds every lit six-neighbour and floods all four
        /// channels from one seed list. The opened voxel's new type must already be in _vTypes,
        /// because the sun walk starts at it.
        /// </summary>
        void SeedPropQueue_RemoveVoxel(int x, int y, int z, VLockData vd) {
            DirtyNeighbors(x, y, z);

            _queueStart = 0;
            _queueEnd = 0;

            // lighting
            int vlock = 5;
            int vox = (x & 15) + ((z & 15) << 4) + ((y + 1) << 8); ;

            // Full sun above means the opened voxel lies in a direct sky column. The walk ORs full
            // sun into each translucent voxel from y down and queues it, and the height map takes
            // the y where it stopped. Example: opening y 50 over open voxels with an opaque one at
            // 44 sets sun on 50 to 45 and height 44.
            if((_lights[vlock][vox] & SUN_MASK) == SUN_MASK) {
                int emmitedSunlight = y;
                vox -= 256;
                for(; emmitedSunlight > 0; emmitedSunlight--) {
                    if(!_translucentTypes[_vTypes[vlock][vox]]) {
                        break;
                    }

                    _lights[vlock][vox] |= SUN_MASK;

                    _lightQueue[_queueEnd] = 5;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;

                    vox -= 256;
                }

                // vox & 255 is the column key x + z·16, whatever y the walk stopped at; a walk
                // reaching y 0 without an opaque voxel records 0.
                vd.HeightMap[vox & 255] = (byte)emmitedSunlight;
            }


            // neighbors
            vlock = 5;
            vox = (x & 15) + ((z & 15) << 4) + (y << 8); ;

            // A neighbour lit in any channel becomes a seed; in a pass for a channel it lacks, it
            // spreads nothing.
            if(y < 127 && _lights[vlock][vox + 256] != 0) { // up
                _lightQueue[_queueEnd] = 5;
                _lightQueue[_queueEnd + 1] = (ushort)(vox + 256);
                _queueEnd += 2;
            }

            if(y > 1 && _lights[vlock][vox - 256] != 0) {  // down
                _lightQueue[_queueEnd] = 5;
                _lightQueue[_queueEnd + 1] = (ushort)(vox - 256);
                _queueEnd += 2;
            }

            vlock = ((z - 1) >> 4 << 2) + (x >> 4);   // z - 1
            vox = (x & 15) + (((z - 1) & 15) << 4) + (y << 8);

            if(_lights[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z + 1) >> 4 << 2) + (x >> 4);   // z + 1
            vox = (x & 15) + (((z + 1) & 15) << 4) + (y << 8);

            if(_lights[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z >> 4) << 2) + ((x + 1) >> 4);   // x + 1
            vox = ((x + 1) & 15) + ((z & 15) << 4) + (y << 8);

            if(_lights[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z >> 4) << 2) + ((x - 1) >> 4);   // x - 1
            vox = ((x - 1) & 15) + ((z & 15) << 4) + (y << 8);

            if(_lights[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            // Four passes share one seed list. The seeds occupy 0..queueEnd and propagation only
            // appends after them, so resetting the read position to 0 and the write position to
            // queueEnd replays the same seeds for the next channel: red 12, green 8, blue 4, sun
            // 0.
            int rgbxFullMask = RED_MASK;
            int bitShift = 12;
            int queueEnd = _queueEnd;

            for(int i = 0; i < 4; i++) {
                PropLight_Masked(rgbxFullMask, bitShift);

                MarkDirtyChunks();

                rgbxFullMask >>= 4;
                bitShift -= 4;

                _queueStart = 0;
                _queueEnd = queueEnd;
            }
        }


        /// <summary>
        /// Radiation counterpart of SeedPropQueue_RemoveVoxel. If the opened voxel sat at the
        /// column's radiation height, it fills radiation 3 downward through radiation-translucent
        /// voxels and lowers the height map to where it stopped. It then seeds the radiating
        /// six-neighbours and floods.
        /// </summary>
        void SeedRadPropQueue_RemoveVoxel(int x, int y, int z, VLockData vd) {
            DirtyNeighbors(x, y, z);

            _queueStart = 0;
            _queueEnd = 0;

            // radiation
            int vlock = 5;
            int vox = (x & 15) + ((z & 15) << 4) + (y << 8);

            // Entered only when the opened voxel was exactly at the radiation height; opening one
            // above or below leaves the height map unchanged.
            if(vd.RadiationHeightMap[vox & 255] == y) {
                int height = y;

                for(; height > 0; height--) {
                    if(!_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                        break;
                    }

                    // Only raises: voxels already above 3 keep their value and are not queued.
                    if(_radiation[vlock][vox] < 3) {
                        _radiation[vlock][vox] = 3;
                        _lightQueue[_queueEnd] = 5;
                        _lightQueue[_queueEnd + 1] = (ushort)vox;
                        _queueEnd += 2;
                    }

                    vox -= 256;
                }

                vd.RadiationHeightMap[vox & 255] = (byte)height;
            }



            // radiation
            vlock = 5;
            vox = (x & 15) + ((z & 15) << 4) + (y << 8);

            // Neighbour seeds are appended after any column entries, so one flood handles both.
            if(y < 127 && _radiation[vlock][vox + 256] != 0) { // up
                _lightQueue[_queueEnd] = 5;
                _lightQueue[_queueEnd + 1] = (ushort)(vox + 256);
                _queueEnd += 2;
            }

            if(y > 1 && _radiation[vlock][vox - 256] != 0) {  // down
                _lightQueue[_queueEnd] = 5;
                _lightQueue[_queueEnd + 1] = (ushort)(vox - 256);
                _queueEnd += 2;
            }

            vlock = ((z - 1) >> 4 << 2) + (x >> 4);   // z - 1
            vox = (x & 15) + (((z - 1) & 15) << 4) + (y << 8);

            if(_radiation[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z + 1) >> 4 << 2) + (x >> 4);   // z + 1
            vox = (x & 15) + (((z + 1) & 15) << 4) + (y << 8);

            if(_radiation[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z >> 4) << 2) + ((x + 1) >> 4);   // x + 1
            vox = ((x + 1) & 15) + ((z & 15) << 4) + (y << 8);

            if(_radiation[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            vlock = ((z >> 4) << 2) + ((x - 1) >> 4);   // x - 1
            vox = ((x - 1) & 15) + ((z & 15) << 4) + (y << 8);

            if(_radiation[vlock][vox] != 0) {
                _lightQueue[_queueEnd] = (ushort)vlock;
                _lightQueue[_queueEnd + 1] = (ushort)vox;
                _queueEnd += 2;
            }

            PropRadiation();

            MarkDirtyChunks();
        }





        /// <summary>
        /// Removes a light's red, green and blue spread one channel at a time. Each pass clears
        /// outward from the source, collects the still-lit border as seeds, floods back and flags
        /// chunks whose value changed. The sun channel is left as it was.
        /// </summary>
        void SeedPropQueue_RemoveLight(int x, int y, int z) {
            _queueStart = 0;
            _queueEnd = 0;

            // The & 15 turns slot-grid x/z back into the index inside slot 5.
            int vox = (x & 15) + ((z & 15) << 4) + (y << 8);

            int rgbxMask = RED_MASK;
            int moveRight = 12;

            for(int i = 0; i < 3; i++) {
                _queueStartDirty = 0;
                _queueEndDirty = 0;

                _dirtySeedQueue[_queueEndDirty] = 5;
                _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                // Records the full ushort before clearing, for TestDirtyVlocks_DirtyQueue to
                // compare after the refill.
                _dirtySeedQueue[_queueEndDirty + 2] = _lights[5][vox];
                _queueEndDirty += 3;

                ExpandDirtySeedQueue(rgbxMask);
                ClearDirtySeedNeighbors(rgbxMask);

                PropLight_Masked(rgbxMask, moveRight);

                TestDirtyVlocks_DirtyQueue();

                rgbxMask >>= 4;
                moveRight -= 4;
            }   // for
        }

        /// <summary>
        /// Clears one channel over the area lit through the queued voxels. Each dequeued voxel has
        /// the channel zeroed, and each translucent neighbour whose channel is non-zero but lower
        /// is queued with its full value. A neighbour at the same or a higher level stays lit and
        /// later serves as a refill seed.
        /// </summary>
        void ExpandDirtySeedQueue(int lightMask) {
            int antiMask = ~lightMask;

            while(_queueStartDirty != _queueEndDirty) {
                int vlock = _dirtySeedQueue[_queueStartDirty];
                int vox = _dirtySeedQueue[_queueStartDirty + 1];

                int yAdd = vox & 0b1111_1111_0000_0000;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                int rgbxA = _lights[vlock][vox];
                // Read before clearing, so neighbours are compared with the old level: red 7 here
                // queues a neighbour at red 6 but keeps one at 7 or 9. A voxel can be queued twice
                // before it is dequeued; the second visit reads 0 and adds nothing.
                int lightA = rgbxA & lightMask;
                // Clears only this channel; the other three keep their values.
                _lights[vlock][vox] = (ushort)(rgbxA & antiMask);

                if(y < 127) {
                    int voxN = vox + 256;

                    if(_translucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxT = _lights[vlock][voxN];
                        int rgbxC = rgbxT & lightMask;

                        // The non-zero test keeps unlit voxels out; they have nothing to clear.
                        if(rgbxC < lightA && rgbxC != 0) {
                            _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxN;
                            _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                            _queueEndDirty += 3;
                        }
                    }
                }

                if(y > 1) {
                    int voxN = vox - 256;

                    if(_translucentTypes[_vTypes[vlock][voxN]]) {
                        int rgbxB = _lights[vlock][voxN];
                        int rgbxComp = rgbxB & lightMask;

                        if(rgbxComp < lightA && rgbxComp != 0) {
                            _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxN;
                            _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxB;
                            _queueEndDirty += 3;
                        }
                    }
                }

                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                 // z - 1
                vox = ((((modZ - 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightA && rgbxComp != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxB;
                        _queueEndDirty += 3;
                    }
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                 // z + 1
                vox = ((((modZ + 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightA && rgbxComp != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxB;
                        _queueEndDirty += 3;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                 // x - 1 
                vox = (((modZ & 15) << 4) + ((modX - 1) & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightA && rgbxComp != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxB;
                        _queueEndDirty += 3;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                 // x + 1 
                vox = (((modZ & 15) << 4) + ((modX + 1) & 15)) + yAdd;

                if(_translucentTypes[_vTypes[vlock][vox]]) {
                    int rgbxB = _lights[vlock][vox];
                    int rgbxComp = rgbxB & lightMask;

                    if(rgbxComp < lightA && rgbxComp != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxB;
                        _queueEndDirty += 3;
                    }
                }

                _queueStartDirty += 3;
            }   // while
        }

        /// <summary>
        /// Builds the refill queue: for every cleared voxel, each six-neighbour that still has this
        /// channel lit is queued, whether translucent or not. PropLight_Masked then spreads from
        /// these back into the cleared area. A neighbour shared by several cleared voxels is queued
        /// once per voxel, which only repeats work.
        /// </summary>
        void ClearDirtySeedNeighbors(int lightMask) {
            _queueStart = 0;
            _queueEnd = 0;

            // Reads from 0, not _queueStartDirty, so every voxel cleared by the expand step is
            // visited; by now both dirty positions are equal.
            for(int i = 0; i < _queueEndDirty; i += 3) {
                int vlock = _dirtySeedQueue[i];
                int vox = _dirtySeedQueue[i + 1];

                int yAdd = vox & 0b1111_1111_0000_0000;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                int lightA;

                if(y < 127) {
                    int voxN = vox + 256;

                    lightA = _lights[vlock][voxN] & lightMask;
                    if(lightA != 0) {
                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)voxN;
                        _queueEnd += 2;
                    }
                }

                if(y > 1) {
                    int voxN = vox - 256;

                    lightA = _lights[vlock][voxN] & lightMask;
                    if(lightA != 0) {
                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)voxN;
                        _queueEnd += 2;
                    }
                }

                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                 // z - 1
                vox = ((((modZ - 1) & 15) << 4) + (modX & 15)) + yAdd;

                lightA = _lights[vlock][vox] & lightMask;
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                 // z + 1
                vox = ((((modZ + 1) & 15) << 4) + (modX & 15)) + yAdd;

                lightA = _lights[vlock][vox] & lightMask;
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                 // x + 1
                vox = (((modZ & 15) << 4) + ((modX + 1) & 15)) + yAdd;

                lightA = _lights[vlock][vox] & lightMask;
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                 // x - 1
                vox = (((modZ & 15) << 4) + ((modX - 1) & 15)) + yAdd;

                lightA = _lights[vlock][vox] & lightMask;
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }
            }
        }

        /// <summary>
        /// Handles a placed voxel for light. For each of the four channels, if the voxel holds
        /// light in that channel and the new type is not translucent, it clears that channel's
        /// spread from here and refills around it. A translucent new type changes nothing beyond
        /// flagging chunks.
        /// </summary>
        void SeedPropQueue_SetVoxel(int x, int y, int z, byte setType, VLockData vd) {
            DirtyNeighbors(x, y, z);

            int vlock = 5;
            int vox = (x & 15) + ((z & 15) << 4) + (y << 8);
            
            // Read once, so all four channel tests use the light as it was before any clearing.
            int curValue = _lights[vlock][vox];
            byte prevType = _vTypes[vlock][vox];

            int rgbxFullMask = RED_MASK;
            int moveRight = 12;

            for(int i = 0; i < 4; i++) {
                if((curValue & rgbxFullMask) != 0 && !_translucentTypes[setType]) {
                    // Full sun in the sun pass marks a direct sky column: this voxel becomes the
                    // terrain height, and every voxel from here down that still holds full sun is
                    // queued for clearing. Example: if y 40 down to 10 hold full sun and 9 does
                    // not, 31 triples are queued. The walk never examines y 0.
                    if(i == 3 && (curValue & rgbxFullMask) == SUN_MASK) {
                        _queueStartDirty = 0;
                        _queueEndDirty = 0;

                        int heightMapKey = (vox & 255);
                        vd.HeightMap[heightMapKey] = (byte)y;

                        int sunlightVert = y;
                        int voxSun = vox;
                        for(; sunlightVert > 0; sunlightVert--) {
                            if(((_lights[vlock][voxSun]) & SUN_MASK) != SUN_MASK) {
                                break;
                            }

                            _dirtySeedQueue[_queueEndDirty] = 5;
                            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxSun;
                            _dirtySeedQueue[_queueEndDirty + 2] = _lights[vlock][voxSun];
                            _queueEndDirty += 3;

                            voxSun -= 256;
                        }
                    }
                    else {
                        _queueStartDirty = 0;
                        _queueEndDirty = 0;

                        _dirtySeedQueue[_queueEndDirty] = 5;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = _lights[vlock][vox];
                        _queueEndDirty += 3;
                    }

                    ExpandDirtySeedQueue(rgbxFullMask);
                    ClearDirtySeedNeighbors(rgbxFullMask);

                    // The type is set to setType for the flood alone, so light cannot spread back
                    // into this voxel, and the type held on entry is restored before the next
                    // channel. setType is committed after the loop.
                    _vTypes[vlock][vox] = setType;

                    PropLight_Masked(rgbxFullMask, moveRight);

                    _vTypes[vlock][vox] = prevType;

                    // Compares against the full ushorts recorded before clearing.
                    TestDirtyVlocks_DirtyQueue();
                }   // if

                rgbxFullMask >>= 4;
                moveRight -= 4;
            }   // for(int i = 0; i < 4; i++)

            _vTypes[vlock][vox] = setType;
        }

        /// <summary>
        /// Radiation counterpart of SeedPropQueue_RemoveLight: a single pass that clears radiation
        /// outward from the removed voxel, refills from the radiating border and flags chunks whose
        /// radiation changed. It runs for every removed light, radioactive or not.
        /// </summary>
        void SeedPropQueue_RemoveRadLight(int x, int y, int z) {
            _queueStart = 0;
            _queueEnd = 0;

            int vox = (x & 15) + ((z & 15) << 4) + (y << 8);

            _queueStartDirty = 0;
            _queueEndDirty = 0;

            _dirtySeedQueue[_queueEndDirty] = 5;
            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
            // This stores the pre-clear radiation as a ushort, so TestDirtyVlocks_DirtyQueue(true)
            // can compare it.
            _dirtySeedQueue[_queueEndDirty + 2] = _radiation[5][vox];
            _queueEndDirty += 3;

            ExpandDirtyRadSeedQueue();
            ClearDirtyRadSeedNeighbors();

            PropRadiation();

            // The test compares _radiation with the values recorded from _radiation.
            TestDirtyVlocks_DirtyQueue(true);
        }

        /// <summary>
        /// Same clearing walk as ExpandDirtySeedQueue on the radiation bytes: each dequeued voxel
        /// is set to 0, and radiation-translucent neighbours with a lower non-zero value are queued
        /// with that value.
        /// </summary>
        void ExpandDirtyRadSeedQueue() {
            while(_queueStartDirty != _queueEndDirty) {
                int vlock = _dirtySeedQueue[_queueStartDirty];
                int vox = _dirtySeedQueue[_queueStartDirty + 1];

                int yAdd = vox & 0b1111_1111_0000_0000;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                int rgbxA = _radiation[vlock][vox];
                int lightA = rgbxA;
                // Radiation is one value per voxel, so the whole byte is cleared.
                _radiation[vlock][vox] = 0;

                int rgbxT;
                int rgbxC;

                if(y < 127) {
                    int voxN = vox + 256;

                    if(_radiationTranslucentTypes[_vTypes[vlock][voxN]]) {
                        rgbxT = _radiation[vlock][voxN];
                        rgbxC = rgbxT;

                        if(rgbxC < lightA && rgbxC != 0) {
                            _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxN;
                            _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                            _queueEndDirty += 3;
                        }
                    }
                }

                if(y > 1) {
                    int voxN = vox - 256;

                    if(_radiationTranslucentTypes[_vTypes[vlock][voxN]]) {
                        rgbxT = _radiation[vlock][voxN];
                        rgbxC = rgbxT;

                        if(rgbxC < lightA && rgbxC != 0) {
                            _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                            _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxN;
                            _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                            _queueEndDirty += 3;
                        }
                    }
                }

                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                 // z - 1
                vox = ((((modZ - 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    rgbxT = _radiation[vlock][vox];
                    rgbxC = rgbxT;

                    if(rgbxC < lightA && rgbxC != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                        _queueEndDirty += 3;
                    }
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                 // z + 1
                vox = ((((modZ + 1) & 15) << 4) + (modX & 15)) + yAdd;

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    rgbxT = _radiation[vlock][vox];
                    rgbxC = rgbxT;

                    if(rgbxC < lightA && rgbxC != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                        _queueEndDirty += 3;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                 // x - 1 
                vox = (((modZ & 15) << 4) + ((modX - 1) & 15)) + yAdd;

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    rgbxT = _radiation[vlock][vox];
                    rgbxC = rgbxT;

                    if(rgbxC < lightA && rgbxC != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                        _queueEndDirty += 3;
                    }
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                 // x + 1 
                vox = (((modZ & 15) << 4) + ((modX + 1) & 15)) + yAdd;

                if(_radiationTranslucentTypes[_vTypes[vlock][vox]]) {
                    rgbxT = _radiation[vlock][vox];
                    rgbxC = rgbxT;

                    if(rgbxC < lightA && rgbxC != 0) {

                        _dirtySeedQueue[_queueEndDirty] = (ushort)vlock;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                        _dirtySeedQueue[_queueEndDirty + 2] = (ushort)rgbxT;
                        _queueEndDirty += 3;
                    }
                }

                _queueStartDirty += 3;
            }   // while
        }

        /// <summary>
        /// Same as ClearDirtySeedNeighbors but reading _radiation: every non-zero six-neighbour of
        /// a cleared voxel becomes a seed for PropRadiation.
        /// </summary>
        void ClearDirtyRadSeedNeighbors() {
            _queueStart = 0;
            _queueEnd = 0;

            for(int i = 0; i < _queueEndDirty; i += 3) {
                int vlock = _dirtySeedQueue[i];
                int vox = _dirtySeedQueue[i + 1];

                int yAdd = vox & 0b1111_1111_0000_0000;

                int modX = ((vlock & 3) << 4) + (vox & 0b1111);
                int modZ = ((vlock >> 2) << 4) + ((vox & 0b1111_1111) >> 4);
                int y = yAdd >> 8;

                int lightA;

                if(y < 127) {
                    int voxN = vox + 256;

                    lightA = _radiation[vlock][voxN];
                    if(lightA != 0) {
                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)voxN;
                        _queueEnd += 2;
                    }
                }

                if(y > 1) {
                    int voxN = vox - 256;

                    lightA = _radiation[vlock][voxN];
                    if(lightA != 0) {
                        _lightQueue[_queueEnd] = (ushort)vlock;
                        _lightQueue[_queueEnd + 1] = (ushort)voxN;
                        _queueEnd += 2;
                    }
                }

                vlock = (((modZ - 1) >> 4) << 2) + (modX >> 4);                 // z - 1
                vox = ((((modZ - 1) & 15) << 4) + (modX & 15)) + yAdd;

                lightA = _radiation[vlock][vox];
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = (((modZ + 1) >> 4) << 2) + (modX >> 4);                 // z + 1
                vox = ((((modZ + 1) & 15) << 4) + (modX & 15)) + yAdd;

                lightA = _radiation[vlock][vox];
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = ((modZ >> 4) << 2) + ((modX + 1) >> 4);                 // x + 1
                vox = (((modZ & 15) << 4) + ((modX + 1) & 15)) + yAdd;

                lightA = _radiation[vlock][vox];
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }

                vlock = ((modZ >> 4) << 2) + ((modX - 1) >> 4);                 // x - 1
                vox = (((modZ & 15) << 4) + ((modX - 1) & 15)) + yAdd;

                lightA = _radiation[vlock][vox];
                if(lightA != 0) {
                    _lightQueue[_queueEnd] = (ushort)vlock;
                    _lightQueue[_queueEnd + 1] = (ushort)vox;
                    _queueEnd += 2;
                }
            }
        }

        /// <summary>
        /// Handles a placed voxel for radiation. If the voxel holds radiation and the new type
        /// blocks it, the spread is cleared and refilled. Placing above the column's radiation
        /// height also queues the radiation-translucent voxels beneath for clearing.
        /// </summary>
        void SeedRadPropQueue_SetVoxel(int x, int y, int z, byte setType, VLockData vd) {
            DirtyNeighbors(x, y, z);

            int vlock = 5;
            int vox = (x & 15) + ((z & 15) << 4) + (y << 8);

            int curValue = _radiation[vlock][vox];
            byte prevType = _vTypes[vlock][vox];

            if(curValue != 0 && !_radiationTranslucentTypes[setType]) {
                int heightMapKey = (vox & 255);

                // Above the recorded height, the height becomes y. The first flag lets this voxel
                // into the queue whatever type _vTypes holds for it, and the walk adds each
                // radiation-translucent voxel below. Example: placing at y 30 over translucent 29
                // to 21 and a blocking voxel at 20 queues 10 triples.
                if(y > vd.RadiationHeightMap[heightMapKey]) {
                    _queueStartDirty = 0;
                    _queueEndDirty = 0;

                    vd.RadiationHeightMap[heightMapKey] = (byte)y;

                    int rheight = y;
                    int voxS = vox;
                    bool first = true;

                    for(; rheight > 0; rheight--) {
                        if(!_radiationTranslucentTypes[_vTypes[vlock][voxS]] && !first) {
                            break;
                        }
                        first = false;

                        _dirtySeedQueue[_queueEndDirty] = 5;
                        _dirtySeedQueue[_queueEndDirty + 1] = (ushort)voxS;

                        // Records 3 rather than the value read, so the later test flags chunks
                        // wherever the refill leaves anything but 3.
                        _dirtySeedQueue[_queueEndDirty + 2] = RADIATION_AIR;

                        _queueEndDirty += 3;

                        voxS -= 256;
                    }
                }
                else {
                    // At or below the height only this voxel is cleared, with its real value
                    // recorded.
                    _queueStartDirty = 0;
                    _queueEndDirty = 0;

                    _dirtySeedQueue[_queueEndDirty] = 5;
                    _dirtySeedQueue[_queueEndDirty + 1] = (ushort)vox;
                    _dirtySeedQueue[_queueEndDirty + 2] = _radiation[vlock][vox];
                    _queueEndDirty += 3;
                }

                ExpandDirtyRadSeedQueue();
                ClearDirtyRadSeedNeighbors();

                
                // As in the light pass, the blocking type is in place only during the flood, and
                // the type held on entry is restored before the test.
                _vTypes[vlock][vox] = setType;

                PropRadiation();

                _vTypes[vlock][vox] = prevType;

                TestDirtyVlocks_DirtyQueue(true);
            }   // if

            // Commits setType on every path, including when the voxel held no radiation.
            _vTypes[vlock][vox] = setType;
        }
    }
    // end class
}
