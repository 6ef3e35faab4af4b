/*
 * Per-voxel record of name, index, transparency flag and six face tile indices; CompareTo orders
 * records by VoxelIndex, so sorting puts them in ascending index order.
 */
using System;
using PrilerelContentProcesser;

namespace Prilerel.TerrainSystem
{
	public class VoxelTextureTile : IComparable<VoxelTextureTile>
	{
		public string VoxelTypeName { get; set; }
        public int VoxelIndex { get; set; }
        public bool Transparent { get; set; }
		public int TopIndex { get; set; }
		public int FrontIndex { get; set; }
		public int RightIndex { get; set; }
		public int BottomIndex { get; set; }
		public int BackIndex { get; set; }
		public int LeftIndex { get; set; }
        public int CompareTo(VoxelTextureTile b)
        {
            return this.VoxelIndex.CompareTo(b.VoxelIndex);
        }
	}
}
