/*
 * Data-only setup for an energy weapon. It adds the following to the ranged-weapon setup it
 * inherits: three beam colours held as Vector4 values, three derez colours, an allowed density, a
 * maximum distance, a slot count and three voxel types.
 */
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;

namespace Prilerel.GameObjects
{
	public class EnergyWeaponSetup : RangeWeaponSetup
    {
        public int AllowedDensity { get; set; }

        public Vector4 BeamCore { get; set; }

        public Vector4 BeamPulse { get; set; }

        public Vector4 BeamInnerPulse { get; set; }

        public Color DerezCore { get; set; }

        public Color DerezPlasma { get; set; }

        public Color DerezBurst { get; set; }

        public float MaxDistance { get; set; }

        public int Slots { get; set; }

        public VoxelType Voxel1 { get; set; }

        public VoxelType Voxel2 { get; set; }

        public VoxelType Voxel3 { get; set; }
    }
}
