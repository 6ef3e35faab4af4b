/*
 * Keeps one process-wide table that maps locked voxel keys to the voxel type stored when each lock
 * was taken. Callers build a key with GetLockKey, lock it with LockVoxel, read the stored type
 * back with GetLockedValue and release it with UnLockVoxel. Lock, read and unlock each take a lock
 * on the table.
 */
using System.Collections.Generic;

namespace Prilerel.Primitive
{
    public class VoxelLock
    {
        private static Dictionary<long, byte> m_lockedVoxels = new Dictionary<long, byte>();

        /// <summary>
        /// Packs the coordinates into one long. For example X=17, Y=3, Z=2 gives (1&lt;&lt;40) +
        /// (3&lt;&lt;8) + (1&lt;&lt;4) + 2, which is 2^40 + 786.
        /// </summary>
        public static long GetLockKey(Vector3i vox)
        {
            long serverVoxKey = ((((long)vox.X >> 4) & 65535L) << 40) +
                                ((((long)vox.Z >> 4) & 65535L) << 24) +
                                (((vox.Y) & 255) << 8) +
                                ((vox.X & 15) << 4) +
                                (vox.Z & 15);
            return serverVoxKey;
        }

        //Stores current voxelType
        public static bool LockVoxel(long voxKey, byte oldType)
        {
            lock (m_lockedVoxels)
            {
                //already locked, so return false
                if (m_lockedVoxels.TryGetValue(voxKey, out byte type))
                {
                    return false;
                }

                m_lockedVoxels[voxKey] = oldType;
            }
            return true;
        }

        public static bool GetLockedValue(long voxKey, out byte oldType)
        {
            lock (m_lockedVoxels)
            {
                return m_lockedVoxels.TryGetValue(voxKey, out oldType);
            }
        }

        public static void UnLockVoxel(long voxKey)
        {
            lock (m_lockedVoxels)
            {
                if (m_lockedVoxels.TryGetValue(voxKey, out byte val))
                {
                    m_lockedVoxels.Remove(voxKey);
                }
            }
        }

        public static void Flush()
        {
            // Drops all locks at once by replacing the table.
            m_lockedVoxels = new Dictionary<long, byte>();
        }
    }
}
