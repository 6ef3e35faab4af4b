/*
 * Keeps one process-wide list of world avatars behind a lock and gives each thread its own
 * snapshot copy of it. AddWorldAvatar and RemoveWorldAvatar change the shared array under
 * _lockWorldAvatarList. After releasing that lock, they mark every snapshot dirty under
 * _lockSnapShots. GetSnapShot returns the calling thread's snapshot, copying the shared array into
 * it only when it is dirty, so readers iterate the list as of their last GetSnapShot without
 * taking a lock. Flush empties the list and drops all snapshots, so each thread gets a fresh one
 * on its next call.
 */
using System.Threading;
using Prilerel.Primitive;

namespace Prilerel.GameObjects
{
    public sealed class WorldAvatarListSingleton
    {
        public static WorldAvatarListSingleton Instance
        {
            get
            {
                return instance; 
            }
        }

        private object _lockWorldAvatarList = new object();

        /// <summary>
        /// Slots 0 to _position-1 hold the live avatars; later slots are null. Starts with room for
        /// 64.
        /// </summary>
        private WorldAvatar[] _worldAvatars = new WorldAvatar[64];

        /// <summary>
        /// Number of live avatars, which is also the index where the next one is appended.
        /// </summary>
        private int _position;

        private object _lockSnapShots = new object();

        /// <summary>
        /// One snapshot per thread that has called GetSnapShot; the array is replaced by a longer
        /// copy when a thread is added.
        /// </summary>
        private WorldAvatarListSnapShot[] _snapShots = new WorldAvatarListSnapShot[0];

        private WorldAvatarListSingleton(){ }

        /// <summary>
        /// The static readonly initializer creates the single instance that Instance returns to
        /// every caller.
        /// </summary>
        private static readonly WorldAvatarListSingleton instance = new WorldAvatarListSingleton();

        public void AddWorldAvatar( WorldAvatar avatar )
        {
            if (avatar == null) return;

            bool dirty = false;

            lock (_lockWorldAvatarList)
            {
                // Grows before the duplicate check so an append always has a free slot; growth
                // happens only when full and adds 16 slots, e.g. 64 full slots become 80.
                if ( _position + 1 > _worldAvatars.Length )
                {
                    WorldAvatar[] grown = new WorldAvatar[_position + 16];

                    System.Array.Copy(_worldAvatars, grown, _position);

                    _worldAvatars = grown;
                }

                bool found = false;

                // Only the first match counts. Same UniqueId: the avatar is already listed and
                // nothing changes. Same non-null gamertag with a different id: the new avatar
                // replaces the old entry in place, so one gamertag keeps a single slot.
                for ( int i = 0; i < _position; i++ )
                {
                    if ( _worldAvatars[i].UniqueId == avatar.UniqueId )
                    {
                        found = true;

                        break;
                    }
                    else if (avatar.Gamer.Gamertag != null && _worldAvatars[i].Gamer.Gamertag == avatar.Gamer.Gamertag)
                    {
                        _worldAvatars[i] = avatar;

                        found = true;
                        dirty = true;

                        break;
                    }
                }

                // Neither id nor gamertag matched, so the avatar is appended at _position.
                if ( !found )
                {
                    _worldAvatars[_position] = avatar;

                    _position += 1;

                    dirty = true;
                }
            }

            // The list lock is already released here, before DirtySnapShots takes the snapshot
            // lock.
            if ( dirty )
            {
                DirtySnapShots();
            }
        }

        public void RemoveWorldAvatar( WorldAvatar avatar )
        {
            bool dirty = false;

            lock ( _lockWorldAvatarList )
            {
                for ( int i = 0; i < _position; i++ )
                {
                    if ( _worldAvatars[i].UniqueId == avatar.UniqueId )
                    {
                        // Removal by swapping with the last live avatar, so order is not kept:
                        // with A, B, C and B removed, C moves to index 1, index 2 is cleared and
                        // the list is A, C.
                        _worldAvatars[i] = _worldAvatars[_position - 1];

                        _worldAvatars[_position - 1] = null;

                        _position -= 1;

                        dirty = true;
                    }
                }
            }

            if(dirty)
            {
                DirtySnapShots();
            }
        }
        
        /// <summary>
        /// Flags every registered snapshot so each thread's next GetSnapShot copies the list again.
        /// </summary>
        private void DirtySnapShots()
        {
            lock ( _lockSnapShots )
            {
                for ( int i = 0; i < _snapShots.Length; i++ )
                {
                    _snapShots[i].Dirty = true;
                }
            }
        }
        
        /// <summary>
        /// Finds the calling thread's snapshot by managed thread id, creates and registers one on
        /// first use, and refreshes it from the shared array when dirty.
        /// </summary>
        public WorldAvatarListSnapShot GetSnapShot()
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;

