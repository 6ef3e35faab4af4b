using System;
using System.Collections.Generic;

namespace Prilerel.Primitive
{
    /// <summary>
    /// A first-in first-out queue of columns waiting for one job (generate, light, build vertex
    /// buffers, finalize), shared between the main thread and the worker threads, so every access
    /// takes the queue's lock.
    /// </summary>
    public class VLockTaskQueue
    {
        private readonly Queue<VLockData> _tasks = new Queue<VLockData>();

        public int Length
        {
            get
            {
                lock (_tasks)
                {
                    return _tasks.Count;
                }
            }
        }

        public void QueueTask(VLockData vlock)
        {
            lock (_tasks)
            {
                _tasks.Enqueue(vlock);
            }
        }

        /// <summary>
        /// The oldest queued column, or null when the queue is empty.
        /// </summary>
        public VLockData DeQueueTask()
        {
            lock (_tasks)
            {
                return _tasks.Count != 0 ? _tasks.Dequeue() : null;
            }
        }

        /// <summary>
        /// Reuses a column from this pool, or makes a new one when the pool is empty.
        /// </summary>
        public VLockData DeQueueOrAllocate()
        {
            return DeQueueTask() ?? new VLockData();
        }

        /// <summary>
        /// Empties the queue, clearing each column it held (its data and chunk buffers).
        /// </summary>
        public void Flush()
        {
            VLockData vlock;
            while ((vlock = DeQueueTask()) != null)
            {
                vlock.Clear();
            }
        }

        /// <summary>
        /// Takes every column out of source, clears it (its data and chunk buffers) and queues it
        /// here for reuse; source is left empty.
        /// </summary>
        public void SwapAndFlush(VLockTaskQueue source)
        {
            VLockData vlock;
            while ((vlock = source.DeQueueTask()) != null)
            {
                vlock.Clear();
                QueueTask(vlock);
            }
        }

        /// <summary>
        /// Memory held by the queued columns, in bytes (VLockData.GetRAMUsage of each).
        /// </summary>
        public long RAMUsage()
        {
            long ram = 0;
            lock (_tasks)
            {
                foreach (VLockData vlock in _tasks)
                {
                    ram += vlock.GetRAMUsage();
                }
            }
            return ram;
        }
    }
}
