namespace Prilerel.World
{
    /// <summary>
    /// Column (vlock) geometry as shifts and masks: a column is 16 voxels wide in X and Z, a
    /// voxel's index in it is x + z*16 + y*256, and a column key is z * MAX_HASH_KEY + x, the
    /// same packing as VLockChangeLog.GenerateVLockHashKey.
    /// </summary>
    public static class VLockUtils
    {
        public const int VLOCK_DIMENSIONS_POW = 4;
        public const int VLOCK_DIMENSIONS = 1 << VLOCK_DIMENSIONS_POW;
        public const int VLOCK_DIM_MINUS_ONE = VLOCK_DIMENSIONS - 1;
        public const int VLOCK_STRIDE_POW = VLOCK_DIMENSIONS_POW * 2;
        public const long MAX_HASH_KEY = Prilerel.Primitive.VLockData.WORLD_WIDE;
    }
}
