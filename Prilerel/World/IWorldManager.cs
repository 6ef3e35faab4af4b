/*
 * World access contract. It covers a settable gameplay clock, voxel and item lookup by integer
 * position, dropping an item at a point with a direction, the sun direction, syncing lights for a
 * lock and a list of item positions, and a terrain-generation test on an item.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.Items;
using Prilerel.Primitive;
using PrilerelContentProcesser;

namespace Prilerel.World
{
    public interface IWorldManager
    {
        DateTime GameplayTime { get; set; }
        VoxelType VoxelAt(Vector3i worldPosition);
        void Drop(BaseItem item, Vector3 position, Vector3 direction);
        Vector3 SunDir { get; }
        void SyncLights(VLockData vlock, List<Vector3i> itemVects);
        VoxelTypeItem GetItemAt(Vector3i vector3i);
        bool TerrainGenItem(VoxelTypeItem item);
    }
}
