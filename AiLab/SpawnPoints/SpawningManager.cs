/*
 * Keeps mob spawn points in a dictionary keyed by the voxel lock key of their position, all under
 * one lock, and gives readers copies through snapshots. Each insert or remove marks every
 * registered snapshot dirty. UpdateSnapShot then replaces a dirty snapshot's list with a fresh
 * copy of the current points, so readers can iterate without holding the lock. CullSpawnPoints
 * drops points far from a centre position in bounded batches.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.World;
using System.Collections.Concurrent;
using AiLab.EntityObjects;
using Prilerel.Network;
using AiLab.WorldModel;

namespace AiLab.SpawnPoints
{
    public class MobSpawnContainer
    {
        //~ Fields -------------------------------------------------
        Dictionary<long, MobSpawnPoint> _spawnPoints = new Dictionary<long, MobSpawnPoint>();
        List<MobSpawnContainerSnapShot> _snapShots = new List<MobSpawnContainerSnapShot>();

        // CULLING STUFF
        long[] cullArray = new long[100];

        //~ Methods -------------------------------------------------
        public void InsertSpawnPoint(MobSpawnPoint sp)
        {
            lock (_spawnPoints)
            {
                // Points whose positions give the same key replace each other, and Init runs on
                // every inserted point, including a replacement.
                long key = VoxelLock.GetLockKey(sp.iPosition);

                _spawnPoints[key] = sp;
                sp.Init();

                setSpawnPointsDirty();
            }
        }

        public void InsertSpawnPoints(List<MobSpawnPoint> spawnPoints)
        {
            lock (_spawnPoints)
            {
                for (int i = 0; i < spawnPoints.Count; i++)
                {
                    long key = VoxelLock.GetLockKey(spawnPoints[i].iPosition);

                    _spawnPoints[key] = spawnPoints[i];
                    spawnPoints[i].Init();
                }

                setSpawnPointsDirty();
            }
        }
        
        public void RemoveSpawnPoint(Vector3i sp_iPosition)
        {
            lock (_spawnPoints)
            {
                 long key = VoxelLock.GetLockKey(sp_iPosition);

                _spawnPoints.Remove(key);

                setSpawnPointsDirty();
            }
        }

        public MobSpawnPoint GetSpawnPoint(Vector3i sp_iPosition)
        {
            long key = VoxelLock.GetLockKey(sp_iPosition);

            MobSpawnPoint m;
            lock (_spawnPoints)
            {
                if (_spawnPoints.TryGetValue(key, out m))
                    return m;
            }

            return null;
        }

        public void CullSpawnPoints(Vector3i centerPos)
        {
            // This range is squared, so a point is kept when both |dX| and |dZ| are at most 176;
            // e.g. dX = 177 gives 31329 > 30976, so the point is culled.
            int range = 176 * 176;
            int numCull = 0;
            lock (_spawnPoints)
            {
                // Keys are gathered first and removed after the loop, since changing a Dictionary
                // while enumerating its values throws.
                foreach (MobSpawnPoint sp in _spawnPoints.Values)
                {
                    bool cull = true;

                    int diffX = sp.iPosition.X - centerPos.X;
                    int diffZ = sp.iPosition.Z - centerPos.Z;

                    if (diffX * diffX <= range && diffZ * diffZ <= range)
                    {
                        cull = false;
                        continue;
                    }

                    if (cull)
                    {
                        cullArray[numCull] = VoxelLock.GetLockKey(sp.iPosition);
                        numCull++;

                        if (numCull == 100)
                            break;
                    }
                }

                if (numCull != 0)
                {
                    for (int i = 0; i < numCull; i++)
                        _spawnPoints.Remove(cullArray[i]);
                }
            }
        }

        public MobSpawnContainerSnapShot GetSnapShot()
        {
            MobSpawnContainerSnapShot mscss = new MobSpawnContainerSnapShot();

            lock (_spawnPoints)
            {
                // A new snapshot starts dirty so that its first UpdateSnapShot fills it.
                mscss.Dirty = true;
                _snapShots.Add(mscss);
            }

            return mscss;
        }

        public void UpdateSnapShot(MobSpawnContainerSnapShot snapShot)
        {
            if (!snapShot.Dirty) return;

            lock (_spawnPoints)
            {
                snapShot.Dirty = false;
                // ToList builds a new list, so a list handed out earlier is not changed by later
                // inserts or removals.
                snapShot.MobSpawnPoints = _spawnPoints.Values.ToList();
            }
        }

        protected void setSpawnPointsDirty()
        {
            // Callers hold the _spawnPoints lock, which also guards _snapShots against GetSnapShot
            // adding to it.
            for (int i = 0; i < _snapShots.Count; i++)
                _snapShots[i].Dirty = true;
        }
    }

    public class MobSpawnContainerSnapShot
    {
        public bool Dirty = false;
        public List<MobSpawnPoint> MobSpawnPoints = new List<MobSpawnPoint>();

        public MobSpawnContainerSnapShot() { }
    }
}
