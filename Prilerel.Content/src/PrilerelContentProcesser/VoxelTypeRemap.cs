using System;

namespace PrilerelContentProcesser
{
    /// <summary>
    /// Handle remapping from the old VoxelType enum to the new one
    /// </summary>
    public class VoxelTypeRemap
    {
        /// <summary>
        /// Builds gs_remap, indexed by an old VoxelType_OLD byte value and holding the current
        /// VoxelType, so every old byte from 0 to 255 has an entry.
        /// </summary>
        public VoxelTypeRemap()
        {
            gs_remap = new VoxelType[256];

            for (int i = 0; i <= 255; i++)
            {
                // Fallback for any old value whose name has no match in the current enum,
                // including bytes that name no old member.
                VoxelType newType = VoxelType.LIGHT_BASALT;
                // A byte with no named member gives its number from ToString, and Enum.Parse then
                // reads that digit string as the same number in the new enum.
                VoxelType_OLD oldType = (VoxelType_OLD)(byte)i;
                try
                {
                    // find matching name and convert it!
                    newType = (VoxelType)Enum.Parse(typeof(VoxelType), oldType.ToString(), true);
                }
                catch (Exception)
                {
                }

                // A failed parse leaves the LIGHT_BASALT fallback here.
                gs_remap[i] = newType;
            }

        }

        /// <summary>
        /// Stays null until the static instance is built, and always has 256 entries after that.
        /// </summary>
        public static VoxelType[] gs_remap = null;

        /// <summary>
        /// Building this static instance fills gs_remap when the type is first used.
        /// </summary>
        private static VoxelTypeRemap init = new VoxelTypeRemap();
    }
}
