/*
 * Manages a square grid of 16-wide vlocks addressed by world X/Z, moves them through a chain of
 * task queues, and publishes a distance-sorted render list of their chunks. In the arena subclass,
 * each QueueTasks pass does the following in order: it finalizes finished tasks, which releases
 * the locks they took; it queues the centre-out initial generation once; it routes voxel edits to
 * their vlocks; and it locks a vlock and its eight neighbours before queuing prop-light or
 * vertex-buffer work. Empty slots hold a shared ErrorVlock rather than null. A lock-guarded swap
 * hands finished render lists to the reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Primitive;
using Prilerel.Maps;
using Prilerel.RenderProcessors;

namespace Prilerel.World
{
    /// <summary>
    /// Base grid. A world X or Z is mapped to a slot by masking it to the buffer's span in world
    /// units and shifting right by 4, so each slot covers 16 units and coordinates wrap around the
    /// buffer. The base methods do no bounds or Y checks, and they return 0 or do nothing for the
    /// virtual members. Subclasses set the sizes and fill the slots.
    /// </summary>
    public class VDataManager
    {
        public VDataChildManager ChildDataManager;
        /// <summary>
        /// Row-major slot array with index x + z * _XZSize; the arena fills every unused slot with
        /// ErrorVlock, so readers never see null after Initialize.
        /// </summary>
        protected VLockData[] _VlockBuffer;
        /// <summary>
        /// One placeholder is shared by every empty slot; Flush and UpdateRAMUsage skip slots whose
        /// ErrorVlock flag is set, so the placeholder is cleared and counted just once on its own.
        /// </summary>
        protected VLockData ErrorVlock;
        /// <summary>
        /// _XZSize is the side in vlocks, _XZMask = (_XZSize &lt;&lt; 4) - 1 masks world units to
        /// the buffer span, and _VlckXZMask = _XZSize - 1 masks vlock coordinates to a slot.
        /// </summary>
        protected int _XZSize;
        protected int _XZMask;
        protected int _XZShift;
        protected int _VlckXZMask;
        protected bool m_initialLoadComplete;
        /// <summary>
        /// Set once QueueInitialLoad has run; ResetInitialLoad clears only the completion flag, so
        /// resetting does not queue the initial generation a second time.
        /// </summary>
        protected bool m_initialLoadQueued;
        protected long m_RAMUsage;
        /// <summary>
        /// Set by BuildRenderList and cleared by GetRenderList, both under m_renderListLock, so
        /// each built list is handed to the reader at most once.
        /// </summary>
        protected bool isFreshList;

        public virtual int WorkerQueuesLength
        {
            get { return 0; }
        }

        public float InitialLoadProgress { get; protected set; }
        public bool InitialLoadComplete { get { return m_initialLoadComplete; } }
        /// <summary>
        /// Only the completion flag is cleared, which makes the arena run StripVlocks and
        /// SetLoadProgress again on later passes.
        /// </summary>
        public void ResetInitialLoad() { m_initialLoadComplete = false; }

        /// <summary>
        /// Returns the total cached by the last UpdateRAMUsage call; reading it does not recompute
        /// anything.
        /// </summary>
        public long RAM
        {
            get
            {
                return m_RAMUsage;
            }
        }

        /// <summary>
        /// Tasks requesting generation of vlock data
        /// </summary>
        public VLockTaskQueue GenQueue = new VLockTaskQueue();
        /// <summary>
        /// Tasks requesting prop-light calculation (post gen)
        /// </summary>
        public VLockTaskQueue PropLightQueue = new VLockTaskQueue();
        /// <summary>
        /// Tasks requesting the generation of vertex/index buffers (post prop-light)
        /// </summary>
        public VLockTaskQueue VBuffQueue = new VLockTaskQueue();
        /// <summary>
        /// Tasks to be finalized (unlocks, releases ownership of the vlock so it may be modified)
        /// </summary>
        public VLockTaskQueue FinalizeQueue = new VLockTaskQueue();
        /// <summary>
        /// If a vlock is ready to be de-allocated but has not yet been released from active usae,
        /// this queue will temp-store it.
        /// </summary>
        public VLockTaskQueue _emptyVLockQueue = new VLockTaskQueue();
        /// <summary>
        /// Tasks to clear out the vlock and return its resources to a central manager
        /// </summary>
        public VLockTaskQueue _flushQueue = new VLockTaskQueue();

        protected Frustrum m_viewFrustrum = new Frustrum();
        protected Vector3 vMaxOffset = new Vector3(16f, 128f, 16f);
        protected Vector3 cMaxOffset = new Vector3(16f, 16f, 16f) * 0.5f;
        protected BoundingBox bb = new BoundingBox();

        /// <summary>
        /// m_swapArray is filled without the lock, and only the swap into m_renderList happens
        /// under m_renderListLock, which keeps the locked section short.
        /// </summary>
        protected object m_renderListLock = new object();
        protected RenderList m_swapArray = new RenderList();
        protected RenderList m_renderList = new RenderList();

        public VDataManager()
        {

        }

        public virtual void Initialize(MapSetup setup)
        {

        }

        public byte GetVoxel(Vector3i worldPosition)
        {
            return GetVoxel(worldPosition.X, worldPosition.Y, worldPosition.Z);
        }

        /// <summary>
        /// The base grid holds no voxels, so every position reads as 0.
        /// </summary>
        public virtual byte GetVoxel(int worldX, int worldY, int worldZ)
        {
            return 0;
        }

        /// <summary>
        /// Fill arrays to pass into a method call with VoxelData's static 
        /// vertex buffer query pool
        /// </summary>
        /// <param name="vTypes">Type data for the 9 vlocks</param>
        /// <param name="light">Light data for the 9 vlocks</param>
        /// <param name="vlocks">The actual data of the center vlock</param>
        /// <param name="centerVlock">The vlock you want at the center of the query</param>
        public virtual void FillVBufferLookups(ref byte[][] vTypes, ref ushort[][] light, ref byte[][] radiation, ref VLockData[] vlocks, 
            VLockData centerVlock)
        {

        }

        /// <summary>
        /// Example with a 512-unit span: worldX 530 masks to 18, and 18 &gt;&gt; 4 gives slot
        /// column 1, so X values 16 and 528 both read the same slot.
        /// </summary>
        public ushort GetLight(int worldX, int worldY, int worldZ)
        {
            int vlckX = (worldX & _XZMask) >> 4;
            int vlckZ = (worldZ & _XZMask) >> 4;
            return _VlockBuffer[vlckX + vlckZ * _XZSize].GetLight(worldX, worldY, worldZ);
        }

        public byte GetRadiation(int worldX, int worldY, int worldZ)
        {
            int vlckX = (worldX & _XZMask) >> 4;
            int vlckZ = (worldZ & _XZMask) >> 4;
            return _VlockBuffer[vlckX + vlckZ * _XZSize].GetRadiation(worldX, worldY, worldZ);
        }

        public byte GetVoxelLight(int worldX, int worldY, int worldZ, ref ushort light)
        {
            int vlckX = (worldX & _XZMask) >> 4;
            int vlckZ = (worldZ & _XZMask) >> 4;
            return _VlockBuffer[vlckX + vlckZ * _XZSize].GetVoxelLight(worldX, worldY, worldZ, ref light);
        }

        /// <summary>
        /// The slot is found as in GetLight, and only the 0..15 offset inside the vlock is passed
        /// on.
        /// </summary>
        public int GetLitHeight(int worldX, int worldZ)
        {
            int vlckX = (worldX & _XZMask) >> 4;
            int vlckZ = (worldZ & _XZMask) >> 4;
            return _VlockBuffer[vlckX + vlckZ * _XZSize].GetTerrainHeight(worldX & 15, worldZ & 15);
        }

        /// <summary>
        /// Releases everything the grid holds. The render lists are nulled as well, and the arena's
        /// Initialize recreates them when they are null, so Initialize must run again before the
        /// next QueueTasks.
        /// </summary>
        public virtual void Flush()
        {
            if (_VlockBuffer != null)
            {
                for (int i = 0; i < _XZSize * _XZSize; i++)
                {
                    // Skipping flagged slots keeps the shared placeholder from being cleared once
                    // per empty slot; it is cleared separately below.
                    if (_VlockBuffer[i] != null && !_VlockBuffer[i].ErrorVlock)
                    {
                        _VlockBuffer[i].Clear();
                        _VlockBuffer[i] = null;
                    }
                }
                _VlockBuffer = null;
            }
            if (ErrorVlock != null)
            {
                ErrorVlock.Clear();
                ErrorVlock = null;
            }
            m_swapArray = null;
            m_renderList = null;
            GenQueue.Flush();
            PropLightQueue.Flush();
            VBuffQueue.Flush();
            FinalizeQueue.Flush();
            _emptyVLockQueue.Flush();
            _flushQueue.Flush();
        }

        /// <summary>
        /// Sums ErrorVlock once, then each real vlock, then vlocks parked in _emptyVLockQueue.
        /// ErrorVlock and the buffer must exist, so this may only be called between Initialize and
        /// Flush.
        /// </summary>
        protected virtual long UpdateRAMUsage()
        {
            long RAM = ErrorVlock.GetRAMUsage();
            for (int i = 0; i < _XZSize * _XZSize; i++)
            {
                if (_VlockBuffer[i] != null && !_VlockBuffer[i].ErrorVlock)
                {
                    RAM += _VlockBuffer[i].GetRAMUsage();
                }
            }
            RAM += _emptyVLockQueue.RAMUsage();
            m_RAMUsage = RAM;
            return RAM;
        }

        /// <summary>
        /// Returns true and sets vlock only when the slot for these vlock coordinates holds a real
        /// vlock with exactly those coordinates. With 32 slots, vlocks 1 and 33 share slot 1, so
        /// asking for 33 while 1 is loaded gives false and null.
        /// </summary>
        public bool ContainsVlock(int vlckX, int vlckZ, ref VLockData vlock)
        {
            // Shifting up by 4 and masking with the world-unit mask is equivalent to vlckX modulo
            // _XZSize.
            int bufferX = ((vlckX << 4) & _XZMask) >> 4;
            int bufferZ = ((vlckZ << 4) & _XZMask) >> 4;
            VLockData pVLock = _VlockBuffer[bufferX + bufferZ * _XZSize];
            bool contains = pVLock.ErrorVlock || pVLock.VLockX != vlckX || pVLock.VLockZ != vlckZ;
            if (contains)
            {
                vlock = null;
            }
            else
            {
                vlock = pVLock;
            }
            return !contains;
        }

        /// <summary>
        /// Refuses while the vlock is locked or has a task in flight. Otherwise its slot, taken
        /// from its own coordinates, is pointed at ErrorVlock; the vlock object itself is not
        /// cleared or queued here.
        /// </summary>
        public bool ReleaseVLock(VLockData vd)
        {
            if (vd.LockLightData || vd.LockVoxelData)
            {
                return false;
            }
            if (vd.Action != VLockData.VLOCK_ACTION.NONE)
            {
                return false;
            }
    
            int vX = vd.VLockX & _VlckXZMask;
            int vZ = vd.VLockZ & _VlckXZMask;
            _VlockBuffer[vX + vZ * _XZSize] = ErrorVlock;
            return true;
        }

        public virtual void QueueTasks(PlayerViewState viewState, bool shuttingDown, List<SetVoxelCommand> activeCommands)
        {

        }

        /// <summary>
        /// Collects each chunk of every slot (8 per vlock) that has uploaded buffers or buffers
        /// waiting to be swapped in, and sorts them. It then publishes the result for
        /// GetRenderList. Every slot must be non-null, which the arena ensures with ErrorVlock.
        /// </summary>
        protected void BuildRenderList(PlayerViewState viewState)
        {
            m_swapArray.Clear();
            Vector3i vState = new Vector3i(viewState.Position);
            for (int z = 0; z < _XZSize; z++)
            {
                for (int x = 0; x < _XZSize; x++)
                {
                    VLockData vl = _VlockBuffer[x + z * _XZSize];
                    for (int y = 0; y < 8; y++)
                    {
                        VChunk vc = vl.Chunks[y];
                        // Grouping is (set AND (face buffer OR glass index buffer)) OR VNeedSwap,
                        // so a chunk with pending buffers is listed even before its current
                        // buffers are set.
                        if (vc.VBuffersSet && (vc.renderVertexFaceBuffer != null || vc.renderIndexFaceBufferGlass != null)
                            || vc.VNeedSwap)
                        {
                            // cMaxOffset is (8, 8, 8), so the distance is measured to a point
                            // offset by half a chunk's edge from the chunk's Position.
                            Vector3 dist = (vc.Position - viewState.Position) + cMaxOffset;
                            vc.RenderDistance2 = dist.LengthSquared();
                            m_swapArray.Add(vc);
                        }
                    }
                }
            }
            m_swapArray.Sort();
            lock (m_renderListLock)
            {
                m_renderList.Clear();
                // After the swap, m_renderList holds the new sorted list, and the list it held
                // before ends up in m_swapArray, which is cleared at the start of the next build.
                m_renderList.Swap(m_swapArray);
                isFreshList = true;
            }
        }

        /// <summary>
        /// Does nothing unless a new list was built since the last call. Otherwise the caller's
        /// list and the published list trade places, and the caller's old list is cleared for reuse
        /// as the next published slot.
        /// </summary>
        public void GetRenderList(ref RenderList renderList)
        {
            lock (m_renderListLock)
            {
                if (!isFreshList)
                {
                    return;
                }
                renderList.Swap(m_renderList);
                m_renderList.Clear();
                isFreshList = false;
            }
        }

        /// <summary>
        /// Lets every chunk in the given list finish its buffer swap after drawing. Only the first
        /// _position entries are live. Then it calls SwapAndFlush on the vlocks parked in
        /// _emptyVLockQueue with _flushQueue.
        /// </summary>
        public void PostRenderSwap(ref RenderList renderList)
        {
            for (int i = 0; i < renderList._position; i++)
            {
                renderList._renderList[i].PostRenderSwap();
            }
            _emptyVLockQueue.SwapAndFlush(_flushQueue);
        }
    }

    /// <summary>
    /// Fixed 32 by 32 vlock grid covering 512 world units, with no wrapping in practice. Nested
    /// bands measured inward from the buffer edge decide how far each vlock is processed: never
    /// generated, data only, lit, and finally buffered and drawn.
    /// </summary>
    public class VDataManager_Arena : VDataManager
    {
        /// <summary>
        /// Each width is a count of vlocks from the buffer edge and grows inward. For LARGE maps
        /// they are noGen 0, dataOnly 1, lightProp 2, vbuffer 6, dataViewOnly 7, and arena 16 - 7 =
        /// 9.
        /// </summary>
        int noGenWidth;
        int dataOnlyWidth;
        int lightPropWidth;
        int vbufferWidth;
        int dataViewOnlyWidth;
        int arenaWidth;

        /// <summary>
        /// This bound applies only before Initialize recomputes it from the map size.
        /// </summary>
        int xzMax = 511;
        int xzMin;
        string serializationPath = string.Empty;

        /// <summary>
        /// Counts only work waiting for workers; finalize, empty and flush queues are left out.
        /// </summary>
        public override int WorkerQueuesLength
        {
            get
            {
                return GenQueue.Length + PropLightQueue.Length + VBuffQueue.Length;
            }
        }

        /// <summary>
        /// 32 slots give _XZMask (32 &lt;&lt; 4) - 1 = 511, _XZShift 5 (2 to the 5th is 32), and
        /// _VlckXZMask 31.
        /// </summary>
        public VDataManager_Arena()
        {
            _XZSize = 32;
            _XZMask = (_XZSize << 4) - 1;
            _XZShift = 5;
            _VlckXZMask = _XZSize - 1;
        }

        /// <summary>
        /// Sets the band widths from the map size, fills every slot with a fresh ErrorVlock,
        /// recreates render lists that Flush nulled, and builds the serialization path from the map
        /// name. A size matching none of the three branches leaves the widths as they were, which
        /// is zero on a new instance.
        /// </summary>
        public override void Initialize(MapSetup mapSetup)
        {
            if (mapSetup.Size == MapSetup.MapSize.LARGE)
            {
                noGenWidth = 0;
                dataOnlyWidth = 1 + noGenWidth;
                lightPropWidth = dataOnlyWidth + 1;
                vbufferWidth = lightPropWidth + 4;
                dataViewOnlyWidth = vbufferWidth + 1;
                arenaWidth = 16 - dataViewOnlyWidth;
            }
            else if (mapSetup.Size == MapSetup.MapSize.MEDIUM)
            {
                noGenWidth = 3;
                dataOnlyWidth = 1 + noGenWidth;
                lightPropWidth = dataOnlyWidth + 1;
                vbufferWidth = lightPropWidth + 4;
                dataViewOnlyWidth = vbufferWidth + 1;
                arenaWidth = 16 - dataViewOnlyWidth;
            }
            else if (mapSetup.Size == MapSetup.MapSize.SMALL)
            {
                noGenWidth = 6;
                dataOnlyWidth = 1 + noGenWidth;
                lightPropWidth = dataOnlyWidth + 1;
                vbufferWidth = lightPropWidth + 4;
                dataViewOnlyWidth = vbufferWidth + 1;
                arenaWidth = 16 - dataViewOnlyWidth;
            }
            // Example for LARGE: dataViewOnlyWidth 7 gives xzMin 7 * 16 + 1 = 113 and xzMax 512 -
            // 113 = 399. GetVoxel treats both bounds as outside.
            xzMin = dataViewOnlyWidth * 16 + 1;
            xzMax = 512 - xzMin;

            ErrorVlock = new VLockData();
            // The placeholder is flagged with the third argument, which is what Flush,
            // UpdateRAMUsage and ContainsVlock check.
            ErrorVlock.Init(0, 0, true);
            _VlockBuffer = new VLockData[_XZSize * _XZSize];
            for (int i = 0; i < _XZSize * _XZSize; i++)
            {
                _VlockBuffer[i] = ErrorVlock;
            }
            if (m_swapArray == null) { m_swapArray = new RenderList(); }
            if (m_renderList == null) { m_renderList = new RenderList(); }
            serializationPath = string.Format("{0}\\{1}\\vlocks.dat", ".\\Content\\Maps", mapSetup.Name);
        }

        public override void Flush()
        {
            base.Flush();
        }

        /// <summary>
        /// Returns 254 for X or Z at or outside the open range (xzMin, xzMax), or Y outside 0..127.
        /// Otherwise it reads the vlock directly: worldX 200 and worldZ 300 read slot 12 + 18 * 32.
        /// No masking is needed, because xzMax stays below 512.
        /// </summary>
        public override byte GetVoxel(int worldX, int worldY, int worldZ)
        {
            byte vtype = 254;
            if (worldX <= xzMin || worldZ <= xzMin || worldX >= xzMax || worldZ >= xzMax)
            {
                return vtype;
            }
            int vlckX = worldX >> 4;
            int vlckZ = worldZ >> 4;
            if (worldY >= 128 || worldY < 0)
            {
                return vtype;
            }
            VLockData pVLock = _VlockBuffer[vlckX + vlckZ * _XZSize];
            vtype = pVLock.GetVoxel(worldX, worldY, worldZ);
            return vtype;
        }

        /// <summary>
        /// One scheduling pass. Finished tasks are finalized first, so that the locks they took are
        /// released before new work is tested in the same pass.
        /// </summary>
        public override void QueueTasks(PlayerViewState viewState, bool shuttingDown, List<SetVoxelCommand> activeCommands)
        {
            FinalizeQueues();
            if (!m_initialLoadComplete && !m_initialLoadQueued)
            {
                QueueInitialLoad();
                m_initialLoadQueued = true;
            }
            // Each edit goes to the vlock at its position >> 4. The list is cleared afterwards, so
            // the caller's commands are consumed exactly once.
            for (int i = 0; i < activeCommands.Count; i++)
            {
                SetVoxelCommand svCmd = activeCommands[i];
                int xVLock = svCmd.Position.X >> 4;
                int zVLock = svCmd.Position.Z >> 4;
                VLockData vd = _VlockBuffer[xVLock + zVLock * _XZSize];
                vd.PushSetVoxelCommand(svCmd);
            }
            activeCommands.Clear();
            QueueLatentTasks(shuttingDown);
            if (!shuttingDown)
            {
                BuildRenderList(viewState);
            }
            // Stripping and progress run only until SetLoadProgress marks the load complete.
            if (!m_initialLoadComplete)
            {
                StripVlocks();
                SetLoadProgress();
            }
            // A vlock asked to be removed is handed to _flushQueue and its slot reset to
            // ErrorVlock only when it has no task, holds no lock and has no pending edits;
            // otherwise it is retried on a later pass.
            for (int i = 0; i < _VlockBuffer.Length; i ++)
            {
                VLockData vd = _VlockBuffer[i];
                if (vd.RemoveRequested && vd.Action == VLockData.VLOCK_ACTION.NONE &&
                    !vd.LockLightData && !vd.LockVoxelData && vd.PendingSetVoxelCommands == 0)
                {
                    _flushQueue.QueueTask(vd);
                    _VlockBuffer[i] = ErrorVlock;
                }
            }
        }

        /// <summary>
        /// Drains FinalizeQueue and undoes the locks taken by the matching Test method. Neighbours
        /// are re-gathered from the current slots, which must still hold the same eight vlocks that
        /// were locked.
        /// </summary>
        protected void FinalizeQueues()
        {
            while (FinalizeQueue.Length != 0)
            {
                VLockData vlock = FinalizeQueue.DeQueueTask();
                switch (vlock.Action)
                {
                    // Prop-light locked both light and voxel data on the centre and all eight
                    // neighbours, so all of them are released, and the centre is marked lit.
                    case VLockData.VLOCK_ACTION.PROP_LIGHT:
                        GatherNeighbors(vlock);
                        vlock.LockVoxelData = false;
                        vlock.LockLightData = false;
                        vlock.IsLit = true;
                        for (int j = 0; j < 8; j++)
                        {
                            neighbors[j].LockVoxelData = false;
                            neighbors[j].LockLightData = false;
                        }
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;
                        break;
                    // Vertex-buffer work locked only light data, so only that lock is released
                    // here.
                    case VLockData.VLOCK_ACTION.GEN_VBUFFS:
                        GatherNeighbors(vlock);
                        vlock.LockLightData = false;
                        for (int j = 0; j < 8; j++)
                        {
                            neighbors[j].LockLightData = false;
                        }
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;
                        break;
                    default:
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;
                        break;
                }
            }
            // Drops the vlock references left in the shared static array.
            Array.Clear(neighbors, 0, 8);
        }

        /// <summary>
        /// Queues generation in square rings by Chebyshev distance from slot (16, 16), so centre
        /// vlocks reach GenQueue first. With 32 slots the farthest ring is 16, reached only at x =
        /// 0 or z = 0. Slots inside the noGen band are skipped.
        /// </summary>
        private void QueueInitialLoad()
        {
            for (int r = 0; r < 17; r++)
            {
                for (int z = noGenWidth; z < _XZSize - noGenWidth; z++)
                {
                    for (int x = noGenWidth; x < _XZSize - noGenWidth; x++)
                    {
                        int radius = Math.Max(Math.Abs(16 - x), Math.Abs(16 - z));
                        if (radius == r)
                        {
                            // Vlocks parked in _emptyVLockQueue are reused before new ones are
                            // allocated.
                            VLockData vlock = _emptyVLockQueue.DeQueueOrAllocate();
                            vlock.Init(x, z, false);
                            _VlockBuffer[x + z * _XZSize] = vlock;
                            vlock.Action = VLockData.VLOCK_ACTION.GENERATING;
                            GenQueue.QueueTask(vlock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits each idle, unlocked, unstripped vlock inside the noGen band and tries to schedule
        /// its next step.
        /// </summary>
        private void QueueLatentTasks(bool shuttingDown)
        {
            for (int z = noGenWidth; z < _XZSize - noGenWidth; z++)
            {
                for (int x = noGenWidth; x < _XZSize - noGenWidth; x++)
                {
                    VLockData pVLock = _VlockBuffer[x + z * _XZSize];
                    if (pVLock.Action != VLockData.VLOCK_ACTION.NONE)
                    {
                        continue;
                    }
                    if (!pVLock.LockLightData && !pVLock.LockVoxelData && !pVLock.Stripped)
                    {
                        // Prop-light is tried when the vlock is unlit or has pending edits. During
                        // shutdown only pending edits trigger it. TestPropLight returns false, so
                        // the TestVBuffer check below still runs.
                        if (!((pVLock.IsLit || shuttingDown) && pVLock.PendingSetVoxelCommands == 0) && TestPropLight(pVLock))
                        {
                            continue;
                        }
                        // If TestPropLight has just locked the neighbours, TestVBuffer sees their
                        // light lock and queues nothing.
                        if (!shuttingDown)
                        {
                            TestVBuffer(pVLock);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the 3 by 3 block of vlocks around the centre with no bounds check, so the centre
        /// must not sit on the buffer edge. The vlocks argument may be null; the other arrays must
        /// not be.
        /// </summary>
        public override void FillVBufferLookups(ref byte[][] vTypes, ref ushort[][] light, ref byte[][] radiation, ref VLockData[] vlocks, VLockData centerVlock)
        {
            for (int dZ = -1; dZ <= 1; dZ++)
            {
                for (int dX = -1; dX <= 1; dX++)
                {
                    int vlckX = centerVlock.VLockX + dX;
                    int vlckZ = centerVlock.VLockZ + dZ;
                    // Row stride is 4, not 3, so the used indices are 0, 1, 2, 4, 5, 6, 8, 9 and
                    // 10, with the centre at 5. Arrays need at least 11 entries.
                    int index = (dZ + 1) * 4 + (dX + 1);
                    if (vlocks != null)
                    {
                        vlocks[index] = _VlockBuffer[vlckX + vlckZ * _XZSize];
                    }
                    vTypes[index] = _VlockBuffer[vlckX + vlckZ * _XZSize].VoxelData;
                    light[index] = _VlockBuffer[vlckX + vlckZ * _XZSize].LightData;
                    radiation[index] = _VlockBuffer[vlckX + vlckZ * _XZSize].RadiationData;
                }
            }
        }

        /// <summary>
        /// Eight offsets in row order: the z = -1 row left to right, then left and right on z = 0,
        /// then the z = +1 row.
        /// </summary>
        static int[] neighborsX = new int[] { -1, 0, 1, -1, 1, -1, 0, 1 };
        static int[] neighborsZ = new int[] { -1, -1, -1, 0, 0, 1, 1, 1 };
        /// <summary>
        /// Static scratch array shared by all instances; each method that fills it through
        /// GatherNeighbors clears it when done.
        /// </summary>
        static VLockData[] neighbors = new VLockData[8];

        /// <summary>
        /// During the initial load, strips vlocks outside the vbufferWidth square once both the
        /// vlock and each neighbour present are ready for their band. A stripped vlock is skipped
        /// by QueueLatentTasks from then on.
        /// </summary>
        private void StripVlocks()
        {
            for (int z = noGenWidth; z < _XZSize - noGenWidth; z++)
            {
                for (int x = noGenWidth; x < _XZSize - noGenWidth; x++)
                {
                    // True for the inner square, where x and z lie in [vbufferWidth, _XZSize -
                    // vbufferWidth]; only vlocks outside it are considered.
                    bool onBorder = x >= vbufferWidth && x <= _XZSize - vbufferWidth
                         && z >= vbufferWidth && z <= _XZSize - vbufferWidth;
                    if (!onBorder)
                    {
                        VLockData vLock = _VlockBuffer[x + z * _XZSize];
                        if (vLock.Stripped)
                        {
                            continue;
                        }
                        bool thisReady = ReadyToStrip(vLock);
                        if (!thisReady)
                        {
                            continue;
                        }
                        GatherNeighbors(vLock);
                        bool allReady = true;
                        for (int i = 0; i < 8; i++)
                        {
                            VLockData nei = neighbors[i];
                            // Neighbours outside the noGen band come back null and do not block
                            // stripping.
                            if (nei != null && !ReadyToStrip(neighbors[i]))
                            {
                                allReady = false;
                                break;
                            }
                        }
                        if (allReady)
                        {
                            vLock.Strip();
                        }
                    }
                }
            }
            Array.Clear(neighbors, 0, 8);
        }

        /// <summary>
        /// A vlock is ready only when it is idle and unlocked. What else it needs depends on its
        /// band: in the outer dataOnly ring, data; in the next ring up to lightPropWidth, data and
        /// light; deeper in, every chunk clean with buffers set or waiting to swap. For LARGE,
        /// columns 0 and 31 need only data, and columns 1 and 30 also need light.
        /// </summary>
        private bool ReadyToStrip(VLockData vlock)
        {
            if (vlock.Action != VLockData.VLOCK_ACTION.NONE || vlock.LockLightData || vlock.LockVoxelData) { return false; }
            if (vlock.Stripped) { return true; }
            if (vlock.VLockX < dataOnlyWidth || vlock.VLockX >= _XZSize - dataOnlyWidth
                || vlock.VLockZ < dataOnlyWidth || vlock.VLockZ >= _XZSize - dataOnlyWidth)
            {
                return vlock.HasData;
            }
            if (vlock.VLockX < lightPropWidth || vlock.VLockX >= _XZSize - lightPropWidth
                || vlock.VLockZ < lightPropWidth || vlock.VLockZ >= _XZSize - lightPropWidth)
            {
                return vlock.HasData && vlock.IsLit;
            }
            bool vbufferDirty = false;
            for (int i = 0; i < vlock.Chunks.Length; i++)
            {
                VChunk vChunk = vlock.Chunks[i];
                if (vChunk.Dirty || (!vChunk.VNeedSwap && !vChunk.VBuffersSet))
                {
                    vbufferDirty = true;
                }
            }
            if (vbufferDirty) { return false; }
            return true;
        }

        /// <summary>
        /// Queues prop-light only when all eight neighbours exist, have data and are unlocked. The
        /// centre's own data is not checked here. It locks light and voxel data on all nine vlocks,
        /// which FinalizeQueues later releases.
        /// </summary>
        private bool TestPropLight(VLockData thisVLock)
        {
            GatherNeighbors(thisVLock);
            bool allClear = true;

            for (int i = 0; i < 8; i++)
            {
                VLockData nei = neighbors[i];
                if (nei == null || !nei.HasData || nei.LockLightData || nei.LockVoxelData)
                {
                    allClear = false;
                    break;
                }
            }
            if (allClear)
            {
                thisVLock.LockLightData = true;
                thisVLock.LockVoxelData = true;
                for (int i = 0; i < 8; i++)
                {
                    neighbors[i].LockLightData = true;
                    neighbors[i].LockVoxelData = true;
                }
                thisVLock.Action = VLockData.VLOCK_ACTION.PROP_LIGHT;
                PropLightQueue.QueueTask(thisVLock);
            }

            Array.Clear(neighbors, 0, 8);
            // Returns false in every case.
            return false;
        }

        /// <summary>
        /// Queues vertex-buffer generation for a vlock with dirty chunks once all eight neighbours
        /// have data and are lit with their light unlocked. Only light data is locked, leaving
        /// voxel data unlocked.
        /// </summary>
        private void TestVBuffer(VLockData thisVLock)
        {
            bool vbufferDirty = false;
            foreach (VChunk vc in thisVLock.Chunks)
            {
                // A chunk still holding unswapped buffers makes the whole vlock wait.
                if (vc.VNeedSwap) { return; }
                vbufferDirty |= vc.Dirty;
            }
            if (!vbufferDirty) { return; }
            else
            {
                // Requires all eight neighbours in range, which also makes the non-null neighbour
                // reads below valid.
                if (GatherNeighbors(thisVLock))
                {
                    bool allClear = true;

                    for (int i = 0; i < 8; i++)
                    {
                        VLockData nei = neighbors[i];
                        if (!nei.HasData || nei.LockLightData || !nei.IsLit)
                        {
                            allClear = false;
                            break;
                        }
                    }
                    if (allClear)
                    {
                        thisVLock.LockLightData = true;
                        for (int i = 0; i < 8; i++)
                        {
                            neighbors[i].LockLightData = true;
                        }
                        thisVLock.Action = VLockData.VLOCK_ACTION.GEN_VBUFFS;
                        VBuffQueue.QueueTask(thisVLock);
                    }
                }
                Array.Clear(neighbors, 0, 8);
            }
        }

        /// <summary>
        /// Counts remaining work units over the generated area. Those units are: 3 for generating;
        /// 2 for propagating light or idle and unlit; 1 for building buffers, or idle and lit with
        /// a dirty chunk. It turns that count into InitialLoadProgress over the arena part of the
        /// grid.
        /// </summary>
        private void SetLoadProgress()
        {
            int diameterWalked = 0;
            for (int z = noGenWidth; z < _XZSize - noGenWidth; z++)
            {
                for (int x = noGenWidth; x < _XZSize - noGenWidth; x++)
                {
                    VLockData vlock = _VlockBuffer[x + z * _XZSize];
                    switch (vlock.Action)
                    {
                        case VLockData.VLOCK_ACTION.NONE:
                            if (!vlock.IsLit)
                            {
                                diameterWalked += 2;
                            }
                            else
                            {
                                for (int i = 0; i < vlock.Chunks.Length; i++)
                                {
                                    if (vlock.Chunks[i].Dirty)
                                    {
                                        diameterWalked++;
                                        break;
                                    }
                                }
                            }
                            break;
                        case VLockData.VLOCK_ACTION.GENERATING:
                            diameterWalked += 3;
                            break;
                        case VLockData.VLOCK_ACTION.PROP_LIGHT:
                            diameterWalked += 2;
                            break;
                        case VLockData.VLOCK_ACTION.GEN_VBUFFS:
                            diameterWalked++;
                            break;
                    }
                }
            }
            // Rings of side n have n * 4 - 4 vlocks, weighted 1 for the outermost ring, 2 for the
            // next, then 3. For SMALL (side 20) the total is 76 + 136 + 180 + ... + 12 = 980.
            int inversion = _XZSize - noGenWidth * 2; // subtract off the edges
            int maxOperations = 0;
            int importance = 1;
            while (inversion > 0)
            {
                maxOperations += (inversion * 4 - 4) * importance;
                inversion -= 2;
                importance = Math.Min(importance + 1, 3);
            }
            // add the 3x factor for the arena buffers
            inversion = arenaWidth * 2;
            // With arenaWidth 3 (SMALL), the rings of side 6, 4 and 2 give (20 + 12 + 4) * 3 = 108
            // operations.
            int arenaOperations = 0;
            while (inversion > 0)
            {
                arenaOperations += (inversion * 4 - 4) * 3;
                inversion -= 2;
            }
            // Removes a fixed baseline of 2 per vlock on the outermost ring and 1 per vlock on the
            // next ring. For LARGE that is 124 * 2 + 116.
            int loadedWidth = _XZSize - noGenWidth * 2;
            diameterWalked -= (loadedWidth * 4 - 4) * 2; // factor the already-generated
            loadedWidth -= 2;
            diameterWalked -= loadedWidth * 4 - 4; // factor the already prop-lit vlocks
            // Only an exact zero marks the load complete, and it then forces a full collection.
            if (diameterWalked == 0)
            {
                InitialLoadProgress = 1.0f;
                m_initialLoadComplete = true;
                GC.GetTotalMemory(true);
                return;
            }

            // Progress is capped at 1 once the arena's share of the work is done, but completion
            // still waits for the remaining count to reach zero.
            int arenaWalked = maxOperations - diameterWalked;
            if (arenaWalked >= arenaOperations)
            {
                InitialLoadProgress = 1.0f;
                return;
            }

            InitialLoadProgress = (float)arenaWalked / arenaOperations;
        }

        /// <summary>
        /// Fills the shared neighbours array in neighborsX and neighborsZ order. Any neighbour
        /// outside the noGen band is null, and the return value is true only when all eight were in
        /// range. Callers must clear the array afterwards.
        /// </summary>
        private bool GatherNeighbors(VLockData vlock)
        {
            bool gotAll = true;
            for (int i = 0; i < 8; i++)
            {
                VLockData nei = null;
                int nX = vlock.VLockX + neighborsX[i];
                if (nX >= noGenWidth && nX < _XZSize - noGenWidth)
                {
                    int nZ = vlock.VLockZ + neighborsZ[i];
                    if (nZ >= noGenWidth && nZ < _XZSize - noGenWidth)
                    {
                        nei = _VlockBuffer[nZ * _XZSize + nX];

                    }
                }
                neighbors[i] = nei;
                if (nei == null) { gotAll = false; }
            }
            return gotAll;
        }
    }
}
