/*
 * Keeps a growable array of map points behind a shared static instance, with adds, removals,
 * lookups by UniqueID and copies into another list done under a lock on the array. The first
 * _position slots hold the live entries. Flush swaps in a new empty instance, while Clear empties
 * the current one in place.
 */
using System;

using Prilerel;

namespace Prilerel.MiniMapBase
{
    public class MapPointList
    {
        /// <summary>
        /// Live entries occupy indices 0 to _position - 1; the array starts at 64 slots.
        /// </summary>
        protected MapPoint[] _mapPoints = new MapPoint[64];
        protected int _position = 0;


        public static MapPointList MapPoints = new MapPointList();


        public static void Flush()
        {
            MapPoints = new MapPointList();
        }


        public void AddMapPoint(MapPoint mapPoint)
        {
            lock (_mapPoints)
            {
                // When the array is full it grows by 64 slots, e.g. 64 to 128, and the existing
                // entries are copied across.
                if (_position == _mapPoints.Length)
                {
                    MapPoint[] newMapPoints = new MapPoint[_mapPoints.Length + 64];
                    Array.Copy(_mapPoints, newMapPoints, _mapPoints.Length);
                    _mapPoints = newMapPoints;
                }
                _mapPoints[_position] = mapPoint;
                _position++;
            }
        }


        /// <summary>
        /// To Be removed by GarbageCollector.
        /// </summary>
        /// <param name="mapPoint"></param>
        public void RemoveMapPoint(MapPoint mapPoint)
        {
            lock (_mapPoints)
            {
                for (int i = 0; i < _position; i++)
                {
                    if (_mapPoints[i].UniqueID == mapPoint.UniqueID)
                    {
                        // Removal moves the last live entry into the matching slot and nulls the
                        // old last slot, so entry order is not kept.
                        _mapPoints[i] = _mapPoints[_position - 1];
                        _mapPoints[_position - 1] = null;
                        _position--;
                    }
                }
            }
        }


        public void CopyList(MapPointList targetList)
        {
            lock (_mapPoints)
            {
                // The target keeps its own array when it already has room for _position entries;
                // otherwise it gets a new one as long as this array. Only the first _position
                // entries are copied.
                if (targetList._mapPoints.Length < _position)
                    targetList._mapPoints = new MapPoint[_mapPoints.Length];
                targetList._position = _position;
                Array.Copy(_mapPoints, targetList._mapPoints, _position);
            }
        }


        public MapPoint FindMapPoint(int uniqueID)
        {
            lock (_mapPoints)
            {
                for (int i = 0; i < _position; i++)
                {
                    if (_mapPoints[i].UniqueID == uniqueID)
                        return _mapPoints[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Empties the shared instance in place, so code holding a reference to it sees it emptied;
        /// Flush instead replaces the instance.
        /// </summary>
        public static void Clear()
        {
            MapPoints.ClearList();
        }


        /// <summary>
        ///  Internal function used to Clear out the list w/o creating a new instance. 
        /// </summary>
        void ClearList()
        {
            for (int i = 0; i < _mapPoints.Length; i++)
            {
                _mapPoints[i] = null;
            }
            _position = 0;
        }
    }
}
