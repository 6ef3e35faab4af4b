using System;
using Microsoft.Xna.Framework;


using SpaceMiner;

namespace PrilerelContentProcesser
{
    /// <summary>
    /// Readin structure from the manual content XML file
    /// </summary>
    public class VoxelTypeProperty
    {

        /// <summary>
        /// Prilerel Voxel Type
        /// </summary>
        public VoxelType Type;

        /// <summary>
        /// Nicely formatted name for the voxel, e.g. "Thermal Core"
        /// </summary>
        public string DisplayName;

        /// <summary>
        /// How much does this material weigh per voxel?
        /// </summary>
        public int Density;

        /// <summary>
        /// Does this voxel emit a color even when not in sunlight?
        /// </summary>
        public UInt16 LightColor;
        
        /// <summary>
        /// Does anything shine THOUGH this material?
        /// </summary>
        public bool IsTranslucent;
        /// <summary>
        /// Does radiation shine though this material?
        /// </summary>
        public bool IsRadiationTranslucent;

        /// <summary>
        /// Complex math for how dangerours this material is.  This is amount of damage done per second.
        /// </summary>
        public byte RadioActivity;

        /// <summary>
        /// Can a player/NPC walk on this material?
        /// </summary>
        public bool IsWalkable;

        /// <summary>
        /// Is this a 3d asset (e.g. we should render the model/structure file?)
        /// </summary>
        public bool IsModel;
        /// <summary>
        /// Is this a point light source (e.g. we need to alert the star logic that there's a new light source in town?
        /// </summary>
        public bool IsLight;
        /// <summary>
        /// Can this door type open and close itself?
        /// </summary>
        public bool CanDoorFrameSuck;
        /// <summary>
        /// Is this material a potential mob spawnpoint?  (e.g. does applicable code need to know)
        /// </summary>
        public bool IsMobSpawn;
    }
}
