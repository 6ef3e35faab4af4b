/*
 * Keeps a 32 by 32 ring of vlocks, each 16 world units square, around the player and moves them
 * through generation, light propagation and vertex-buffer building. QueueTasks first finalizes the
 * work that VlockManager workers returned. During the initial load it fills the nearest rings and
 * reports progress. Afterwards it routes voxel edits, flags far or displaced vlocks, schedules new
 * work nearest first and frees idle flagged vlocks. A vlock locked for a task, and its eight
 * neighbours, stay locked until FinalizeQueues releases them, so the removal sweep cannot free
 * them mid-task. A child manager supplies vlocks the ring lacks and answers voxel reads the ring
 * cannot.
 */
using System;
using System.Collections.Generic;
using Prilerel.Primitive;
using Prilerel.Maps;
using Prilerel.GameObjects;
using Microsoft.Xna.Framework;
using Prilerel.Network;

namespace Prilerel.World
{
    public class VDataManager_Infinite : VDataManager
    {
        /// <summary>
        /// Radii are counted in vlocks around the player's vlock. The lookup table is built out to
        /// UNLOAD_RADIUS, PurgeOutOfRange flags anything 11 or more away on either axis, and
        /// DATA_RADIUS also caps new generations per QueueLatentTasks call.
        /// </summary>
        public const int INITIAL_LOAD_RADIUS = 3;
        public const int VIEW_RADIUS = 9;
        public const int DATA_RADIUS = 10;
        public const int UNLOAD_RADIUS = 11;

        /// <summary>
        /// Offsets ordered ring by ring, outward from the player's vlock. Ring r holds 8r entries
        /// (1 for r = 0), so the first (2r+1)^2 entries cover a square of side 2r+1. Only 529 of
        /// the 1024 entries are filled.
        /// </summary>
        private Vector3i[] m_lookups;
        /// <summary>
        /// 49, 121 and 441 are the squares of 7, 11 and 21, so they cut the lookup table after
        /// rings 3, 5 and 10.
        /// </summary>
        private int _initalLoadEndIndex, _initialLoadViewIndex, _dataRange;

        /// <summary>
        /// Scratch list for the commands popped in TestPropLight; it is cleared after each use.
        /// </summary>
        private List<SetVoxelCommand> _tmpVoxCommands = new List<SetVoxelCommand>();

        /// <summary>
        /// Offsets of the eight surrounding vlocks, row by row with the centre left out;
        /// GatherNeighbors fills neighbors in this order.
        /// </summary>
        private static int[] neighborsX = new int[] { -1,  0,  1, -1,  1, -1,  0,  1 };
        private static int[] neighborsZ = new int[] { -1, -1, -1,  0,  0,  1,  1,  1 };
        /// <summary>
        /// Static scratch array shared by every instance. Each user clears it afterwards, so it
        /// holds no vlock references between calls.
        /// </summary>
        private static VLockData[] neighbors = new VLockData[8];

        public override int WorkerQueuesLength
        {
            get
            {
                // Includes the child manager's queues, so the total covers all outstanding work in
                // both managers.
                return GenQueue.Length + PropLightQueue.Length
                    + VBuffQueue.Length + ChildDataManager.WorkerQueuesLength;
            }
        }

        public VDataManager_Infinite()
        {
            _XZSize = 32;
            // Gives 511. Masking a world coordinate with it and shifting right by 4 gives a ring
            // slot from 0 to 31, the same as masking the vlock coordinate with _VlckXZMask. For
            // worldX = -5: -5 & 511 = 507 and 507 >> 4 = 31, while (-5 >> 4) & 31 = -1 & 31 = 31.
            _XZMask = (_XZSize << 4) - 1;
            _XZShift = 5;
            _VlckXZMask = 31;

            ChildDataManager = new VDataChildManager(this);
        }

