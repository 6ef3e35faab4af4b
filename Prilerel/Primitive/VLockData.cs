/*
 * Holds one 16×16×128 column of voxel, light and radiation data plus per-column height maps,
 * addressed by masking world coordinates so any world position maps into the column. Init places a
 * reused instance at a grid index and positions its eight 16-high VChunks, Clear resets it for
 * reuse, and Strip drops the three volume arrays while keeping the object. Getters check HasData
 * or Stripped before reading, but setters write straight into the arrays. Voxel edits from other
 * threads are queued with PushSetVoxelCommand and drained in batches by PopSetVoxelCommands under
 * the same lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.Primitive
{
    public class VLockData
    {
        public enum VLOCK_ACTION { NONE = 0, GENERATING = 1, PROP_LIGHT = 2, GEN_VBUFFS = 3 }

        /// <summary>
        /// The masks keep the low 4 bits of X/Z and the low 7 bits of Y, so negative coordinates
        /// still land in range through two's complement, e.g. -1 &amp; XZ_MASK is 15.
        /// </summary>
        public const int XZ_MASK = 0x0F;
        public const int XZ_SIZE = 16;
        public const int Y_MASK = 0x7F;
        public const int Y_SIZE = 128;
        /// <summary>
        /// Y &gt;&gt; CHUNK_SHIFT gives the 16-high layer index used for Chunks and LightSources;
        /// with Y_SIZE 128 this is 0 to 7, matching CHUNKS.
        /// </summary>
        public const int CHUNK_SHIFT = 4;
        public const int CHUNKS = 8;

        public const int WORLD_WIDE = 16000;

        public bool HasData;
        public bool IsLit;
        public bool LockVoxelData;
        public bool LockLightData;
        public bool RemoveRequested;
        public bool ErrorVlock;
        public bool Stripped;
        public VLOCK_ACTION Action;

        public VChunk[] Chunks;  

        public byte[] VoxelData;
        public ushort[] LightData;

        public byte[] RadiationData;
        public byte[] HeightMap;
        public byte[] RadiationHeightMap;

        /// <summary>
        /// Every access in the push and pop methods locks on this list, and
        /// m_pendingSetVoxelCommands mirrors its Count so PendingSetVoxelCommands can be read
        /// without taking the lock.
        /// </summary>
        private List<SetVoxelCommand> SetVoxelCommands = new List<SetVoxelCommand>();
        public void PushSetVoxelCommand(SetVoxelCommand command)
        {
            lock (SetVoxelCommands)
            {
                SetVoxelCommands.Add(command);
                m_pendingSetVoxelCommands = SetVoxelCommands.Count;

            }
            
        }
        /// <summary>
        /// Appends all queued commands to the caller's list, which is not cleared first, and
        /// empties the queue in one locked step, so a concurrent push lands either in this batch or
        /// in the next one.
        /// </summary>
        public void PopSetVoxelCommands(ref List<SetVoxelCommand> workList)
        {
            lock (SetVoxelCommands)
            {
                workList.AddRange(SetVoxelCommands);
                SetVoxelCommands.Clear();
                m_pendingSetVoxelCommands = 0;
            }
        }
        private int m_pendingSetVoxelCommands = 0;
        public int PendingSetVoxelCommands
        {
            get { return m_pendingSetVoxelCommands; }
        }
        public Vector3 Position;
        public int VLockX, VLockZ;


        /// <summary>
        /// One list per chunk layer, indexed by the light's Y &gt;&gt; CHUNK_SHIFT.
        /// </summary>
        public List<VoxLight>[] LightSources;

        /// <summary>
        /// Constructor
        /// </summary>
        public VLockData()
        {
            // Flat layout is x + z*16 + y*256 over 32768 cells, and every accessor below uses this
            // same formula.
            VoxelData = new byte[XZ_SIZE * XZ_SIZE * Y_SIZE]; 
            LightData = new ushort[XZ_SIZE * XZ_SIZE * Y_SIZE];
            RadiationData = new byte[XZ_SIZE * XZ_SIZE * Y_SIZE];
            
            HeightMap = new byte[XZ_SIZE*XZ_SIZE];
            RadiationHeightMap = new byte[XZ_SIZE*XZ_SIZE];

            LightSources = new List<VoxLight>[8];
            for (int i = 0; i < 8; i++)
            {
                LightSources[i] = new List<VoxLight>();
            }

            Chunks = new VChunk[CHUNKS];
            for (int i = 0; i < CHUNKS; i++)
            {
                Chunks[i] = new VChunk();
            }
        }

        /// <summary>
        /// Drops the three volume arrays but keeps the height maps (zeroed), the light lists and
        /// the chunks. Afterwards the Stripped-guarded getters return defaults and GetVoxel returns
        /// 0xFE because HasData is false, while the setters index the arrays directly and must not
        /// be called.
        /// </summary>
        public void Strip()
        {
            for (int i = 0; i < 8; i++)
            {
                LightSources[i].Clear();
            }
            VoxelData = null;
            RadiationData = null;
            LightData = null;
            Array.Clear(HeightMap, 0, HeightMap.Length);
            Array.Clear(RadiationHeightMap, 0, RadiationHeightMap.Length);
            Stripped = true;
            HasData = false;
        }

        /// <summary>
        /// Estimate in bytes: fixed amounts for each non-null array, whatever each VChunk adds
        /// through UpdateRAMUsage, and 16 per light-source list (128 for the eight lists).
        /// </summary>
        public long GetRAMUsage()
        {
            long res = 0;
            if (HeightMap != null)
            {
                res += XZ_SIZE * XZ_SIZE;
            }
            if (RadiationHeightMap != null)
            {
                res += XZ_SIZE * XZ_SIZE;
            }
            if (LightData != null)
            {
                res += 8192;
            }
            if (VoxelData != null)
            {
                res += 4096;
            }
            if (RadiationData != null)
            {
                res += 4096;
            }
            foreach (var chunk in Chunks)
            {
                chunk.UpdateRAMUsage(ref res);
            }
            res += LightSources.Length * XZ_SIZE;
            return res;
        }

        /// <summary>
        /// Clears all data in vlock and its chunks (light sources, voxel data, light data)
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < 8; i++)
            {
                LightSources[i].Clear();
            }
            if (VoxelData != null)
            {
                Array.Clear(VoxelData, 0, VoxelData.Length);
            }
            Array.Clear(HeightMap, 0, HeightMap.Length);
            Array.Clear(RadiationHeightMap, 0, RadiationHeightMap.Length);
            if (RadiationData != null)
            {
                Array.Clear(RadiationData, 0, RadiationData.Length);
            }
            if (LightData != null)
            {
                Array.Clear(LightData, 0, LightData.Length);
            }
            // Chunks are flushed in place rather than replaced, so the same VChunk objects are
            // reused by the next Init.
            for (int i = 0; i < Chunks.Length; i++)
            {
                if (Chunks[i] != null)
                {
                    Chunks[i].Flush();
                }
            }

            SetVoxelCommands.Clear();
            // Resets the same flags Init resets, but leaves VLockX, VLockZ, Position and
            // ErrorVlock untouched.
            HasData = false;
            IsLit = false;
            LockLightData = false;
            LockVoxelData = false;
            RemoveRequested = false;
            Stripped = false;

            Action = VLOCK_ACTION.NONE;
        }

        /// <summary>
        /// Inits Vlock for given VLockX and VLockZ world indices
        /// </summary>
        /// <param name="vlockX">VLock X index</param>
        /// <param name="vlockZ">VLock Z index</param>
        public void Init(int vlockX, int vlockZ, bool errorVlock)
        {
            VLockX = vlockX;
            VLockZ = vlockZ;
            ErrorVlock = errorVlock;

            HasData = false;
            IsLit = false;
            LockLightData = false;
            LockVoxelData = false;
            RemoveRequested = false;
            Stripped = false;

            Action = VLOCK_ACTION.NONE;

            // Grid index times 16 gives the world origin, e.g. vlockX 3 and vlockZ -2 put Position
            // at (48, 0, -32) and chunk 5 at y 80.
            float x = vlockX * 16;
            float z = vlockZ * 16;

            Position.X = x;
            Position.Z = z;
            Position.Y = 0;

            for (int i = 0; i < CHUNKS; i++)
            {
                Chunks[i].Init(this, new Vector3(x, i * 16, z));
            }

            // Fills the voxel data with 0xFE but leaves HasData false, so GetVoxel still
            // short-circuits and only GetVoxel_Forced reads the fill.
            if (ErrorVlock)
            {
                for (int i = 0; i < XZ_SIZE * XZ_SIZE * Y_SIZE; i++)
                {
                    VoxelData[i] = 0xFE;
                }
            }
        }

        /// <summary>
        /// Returns 0xFE until HasData is set. Index example: (17, 130, 3) masks to (1, 2, 3),
        /// giving 1 + 3*16 + 2*256 = 561.
        /// </summary>
        public byte GetVoxel(Vector3i voxPos)
        {
            if (!HasData)
            {
                return 0xFE;
            }
            return VoxelData[(voxPos.X & XZ_MASK) + (voxPos.Z & XZ_MASK) * XZ_SIZE + (voxPos.Y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }
        public byte GetVoxel(int x, int y, int z)
        {
            if (!HasData)
            {
                return 0xFE;
            }
            return VoxelData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }
        /// <summary>
        /// Reads the array even while HasData is false; only Stripped short-circuits.
        /// </summary>
        public byte GetVoxel_Forced(int x, int y, int z)
        {
            if (Stripped)
            {
                return 0xFE;
            }
            return VoxelData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }

        public ushort GetLight(Vector3i voxPos)
        {
            if (Stripped)
            {
                return 0; // no data, no light
            }
            return LightData[(voxPos.X & XZ_MASK) + (voxPos.Z & XZ_MASK) * XZ_SIZE + (voxPos.Y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }
        public ushort GetLight(int x, int y, int z)
        {
            if (Stripped)
            {
                return 0; // no data, no light
            }
            return LightData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }
        public byte GetRadiation(int x, int y, int z)
        {
            if (Stripped)
            {
                return 0;
            }
            return RadiationData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }

        /// <summary>
        /// Reads light and voxel at one index; when stripped it returns 0 and leaves light
        /// unchanged.
        /// </summary>
        public byte GetVoxelLight(int x, int y, int z, ref ushort light)
        {
            if (Stripped)
            {
                return 0; // no data, no voxel
            }
            light = LightData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
            return VoxelData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE];
        }

        public int GetTerrainHeight(int x, int z)
        {
            return HeightMap[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE];
        }
        /// <summary>
        /// The height is truncated to a byte, so values above 255 wrap, e.g. 300 stores 44.
        /// </summary>
        public void SetTerrainHeight(int x, int z, int height)
        {
            HeightMap[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE] = (byte)height;
        }
        public int GetRadiationHeight(int x, int z)
        {
            return RadiationHeightMap[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE];
        }
        public void SetRadiationHeight(int x, int z, int height)
        {
            RadiationHeightMap[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE] = (byte)height;
        }

        public void SetVoxel(Vector3i voxPos, byte vtype)
        {
            VoxelData[(voxPos.X & XZ_MASK) + (voxPos.Z & XZ_MASK) * XZ_SIZE + (voxPos.Y & Y_MASK) * XZ_SIZE * XZ_SIZE] = vtype;
        }
        public void SetVoxel(int x, int y, int z, byte vtype)
        {
            VoxelData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE] = vtype;
        }
        public void SetVoxelItem(int x, int y, int z, IVoxelItem item)
        {
            VoxelData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE] = (byte)item.VoxType;
        }

        public void SetLight(Vector3i voxPos, ushort light)
        {
            LightData[(voxPos.X & XZ_MASK) + (voxPos.Z & XZ_MASK) * XZ_SIZE + (voxPos.Y & Y_MASK) * XZ_SIZE * XZ_SIZE] = light;
        }
        public void SetLight(int x, int y, int z, ushort light)
        {
            LightData[(x & XZ_MASK) + (z & XZ_MASK) * XZ_SIZE + (y & Y_MASK) * XZ_SIZE * XZ_SIZE] = light;
        }
        /// <summary>
        /// Adds the column origin to X and Z to turn local coordinates into world ones, then stores
        /// the voxel (the masking maps it back to the local cell) and files the light in the list
        /// for its layer, e.g. Y 37 goes to list 2.
        /// </summary>
        public void SetLightSource_PreWorldCoord(VoxLight light)
        {
            light.Position.X += (int)Position.X;
            light.Position.Z += (int)Position.Z;
            SetVoxel(light.Position, light.VoxType);
            LightSources[light.Position.Y >> CHUNK_SHIFT].Add(light);
        }
        public void SetLightSource(VoxLight light)
        {
            SetVoxel(light.Position, light.VoxType);
            LightSources[light.Position.Y >> CHUNK_SHIFT].Add(light);
        }
        public List<VoxLight> GetLightSources(int worldY)
        {
            return LightSources[worldY >> CHUNK_SHIFT];
        }
        /// <summary>
        /// Removes only the first light whose Position equals lsPosition, so the position must be
        /// given in the same coordinates the light was stored with. No match is a no-op, and the
        /// voxel itself is left unchanged.
        /// </summary>
        public void RemoveLightSource(Vector3i lsPosition)
        {
            var lightList = LightSources[lsPosition.Y >> CHUNK_SHIFT];
            for (int i = 0; i < lightList.Count; i++)
            {
                if (lightList[i].Position == lsPosition)
                {
                    lightList.RemoveAt(i);
                    break;
                }
            }
        }
        public int GetLightCount()
        {
            int ret = 0;
            for (int i = 0; i < LightSources.Length; i++)
            {
                ret += LightSources[i].Count;
            }
            return ret;
        }
    }
}
