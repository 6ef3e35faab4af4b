/*
 * Records changed voxel types for each vlock, replays them onto vlock data, and saves or loads the
 * whole record as one binary file. A static dictionary keyed by a packed vlock hash holds one
 * VLockChangeLog per vlock, and each maps a packed in-vlock position to a voxel type; most static
 * methods take one shared lock before touching it. LogChange fills the record, and SerializeLog
 * and DeserializeLog turn it into a buffer and back for Save and Load. ApplyLog writes the logged
 * types into a VLockData and drops changes the voxel data already matches.
 */
using System;
using System.Collections.Generic;
using Prilerel.IO;
using Prilerel.TerrainSystem;
using Microsoft.Xna.Framework;
using System.IO;
using System.Threading;

namespace Prilerel.Primitive {
    public class VLockChangeLog {
        private const int _MagicPrefix = 31693;
        /// <summary>
        /// Sentinel returned by GatherTypeAt when the vlock or the position has no logged change.
        /// </summary>
        private const byte ERROR = 254;
        // An entry's byte length is stored as a ushort, so one entry holds at most this many changes.
        private const int MaxEntryChanges = ushort.MaxValue / 4;

        /// <summary>
        /// Logged voxel type per packed in-vlock position (see GenVLockInternalKey); logging the
        /// same position again overwrites the earlier type.
        /// </summary>
        private Dictionary<ushort, Byte> _changeLog = new Dictionary<ushort, Byte>();

        /// <summary>
        /// Vlock coordinates, which are world X and Z shifted right by 4; they are written into
        /// every serialized entry header for this vlock.
        /// </summary>
        int _vlockX;
        int _vlockZ;

        public VLockChangeLog(int vlockX, int vlockZ) {
            _vlockX = vlockX;
            _vlockZ = vlockZ;
        }

        public static Int64 GenerateVLockHashKey(Vector3i worldPosition) {
            // The arithmetic shift floors, so world X 37 falls in vlock 2 and world X -1 in vlock
            // -1. This keeps every vlock 16 columns wide on both sides of zero.
            var vlckX = worldPosition.X >> 4;
            var vlckZ = worldPosition.Z >> 4;
            return GenerateVLockHashKey(vlckX, vlckZ);
        }

        public static Int64 GenerateVLockHashKey(int vlckX, int vlckZ) {
            // Rows of vlocks are laid out MAX_HASH_KEY apart, so Z picks the row and X the offset
            // within it.
            Int64 hashKey = vlckZ * Prilerel.World.VLockUtils.MAX_HASH_KEY + vlckX;
            return hashKey;
        }

        public static Int64 GenerateVLockHashKey(VLockData vlock) {
            Int64 hashKey = vlock.VLockZ * Prilerel.World.VLockUtils.MAX_HASH_KEY + vlock.VLockX;
            return hashKey;
        }

        public static Vector3 UnpackVLockKeyToWorldPosition(Int64 key) {
            // Recovers vlock Z as the floored quotient and X as the remainder. It then shifts both
            // left by 4 to give the world position of the vlock's minimum corner, with Y set to 0.
            var z = (int)Math.Floor(key / 16000d);
            var x = (int)(key - z * Prilerel.World.VLockUtils.MAX_HASH_KEY);
            return new Vector3(x<<4,0,z<<4);
        }
        public static Vector3i UnpackVLockKeyToWorldPosition_v3i(Int64 key) {
            var z = (int)Math.Floor(key / 16000d);
            var x = (int)(key - z * Prilerel.World.VLockUtils.MAX_HASH_KEY);
            return new Vector3i(x << 4, 0, z << 4);
        }

        /// <summary>
        /// Packs local X into the top 4 bits, local Z into the next 4 and Y into the low 8. For
        /// example, x 3, z 5, y 100 gives 12288 + 1280 + 100 = 13668. Masking lets world
        /// coordinates go straight in: -1 &amp; 15 is 15, which matches the floored vlock index,
        /// and Y wraps into 0 to 255.
        /// </summary>
        public static ushort GenVLockInternalKey(Vector3i pos) {
            ushort key = (ushort)((pos.X&15)<<12);
            key += (ushort)((pos.Z & 15) << 8);
            key += (ushort)(pos.Y & 255);
            return key;
        }
        public static ushort GenVLockInternalKey(int x, int y, int z) {
            ushort key = (ushort)((x & 15) << 12);
            key += (ushort)((z & 15) << 8);
            key += (ushort)(y & 255);
            return key;
        }