        public override void Initialize(MapSetup ms)
        {
            // A shared sentinel fills every empty slot, so the slot checks elsewhere test
            // ErrorVlock rather than null.
            ErrorVlock = new VLockData();
            ErrorVlock.Init(0, 0, true);

            _VlockBuffer = new VLockData[_XZSize * _XZSize];
            for (int i = 0; i < (_XZSize * _XZSize); ++i)
            {
                _VlockBuffer[i] = ErrorVlock;
            }

            //Generate lookups
            m_lookups = new Vector3i[_XZSize * _XZSize];
            int index = 0;
            // Walks squares of growing radius and keeps only their borders, so entries run nearest
            // first. Example: r = 1 adds (-1,-1), (0,-1), (1,-1), (-1,0), (1,0), (-1,1), (0,1),
            // (1,1) as X,Z offsets.
            for (int r = 0; r <= UNLOAD_RADIUS; r++)
            {
                for (int nsRad = -r; nsRad <= r; nsRad++)
                {
                    for (int ewRad = -r; ewRad <= r; ewRad++)
                    {
                        if (ewRad == -r || ewRad == r || nsRad == -r || nsRad == r)
                        {
                            m_lookups[index] = new Vector3i(ewRad, 0, nsRad);
                            index++;
                        }
                    }
                }
            }

            _initalLoadEndIndex = 49;
            _initialLoadViewIndex = 121;
            _dataRange = 441;
        }

        public override byte GetVoxel(int worldX, int worldY, int worldZ)
        {
            // Slot index from the world position; negative coordinates wrap in the same way as
            // shown for _XZMask.
            int ax = (worldX & _XZMask) >> 4;
            int az = (worldZ & _XZMask) >> 4;

            // 254 is returned for heights outside 1 to 127 and for cells that no resident vlock
            // covers.
            byte vType = 254;
            if (worldY > 0 && worldY < 128)
            {
                VLockData vlock = _VlockBuffer[ax + az * _XZSize];
                // A slot may hold the sentinel or a different vlock sharing it from 32 vlocks
                // away, so the stored coordinates must match before the slot is read.
                if (vlock.VLockX == (worldX >> 4) && vlock.VLockZ == (worldZ >> 4))
                {
                    vType = vlock.GetVoxel(worldX, worldY, worldZ);
                }

                //Check child data manager
                if (vType == 254 && ChildDataManager != null)
                {
                    return ChildDataManager.GetVoxel(worldX, worldY, worldZ);
                }
            }
            return vType;
        }
        
        public override void FillVBufferLookups(ref byte[][] vTypes, ref ushort[][] light, ref byte[][] radiation,
            ref VLockData[] vlocks, VLockData centerVlock)
        {
            // Position is taken in world units: each neighbour lies 16 units away, and the same
            // mask and shift pick its slot.
            int cx = (int)centerVlock.Position.X;
            int cz = (int)centerVlock.Position.Z;
            for (int nsRad = -1; nsRad <= 1; nsRad++)
            {
                for (int ewRad = -1; ewRad <= 1; ewRad++)
                {
                    int ax = ((cx + (ewRad * 16)) & _XZMask) >> 4;
                    int az = ((cz + (nsRad * 16)) & _XZMask) >> 4;
                    // The row stride is 4, so the nine vlocks land at indices 0-2, 4-6 and 8-10.
                    // Each array needs at least 11 entries, and indices 3 and 7 are left as they
                    // were.
                    int index = (nsRad + 1) * 4 + (ewRad + 1);
                    // vlocks is optional, while the voxel, light and radiation arrays are always
                    // written.
                    if (vlocks != null)
                    {
                        vlocks[index] = _VlockBuffer[ax + az * _XZSize];
                    }
                    vTypes[index] = _VlockBuffer[ax + az * _XZSize].VoxelData;
                    light[index] = _VlockBuffer[ax + az * _XZSize].LightData;
                    radiation[index] = _VlockBuffer[ax + az * _XZSize].RadiationData;
                }
            }
        }

        public override void Flush()
        {
            // The child is flushed and dropped before the base flush; GetVoxel and QueueTasks
            // check it for null afterwards.
            ChildDataManager.Flush();
            ChildDataManager = null;

            base.Flush();
        }

        protected override long UpdateRAMUsage()
        {
            long baseTotal = base.UpdateRAMUsage();
            baseTotal += ChildDataManager.RAM;
            // Caches the combined total, the base figure plus the child's RAM, in m_RAMUsage as
            // well as returning it.
            m_RAMUsage = baseTotal;
            return baseTotal;
        }

