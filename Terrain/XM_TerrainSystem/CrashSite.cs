/*
 * Carves a shallow crater into the terrain around a point and builds a small wreck, with world
 * items, on the crater floor. The structure is tested against the 3x3 block of 16x16 vlocks around
 * its own vlock. For each of those vlocks, BuildStructure pulls columns within 24 voxels of the
 * centre down towards height 39. Only in the structure's own vlock does it then find the surface
 * and call BuildCrashSite. Voxels are written through XenoStructure.SetVoxel so light sources stay
 * registered, and items are spawned through the terrain system with the vlock's change-log flag.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem {
    /// <summary>
    /// StructureLocation is a world voxel position. Only its X and Z are used here, to pick the
    /// crater centre and the home vlock; the wreck height comes from the scanned surface instead.
    /// </summary>
    public class CrashSite : XenoStructure {
        public CrashSite( Vector3i location )
            : base( location ) {
        }

        /// <summary>
        /// Arithmetic &gt;&gt; 4 floors a world coordinate to its vlock index, so negative
        /// positions map correctly: X = -1 gives vlock -1, not 0. Returns true when the vlock lies
        /// in the 3x3 block centred on that vlock, which is the same block BuildStructure acts on.
        /// </summary>
        public override bool TestLocationInVlock( VLockData vlock ) {
            int structureChunkX = ( int )this.StructureLocation.X >> 4;
            int structureChunkZ = ( int )this.StructureLocation.Z >> 4;
            int chunkOffsetX = structureChunkX - vlock.VLockX;
            int chunkOffsetZ = structureChunkZ - vlock.VLockZ;
            return chunkOffsetX >= -1 && chunkOffsetX <= 1 && chunkOffsetZ >= -1 && chunkOffsetZ <= 1;
        }

        public override void BuildStructure( VLockData vlock, Xenominer_TerrainSystem terrainSystem ) {
            // The offsets here are vlock minus structure vlock, the reverse sign of
            // TestLocationInVlock, and are held as floats. The range check is the same 3x3 test,
            // and an offset of (0, 0) later selects the home vlock.
            float chunkOffsetZ = ( float )( vlock.VLockZ - ( ( int )this.StructureLocation.Z >> 4 ) );
            float chunkOffsetX = ( float )( vlock.VLockX - ( ( int )this.StructureLocation.X >> 4 ) );
            if( chunkOffsetZ >= -1f && chunkOffsetZ <= 1f && chunkOffsetX >= -1f && chunkOffsetX <= 1f ) {
                float centerZ = ( float )this.StructureLocation.Z;
                float centerX = ( float )this.StructureLocation.X;
                // columnIndex runs 0..255 alongside the two loops and indexes both HeightMap and
                // the bottom layer of VoxelData.
                int columnIndex = 0;
                // i walks z and j walks x, matching the heightmap order that columnIndex counts through
                // (index = z * 16 + x).
                for( int i = 0; i < 16; i++ ) {
                    for( int j = 0; j < 16; j++ ) {
                        // dx and dz are measured in world voxels from this column to the structure
                        // centre, so the crater is continuous across all the vlocks it covers.
                        float dx = ( float )( vlock.VLockX * 16 + j ) - centerX;
                        float dz = ( float )( vlock.VLockZ * 16 + i ) - centerZ;
                        float distanceSquared = dx * dx + dz * dz;
                        // The weight is 1 inside a radius of 8 (distance squared below 64) and
                        // falls linearly towards 0 as the distance nears 24 (576). Beyond that it
                        // stays 0 and the column is untouched. For example, dx 16 and dz 8 give
                        // 320, so weight = 1 - 256 / 514 ≈ 0.50.
                        float weight = 0f;
                        if( distanceSquared < 64f ) {
                            weight = 1f;
                        } else {
                            if( distanceSquared < 576f ) {
                                weight = 1f - ( distanceSquared - 64f ) / 514f;
                            }
                        }
                        // The clearing loop below runs up to and including columnHeight, so every
                        // voxel from just above the new y up to this value becomes air.
                        int columnHeight = ( int )vlock.HeightMap[ columnIndex ];
                        // Blends the column height towards 39 by the weight, then truncates. With
                        // height 60 and weight 0.5, 30 + 19.5 = 49.5, which gives y 49. Full
                        // weight gives 39; weight 0 gives the column's own height, so nothing is
                        // cleared.
                        int y = ( int )( ( 1f - weight ) * ( float )columnHeight + weight * 39d );
                        // This step only lowers terrain. A column already at or below its blended
                        // height, such as one under 39 near the centre, is left as it is.
                        if( y < columnHeight ) {
                            y++;
                            // VoxelData is stored in layers of 256 voxels per y, so the index of
                            // (x, y, z) is y * 256 + z * 16 + x, and stepping up one voxel adds
                            // 256. Clearing starts one above the blended y, which stays as the new
                            // top voxel.
                            int voxelIndex = columnIndex + y * 256;
                            while( y <= columnHeight ) {
                                // A light voxel is unregistered by world position before being
                                // overwritten with air, the same step SetVoxel takes when it
                                // replaces a light.
                                if( VET_TerrainSystem._voxelCodex.IsLight[ ( int )vlock.VoxelData[ voxelIndex ] ] ) {
                                    vlock.RemoveLightSource( new Vector3i( vlock.VLockX * 16 + j, y, vlock.VLockZ * 16 + i ) );
                                }
                                vlock.VoxelData[ voxelIndex ] = 0;
                                voxelIndex += 256;
                                y++;
                            }
                        }
                        columnIndex++;
                    }
                }
                // Only the home vlock builds the wreck, and only after its own columns have been
                // carved. The neighbouring vlocks are carved but get no wreck.
                if( chunkOffsetX == 0f && chunkOffsetZ == 0f ) {
                    // 32648 = 127 * 256 + 8 * 16 + 8, so the scan starts at local x 8, z 8, y 127.
                    // It steps down one layer at a time until it meets a non-air voxel, and
                    // surfaceHeight is that voxel's y. Nothing above 127 is examined.
                    int voxelIndex = 32648;
                    int surfaceHeight = 127;
                    while( vlock.VoxelData[ voxelIndex ] == 0 ) {
                        voxelIndex -= 256;
                        surfaceHeight--;
                    }
                    this.BuildCrashSite( vlock, surfaceHeight, terrainSystem );
                }
            }
        }

        /// <summary>
        /// Builds the wreck in vlock-local coordinates, with structHeight as the surface layer
        /// itself. The slab and floor replace that layer, the hull rises to structHeight + 4, and
        /// the items sit on structHeight + 1. Calls run in order, so later ones overwrite earlier
        /// ones at the same cell; for example, the ore at (5, 4) and the grated floor at x 8..11, z
        /// 4..5 replace parts of the foam slab.
        /// </summary>
        protected void BuildCrashSite( VLockData vlock, int structHeight, Xenominer_TerrainSystem terrainSystem )
        {
            // Read once, before any voxel edits, and passed unchanged to all three CreateWorldItem
            // calls.
            bool inLog = VLockChangeLog.VLockInLog(vlock);
            // Lays an 8x8 crash-foam slab over local x and z 4..11 on the surface layer.
            for (int i = 4; i < 12; i++)
            {
                for (int j = 4; j < 12; j++)
                {
                    XenoStructure.SetVoxel(vlock, i, structHeight, j, (byte)VoxelType.CRASH_FOAM);
                }
            }
            XenoStructure.SetVoxel(vlock, 2, structHeight, 5, (byte)VoxelType.ALUMINUM_ORE);
            XenoStructure.SetVoxel(vlock, 3, structHeight, 4, (byte)VoxelType.ALUMINUM_ORE);
            XenoStructure.SetVoxel(vlock, 5, structHeight, 4, (byte)VoxelType.IRON_ORE);
            XenoStructure.SetVoxel(vlock, 5, structHeight, 5, (byte)VoxelType.ALUMINUM_ORE);
            XenoStructure.SetVoxel(vlock, 6, structHeight, 4, (byte)VoxelType.IRON_ORE);
            XenoStructure.SetVoxel(vlock, 6, structHeight, 5, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 7, structHeight, 4, (byte)VoxelType.ALUMINUM_ORE);
            XenoStructure.SetVoxel(vlock, 7, structHeight, 5, (byte)VoxelType.ALUMINUM_ORE);
            XenoStructure.SetVoxel(vlock, 2, structHeight + 1, 2, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 3, structHeight + 1, 2, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 5, structHeight + 1, 2, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 2, structHeight + 1, 8, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 3, structHeight + 1, 8, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 4, structHeight + 1, 8, (byte)VoxelType.CRASH_FOAM);
            // Lays a grated floor strip at x 8..12, z 4..5; the x 8..11 part of it overwrites the
            // foam slab.
            for (int k = 8; k < 13; k++)
            {
                for (int l = 4; l < 6; l++)
                {
                    XenoStructure.SetVoxel(vlock, k, structHeight, l, (byte)VoxelType.GRATED_FLOOR);
                }
            }
            XenoStructure.SetVoxel(vlock, 8, structHeight, 6, (byte)VoxelType.GRATED_FLOOR);
            XenoStructure.SetVoxel(vlock, 8, structHeight, 3, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 10, structHeight, 3, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 5, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 13, structHeight, 4, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 12, structHeight, 6, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 13, structHeight, 6, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 9, structHeight, 3, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 3, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 12, structHeight, 3, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 9, structHeight, 6, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 10, structHeight, 6, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 6, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 1, 2, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 1, 2, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 1, 2, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 1, 2, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 2, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 2, 2, (byte)VoxelType.GLASS);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 3, (byte)VoxelType.GLASS);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 3, (byte)VoxelType.GLASS);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 3, 4, (byte)VoxelType.GLASS);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 2, 2, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 2, 2, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 2, 2, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 2, 2, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 3, 3, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 3, 3, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 3, 3, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 3, 3, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 4, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 5, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 3, 6, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 3, 6, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 3, 6, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 3, 6, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 5, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 2, 6, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 2, 7, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 2, 7, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 2, 7, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 2, 7, (byte)VoxelType.INTERIOR_WALL2);
            for (int m = 8; m < 13; m++)
            {
                for (int n = 4; n < 6; n++)
                {
                    XenoStructure.SetVoxel(vlock, m, structHeight + 4, n, (byte)VoxelType.INTERIOR_WALL2);
                }
            }
            XenoStructure.SetVoxel(vlock, 7, structHeight + 3, 5, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 7, structHeight + 2, 6, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 7, structHeight + 1, 6, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 1, 7, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 1, 7, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 1, 7, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 8, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 10, (byte)VoxelType.INTERIOR_WALL);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 2, 5, (byte)VoxelType.INTERIOR_WALL2);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 5, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 6, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 7, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 7, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 6, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 7, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 1, 7, (byte)VoxelType.REGOLITH_YELLOW_NOT_CAPPED);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 4, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 4, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 5, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 4, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 6, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 5, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 1, 3, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 3, 5, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 6, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 7, (byte)VoxelType.INTERIOR_WALL_LIGHTED);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 7, (byte)VoxelType.CRASH_FOAM);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 1, 7, (byte)VoxelType.CRASH_FOAM);
            // Item positions are world coordinates: vlock index * 16 plus the local cell, one
            // voxel above the surface layer. For example, vlock X 2 gives x = 32 + 13 = 45 for the
            // first solar array.
            Vector3 spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 13), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 10));
            terrainSystem.CreateWorldItem("Class A Solar Array", spawnLocation, Vector3.Up, vlock, inLog);
            spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 2), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 5));
            terrainSystem.CreateWorldItem("Class A Solar Array", spawnLocation, Vector3.Up, vlock, inLog);
            spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 12), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 5));
            terrainSystem.CreateWorldItem("Singlex Processing Core", spawnLocation, Vector3.Up, vlock, inLog);
        }
    }
}
