using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prilerel.IO;
using Prilerel.Maps;
using Prilerel.Messaging;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;

namespace Prilerel.World
{
    /// <summary>
    /// Owns the voxel data and two chunk worker managers. It buffers voxel edits from any thread
    /// and applies them on its own worker thread.
    /// </summary>
    public class World : ManagerBase
    {
        /// <summary>
        /// This is the single live instance. It is set in the constructor and cleared by Stop,
        /// which makes a second Stop a no-op.
        /// </summary>
        public static World WORLD;

        public bool InitalLoadFinished { get { return m_dataManager.InitialLoadComplete; } }
        public float InitialLoadPercent { get { return m_dataManager.InitialLoadProgress; } }

        public void ResetInitialLoad()
        {
            m_dataManager.ResetInitialLoad();
        }
        
        VlockManager[] m_vlockMgr;
        VDataManager m_dataManager;

        PlayerViewState m_viewState;
        object m_worldLock = new Object();
        private readonly object _threadLock = new object();

        /// <summary>
        /// Active Command buffer
        /// </summary>
        List<SetVoxelCommand> m_voxelCommandBuffer = new List<SetVoxelCommand>();
        /// <summary>
        /// Used to store a copy from the command buffer while the manager processes it
        /// </summary>
        List<SetVoxelCommand> m_activeCommandBuffer = new List<SetVoxelCommand>();

        bool m_shuttingDown;
        int m_maxTasks;

        public World(GraphicsDevice graphics, bool threaded, VET_TerrainSystem terrainSystem, MapSetup setup)
            : base("World", threaded, 3)
        {
            WORLD = this;

            if (setup.ArenaWorld)
                m_dataManager = new VDataManager_Arena();
            else
                m_dataManager = new VDataManager_Infinite();

            m_dataManager.Initialize(setup);

            m_vlockMgr = new VlockManager[2];
            // Each chunk manager gets its own terrain generator and processor, 4 and 5. The world
            // thread itself uses 3.
            m_vlockMgr[0] = new VlockManager(graphics, true, m_dataManager, 4, terrainSystem._terrainGeneratorA, terrainSystem);
            m_vlockMgr[1] = new VlockManager(graphics, true, m_dataManager, 5, terrainSystem._terrainGeneratorB, terrainSystem);
        }

        public void LoadContent()
        {
        }

        public void Start()
        {
            m_vlockMgr[0].StartManager(false);
            m_vlockMgr[1].StartManager(false);

            // The workers start unsignalled and are woken only when tasks are queued. The world
            // starts signalled so it begins queuing immediately.
            StartManager(true);
        }

        public void Stop()
        {
            lock (_threadLock)
            {
                if (WORLD == null)
                    return;

                // The world thread stops first, so no new tasks are queued while the workers shut
                // down. Data is flushed only after all threads have stopped.
                StopManager();
                VibrationController.ClearAllVibration();
                m_vlockMgr[0].StopManager();
                m_vlockMgr[1].StopManager();

                m_dataManager.Flush();

                // After this, every lookup and SavePercent would dereference null, so callers must
                // not use this instance after Stop.
                m_dataManager = null;
                WORLD = null;
            }
        }

        /// <summary>
        /// Called from the game thread; the world thread reads the latest view state under the same
        /// lock.
        /// </summary>
        public void Update(PlayerViewState viewState)
        {
            lock (m_worldLock)
            {
                m_viewState = viewState;
            }
        }

        protected override bool DoWork()
        {
            QueueTasks();
            // DoWork always returns true, so this thread queues tasks continuously, about every 10
            // ms, until it is terminated.
            Thread.Sleep(10);
            return true;
        }

        void QueueTasks()
        {
            var viewState = new PlayerViewState();

			lock (m_worldLock)
				viewState = m_viewState;

            // A view position of exactly the origin is taken as "no view yet", so nothing is
            // queued until Update supplies a real position.
            if (viewState.Position.X == 0 && viewState.Position.Y == 0 && viewState.Position.Z == 0)
                return;

            // update voxel commands only if initial world load is done
            if (m_dataManager.InitialLoadComplete)
            {
                // Copy and clear the command buffer
                lock (m_voxelCommandBuffer)
                {
                    // Commands are swapped out under the lock so that SetVoxel callers are never
                    // blocked while the data manager processes them.
                    m_activeCommandBuffer.AddRange(m_voxelCommandBuffer);
                    m_voxelCommandBuffer.Clear();
                }
            }

            // Update data to queue any tasks that other need more readings from the main file
            m_dataManager.QueueTasks(viewState, m_shuttingDown, m_activeCommandBuffer);
            m_activeCommandBuffer.Clear();

            // Wake up the threads
            if (m_dataManager.WorkerQueuesLength > 0)
            {
                m_vlockMgr[0].WakeUp();
                m_vlockMgr[1].WakeUp();
            }
        }

        public void GetRenderList(ref RenderList renderList)
        {
            m_dataManager.GetRenderList(ref renderList);
        }

        public void PostRenderSwap(ref RenderList renderList)
        {
            m_dataManager.PostRenderSwap(ref renderList);
        }