        public override void QueueTasks(PlayerViewState viewState, bool shuttingDown, List<SetVoxelCommand> activeCommands)
        {           
            //Get all avatar snapshots at the beginning
            WorldAvatarListSnapShot avatarSnapShot = WorldAvatarListSingleton.Instance.GetSnapShot();
            
            Vector3i playerPosition = new Vector3i(viewState.Position);
            // Worker results are applied first, so the locks and actions tested below reflect
            // tasks that have already finished.
            FinalizeQueues();
            
            if (!m_initialLoadComplete)
            {
                if (!m_initialLoadQueued)
                {
                    // On the first call only, stocks the empty-vlock pool with 491 fresh vlocks
                    // (441 plus 50 spare), then queues generation for the 121 nearest slots.
                    for (int i = 0; i < (_dataRange + 50); ++i)
                    {
                        _emptyVLockQueue.QueueTask(new VLockData());
                    }

                    QueueInitialLoad(playerPosition);
                    m_initialLoadQueued = true;
                }
                else
                {
                    // Later calls keep scheduling over the same 121 entries and recompute
                    // progress. Once SetLoadProgress sets m_initialLoadComplete, the next call
                    // takes the steady branch.
                    QueueLatentTasks(playerPosition, false, _initialLoadViewIndex);
                    SetLoadProgress(playerPosition);
                }
            }
            else
            {
                // Hands each voxel edit to the resident vlock that covers its position. RemoveAt
                // shifts the list, so i steps back to test the element that moved in. Edits for
                // vlocks that are not resident stay in activeCommands, which is passed to the
                // child manager below.
                for (int i = 0; i < activeCommands.Count; ++i)
                {
                    SetVoxelCommand thisCommand = activeCommands[i];
                    int thisVlockX = thisCommand.Position.X >> 4;
                    int thisVlockZ = thisCommand.Position.Z >> 4;
                    int ax = thisVlockX & _VlckXZMask;
                    int az = thisVlockZ & _VlckXZMask;
                    VLockData thisVlock = _VlockBuffer[ax + az * _XZSize];
                    if (thisVlock.VLockX == thisVlockX && thisVlock.VLockZ == thisVlockZ)
                    {
                        thisVlock.PushSetVoxelCommand(thisCommand);
                        activeCommands.RemoveAt(i);
                        i--;
                    }
                }

                // Out-of-range vlocks are flagged first, scheduling then gives flagged ones no new
                // work, and the final sweep frees those that are idle.
                PurgeOutOfRange(playerPosition);
                QueueLatentTasks(playerPosition, shuttingDown, _dataRange);
                if(!shuttingDown) BuildRenderList(viewState);                
                if (ChildDataManager != null)
                {
                    // The child schedules its own work only on a host or in a game that is not
                    // networked.
                    if (PrilerelNetworkHandler.NetworkHandler.IsHost || !PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
                    {
                        ChildDataManager.QueueTasks(shuttingDown, activeCommands, avatarSnapShot);
                    }
                }

                // Frees a flagged vlock only when it is idle, unlocked and has no queued edits, so
                // a vlock still used by a worker or a neighbour's task stays resident. Its slot
                // reverts to the sentinel.
                for (int i = 0; i < _VlockBuffer.Length; ++i)
                {
                    VLockData thisVlock = _VlockBuffer[i];
                    if (thisVlock.RemoveRequested && thisVlock.Action == VLockData.VLOCK_ACTION.NONE && !thisVlock.LockLightData
                        && !thisVlock.LockVoxelData && thisVlock.PendingSetVoxelCommands == 0)
                    {
                        this._flushQueue.QueueTask(thisVlock);
                        _VlockBuffer[i] = ErrorVlock;
                    }
                }
            }
        }

        /// <summary>
        /// Fills every empty slot among the 121 nearest lookups with no generation cap, so the
        /// whole 11 by 11 square starts generating in one call. Occupied slots are left untouched.
        /// </summary>
        private void QueueInitialLoad(Vector3i playerPosition)
        {
            for (int i = 0; i < _initialLoadViewIndex; ++i)
            {
                int thisVlockX = (playerPosition.X >> 4) + m_lookups[i].X;
                int thisVlockZ = (playerPosition.Z >> 4) + m_lookups[i].Z;
                int ax = thisVlockX & _VlckXZMask;
                int az = thisVlockZ & _VlckXZMask;
                VLockData thisVlock = _VlockBuffer[ax + az * _XZSize];
                if (thisVlock.ErrorVlock)
                {
                    //Check child data manager for VLock
                    if (ChildDataManager != null && ChildDataManager.ContainsVLock(thisVlockX, thisVlockZ))
                    {
                        // A child vlock takes the slot as it is, without a generation task.
                        VLockData childDataVlock = ChildDataManager.GrabVLock(thisVlockX, thisVlockZ);
                        _VlockBuffer[ax + az * _XZSize] = childDataVlock;
                    }
                    else
                    {
                        thisVlock = _emptyVLockQueue.DeQueueOrAllocate();
                        thisVlock.Init(thisVlockX, thisVlockZ, false);

                        _VlockBuffer[ax + az * _XZSize] = thisVlock;
                        thisVlock.Action = VLockData.VLOCK_ACTION.GENERATING;
                        GenQueue.QueueTask(thisVlock);
                    }
                }
            }
        }

        /// <summary>
        /// Weights the outstanding work for each vlock in the 7 by 7 square around the player.
        /// Generating counts 3. Propagating light, or idle but unlit, counts 2. Building buffers,
        /// or idle and lit with a dirty chunk, counts 1. Done counts 0, and any action not listed
        /// adds nothing.
        /// </summary>
        private void SetLoadProgress(Vector3i playerPosition)
        {
            int totalActionsThatNeedDoing = 0;
            for (int i = 0; i < _initalLoadEndIndex; ++i)
            {
                int thisVlockX = (playerPosition.X >> 4) + m_lookups[i].X;
                int thisVlockZ = (playerPosition.Z >> 4) + m_lookups[i].Z;
                int ax = thisVlockX & _VlckXZMask;
                int az = thisVlockZ & _VlckXZMask;
                VLockData thisVlock = _VlockBuffer[ax + az * _XZSize];
                switch (thisVlock.Action)
                {
                    case VLockData.VLOCK_ACTION.NONE:
                        if (!thisVlock.IsLit)
                        {
                            totalActionsThatNeedDoing += 2;
                        }
                        else
                        {
                            // Counts at most 1 per vlock, however many of its chunks are dirty.
                            for (int j = 0; j < thisVlock.Chunks.Length; ++j)
                            {
                                if (thisVlock.Chunks[j].Dirty)
                                {
                                    totalActionsThatNeedDoing += 1;
                                    break;
                                }
                            }
                        }
                        break;
                    case VLockData.VLOCK_ACTION.GENERATING:
                        totalActionsThatNeedDoing += 3;
                        break;
                    case VLockData.VLOCK_ACTION.PROP_LIGHT:
                        totalActionsThatNeedDoing += 2;
                        break;
                    case VLockData.VLOCK_ACTION.GEN_VBUFFS:
                        totalActionsThatNeedDoing += 1;
                        break;
                }
            }

            if (totalActionsThatNeedDoing == 0)
            {
                this.InitialLoadProgress = 1;
                m_initialLoadComplete = true;
            }
            else
            {
                // Full work is 49 * 3 = 147. Example: 10 vlocks generating and 5 idle but unlit
                // leave 30 + 10 = 40 outstanding, so progress is (147 - 40) / 147, about 0.73.
                InitialLoadProgress = (_initalLoadEndIndex * 3f - totalActionsThatNeedDoing) / ((_initalLoadEndIndex * 3f));
            }
        }

        /// <summary>
        /// Walks the lookups nearest first, filling empty slots and moving each idle, unlocked
        /// vlock one stage forward. At most 10 new generations start per call, so a large move
        /// spreads allocation over several calls.
        /// </summary>
        private void QueueLatentTasks(
            Vector3i playerPosition, bool shuttingDown, int lookupRange)
        {
            int genCap = DATA_RADIUS;
            for (int i = 0; i < lookupRange; ++i)
            {
                int thisVlockX = (playerPosition.X >> 4) + m_lookups[i].X;
                int thisVlockZ = (playerPosition.Z >> 4) + m_lookups[i].Z;
                int ax = thisVlockX & _VlckXZMask;
                int az = thisVlockZ & _VlckXZMask;
                VLockData thisVlock = _VlockBuffer[ax + az * _XZSize];
                if (thisVlock.ErrorVlock && !shuttingDown)
                {
                    if (ChildDataManager != null && ChildDataManager.ContainsVLock(thisVlockX, thisVlockZ))
                    {
                        thisVlock = ChildDataManager.GrabVLock(thisVlockX, thisVlockZ);
                        _VlockBuffer[ax + az * _XZSize] = thisVlock;

                        //Child data is relit so it gets processed by propLight
                        thisVlock.IsLit = false;                        
                    }
                    else
                    {
                        if (genCap > 0)
                        {
                            thisVlock = _emptyVLockQueue.DeQueueOrAllocate();
                            thisVlock.Init(thisVlockX, thisVlockZ, false);
                            _VlockBuffer[ax + az * _XZSize] = thisVlock;                        
                            thisVlock.Action = VLockData.VLOCK_ACTION.GENERATING;
                            GenQueue.QueueTask(thisVlock);
                            --genCap;
                        }
                        // A slot just queued for generation, or left empty because the cap was
                        // reached, has nothing more to test this call.
                        continue;
                    }
                }
                if (thisVlock.Action == VLockData.VLOCK_ACTION.NONE && !thisVlock.LockLightData && !thisVlock.LockVoxelData)
                {
                    // A slot holding a vlock with other coordinates belongs to a position 32
                    // vlocks away that has left range, so that vlock is flagged. A vlock that is
                    // already flagged gets no new work.
                    if (thisVlock.VLockX != thisVlockX || thisVlock.VLockZ != thisVlockZ || thisVlock.RemoveRequested)
                    {
                        thisVlock.RemoveRequested = true;
                    }
                    else if ((thisVlock.IsLit || shuttingDown) && thisVlock.PendingSetVoxelCommands == 0 || !TestPropLight(thisVlock))
                    {
                        // During shutdown no buffers are built, though TestPropLight can still run
                        // above to apply queued edits.
                        if (!shuttingDown) TestVBuffer(thisVlock);
                    }
                }
            }
        }

        private void PurgeOutOfRange(Vector3i playerPosition)
        {
            int thisVlockX = playerPosition.X >> 4;
            int thisVlockZ = playerPosition.Z >> 4;
            int index = 0;
            for (int z = 0; z < _XZSize; ++z)
            {
                for (int x = 0; x < _XZSize; ++x)
                {
                    VLockData thisVlock = _VlockBuffer[index];
                    if (!thisVlock.ErrorVlock)
                    {
                        int dx = Math.Abs(thisVlock.VLockX - thisVlockX);
                        int dz = Math.Abs(thisVlock.VLockZ - thisVlockZ);
                        // Example: player vlock X = 5 and vlock X = -6 give dx = 11, so that vlock
                        // is flagged; X = -5 gives 10, so it is kept.
                        if (dx >= UNLOAD_RADIUS || dz >= UNLOAD_RADIUS)
                        {
                            thisVlock.RemoveRequested = true;
                        }
                    }
                    ++index;
                }
            }
        }

        /// <summary>
        /// Drains worker results on the calling thread and releases the locks that scheduling took.
        /// Light propagation frees the voxel and light locks on the vlock and its eight neighbours
        /// and marks the vlock lit. Buffer building frees light locks only. Any other action, such
        /// as generation, just returns to NONE.
        /// </summary>
        protected void FinalizeQueues()
        {
            while (this.FinalizeQueue.Length > 0)
            {
                VLockData vlock = this.FinalizeQueue.DeQueueTask();
                switch (vlock.Action)
                {
                    case VLockData.VLOCK_ACTION.PROP_LIGHT:
                        // Neighbours are found again by position. The removal sweep never frees a
                        // locked vlock, so GatherNeighbors finds the same eight that were locked.
                        GatherNeighbors(vlock);
                        vlock.LockVoxelData = false;
                        vlock.LockLightData = false;
                        vlock.IsLit = true;
                        for (int i = 0; i < 8; ++i)
                        {
                            neighbors[i].LockVoxelData = false;
                            neighbors[i].LockLightData = false;
                        }
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;

                        break;
                    case VLockData.VLOCK_ACTION.GEN_VBUFFS:
                        GatherNeighbors(vlock);
                        vlock.LockLightData = false;
                        for (int i = 0; i < 8; ++i)
                        {
                            neighbors[i].LockLightData = false;
                        }
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;
                        break;
                    default:
                        vlock.Action = VLockData.VLOCK_ACTION.NONE;
                        break;
                }
            }
            // Leaves the shared scratch array empty.
            Array.Clear(neighbors, 0, 8);
        }

        /// <summary>
        /// Returns false when a present neighbour lacks data or holds a lock, so the caller may try
        /// TestVBuffer instead; missing neighbours do not block. With all eight present, it locks
        /// the 3 by 3 block and queues light propagation. With some missing, it applies any queued
        /// edits directly and marks the vlock and its present neighbours unlit. In both cases it
        /// returns true, even when nothing was done.
        /// </summary>
        private bool TestPropLight(VLockData thisVLock)
        {
            bool hasNeighbors = GatherNeighbors(thisVLock);

            bool canProp = true;
            for (int i = 0; i < 8; ++i)
            {
                VLockData neighbor = neighbors[i];
                if (neighbor != null)
                {
                    if (!neighbor.HasData || (neighbor.LockLightData || neighbor.LockVoxelData))
                    {
                        canProp = false;
                        break;
                    }
                }
            }

            if (canProp)
            {
                if (hasNeighbors)
                {
                    // Voxel and light locks on all nine vlocks keep them out of other tasks and
                    // out of the removal sweep until FinalizeQueues releases them.
                    thisVLock.LockLightData = true;
                    thisVLock.LockVoxelData = true;
                    for (int i = 0; i < 8; ++i)
                    {
                        neighbors[i].LockLightData = true;
                        neighbors[i].LockVoxelData = true;
                    }
                    thisVLock.Action = VLockData.VLOCK_ACTION.PROP_LIGHT;
                    this.PropLightQueue.QueueTask(thisVLock);
                }
                else if(thisVLock.PendingSetVoxelCommands > 0)
                {
                    thisVLock.PopSetVoxelCommands(ref _tmpVoxCommands);
                    foreach (SetVoxelCommand cmd in _tmpVoxCommands)
                    {
                        VDataChildManager.ProcessSetVoxelCommand(cmd, thisVLock);
                        cmd.FinalizeCommand();
                    }
                    _tmpVoxCommands.Clear();
                    thisVLock.IsLit = false;
                    for (int i = 0; i < 8; ++i)
                    {
                        if (neighbors[i] != null) neighbors[i].IsLit = false;
                    }
                }
                Array.Clear(neighbors, 0, 8);
                return true;
            }
            Array.Clear(neighbors, 0, 8);
            return false;
        }

        /// <summary>
        /// Starts a buffer build only when no chunk awaits a swap, at least one chunk is dirty, and
        /// all eight neighbours are resident, loaded, lit and not light-locked. Only light locks
        /// are taken, and FinalizeQueues releases them when the GEN_VBUFFS task returns.
        /// </summary>
        private void TestVBuffer(VLockData thisVLock)
        {
            bool Dirty = false;
            foreach (VChunk chunk in thisVLock.Chunks)
            {
                if (chunk.VNeedSwap)
                {
                    return;
                }
                Dirty |= chunk.Dirty;
            }
            if (!Dirty)
            {
                return;
            }
            if (GatherNeighbors(thisVLock))
            {
                //Ensure that neighbors are at least lit before generating.
                bool ready = true;
                for (int i = 0; i < 8; ++i)
                {
                    VLockData vlock = neighbors[i];
                    if (!vlock.HasData || vlock.LockLightData || !vlock.IsLit)
                    {
                        ready = false;
                        break;
                    }
                }

                if (ready)
                {
                    thisVLock.LockLightData = true;
                    for (int i = 0; i < 8; ++i)
                    {
                        neighbors[i].LockLightData = true;
                    }

                    thisVLock.Action = VLockData.VLOCK_ACTION.GEN_VBUFFS;
                    VBuffQueue.QueueTask(thisVLock);
                }
            }
            Array.Clear(neighbors, 0, 8);
        }

        /// <summary>
        /// Fills neighbors in neighborsX/neighborsZ order, with null for each missing neighbour.
        /// Returns false if any were missing, though the other entries are still filled.
        /// </summary>
        private bool GatherNeighbors(VLockData vlock)
        {
            bool retValue = true;
            for (int i = 0; i < 8; ++i)
            {
                VLockData adjX = GetAdjacentVlock(neighborsX[i], neighborsZ[i], vlock);
                if (adjX == null)
                {
                    retValue = false;
                }
                neighbors[i] = adjX;
            }
            return retValue;
        }

        /// <summary>
        /// Wraps into the ring like the other slot lookups, then rejects the sentinel and any vlock
        /// sharing the slot from 32 vlocks away. Example: center X = 31 and dvx = 1 give slot 0,
        /// which is accepted only if its vlock has X = 32.
        /// </summary>
        private VLockData GetAdjacentVlock(int dvx, int dvz, VLockData centerVLock)
        {
            int ax = (centerVLock.VLockX + dvx) & _VlckXZMask;
            int az = (centerVLock.VLockZ + dvz) & _VlckXZMask;

            VLockData vlock = _VlockBuffer[ax + az * _XZSize];
            if (vlock.ErrorVlock  || vlock.VLockX != centerVLock.VLockX + dvx || vlock.VLockZ != centerVLock.VLockZ + dvz)
            {
                return null;
            }
            return vlock;
        }
    }
}
