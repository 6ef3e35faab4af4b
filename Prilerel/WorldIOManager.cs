/*
 * Reads and writes each vlock as a file under GameDir named by its X and Z coordinates, and
 * converts a list of such files by comparing their stored voxels with freshly generated terrain.
 * Loads and saves go through StorageContainerIO.UseStorageContainer, and their callbacks share one
 * DynamicCustomBinaryBuffer. A load reads the header first, then the rest of the file according to
 * its version, and DeserializeVLock decodes it; a save encodes with SerializeVLock and writes the
 * buffer out. Conversion runs in order: StartConversion starts one worker thread,
 * ConversionPercent can be polled while it runs, and FinalizeConvert waits for it, saves the
 * change log and deletes the processed files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Prilerel.Primitive;
using System.Threading;
using Prilerel.IO;
using Prilerel.TerrainSystem;
using Prilerel.RenderProcessors;

using Microsoft.Xna.Framework;
namespace Prilerel
{
    /// <summary>
    /// This class is used to read/write vlock data to and from individual files
    /// </summary>
    public class WorldIOManager
    {
        public int Version { get; private set; }
        public string GameDir { get; private set; }

        /// <summary>
        /// This is the version SaveVlock writes. SerializeVLock writes nothing for versions outside
        /// 1 to 3, and versions 2 and 3 share one run-length format.
        /// </summary>
        public const Int32 CurrentFileVersion = 3;

        public WorldIOManager(String gameDir)
        {
            Version = CurrentFileVersion;
            GameDir = gameDir;
        }


        /// <summary>
        /// Work queue and processed list for conversion. The queue object is also the lock for both
        /// lists and for _converted.
        /// </summary>
        List<String> _convertVlocks;
        List<String> _doneVlocks;
        Int32 _initialCount;
        Int32 _converted;

        /// <summary>
        /// A worker's slot in _ConversionPool matches its slot in _TerrainGenerators, and only one
        /// of each is created.
        /// </summary>
        Thread[] _ConversionPool;
        TerrainGenerator[] _TerrainGenerators;
        /// <summary>
        /// Takes convertVlocks as the queue, which the worker empties as it goes. Also allocates
        /// the 64 &lt;&lt; 10 = 65536 byte working buffer that the load callback fills.
        /// </summary>
        public void StartConversion(List<String> convertVlocks, TerrainGenerator classicTerrain)
        {
            _convertVlocks = convertVlocks;
            _doneVlocks = new List<String>();
            _initialCount = convertVlocks.Count;
            _customBuffer = new DynamicCustomBinaryBuffer(new Byte[ 64 << 10 ]);
            _TerrainGenerators = new TerrainGenerator[1];
            _TerrainGenerators[0] = classicTerrain;

            _ConversionPool = new Thread[1];
            _ConversionPool[0] = new Thread(RunConvert);
            // The argument 3 reaches RunConvert as its affinity, and subtracting 3 there gives
            // generator slot 0.
            _ConversionPool[0].Start(3);
        }
        void RunConvert(object oaffinity)
        {
            int affinity = (int)oaffinity;
            int index = affinity - 3;

            // SetProcessorAffinity exists only on the Xbox 360 version of .NET: it pinned this
            // thread to hardware thread `affinity`. Desktop .NET has no per-thread pinning, and
            // the OS places the thread; affinity still picks the generator slot below.


            while (true)
            {
                String file = String.Empty;
                lock (_convertVlocks)
                {
                    // Each file is added to _doneVlocks as soon as it is taken, before it is
                    // loaded, so files that fail to load are also deleted by FinalizeConvert.
                    if (_convertVlocks.Count != 0)
                    {
                        file = _convertVlocks[0];
                        _doneVlocks.Add(String.Format("{0}\\{1}", GameDir, file));
                        _convertVlocks.RemoveAt(0);
                    }
                }


                // An empty queue leaves file empty, which ends the worker thread;
                // FinalizeConvert's Join waits for this.
                if (String.IsNullOrEmpty(file))
                    return;


                // Names have the form X-Z. Searching from index 1 skips a leading minus on X, e.g.
                // "-3-5" gives sep 2, x -3 and z 5.
                int sep = file.IndexOf('-', 1);
                int x = Convert.ToInt32(file.Substring(0, sep));
                int z = Convert.ToInt32(file.Substring(sep + 1));

                VLockData vlockOld = new VLockData();
                vlockOld.VLockX = x;
                vlockOld.VLockZ = z;
                // A vlock spans 16 voxels per side, so its origin is the coordinate times 16, e.g.
                // x -3 gives -48.
                vlockOld.Position.X = x << 4;
                vlockOld.Position.Z = z << 4;
                if (!LoadVlock(vlockOld))
                {
                    // A file that is missing or fails to load is counted and skipped, so later
                    // entries are still converted.
                    lock (_convertVlocks)
                    {
                        _converted++;
                    }
                    continue; //this vlock didn't exist
                }

                VLockData vlockNew = new VLockData();
                vlockNew.VLockX = x;
                vlockNew.VLockZ = z;
                vlockNew.Position.X = x << 4;
                vlockNew.Position.Z = z << 4;
                // The new vlock holds regenerated terrain for the same coordinates, so each index
                // in the loop below refers to the same voxel in both.
                _TerrainGenerators[index].Generate(vlockNew, null); //generate new terrain, and the list of voxels that need replacing

                //now compare it to the old
                for (int i = 0; i < vlockOld.VoxelData.Length; i++)
                {
                    // Voxels that differ are logged with their stored type. Unchanged voxels are
                    // logged only when their type is a model or type 41.
                    if (vlockNew.VoxelData[i] != vlockOld.VoxelData[i])
                    {
                        //this voxel is different so add it to the change list
                        int voxY = i >> 8;
                        // The index layout is x + 16z + 256y. E.g. i 4660 gives y 18 and a
                        // remainder of 52, so local z is 3 and x is 4, each then offset by the
                        // vlock origin.
                        int voxZ = ((i & 255) >> 4) + (z << 4);
                        int voxX = (i & 15) + (x << 4);
                        VLockChangeLog.LogChange(voxX, voxY, voxZ, vlockOld.VoxelData[i]);
                    }
                    else if (VET_TerrainSystem._voxelCodex.IsModel[vlockNew.VoxelData[i]] || vlockNew.VoxelData[i] == 41)
                    {
                        int voxY = i >> 8;
                        int voxZ = ((i & 255) >> 4) + (z << 4);
                        int voxX = (i & 15) + (x << 4);
                        VLockChangeLog.LogChange(voxX, voxY, voxZ, vlockNew.VoxelData[i]);
                    }
                }


                lock (_convertVlocks)
                {
                    _converted++;
                }
            }
        }
        /// <summary>
        /// Returns the fraction done, between 0 and 1; e.g. 3 of 12 files gives 0.25. An empty list
        /// divides by 1 and reads 0.
        /// </summary>
        public float ConversionPercent()
        {
            //no locking because data shouldn't be corrupted
            //but even so its better if it is off by 1 for a time
            return _converted / (float)(Math.Max(1, _initialCount));
        }
        /// <summary>
        /// Join must come first so the worker has finished logging changes and adding to
        /// _doneVlocks before the log is saved and the files are deleted.
        /// </summary>
        public void FinalizeConvert()
        {
            _ConversionPool[0].Join();
            _customBuffer = null;
            _ConversionPool = null;
            _TerrainGenerators = null;

            VLockChangeLog.Save();

            DeleteVlockFiles(_doneVlocks);
            _doneVlocks = null;
        }

        private Boolean DeleteVlockFiles(List<string> files)
        {
            return StorageContainerIO.UseStorageContainer(DeleteVlockFilesCallBack, files);
        }

        /// <summary>
        /// Deletion stops at the first file that throws and returns false, leaving later files in
        /// place. Each deleted name is also removed from the container's Filenames.
        /// </summary>
        private bool DeleteVlockFilesCallBack(StorageContainerIO sc, object files_o)
        {
            List<string> files = (List<string>)files_o;
            foreach (String s in files)
            {
                try 
                { 
                    sc.SC.DeleteFile(s);
                    sc.Filenames.Remove(s);
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    return false;
                }
            }
            return true;
        }

        public bool LoadVlock(VLockData vd)
        {
            return StorageContainerIO.UseStorageContainer(LoadVlockCallBack, vd);
        }
        /// <summary>
        /// Returns true only after an existing file is read and decoded. A missing file gives
        /// false, and an exception is logged and also gives false; the stream is closed in every
        /// case.
        /// </summary>
        private bool LoadVlockCallBack(StorageContainerIO sc, object vlock_o)
        {
            VLockData vd = (VLockData)vlock_o;
            FileStream fs = null;
            try
            {
                string filename = GetFilename(vd.VLockX, vd.VLockZ);
                if (sc.CheckFileExists(filename))
                {
                    fs = (FileStream)sc.SC.OpenFile(filename, FileMode.Open);

                    //we need to find what version it is
                    _customBuffer.Clear();
                    // Only the 4-byte header is read first, because the length of the rest depends
                    // on the version it holds.
                    _customBuffer.ReadFromStream(fs, (Int32)4);
                    _customBuffer.Position = 0;

                    // A header whose upper half is not the magic prefix in this machine's byte
                    // order was written in the opposite one, so the reader swaps every later Int32.
                    Boolean swapBytes = (_customBuffer.ReadInt32(false) >> 16) != _MagicPrefix;
                    _customBuffer.Position = 0;

                    int version = _customBuffer.ReadInt32(swapBytes);
                    switch (version & 65535)
                    {
                        case 1:
                            // Version 1 has three more Int32 counts after the header. The body is
                            // the voxel bytes, then 7 bytes per light (a 4-byte index and three
                            // color bytes), then itemsCount bytes of items.
                            _customBuffer.ReadFromStream(fs, 12);
                            _customBuffer.Position = (Int32)4;

                            int byteCount = _customBuffer.ReadInt32(swapBytes);
                            int lightCount = _customBuffer.ReadInt32(swapBytes);
                            int itemsCount = _customBuffer.ReadInt32(swapBytes);

                            _customBuffer.ReadFromStream(fs, (byteCount + (lightCount * (4 + 3)) + itemsCount));

                            break;

                        case 2:
                        case 3:
                            // Versions 2 and 3 store the payload byte count right after the
                            // header, and that many run bytes follow it.
                            _customBuffer.ReadFromStream(fs, (Int32)4);
                            _customBuffer.Position = (Int32)4;

                            Int32 bloxels = _customBuffer.ReadInt32(swapBytes);
                            _customBuffer.ReadFromStream(fs, bloxels);
                            break;
                    }
                    // Decoding starts again at the header so DeserializeVLock can read the version
                    // itself.
                    _customBuffer.Position = 0;

                    //deserialize
                    DeserializeVLock(vd, ref _customBuffer, swapBytes);

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
            }
            return false;
        }

        public bool SaveVlock(VLockData vd)
        {
            return StorageContainerIO.UseStorageContainer(SaveVlock_callBack, vd);
        }
        /// <summary>
        /// Creates the directory when it is absent and registers it and the file with the
        /// container, then encodes with the current Version. Returns false after logging any
        /// exception, and the finally block flushes and closes the stream either way.
        /// </summary>
        private bool SaveVlock_callBack(StorageContainerIO sc, object vlock_o)
        {
            VLockData vd = (VLockData)vlock_o;
            FileStream fs = null;
            try
            {
                string filename = GetFilename(vd.VLockX, vd.VLockZ);
                string directoryname = Path.GetDirectoryName(filename);
                if (!sc.DirectoryExists(directoryname))
                {
                    sc.SC.CreateDirectory(directoryname);
                    sc.AddDirectory(directoryname);
                }

                fs = (FileStream)sc.SC.CreateFile(filename);
                sc.AddFile(filename);

                _customBuffer.Clear();

                SerializeVLock(vd, Version, ref _customBuffer);
                _customBuffer.WriteToStream(fs, 0);

                return true;
            }
            catch (System.Exception e)
            {
                Logger.Log(e);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Flush();
                    fs.Close();
                    fs.Dispose();
                }
            }

            return false;
        }

        private string GetFilename(int X, int Z)
        {
            return string.Format("{0}\\{1}-{2}", GameDir, X, Z);
        }


        // The file header holds this prefix in its upper 16 bits and the version in its lower 16 bits.
        const int _MagicPrefix = 31693;


        /// <summary>
        /// must be !NOT A STATIC CLASS!
        /// because this gets called simultaneously and should get its own buffer.
        /// </summary>
        DynamicCustomBinaryBuffer _customBuffer;

        /// <summary>
        /// Holds the positions of model voxels and type 41 found by the most recent decode, in
        /// world coordinates for versions 2 and 3. It is cleared at the start of each decode.
        /// </summary>
        private List<Vector3> _itemsVects = new List<Vector3>();

        private void SerializeVLock(VLockData vlock, int version, ref DynamicCustomBinaryBuffer buffer)
        {
            switch (version)
            {
                // Versions other than 1, 2 and 3 leave the buffer unchanged.
                default: return; // Save never uses any other then the highest.
                case 1:
                    {
                        int byteCount = vlock.VoxelData.Length;
                        // Light source count
                        int lightCount = vlock.GetLightCount();


                        // Item count
                        int itemsCount = 0;

                        // Save file
                        buffer.Write((_MagicPrefix << 16) + version);

                        // The item count is always written as 0, so version 1 files written here
                        // carry no item bytes.
                        buffer.Write(byteCount);
                        buffer.Write(lightCount);
                        buffer.Write(itemsCount);

                        // Voxel datas
                        buffer.Write(vlock.VoxelData);

                        // Light points
                        if (lightCount != 0)
                            foreach (List<VoxLight> voxList in vlock.LightSources)
                                foreach (VoxLight voxLit in voxList)
                                {
                                    {
                                        // Each light record follows the layout the loader reads:
                                        // the index, then red, green and blue.
                                        buffer.Write(voxLit.VoxelIndex);

                                        buffer.Write(voxLit.Color.X); // red
                                        buffer.Write(voxLit.Color.Y); // green
                                        buffer.Write(voxLit.Color.Z); // blue
                                    }
                                }
                    }
                    break;
                case 2:
                case 3:
                    {
                        // The start position is kept so the reserved length field can be filled in
                        // after the runs are written.
                        Int32 start = buffer.Position;
                        buffer.Write((_MagicPrefix << 16) + version);
                        buffer.Write(0); // Reserve

                        byte last;
                        byte count; // Max: 128
                        for (int z = 0; z < 16; z++)
                            for (int x = 0; x < 16; x++)
                            {
                                // Each of the 256 columns is encoded bottom to top as (count,
                                // type) byte pairs over its 128 cells. pt is the column's index at
                                // y 0, and each step in y adds 256.
                                int pt = x + (z << 4);
                                count = 1; last = vlock.VoxelData[pt];
                                for (int y = 1; y < 128; y++)
                                {
                                    int yy = pt + (y << 8);

                                    byte curr = vlock.VoxelData[yy];
                                    // A run never exceeds 128 cells, so count fits in a byte. E.g.
                                    // 60 cells of type 1 below 68 of type 0 write (60,1) then
                                    // (68,0).
                                    if (curr == last) count++; // Addon
                                    else
                                    { // Split; Resolve
                                        buffer.Write(count); buffer.Write(last);
                                        last = curr; count = 1;
                                    }
                                }
                                // Writes the run still open at the top of the column.
                                buffer.Write(count); buffer.Write(last);
                            }

                        // The payload length leaves out the 8 bytes of header and length field;
                        // e.g. 256 uniform columns give 512 bytes.
                        int dif = buffer.Position - (start + (4 + 4));

                        Int32 end = buffer.Position;
                        // Writes the length into the reserved field, then returns to the end so
                        // any later writes append.
                        buffer.Position = start + 4;//Skip the header
                        buffer.Write(dif);
                        buffer.Position = end;
                    }
                    break;
            }
        }

        private void DeserializeVLock(VLockData vlock, ref DynamicCustomBinaryBuffer buffer, Boolean swapBytes)
        {
            int header = buffer.ReadInt32(swapBytes);
            // The loader has already chosen swapBytes from the upper bits.
            int version = header & 65535; // Ignore the upper 16 bits

            switch (version)
            {
                default: return;

                case 1: // Previous Version, very Dumb and wastes a lot of space
                    {
                        int voxelCount = buffer.ReadInt32(swapBytes);
                        int lightCount = buffer.ReadInt32(swapBytes);
                        int itemsCount = buffer.ReadInt32(swapBytes);

                        // Stored voxel types are mapped through the remap table after they are
                        // read.
                        _customBuffer.ReadBytes(vlock.VoxelData, voxelCount);

                        for (int i = 0; i < voxelCount; i++)
                            vlock.VoxelData[i] = (byte)PrilerelContentProcesser.VoxelTypeRemap.gs_remap[vlock.VoxelData[i]];

                        if (lightCount != 0)
                            for (; lightCount != 0; lightCount--)
                            {
                                VoxLight voxLit = new VoxLight();
                                // Each record is read in the order SerializeVLock writes it.
                                voxLit.VoxelIndex = _customBuffer.ReadUInt32(swapBytes);
                                voxLit.Color.X = _customBuffer.ReadByte();
                                voxLit.Color.Y = _customBuffer.ReadByte();
                                voxLit.Color.Z = _customBuffer.ReadByte();

                                voxLit.VoxType = vlock.GetVoxel_Forced(voxLit.Position.X, voxLit.Position.Y, voxLit.Position.Z);

                                vlock.SetLightSource_PreWorldCoord(voxLit); // Might as well use preset coords.
                            }

                        _itemsVects.Clear();

                        if (itemsCount != 0)
                        {
                            // itemsCount is a byte total and each vector takes 12 bytes, so i
                            // steps by 12.
                            for (int i = 0; i < itemsCount; i += 12)
                            {
                                _itemsVects.Add(XnaExtensions.FromBytes(_customBuffer, swapBytes));
                            }
                        }
                    } break;

                case 2:
                case 3:
                    {
                        // The length field is read to move past it. Decoding then reads runs until
                        // each column's runs cover 128 cells.
                        int size = buffer.ReadInt32(swapBytes);
                        _itemsVects.Clear();

                        for (int z = 0; z < 16; z++)
                            for (int x = 0; x < 16; x++)
                            {
                                for (int y = 0; y < 128; )
                                {
                                    byte count = _customBuffer.ReadByte();
                                    byte type = _customBuffer.ReadByte();

                                    // Fills count cells upward from y in column (x, z).
                                    for (int i = 0; i < count; i++)
                                        vlock.VoxelData[x + (z << 4) + ((i + y) << 8)] = type;

                                    // A light type that is not a model adds one light source per
                                    // cell of the run, in local coordinates and with the type's
                                    // color.
                                    if (VertexLightProcessor._isLight[type] && !VET_TerrainSystem._voxelCodex.IsModel[type])
                                    {
                                        VoxLight voxLit = new VoxLight();

                                        Vector3b color = new Vector3b(
                                                VertexLightProcessor._lightColors[type]
                                            );
                                        for (int i = 0; i < count; i++)
                                        {
                                            voxLit.Position.X = x;
                                            voxLit.Position.Y = y + i;
                                            voxLit.Position.Z = z;

                                            voxLit.Color.X = color.X;
                                            voxLit.Color.Y = color.Y;
                                            voxLit.Color.Z = color.Z;

                                            voxLit.VoxType = type;

                                            vlock.SetLightSource_PreWorldCoord(voxLit); // Might as well use preset coords.
                                        }
                                    }

                                    // Model cells and type 41 cells are recorded in world
                                    // coordinates by adding the vlock origin.
                                    if (VET_TerrainSystem._voxelCodex.IsModel[type] || 
                                        type == 41) // Decoration (i.e, Model)
                                    {
                                        for (int i = 0; i < count; i++)
                                            _itemsVects.Add(
                                                new Microsoft.Xna.Framework.Vector3(vlock.Position.X + x, y + i, vlock.Position.Z + z));
                                    }

                                    // Moves past the run; the loop ends once y reaches 128.
                                    y += count;
                                }
                            }
                    } break;
            }
        }
    }
}