            WorldAvatarListSnapShot snapShot = null;
            
            foreach(WorldAvatarListSnapShot so in _snapShots)
            {
                if ( so.ThreadID == threadId )
                {
                    snapShot = so;
                }
            }

            if ( snapShot == null )
            {
                // A new snapshot starts dirty, so it is filled below before it is returned.
                snapShot = new WorldAvatarListSnapShot(threadId);

                lock ( _lockSnapShots )
                {
                    // Copy-and-append: the array gets one more slot for the new thread's snapshot.
                    WorldAvatarListSnapShot[] newSnapShots = new WorldAvatarListSnapShot[_snapShots.Length + 1];

                    System.Array.Copy(_snapShots, newSnapShots, _snapShots.Length);

                    newSnapShots[_snapShots.Length] = snapShot;

                    _snapShots = newSnapShots;
                }
            }

            if (snapShot.Dirty)
            {
                // Holding the list lock keeps add, remove and flush from changing the array while
                // it is copied.
                lock (_lockWorldAvatarList)
                {
                    snapShot.SetList(_position, _worldAvatars);
                }
            }

            return snapShot;
        }

        /// <summary>
        /// Linear search under the list lock for the first avatar whose StringTag equals the
        /// argument; null when none does.
        /// </summary>
        public WorldAvatar FindAvatar( string stringTag )
        {
            lock ( _lockWorldAvatarList )
            {
                for ( int i = 0; i < _position; i++ )
                {
                    if ( _worldAvatars[i].StringTag == stringTag )
                    {
                        return _worldAvatars[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search by UniqueId against the live list rather than a snapshot.
        /// </summary>
        public WorldAvatar FindAvatar( int uniqueId )
        {
            lock (_lockWorldAvatarList)
            {
                for ( int i = 0; i < _position; i++ )
                {
                    if ( _worldAvatars[i].UniqueId == uniqueId )
                    {
                        return _worldAvatars[i];
                    }
                }
            }

            return null;
        }

        public void StopAnimationsAndSounds()
        {
            // Each avatar's StopAnimationsAndSounds runs while the list lock is held, so adds and
            // removes on other threads wait until all are done.
            lock ( _lockWorldAvatarList )
            {
                for ( int i = 0; i < _position; i++ )
                {
                    _worldAvatars[i].StopAnimationsAndSounds();
                }
            }
        }

        /// <summary>
        /// Stops every live avatar, clears its slot and resets the count; the array keeps its
        /// current size.
        /// </summary>
        public void Flush()
        {
            lock ( _lockWorldAvatarList )
            {
                for ( int i = 0; i < _position; i++ )
                {
                    _worldAvatars[i].StopAnimationsAndSounds();

                    _worldAvatars[i] = null;
                }

                _position = 0;
            }

            // Dropping all snapshots makes each thread create and fill a new one on its next
            // GetSnapShot.
            lock ( _lockSnapShots )
            {
                _snapShots = new WorldAvatarListSnapShot[0];
            }
        }
    }

    /// <summary>
    /// Per-thread copy of the avatar list. Length is the live count at the last SetList, and the
    /// buffer is read without any lock.
    /// </summary>
    public class WorldAvatarListSnapShot
    {
        public int ThreadID { get; private set; }

        public bool Dirty { get; set; }

        protected int _position;

        public int Length
        {
            get
            {
                return _position;
            }
        }

        private WorldAvatar[] _worldAvatars = new WorldAvatar[0];

        public WorldAvatarListSnapShot( int threadID )
        {
            ThreadID = threadID;

            Dirty = true;
        }

        /// <summary>
        /// Copies the whole source array, not just the live part, into a buffer that is reallocated
        /// only when the source is longer, then clears Dirty.
        /// </summary>
        public void SetList( int position, WorldAvatar[] waArray )
        {
            _position = position;

            if ( _worldAvatars.Length < waArray.Length )
            {
                _worldAvatars = new WorldAvatar[waArray.Length];
            }

            System.Array.Copy(waArray, _worldAvatars, waArray.Length);

            Dirty = false;
        }

        /// <summary>
        /// Reads the buffer directly; live avatars are at indexes 0 to Length-1.
        /// </summary>
        public WorldAvatar UnsafeAccess( int index )
        {
            return _worldAvatars[index];
        }

        /// <summary>
        /// Searches only the first Length entries, so it sees the list as of this thread's last
        /// refresh.
        /// </summary>
        public WorldAvatar FindAvatar( int uniqueId )
        {
            for ( int i = 0; i < _position; i++ )
            {
                if ( _worldAvatars[i].UniqueId == uniqueId )
                {
                    return _worldAvatars[i];
                }
            }

            return null;
        }
    }
}
