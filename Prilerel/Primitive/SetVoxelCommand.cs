using System;
using System.Collections.Generic;

namespace Prilerel.Primitive
{
    /// <summary>
    /// One voxel edit on its way to the world's worker threads. The caller locks the voxel
    /// (VoxelLock) before it allocates the command; once a worker has written it into its column
    /// it calls FinalizeCommand, and the main thread's FinalizeCommands then releases the voxel
    /// lock and returns the command to the pool. A command that waits for the host's answer
    /// (waitForACK) keeps its voxel locked until ClearACK is called for its position.
    /// </summary>
    public class SetVoxelCommand
    {
        public Vector3i Position;
        public byte VType;
        /// <summary>
        /// Light colour of a model voxel, taken from its item; other light voxels use the colour
        /// table of their type.
        /// </summary>
        public Vector3b Color;
        public IVoxelItem Item;
        public bool WaitForACK;
        /// <summary>
        /// Set for an edit the game applies only here, without sending it to the other gamers.
        /// </summary>
        public bool isForcedLocal;

        private static readonly Stack<SetVoxelCommand> _pool = new Stack<SetVoxelCommand>();
        private static readonly List<SetVoxelCommand> _finalized = new List<SetVoxelCommand>();
        private static readonly Dictionary<long, SetVoxelCommand> _awaitingACK = new Dictionary<long, SetVoxelCommand>();
        /// <summary>
        /// Answers that came before their command was finalized.
        /// </summary>
        private static readonly HashSet<long> _earlyACK = new HashSet<long>();

        public static SetVoxelCommand AllocateCommand(Vector3i position, byte vType, IVoxelItem item, bool waitForACK)
        {
            SetVoxelCommand command;
            lock (_pool)
            {
                command = _pool.Count != 0 ? _pool.Pop() : new SetVoxelCommand();
            }
            command.Position = position;
            command.VType = vType;
            command.Item = item;
            ILightItem light = item as ILightItem;
            command.Color = light != null ? light.Color : default(Vector3b);
            command.WaitForACK = waitForACK;
            command.isForcedLocal = false;
            return command;
        }

        /// <summary>
        /// Called by the thread that applied the edit; the rest happens on the main thread in
        /// FinalizeCommands.
        /// </summary>
        public void FinalizeCommand()
        {
            lock (_finalized)
            {
                _finalized.Add(this);
            }
        }

        public static void FinalizeCommands()
        {
            SetVoxelCommand[] done;
            lock (_finalized)
            {
                done = _finalized.ToArray();
                _finalized.Clear();
            }
            foreach (SetVoxelCommand command in done)
            {
                long key = VoxelLock.GetLockKey(command.Position);
                bool wait = false;
                if (command.WaitForACK)
                {
                    lock (_awaitingACK)
                    {
                        wait = !_earlyACK.Remove(key);
                        if (wait)
                        {
                            _awaitingACK[key] = command;
                        }
                    }
                }
                if (!wait)
                {
                    VoxelLock.UnLockVoxel(key);
                    Release(command);
                }
            }
        }

        /// <summary>
        /// The host has answered (acknowledged or rewound) the edit at position: its voxel is
        /// unlocked and its command goes back to the pool.
        /// </summary>
        public static void ClearACK(Vector3i position)
        {
            long key = VoxelLock.GetLockKey(position);
            SetVoxelCommand command;
            lock (_awaitingACK)
            {
                if (_awaitingACK.TryGetValue(key, out command))
                {
                    _awaitingACK.Remove(key);
                }
                else
                {
                    command = null;
                    _earlyACK.Add(key);
                }
            }
            VoxelLock.UnLockVoxel(key);
            if (command != null)
            {
                Release(command);
            }
        }

        private static void Release(SetVoxelCommand command)
        {
            command.Item = null;
            lock (_pool)
            {
                _pool.Push(command);
            }
        }
    }
}