        /// <summary>
        /// One changelog per vlock hash key, shared by every instance and guarded by
        /// _worldChangeLog_Lock.
        /// </summary>
        private static Dictionary<Int64, VLockChangeLog> _worldChangeLog = new Dictionary<Int64, VLockChangeLog>();
        private static object _worldChangeLog_Lock = new object();

        /// <summary>
        /// The serialized form takes four bytes per change: x, y, z and type.
        /// </summary>
        protected int byteLength() {
            return _changeLog.Count * 4;
        }
        /// <summary>
        /// Creates the vlock's changelog on first use, so a vlock enters the record only once
        /// something is logged in it.
        /// </summary>
        public static void LogChange(int worldX, int worldY, int worldZ, byte type) {
            lock (_worldChangeLog_Lock) {
                var vlockX = worldX >> 4;
                var vlockZ = worldZ >> 4;
                var key = GenerateVLockHashKey(vlockX, vlockZ);

                VLockChangeLog changelog;
                if (!_worldChangeLog.TryGetValue(key, out changelog)) {
                    changelog = new VLockChangeLog(vlockX, vlockZ);
                    _worldChangeLog[key] = changelog;
                }
                changelog._LogChange(worldX, worldY, worldZ, type);
            }
        }
        private void _LogChange(int x, int y, int z, byte type) {
            var key = GenVLockInternalKey(x, y, z);
            _changeLog[key] = type;
        }
        /// <summary>
        /// Computes the exact byte size first, then writes the magic value, the entry count and
        /// every entry into a buffer of that size. All of this happens under the lock, so the
        /// record cannot change between sizing and writing.
        /// </summary>
        public static DynamicCustomBinaryBuffer SerializeLog() {
            DynamicCustomBinaryBuffer buffer = null;
            lock (_worldChangeLog_Lock) {
                var logLen = _worldChangeLog.Count;
                //Magic -> VLockCount -> [{vlockX -> vlockZ -> entryDataLength -> {x,y,z -> type}}]
                int len = 4;
                len += 4;//log count
                foreach (var entry in _worldChangeLog.Values) {
                    len += 4;//vlockx
                    len += 4;//vlockz
                    len += 2;// entry data length
                    len += entry.byteLength();//entries
                    // A vlock with more changes than one entry holds goes out as several entries.
                    var extraEntries = Math.Max(0, entry._changeLog.Count - 1) / MaxEntryChanges;
                    // The header count must equal the number of entries written, so extra entries
                    // are added to it. Max(0, ...) keeps an empty changelog as a single entry of
                    // length zero. For 40000 changes, (40000 - 1) / 16383 = 2 extra entries,
                    // holding 16383, 16383 and 7234 changes.
                    logLen += extraEntries;
                    len += extraEntries * (4 + 4 + 2);
                }
                buffer = new DynamicCustomBinaryBuffer(new Byte[len]);
                buffer.Write(2077032451);
                buffer.Write(logLen);
                foreach (var entry in _worldChangeLog.Values) {
                    WriteEntryHeader(buffer, entry, entry._changeLog.Count);
                    var written = 0;
                    foreach (var change in entry._changeLog) {
                        // Each further MaxEntryChanges changes of this vlock start its next entry.
                        if (written != 0 && written % MaxEntryChanges == 0)
                            WriteEntryHeader(buffer, entry, entry._changeLog.Count - written);
                        // Counted after the header check, so with 40000 changes new headers come
                        // at written 16383 (23617 left, capped to 16383) and at 32766 (7234 left).
                        written++;
                        var key = change.Key;
                        // Unpacks the key built by GenVLockInternalKey; because the key is a
                        // ushort, x stays within 0 to 15 after the shift.
                        var x = (byte)(key >> 12);
                        var z = (byte)((key >> 8) & 15);
                        var y = (byte)(key & 255);
                        var type = change.Value;
                        // Written as x, y, z, type, the order in which both deserializers read
                        // them back.
                        buffer.Write(x);
                        buffer.Write(y);
                        buffer.Write(z);
                        buffer.Write(type);
                    }
                }
            }
            return buffer;
        }
        // An entry's header: the vlock, then the byte length of the next changes, at most
        // MaxEntryChanges of those still to write.
        private static void WriteEntryHeader(DynamicCustomBinaryBuffer buffer, VLockChangeLog entry, int changesLeft) {
            buffer.Write(entry._vlockX);
            buffer.Write(entry._vlockZ);
            buffer.Write((ushort)(Math.Min(MaxEntryChanges, changesLeft) * 4));
        }
        /// <summary>
        /// Replaces the whole record with the buffer's contents. swapBytes applies to the
        /// multi-byte header fields; the per-change bytes are read as stored.
        /// </summary>
        public static void DeserializeLog(DynamicCustomBinaryBuffer buffer, bool swapBytes) {
            lock (_worldChangeLog_Lock) {
                _worldChangeLog.Clear();
                //magic number
                var magic = buffer.ReadInt32(swapBytes);
                var logLength = buffer.ReadInt32(swapBytes);
                for (var i = 0; i < logLength; i++) {
                    var vlockX = buffer.ReadInt32(swapBytes);
                    var vlockZ = buffer.ReadInt32(swapBytes);
                    var key = GenerateVLockHashKey(vlockX, vlockZ);
                    // Byte length of this entry's changes, read below four bytes per change; a
                    // length of zero still stores an empty changelog for the vlock.
                    var logEntryLength = buffer.ReadUshort(swapBytes);

                    // A vlock written as several entries gathers them all in one changelog.
                    VLockChangeLog changelog;
                    if (!_worldChangeLog.TryGetValue(key, out changelog))
                        changelog = new VLockChangeLog(vlockX, vlockZ);
                    for (var j = 0; j < logEntryLength; j += 4) {
                        var x = buffer.ReadByte();
                        var y = buffer.ReadByte();
                        var z = buffer.ReadByte();
                        var type = buffer.ReadByte();
                        // Local coordinates from 0 to 15 pass through the masking in
                        // GenVLockInternalKey unchanged.
                        changelog._LogChange(x, y, z, type);
                    }
                    _worldChangeLog[key] = changelog;
                }
            }
        }
        /// <summary>
        /// Works like DeserializeLog but keeps the current record: unseen vlocks are added, and a
        /// change at a position already logged overwrites its type.
        /// </summary>
        public static void DeserializeAndAppendLog(DynamicCustomBinaryBuffer buffer, bool swapBytes) {
            lock (_worldChangeLog_Lock) {
                //magic number
                var magic = buffer.ReadInt32(swapBytes);
                var logLength = buffer.ReadInt32(swapBytes);
                for (var i = 0; i < logLength; i++) {
                    var vlockX = buffer.ReadInt32(swapBytes);
                    var vlockZ = buffer.ReadInt32(swapBytes);
                    var key = GenerateVLockHashKey(vlockX, vlockZ);
                    var logEntryLength = buffer.ReadUshort(swapBytes);

                    VLockChangeLog changelog = null;
                    if (!_worldChangeLog.TryGetValue(key, out changelog)) {
                        changelog = new VLockChangeLog(vlockX, vlockZ);
                        _worldChangeLog[key] = changelog;
                    }
                    for (var j = 0; j < logEntryLength; j += 4) {
                        var x = buffer.ReadByte();
                        var y = buffer.ReadByte();
                        var z = buffer.ReadByte();
                        var type = buffer.ReadByte();
                        changelog._LogChange(x, y, z, type);
                    }
                }
            }
        }

