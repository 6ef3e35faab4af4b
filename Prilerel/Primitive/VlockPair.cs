using Microsoft.Xna.Framework;
using PrilerelContentProcesser;

namespace Prilerel.Primitive
{
    /// <summary>
    /// Item is 1 byte count, 1 byte type
    /// </summary>    
    internal struct VlockPair
    {
        public byte cnt;
        public VoxelType type;
    }
}
