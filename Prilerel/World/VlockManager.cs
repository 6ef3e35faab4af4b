/*
 * Runs the worker side of the vlock pipeline. Each DoWork call takes one vlock from the data
 * manager's queues, checked in this order: vertex-buffer building, light propagation, generation,
 * then the child manager's generation. It performs that task and hands the vlock to the matching
 * finalize queue, where FinalizeQueues resets its action and releases the locks the task needed.
 * With every queue empty, it resets the event that WakeUp sets and returns false.
 */
using System;
using System.Collections.Generic;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.GameObjects;
using Prilerel.Messaging;
using Prilerel.Network;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;

namespace Prilerel.World
{
    public class VlockManager : ManagerBase
    {
        private VDataManager m_dataManager;
        private Microsoft.Xna.Framework.Graphics.GraphicsDevice m_graphicsDevice;

        private VertexLightProcessor lightProcessor;
        private TerrainGenerator terrainGenerator;
        private VertexBufferProcessor vbufferProcessor;
        
        /// <summary>
        /// Scratch lists reused by every generation and cleared before each one.
        /// </summary>
        private List<Vector3i> mobSpawnPoints = new List<Vector3i>();
        private List<Vector3i> itemVects = new List<Vector3i>();
        private VET_TerrainSystem m_terrainSystem;

        private double[] genTime = new double[6];
        private int[] genCount = new int[6];
        private double[] loadTime = new double[6];
        private int[] loadCount = new int[6];

        public VlockManager(
            Microsoft.Xna.Framework.Graphics.GraphicsDevice graphics, bool threaded, 
            VDataManager dataManager, int afinity_xbox,
            TerrainGenerator generator, VET_TerrainSystem terrainSystem)
            : base("VlockManager", threaded, afinity_xbox)
        {
            m_graphicsDevice = graphics;
            m_dataManager = dataManager;
            terrainGenerator = generator;
            m_terrainSystem = terrainSystem;

            lightProcessor = new VertexLightProcessor();
            vbufferProcessor = new VertexBufferProcessor();
        }

        public void WakeUp()
        {
            m_arEvent.Set();
        }

        protected override bool DoWork()
        {
            VLockData thisVLock = m_dataManager.VBuffQueue.DeQueueTask();
            if (thisVLock != null)
            {
                // While terminating, dirty chunks are skipped, but the vlock is still finalized so
                // its light locks are released.
                foreach (VChunk chunk in thisVLock.Chunks)
                {
                    if (chunk.Dirty && !m_terminate)
                    {
                        bool fail = vbufferProcessor.FillChunk(m_graphicsDevice, m_dataManager, chunk);
                        // Both fills always run, because the non-short-circuit |= does not skip
                        // the glass pass after an earlier failure.
                        // A worker stopped while it waited for the game thread (World.Stop has then
                        // flushed the data; .NET cannot abort it) reads no more data.
                        fail |= m_terminate || vbufferProcessor.FillChunkGlass(m_graphicsDevice, m_dataManager, chunk);
                        // Any failure marks the chunk VNeedSwap, which makes TestVBuffer skip the
                        // vlock. Dirty is cleared either way, so the chunk is not rebuilt until it
                        // is marked dirty again.
                        if (fail) chunk.VNeedSwap = true;
                        else chunk.VBuffersSet = true;

                        chunk.Dirty = false;
                    }
                }

                // Returns the vlock so FinalizeQueues clears the light locks that TestVBuffer took
                // on it and its neighbours.
                m_dataManager.FinalizeQueue.QueueTask(thisVLock);
                
                return true;
            }

            thisVLock = m_dataManager.PropLightQueue.DeQueueTask();
            if (thisVLock != null)
            {
                lightProcessor.PropInternal(m_dataManager, thisVLock);
                m_dataManager.FinalizeQueue.QueueTask(thisVLock);

                return true;
            }

            thisVLock = m_dataManager.GenQueue.DeQueueTask();
            if (thisVLock != null)
            {
                thisVLock.Action = VLockData.VLOCK_ACTION.GENERATING;
                mobSpawnPoints.Clear();
                itemVects.Clear();

                // Terrain is generated, the change log is replayed on top, and items and mobs are
                // synced from the collected points before light heights are set. HasData is set
                // only after all of this, and the neighbour checks in TestPropLight and
                // TestVBuffer wait for it.
                terrainGenerator.Generate(thisVLock, mobSpawnPoints);

                //Apply log.
                VLockChangeLog.ApplyLog(thisVLock, mobSpawnPoints, itemVects);

                //Sync items and mobs
                m_terrainSystem.SyncItems(thisVLock, mobSpawnPoints, itemVects);
                
                VertexLightProcessor.SetLightHeights(thisVLock);
                thisVLock.HasData = true;
                m_dataManager.FinalizeQueue.QueueTask(thisVLock);

                return true;
            }

            // Child vlocks are generated the same way but finalized through the child manager's
            // own queue.
            if (m_dataManager.ChildDataManager != null)
            {
                //Check child data manager gen queue
                thisVLock = m_dataManager.ChildDataManager.GenQueue.DeQueueTask();
                if (thisVLock != null)
                {
                    thisVLock.Action = VLockData.VLOCK_ACTION.GENERATING;
                    mobSpawnPoints.Clear();
                    itemVects.Clear();

                    terrainGenerator.Generate(thisVLock, mobSpawnPoints);

                    //Apply log.
                    VLockChangeLog.ApplyLog(thisVLock, mobSpawnPoints, itemVects);

                    //Sync items and mobs
                    m_terrainSystem.SyncItems(thisVLock, mobSpawnPoints, itemVects);

                    VertexLightProcessor.SetLightHeights(thisVLock);
                    thisVLock.HasData = true;
                    m_dataManager.ChildDataManager.FinalizeQueue.QueueTask(thisVLock);

                    return true;
                }
            }

            //Sleep
            m_arEvent.Reset();
            return false;
        }
    }
}
