/*
 * Light emitted by a voxel, made of a position, a colour taken from the voxel type's codex entry,
 * and the type byte. VoxelIndex packs a chunk-local position into one number. Serialize and
 * Deserialize write and read the three fields in the same order.
 */
using System;
using Prilerel.IO;
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;

namespace Prilerel.Primitive
{

    public struct VoxLight
    {
        public Vector3i Position;
        public Vector3b Color;
        public byte VoxType;

        /// <summary>
        /// VGT - Convertor Index from 3iPosition.
        /// Valid for LocalChunk coords (0-15) only.
        /// </summary>
        public uint VoxelIndex
        {
            get
            {
                // X and Z are masked to 0-15 while Y is taken whole. Example: X=3, Z=2, Y=5 gives
                // 3 + 32 + 1280 = 1315.
                return (uint)((Position.X & 15) + (Position.Z & 15) * 16 + Position.Y * 256);
            }
            set
            {
                // Unpacks the same layout and keeps only Y values 0-255, so 1315 gives back X=3,
                // Z=2, Y=5.
                Position.X = (((int)value & 15));
                Position.Z = (((int)value & 0xF0) >> 4);
                Position.Y = (((int)value & 0xFF00) >> 8);
            }
        }

        /// <summary>
        /// Builds a VoxLight for the given voxel type at the given world position,
        /// using the light color of that voxel type.
        /// </summary>
        public static bool GetVoxLight(VoxelType voxelType, out VoxLight voxLight, Vector3i worldPosition)
        {
            // Reads the static codex, so VET_TerrainSystem.LoadContent must have run first.
            voxLight = new VoxLight
            {
                Color = new Vector3b(TerrainSystem.VET_TerrainSystem._voxelCodex.LightColor[(byte)voxelType]),
                VoxType = (byte)voxelType,
                Position = worldPosition
            };
            // The result is fixed to true.
            return true;
        }

        public void Serialize(DynamicCustomBinaryBuffer buffer)
        {

            buffer.Write(this.Position);

            buffer.Write(this.Color);

            buffer.Write(this.VoxType);
        }

        /// <summary>
        /// Reads in the exact order Serialize writes: position, then colour, then type.
        /// </summary>
        public static VoxLight Deserialize(DynamicCustomBinaryBuffer buffer)
        {
            return new VoxLight
            {
                Position = buffer.ReadVector3i(true),
                Color = buffer.ReadVector3b(),
                VoxType = buffer.ReadByte(),
            };
        }

        public static int SizeOf()
        {
            return 16;
        }
    }
}
