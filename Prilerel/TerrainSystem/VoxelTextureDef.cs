/*
 * Settable texture description for one voxel type: name, index, transparency flag, two wrap flags
 * that stay true unless set, and string arrays named color, normal, specular and shaded.
 */
using PrilerelContentProcesser;

namespace Prilerel.TerrainSystem
{
    public class VoxelTextureDef
    {
        public string VoxelTypeName { get; set; }
        public int VoxelIndex { get; set; }
        public bool Transparent { get; set; }

        bool _wrapNorthSouth = true;
        public bool WrapNorthSouth
        {
            get { return _wrapNorthSouth; }
            set{_wrapNorthSouth = value;}
        }

        bool _wrapEastWest = true;
        public bool WrapEastWest
        {
            get { return _wrapEastWest; }
            set { _wrapEastWest = value; }
        }

        public string[] color { get; set; }
        public string[] normal { get; set; }
        public string[] specular { get; set; }
        public string[] shaded { get; set; }
    }
}