        public static void ApplyLog(VLockData vlock, List<Vector3i> mobSpawnPoints, List<Vector3i> itemVects) {
            lock (_worldChangeLog_Lock) {
                var key = GenerateVLockHashKey(vlock);
                VLockChangeLog changelog;
                if (_worldChangeLog.TryGetValue(key, out changelog)) {
                    changelog._ApplyLog(vlock, mobSpawnPoints, itemVects);
                }
            }
        }
        /// <summary>
        /// Replays each logged change onto the vlock. It lifts the light source and mob spawn
        /// points of the voxel being replaced, sets the logged type, then registers any light, mob
        /// spawn or item position the new type carries. Keys are removed only after the loop,
        /// because removing them inside the foreach would break the enumeration.
        /// </summary>
        private void _ApplyLog(VLockData vd, List<Vector3i> mobSpawnPoints, List<Vector3i> itemVects) {
            List<ushort> removeKeys = null;
            foreach (var kvp in _changeLog) {
                var key = kvp.Key;
                var x = key >> 12;
                var z = (key >> 8) & 15;
                var y = key & 255;
                var type = kvp.Value;

                var currType = vd.GetVoxel_Forced(x, y, z);
                // A change that already matches still runs through the steps below; only its key
                // is queued for removal from the log.
                if (type == currType) {
                    if (removeKeys == null) removeKeys = new List<ushort>();
                    removeKeys.Add(key);
                } else if (VET_TerrainSystem._voxelCodex.IsLight[currType]) {
                    // The old light is found by world position: local x and z plus the vlock
                    // coordinates shifted back to world units.
                    vd.RemoveLightSource(new Vector3i(x + (vd.VLockX << 4), y, z + (vd.VLockZ << 4)));
                }
                
                if(VET_TerrainSystem._voxelCodex.IsMobSpawn[currType]){
                    var pos = new Vector3i(x + (vd.VLockX << 4), y, z + (vd.VLockZ << 4));
                    // Decrementing i after RemoveAt rechecks the element that shifted into that
                    // slot, so every copy of the position is removed.
                    for (var i = 0; i < mobSpawnPoints.Count; i++) {
                        if (mobSpawnPoints[i] == pos) {
                            mobSpawnPoints.RemoveAt(i);
                            i--;
                        }
                    }
                }

                vd.SetVoxel(x, y, z, type);

                if (VET_TerrainSystem._voxelCodex.IsLight[type] && !VET_TerrainSystem._voxelCodex.IsModel[type]) {
                    /* Is a Light Source*/
                    VoxLight l = default(VoxLight);
                    Vector3b c = new Vector3b(VET_TerrainSystem._voxelCodex.LightColor[type]);

                    // The light keeps local coordinates (0 to 15 in x and z), unlike the world
                    // position used to remove the old light above.
                    l.Position.X = x;
                    l.Position.Y = y;
                    l.Position.Z = z;
                    l.Color.X = c.X;
                    l.Color.Y = c.Y;
                    l.Color.Z = c.Z;
                    l.VoxType = type;
                    
                    vd.SetLightSource_PreWorldCoord(l);
                }

                if (VET_TerrainSystem._voxelCodex.IsMobSpawn[type]){
                    mobSpawnPoints.Add(new Vector3i((int)vd.Position.X + x, y, (int)vd.Position.Z + z));
                }
                if (type == 139){
                    itemVects.Add(new Vector3i((int)vd.Position.X + x, y, (int)vd.Position.Z + z));
                }
            }
            if (removeKeys != null) {
                foreach (var rk in removeKeys) {
                    _changeLog.Remove(rk);
                }
            }
        }

