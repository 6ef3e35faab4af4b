using System;
using PrilerelContentProcesser;

namespace Prilerel.TerrainSystem
{
    /// <summary>
    /// Per voxel type lookup tables, indexed by the voxel's byte value (256 slots each). A game's
    /// codex fills them from its content (VoxelTypeProperty list) and then calls Initialize.
    /// LightColor is packed RGBX (see Vector3b); RadioActivity is damage per second.
    /// </summary>
    public class VoxelTypeCodex
    {
        public string[] DisplayName;
        public int[] Density;
        public bool[] Translucent;
        public bool[] RadiationTranslucent;
        public bool[] IsLight;
        public bool[] IsModel;
        public bool[] Walkable;
        public ushort[] LightColor;
        public byte[] RadioActivity;
        public bool[] CanDoorFrameSuck;
        public bool[] IsMobSpawn;

        /// <summary>
        /// Runs once the tables are filled: a type the content gave no display name is shown
        /// under its VoxelType member name.
        /// </summary>
        public void Initialize()
        {
            for (int i = 0; i < DisplayName.Length; i++)
            {
                if (DisplayName[i] == null && Enum.IsDefined(typeof(VoxelType), (byte)i))
                {
                    DisplayName[i] = ((VoxelType)i).ToString();
                }
            }
        }
    }
}
