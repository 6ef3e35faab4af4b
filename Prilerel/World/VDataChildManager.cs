/*
 * Holds the VLocks this manager owns in a dictionary keyed by the VLock's z times MAX_HASH_KEY
 * plus its x; y never selects a VLock. Voxel reads find the owning VLock from world x and z. Each
 * QueueTasks call first marks finished VLocks idle and hands voxel edits to loaded VLocks. It then
 * ensures the 3 by 3 VLocks around each world-caching avatar are present, reclaiming them from the
 * parent or taking them from its empty pool and queuing them for generation, and applies pending
 * edits to idle ones. Last, it passes idle VLocks out of range to the parent's flush queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.TerrainSystem;
using Prilerel.RenderProcessors;
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;

namespace Prilerel.World
{
    /* Child class created for future implementation of multithreaded VDataManager */
    public class VDataChildManager
    {
        /// <summary>
        /// Supplies the pool of empty VLocks, the flush queue, and the ContainsVlock/ReleaseVLock
        /// pair used to take VLocks back.
        /// </summary>
        private VDataManager _parent;
        private Dictionary<long, VLockData> _VlockDict = new Dictionary<long, VLockData>();
        private long m_RAMUsage;
        /// <summary>
        /// VLocks marked GENERATING are queued here; FinalizeQueue is drained at the start of each
        /// QueueTasks call, resetting Action to NONE.
        /// </summary>
        public VLockTaskQueue GenQueue = new VLockTaskQueue();
        public VLockTaskQueue FinalizeQueue = new VLockTaskQueue();
        /// <summary>
        /// Reused buffer for popped commands, cleared after each VLock so it can be refilled.
        /// </summary>
        private List<SetVoxelCommand> _tmpVoxCommands = new List<SetVoxelCommand>();
        /// <summary>
        /// Keys to remove after the purge loop, since the dictionary cannot change while its keys
        /// are enumerated.
        /// </summary>
        private List<Int64> _flushKeys = new List<Int64>();
        
        public int WorkerQueuesLength { get { return GenQueue.Length; } }
        public Int64 RAM { get { return m_RAMUsage; } }
        public Int32 Count { get { return _VlockDict.Count(); } }
        
        public VDataChildManager(VDataManager parent)
        {
            this._parent = parent; 
        }
        
        public Byte GetVoxel(Int32 worldX, Int32 worldY, Int32 worldZ)
        {
            // The right shift floors, so negative coordinates fall in the VLock below zero: world
            // x -1 gives VLock x -1, not 0. Y plays no part in choosing the VLock.
            Int32 xVLockCoord = worldX >> VLockUtils.VLOCK_DIMENSIONS_POW;
            Int32 zVLockCoord = worldZ >> VLockUtils.VLOCK_DIMENSIONS_POW;
            Int64 key = (zVLockCoord * VLockUtils.MAX_HASH_KEY) + xVLockCoord;
            VLockData vlock;
            if (_VlockDict.TryGetValue(key, out vlock))
                return vlock.GetVoxel(worldX, worldY, worldZ);
            else
                return 254;
        }
        
        public Byte GetVoxel(Vector3i worldPosition)
        {
            Int32 xVLockCoord = (Int32)worldPosition.X >> VLockUtils.VLOCK_DIMENSIONS_POW;
            Int32 zVLockCoord = (Int32)worldPosition.Z >> VLockUtils.VLOCK_DIMENSIONS_POW;
            Int64 key = (zVLockCoord * VLockUtils.MAX_HASH_KEY) + xVLockCoord;
            VLockData vlock;
            if (_VlockDict.TryGetValue(key, out vlock))
                return vlock.GetVoxel((Int32)worldPosition.X, (Int32)worldPosition.Y, (Int32)worldPosition.Z);
            else
                return 254;
        }
        
        /// <summary>
        /// Each VLock is cleared before the dictionary drops it; nothing goes back to the parent's
        /// pool or flush queue here.
        /// </summary>
        public void Flush()
        {
            foreach (VLockData vlock in _VlockDict.Values)
            {
                vlock.Clear();
            }
            _VlockDict.Clear();
        }
        
        /* Return the total number of Bytes used by this VData */
        private Int64 UpdateRAMUsage()
        {
            Int64 total = 0;
            foreach(VLockData data in _VlockDict.Values)
            {
                total += data.GetRAMUsage();
            }
            // RAM reports this cached total, which changes only when this method runs.
            m_RAMUsage = total;
            return total;
        }
        
        private void FinalizeQueues()
        {
            while(FinalizeQueue.Length != 0)
            {
                VLockData vd = FinalizeQueue.DeQueueTask();
                // NONE makes the VLock eligible for edit application and flushing, both of which
                // require an idle Action.
                vd.Action = VLockData.VLOCK_ACTION.NONE;
            }
        }
        
        /* Create new VLocks for VLock regions around the active avatars pending generation tasks,
         * assign setvoxelcommands to existing VLockDatas */
        public void QueueTasks(bool shuttingDown, List<SetVoxelCommand> activeCommands,WorldAvatarListSnapShot avatars)
        {
            // Finalizing first lets VLocks that finished since the last call take edits and be
            // purged within this same call.
            FinalizeQueues();
            
            foreach (SetVoxelCommand svc in activeCommands)
            {
                Int32 xVLockCoord = (Int32)svc.Position.X >> VLockUtils.VLOCK_DIMENSIONS_POW;
                Int32 zVLockCoord = (Int32)svc.Position.Z >> VLockUtils.VLOCK_DIMENSIONS_POW;
                Int64 key = (zVLockCoord * VLockUtils.MAX_HASH_KEY) + xVLockCoord;

                VLockData vd;
                if (_VlockDict.TryGetValue(key, out vd))
                    vd.PushSetVoxelCommand(svc);
                else
                    svc.FinalizeCommand();
            }

            if (avatars != null)
            {
                QueueLatentTasks(avatars, shuttingDown);
            }  
            // Runs even when avatars is null, and PurgeOutOfRange then finds every VLock out of
            // range.
            PurgeOutOfRange(avatars,shuttingDown);
        }
        
        private void QueueLatentTasks(WorldAvatarListSnapShot avatars, bool shuttingDown)
        {
            for (Int32 i = 0; i < avatars.Length; i++)
            {
                // Avatars that do not cache their world location neither load VLocks nor keep them
                // in range.
                if (avatars.UnsafeAccess(i).CacheLocationInWorld == false)
                    continue;
                
                Vector3i vAvatar = new Vector3i(avatars.UnsafeAccess(i).Position);

                // Visits the 3 by 3 block centred on the avatar's VLock; for example, VLock (4,7)
                // visits x 3 to 5 and z 6 to 8.
                for (Int32 zOffset = -1; zOffset <= 1; zOffset++)
                { 
                    Int32 zVLockCoord = (vAvatar.Z >> VLockUtils.VLOCK_DIMENSIONS_POW) + zOffset;
                    for (Int32 xOffset = -1; xOffset <= 1; xOffset++) 
                    {
                        Int32 xVLockCoord = (vAvatar.X >> VLockUtils.VLOCK_DIMENSIONS_POW) + xOffset;
                        long key = ((zVLockCoord * VLockUtils.MAX_HASH_KEY) + xVLockCoord);
                        VLockData vd;
                        if (_VlockDict.TryGetValue(key, out vd))
                        { 
                            // Edits are applied only to idle VLocks; ones still generating keep
                            // their commands for a later call.
                            if (vd.Action == VLockData.VLOCK_ACTION.NONE 
                                && vd.PendingSetVoxelCommands != 0)
                            {
                                vd.PopSetVoxelCommands(ref _tmpVoxCommands);
                                if (_tmpVoxCommands.Count != 0)
                                {
                                    foreach (SetVoxelCommand svc in _tmpVoxCommands)
                                    {
                                        ProcessSetVoxelCommand(svc, vd);
                                        svc.FinalizeCommand();
                                    }
                                    _tmpVoxCommands.Clear();
                                    // Marks the edited VLock unlit again, since its voxels and
                                    // light sources may have changed.
                                    vd.IsLit = false;
                                }
                            }
                            continue;
                        }
                        else if (shuttingDown == false)
                        {
                            VLockData removedVlock = null;
                            // The parent holds this VLock. It is taken over only if removal was
                            // requested and ReleaseVLock succeeds; otherwise nothing happens on
                            // this pass.
                            if (_parent.ContainsVlock(xVLockCoord, zVLockCoord, ref removedVlock))
                            {
                                if (removedVlock.RemoveRequested && _parent.ReleaseVLock(removedVlock))
                                {
                                    key = ((removedVlock.VLockZ * VLockUtils.MAX_HASH_KEY) + removedVlock.VLockX);
                                    removedVlock.RemoveRequested = false;
                                    _VlockDict[key] = removedVlock;
                                }
                            }
                            else
                            {
                                // A pooled VLock is reset to these coordinates, stored and queued.
                                // GENERATING keeps it out of edit application and flushing until
                                // it is finalized.
                                vd = _parent._emptyVLockQueue.DeQueueOrAllocate();
                                vd.Init(xVLockCoord, zVLockCoord, false);
                                vd.Action = VLockData.VLOCK_ACTION.GENERATING;
                                key = ((vd.VLockZ * VLockUtils.MAX_HASH_KEY) + vd.VLockX);
                                _VlockDict[key] = vd;
                                GenQueue.QueueTask(vd);
                            }
                        }
                    } 
                }
            }
        }
        
        public static void ProcessSetVoxelCommand(SetVoxelCommand svc, VLockData vd)
        {
            // Masking with the dimension minus one gives the offset inside the VLock, negatives
            // included: x -1 gives dimension minus one, the last column of VLock -1.
            Int32 xLocalCoord = svc.Position.X & VLockUtils.VLOCK_DIM_MINUS_ONE;
            Int32 zLocalCoord = svc.Position.Z & VLockUtils.VLOCK_DIM_MINUS_ONE;
            Int32 yLocalCoord = svc.Position.Y;
          
            // The index orders voxels by y, then z, then x, with x varying fastest.
            Int32 voxIndex = (yLocalCoord << VLockUtils.VLOCK_STRIDE_POW)
                + (zLocalCoord << VLockUtils.VLOCK_DIMENSIONS_POW) + xLocalCoord;
            Byte existingVType = vd.VoxelData[voxIndex];
            
            
            // Type 0 clears the voxel, first removing the light source at that position when the
            // old type emits light.
            if (svc.VType == 0) // Terraforming
            {
                if (VertexLightProcessor._isLight[existingVType] == true)
                {
                    vd.RemoveLightSource(svc.Position);
                    vd.VoxelData[voxIndex] = 0;
                }
                else
                {
                    vd.VoxelData[voxIndex] = 0;
                }
            }
            else // Terrain Adding
            {
                vd.VoxelData[voxIndex] = svc.VType;
                if (VertexLightProcessor._isLight[svc.VType] == true)
                {
                    VoxLight ls;
                    // Model light types take their colour from the command; other light types use
                    // the per-type colour table.
                    if (VET_TerrainSystem._voxelCodex.IsModel[svc.VType])
                    {
                        ls = new VoxLight
                        {
                            Position = svc.Position,
                            VoxType = svc.VType,
                            Color = svc.Color,
                        };
                    }
                    else
                    {
                        ls = new VoxLight
                        {
                            Position = svc.Position,
                            VoxType = svc.VType,
                            Color = new Vector3b(VertexLightProcessor._lightColors[svc.VType]),
                        };
                    }
                    vd.SetLightSource(ls);
                }
            }
        }
        
        /* Add all VLockData in the dictionary that are outside of the 
         * range of all active avatars to the flush queue + remove from dictionary */
        private void PurgeOutOfRange(WorldAvatarListSnapShot avatars, bool shuttingDown)
        {
            foreach (Int64 key in _VlockDict.Keys)
            {
                VLockData vlData = _VlockDict[key];
                bool bOutOfRange = true;
                
                // A VLock is in range when it lies within one VLock on both axes of any caching
                // avatar, the same 3 by 3 block that QueueLatentTasks loads.
                for (Int32 i = 0; avatars != null && i < avatars.Length; i++)
                {
                    if (avatars.UnsafeAccess(i).CacheLocationInWorld == false)
                        continue;
                    
                    Vector3 pos = avatars.UnsafeAccess(i).Position;
                    Int32 xVLock = (Int32)pos.X >> VLockUtils.VLOCK_DIMENSIONS_POW;
                    Int32 zVLock = (Int32)pos.Z >> VLockUtils.VLOCK_DIMENSIONS_POW;

                    Int32 xDiff = xVLock - vlData.VLockX;
                    Int32 zDiff = zVLock - vlData.VLockZ;
                    
                    // Squared differences test whether the absolute difference is at most 1; for
                    // example, an avatar at VLock 5 and a VLock at 7 give 4, which is out of
                    // range.
                    if (xDiff * xDiff <= 1 
                        && zDiff * zDiff <= 1)
                    {
                        bOutOfRange = false;
                        break;
                    }
                }
                if ((bOutOfRange || shuttingDown) == true)
                {
                    // A busy VLock, or one with pending edits, is kept even when out of range or
                    // shutting down, and is retried on a later call.
                    if (vlData.Action == VLockData.VLOCK_ACTION.NONE
                        && vlData.PendingSetVoxelCommands == 0)
                    {
                        _parent._flushQueue.QueueTask(vlData);
                        _flushKeys.Add(key);
                    }
                }
            }
            foreach(Int64 key in _flushKeys)
                _VlockDict.Remove(key);
            _flushKeys.Clear();
        }
        
        public Boolean ContainsVLock(Int32 vlockCornerX, Int32 vlockCornerZ)
        {
            // Uses the same key packing as the lookups above, so the arguments must be in the same
            // units as VLockX and VLockZ.
            Int64 key = vlockCornerZ * VLockUtils.MAX_HASH_KEY + vlockCornerX;
            VLockData temp;
            return (_VlockDict.TryGetValue(key, out temp));
        }
        
        public VLockData GrabVLock(Int32 vlockCornerX, Int32 vlockCornerZ)
        {
            // Removes and returns the VLock, or null when absent, since TryGetValue then leaves
            // the default and Remove on a missing key does nothing.
            Int64 key = vlockCornerZ * VLockUtils.MAX_HASH_KEY + vlockCornerX;
            VLockData vlock;
            _VlockDict.TryGetValue(key, out vlock);
            _VlockDict.Remove(key);
            return vlock;
        }
    }
}