        /// <summary>
        /// Serializes under the lock, then writes outside it through the storage container
        /// callback, returning what UseStorageContainer reports.
        /// </summary>
        public static bool Save() {
            var buffer = SerializeLog();

            var callback = new StorageContainerCallBack(SaveChangeLog_callBack);
            return StorageContainerIO.UseStorageContainer(callback, buffer);
        }
        /// <summary>
        /// Writes the buffer to the world's VLockChangeLog.log, first creating the directory if it
        /// is missing and registering both directory and file with the container. A failure is
        /// logged and returns false, or is rethrown when a debugger is attached. The finally block
        /// flushes and closes the stream in either case.
        /// </summary>
        private static bool SaveChangeLog_callBack(StorageContainerIO sc, object obuffer) {
            var buffer = (DynamicCustomBinaryBuffer)obuffer;
            FileStream stream = null;
            try{
                var filePath = string.Format("{0}\\{1}", GlobalHelpers.worldName, "VLockChangeLog.log");
                var dir = Path.GetDirectoryName(filePath);
                if (!sc.DirectoryExists(dir)) {
                    sc.SC.CreateDirectory(dir);
                    sc.AddDirectory(dir);
                }
                stream = (FileStream)sc.SC.CreateFile(filePath);
                sc.AddFile(filePath);
                buffer.WriteToStream(stream, 0);
                return true;
            }catch(Exception e){
                Logger.Log(e);
                if (System.Diagnostics.Debugger.IsAttached) throw;
            }finally{
                if (stream != null) {
                    stream.Flush();
                    stream.Close();
                    stream.Dispose();
                }
            }
            return false;
        }
        public static bool Load(string worldName) {
            var callback = new StorageContainerCallBack(LoadChangeLog_callBack);
            return StorageContainerIO.UseStorageContainer(callback, worldName);
        }
        /// <summary>
        /// Tries up to 10 times, sleeping 100 ms after each exception; a missing file returns false
        /// at once without retrying. ret is still false when passed, so the log is read without
        /// byte swapping and replaces the whole record.
        /// </summary>
        private static bool LoadChangeLog_callBack(StorageContainerIO sc, object world_o) {
            var ret = false;
            var world = (string)world_o;
            var filePath = string.Format("{0}\\{1}", world, "VLockChangeLog.log");
            FileStream stream = null;
            var attempts = 10;
            while(attempts != 0){
                try {
                    if (sc.CheckFileExists(filePath)) {
                        stream = (FileStream)sc.SC.OpenFile(filePath, FileMode.Open);
                        var buffer = new DynamicCustomBinaryBuffer(new byte[stream.Length]);
                        buffer.ReadFromStream(stream, (int)stream.Length);
                        DeserializeLog(buffer, ret);
                        return true;
                    } else {
                        return false;
                    }
                } catch (Exception e) {
                    Logger.Log(e);
                    if (System.Diagnostics.Debugger.IsAttached) throw;
                    Thread.Sleep(100);
                    attempts--;
                } finally {
                    if (stream != null) {
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True for any vlock that has a changelog, even one left empty by ApplyLog.
        /// </summary>
        public static bool VLockInLog(VLockData vd) {
            lock (_worldChangeLog_Lock) {
                var key = GenerateVLockHashKey(vd);
                return _worldChangeLog.TryGetValue(key, out _);
            }
        }

        /// <summary>
        /// Returns the logged type at a world position, or ERROR when the vlock or that position
        /// has no entry.
        /// </summary>
        public static byte GatherTypeAt(int worldX, int worldY, int worldZ) {
            lock (_worldChangeLog_Lock) {
                var vlockX = worldX >> 4;
                var vlockZ = worldZ >> 4;
                var key = GenerateVLockHashKey(vlockX, vlockZ);
                if (_worldChangeLog.TryGetValue(key, out var curLog)) {
                    return curLog._GatherTypeAt(worldX, worldY, worldZ);
                }
            }
            return ERROR;
        }
        private byte _GatherTypeAt(int worldX, int worldY, int worldZ) {
            var key = GenVLockInternalKey(worldX, worldY, worldZ);
            if (!_changeLog.TryGetValue(key, out var type))
                return ERROR;
            return type;
        }


        /// <summary>
        /// Swaps in a new dictionary, which drops every vlock's changelog at once.
        /// </summary>
        public static void FlushLog() {
            lock (_worldChangeLog_Lock) {
                _worldChangeLog = new Dictionary<Int64, VLockChangeLog>();
            }
        }
        /// <summary>
        /// Copies the keys into a new list, so later changes to the record do not alter what the
        /// caller holds.
        /// </summary>
        public static List<long> GatherVLockKeys() {
            var keys = new List<Int64>();
            foreach (var k in _worldChangeLog.Keys) {
                keys.Add(k);
            }
            return keys;
        }
    }
}
