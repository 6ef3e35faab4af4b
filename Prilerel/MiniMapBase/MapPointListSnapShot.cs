using System;
using System.Collections.Generic;

namespace Prilerel.MiniMapBase
{
    /// <summary>
    /// Read-side copy filled through CopyList, so the render pass can index entries without locking
    /// the live list.
    /// </summary>
    public class MapPointListSnapShot : MapPointList
    {
        /// <summary>
        /// This snapshot collection is used when transfering data to the GPU. 
        /// Collection data is pre-fetched to make access during GPU transfer faster.
        /// 
        /// This version of ListSnapshot is for worldRender() to use
        /// </summary>
        public static MapPointListSnapShot _mapPointSnapshot_MainThread = new MapPointListSnapShot();

        /// <summary>
        /// The size of _mapPointSnapshot_MainThread.
        /// </summary>
        public Int32 Length
        {
            // This is the count of valid entries, not the array capacity.
            get { return _position; }
        }


        /// <summary>
        /// Access the _mapPoints List without locking; the caller must make sure the data is not changed meanwhile.
        /// </summary>
        public MapPoint UnsafeAccess(int index)
        {
            // Indexes past Length return stale or null entries rather than throwing, as long as
            // they are within capacity.
            return _mapPoints[index];
        }


        public static void Flush_SnapShot()
        {
            _mapPointSnapshot_MainThread = new MapPointListSnapShot();
        }
    }
}
