using System.Collections.Generic;
using Prilerel.Primitive;

namespace Prilerel.TerrainSystem
{
    /// <summary>
    /// Fills a column's voxels for a terrain system; the VlockManager workers call Generate for
    /// every column that is loaded fresh. mobSpawnPoints may be null (WorldIOManager's
    /// conversion); a generator adds the mob spawn positions it places when it is not.
    /// </summary>
    public abstract class TerrainGenerator
    {
        public abstract void Generate(VLockData vlock, List<Vector3i> mobSpawnPoints);
    }
}