        public void SaveWorld(bool shutDown)
        {
            lock (m_worldLock)
            {
                // Once shutdown is requested it stays set. Clearing m_maxTasks restarts
                // SavePercent's high-water mark.
                m_shuttingDown |= shutDown;
                m_maxTasks = 0;
            }
        }

        /// <summary>
        /// Progress is measured against the largest queue length seen since SaveWorld was called.
        /// For example, a peak of 40 with 10 left gives 0.75. Max(1, …) avoids dividing by zero, so
        /// an empty queue reports 1.
        /// </summary>
        public float SavePercent()
        {
            int left = m_dataManager.WorkerQueuesLength;
            m_maxTasks = Math.Max(1, Math.Max(m_maxTasks, left));

            return 1 - ((float)left / (float)m_maxTasks);
        }

        #region Data Lookups

        /// <summary>
        /// Check light level of voxel at position
        /// Same as LightLevelAt(x, y, z), but simpler syntax
        /// </summary>
        /// <param name="position">World position to check</param>
        /// <returns>Light level of voxel (1-16), returns 0 for unloaded chunks</returns>
        public int LightLevelAt(Vector3 position)
        {
            // The casts truncate toward zero, so negative fractional coordinates such as -0.5 map
            // to voxel 0, not -1. The same applies to the other Vector3 lookups.
            return LightLevelAt((int)position.X, (int)position.Y, (int)position.Z);
        }

        /// <summary>
        /// Check light level of voxel at world position
        /// </summary>
        /// <param name="x">World position X</param>
        /// <param name="y">World position Y</param>
        /// <param name="z">World position Z</param>
        /// <returns>Light level of voxel (1-16), returns 0 for unloaded chunks</returns>
        public int LightLevelAt(int x, int y, int z)
        {
            return m_dataManager.GetLight(x, y, z);
        }

        /// <summary>
        /// Check radiation level of voxel at position
        /// Same as RadiationAt(x, y, z), but simpler syntax
        /// </summary>
        /// <param name="position">World position to check</param>
        /// <returns>Radiation level of voxel (1-16), returns 0 for unloaded chunks</returns>
        public int RadiationAt(Vector3 position)
        {
            return RadiationAt((int)position.X, (int)position.Y, (int)position.Z);
        }
        /// <summary>
        /// Check radiation level of voxel at world position
        /// </summary>
        /// <param name="x">World position X</param>
        /// <param name="y">World position Y</param>
        /// <param name="z">World position Z</param>
        /// <returns>Radiation level of voxel (1-16), returns 0 for unloaded chunks</returns>
        public int RadiationAt(int x, int y, int z)
        {
            return m_dataManager.GetRadiation(x, y, z);
        }

        /// <summary>
        /// Check voxel value at world position
        /// Same as VoxelAt(x, y, z), but simpler syntax
        /// </summary>
        /// <param name="position">World position to check</param>
        /// <returns>Voxel value (255 max), returns 0 (void voxel) for unloaded chunks</returns>
        public byte VoxelAt(Vector3 position)
        {
            return VoxelAt((int)position.X, (int)position.Y, (int)position.Z);
        }

        /// <summary>
        /// Check voxel value at world position
        /// Same as VoxelAt(x, y, z), but simpler syntax
        /// </summary>
        /// <param name="sVector3i">World position to check</param>
        /// <returns>Voxel value (255 max), returns 0 (void voxel) for unloaded chunks</returns>
        public byte VoxelAt(Vector3i sVector3i)
        {
            return VoxelAt(sVector3i.X, sVector3i.Y, sVector3i.Z);
        }

        /// <summary>
        /// Check voxel value at world position
        /// </summary>
        /// <param name="x">World position X</param>
        /// <param name="y">World position Y</param>
        /// <param name="z">World position Z</param>
        /// <returns>Voxel value (255 max), returns 0 (void voxel) for unloaded chunks</returns>
        public byte VoxelAt(int x, int y, int z)
        {
            var voxel = m_dataManager.GetVoxel(x, y, z);
            return voxel;
        }

        #endregion

        #region Data Updates

        /// <summary>
        /// Set value of a voxel at a world position
        /// Use commands for multiple changes
        /// </summary>
        /// <param name="cmd">The command to store in the buffer</param>
        public void SetVoxel(SetVoxelCommand cmd)
        {
            // The buffer itself is the lock shared with QueueTasks, so edits may come from any
            // thread.
            lock (m_voxelCommandBuffer)
            {
                m_voxelCommandBuffer.Add(cmd);
            }
        }

        /// <summary>
        /// Adds an aditional list of voxel command to store in the buffer
        /// Performs a lock
        /// </summary>
        /// <param name="batch">List of SetVoxelCommands to add to the buffer</param>
        public void SetVoxelBatch(List<SetVoxelCommand> batch)
        {
            lock (m_voxelCommandBuffer)
            {
                // The whole batch is added under one lock, so QueueTasks never picks up only part
                // of it.
                foreach (var command in batch)
                {
                    m_voxelCommandBuffer.Add(command);
                }
            }
        }



        #endregion
    }
}
