using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;

namespace Terrain.XM_TerrainSystem {
    public class CrashSite : XenoStructure {
        public CrashSite( Vector3i location )
            : base( location ) {
        }

        /// <summary>
        /// True when the structure's chunk is this chunk or one of its eight neighbours, since the
        /// flattened crater reaches up to 24 blocks from the centre.
        /// </summary>
        public override bool TestLocationInVlock( VLockData vlock ) {
            int num = ( int )this.StructureLocation.X >> 4;
            int num2 = ( int )this.StructureLocation.Z >> 4;
            int num3 = num - vlock.VLockX;
            int num4 = num2 - vlock.VLockZ;
            return num3 >= -1 && num3 <= 1 && num4 >= -1 && num4 <= 1;
        }

        public override void BuildStructure( VLockData vlock, Xenominer_TerrainSystem terrainSystem ) {
            // Chunk offset from the structure's chunk; only the 3x3 block around it is changed.
            float num4 = ( float )( vlock.VLockZ - ( ( int )this.StructureLocation.Z >> 4 ) );
            float num5 = ( float )( vlock.VLockX - ( ( int )this.StructureLocation.X >> 4 ) );
            if( num4 >= -1f && num4 <= 1f && num5 >= -1f && num5 <= 1f ) {
                float num6 = ( float )this.StructureLocation.Z;
                float num7 = ( float )this.StructureLocation.X;
                int num8 = 0;
                // i walks z and j walks x, matching the heightmap order that num8 counts through
                // (index = z * 16 + x).
                for( int i = 0; i < 16; i++ ) {
                    for( int j = 0; j < 16; j++ ) {
                        float num9 = ( float )( vlock.VLockX * 16 + j ) - num7;
                        float num10 = ( float )( vlock.VLockZ * 16 + i ) - num6;
                        float num11 = num9 * num9 + num10 * num10;
                        float num12 = 0f;
                        // Blend weight: 1 within 8 blocks of the centre (64 = 8 squared), falling
                        // linearly to 0 at 24 blocks (576 = 24 squared). At distance 16 the weight
                        // is 1 - (256 - 64) / 514, about 0.63.
                        if( num11 < 64f ) {
                            num12 = 1f;
                        } else {
                            if( num11 < 576f ) {
                                num12 = 1f - ( num11 - 64f ) / 514f;
                            }
                        }
                        int num13 = ( int )vlock.HeightMap[ num8 ];
                        // Target height blends the column's own height toward 39 by the weight;
                        // e.g. height 60 with weight 0.5 gives 49.
                        int num14 = ( int )( ( 1f - num12 ) * ( float )num13 + num12 * 39d );
                        // The crater only cuts terrain down; a column already below the target is
                        // left alone.
                        if( num14 < num13 ) {
                            num14++;
                            // Voxel index is column + y * 256, so each step of 256 moves one block
                            // up.
                            int num15 = num8 + num14 * 256;
                            while( num14 <= num13 ) {
                                // Clearing a light block directly in VoxelData skips SetVoxel, so
                                // its light source is removed here by hand in world coordinates.
                                if( VET_TerrainSystem._voxelCodex.IsLight[ ( int )vlock.VoxelData[ num15 ] ] ) {
                                    vlock.RemoveLightSource( new Vector3i( vlock.VLockX * 16 + j, num14, vlock.VLockZ * 16 + i ) );
                                }
                                vlock.VoxelData[ num15 ] = 0;
                                num15 += 256;
                                num14++;
                            }
                        }
                        num8++;
                    }
                }
                // The wreck itself is placed only in the centre chunk; neighbours only receive
                // their share of the flattening.
                if( num5 == 0f && num4 == 0f ) {
                    // 32648 = 127 * 256 + 136, i.e. column (x 8, z 8) at y 127; the scan drops
                    // until the first solid voxel so the wreck rests on the flattened surface. The
                    // loop has no lower bound, so that column must contain a solid voxel.
                    int num16 = 32648;
                    int num17 = 127;
                    while( vlock.VoxelData[ num16 ] == 0 ) {
                        num16 -= 256;
                        num17--;
                    }
                    this.BuildCrashSite( vlock, num17, terrainSystem );
                }
            }
        }

        /// <summary>
        /// Lays out the wreck in chunk-local coordinates on top of structHeight and spawns its
        /// salvage items.
        /// </summary>
        protected void BuildCrashSite( VLockData vlock, int structHeight, Xenominer_TerrainSystem terrainSystem )
        {
            // Taken once before any change, and passed on to every CreateWorldItem call below.
            bool flag = VLockChangeLog.VLockInLog(vlock);
            for (int i = 4; i < 12; i++)
            {
                for (int j = 4; j < 12; j++)
                {
                    // The 8x8 floor is laid first; later single voxels overwrite parts of it.
                    XenoStructure.SetVoxel(vlock, i, structHeight, j, 33);
                }
            }
            XenoStructure.SetVoxel(vlock, 2, structHeight, 5, 12);
            XenoStructure.SetVoxel(vlock, 3, structHeight, 4, 12);
            XenoStructure.SetVoxel(vlock, 5, structHeight, 4, 13);
            XenoStructure.SetVoxel(vlock, 5, structHeight, 5, 12);
            XenoStructure.SetVoxel(vlock, 6, structHeight, 4, 13);
            XenoStructure.SetVoxel(vlock, 6, structHeight, 5, 38);
            XenoStructure.SetVoxel(vlock, 7, structHeight, 4, 12);
            XenoStructure.SetVoxel(vlock, 7, structHeight, 5, 12);
            XenoStructure.SetVoxel(vlock, 2, structHeight + 1, 2, 33);
            XenoStructure.SetVoxel(vlock, 3, structHeight + 1, 2, 33);
            XenoStructure.SetVoxel(vlock, 5, structHeight + 1, 2, 33);
            XenoStructure.SetVoxel(vlock, 2, structHeight + 1, 8, 33);
            XenoStructure.SetVoxel(vlock, 3, structHeight + 1, 8, 33);
            XenoStructure.SetVoxel(vlock, 4, structHeight + 1, 8, 33);
            for (int k = 8; k < 13; k++)
            {
                for (int l = 4; l < 6; l++)
                {
                    XenoStructure.SetVoxel(vlock, k, structHeight, l, 35);
                }
            }
            XenoStructure.SetVoxel(vlock, 8, structHeight, 6, 35);
            XenoStructure.SetVoxel(vlock, 8, structHeight, 3, 6);
            XenoStructure.SetVoxel(vlock, 10, structHeight, 3, 6);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 5, 6);
            XenoStructure.SetVoxel(vlock, 13, structHeight, 4, 6);
            XenoStructure.SetVoxel(vlock, 12, structHeight, 6, 6);
            XenoStructure.SetVoxel(vlock, 13, structHeight, 6, 6);
            XenoStructure.SetVoxel(vlock, 9, structHeight, 3, 38);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 3, 38);
            XenoStructure.SetVoxel(vlock, 12, structHeight, 3, 38);
            XenoStructure.SetVoxel(vlock, 9, structHeight, 6, 38);
            XenoStructure.SetVoxel(vlock, 10, structHeight, 6, 38);
            XenoStructure.SetVoxel(vlock, 11, structHeight, 6, 38);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 1, 2, 36);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 1, 2, 36);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 1, 2, 36);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 1, 2, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 2, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 2, 2, 31);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 3, 31);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 3, 31);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 3, 4, 31);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 2, 2, 37);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 2, 2, 37);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 2, 2, 37);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 2, 2, 37);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 3, 3, 36);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 3, 3, 36);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 3, 3, 36);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 3, 3, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 4, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 3, 5, 36);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 3, 6, 36);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 3, 6, 36);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 3, 6, 36);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 3, 6, 36);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 5, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 2, 6, 36);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 2, 7, 36);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 2, 7, 37);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 2, 7, 37);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 2, 7, 37);
            for (int m = 8; m < 13; m++)
            {
                for (int n = 4; n < 6; n++)
                {
                    XenoStructure.SetVoxel(vlock, m, structHeight + 4, n, 37);
                }
            }
            XenoStructure.SetVoxel(vlock, 7, structHeight + 3, 5, 37);
            XenoStructure.SetVoxel(vlock, 7, structHeight + 2, 6, 37);
            XenoStructure.SetVoxel(vlock, 7, structHeight + 1, 6, 37);
            XenoStructure.SetVoxel(vlock, 8, structHeight + 1, 7, 37);
            XenoStructure.SetVoxel(vlock, 9, structHeight + 1, 7, 37);
            XenoStructure.SetVoxel(vlock, 10, structHeight + 1, 7, 36);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 8, 36);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 10, 36);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 2, 5, 37);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 5, 6);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 6, 6);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 7, 6);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 7, 6);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 6, 6);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 7, 6);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 1, 7, 6);
            XenoStructure.SetVoxel(vlock, 15, structHeight + 1, 4, 33);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 4, 33);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 1, 5, 33);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 4, 33);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 6, 38);
            XenoStructure.SetVoxel(vlock, 14, structHeight + 2, 5, 33);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 1, 3, 33);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 3, 5, 33);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 6, 33);
            XenoStructure.SetVoxel(vlock, 13, structHeight + 2, 7, 38);
            XenoStructure.SetVoxel(vlock, 12, structHeight + 1, 7, 33);
            XenoStructure.SetVoxel(vlock, 11, structHeight + 1, 7, 33);
            // Items are placed in world coordinates, so the chunk origin (VLockX * 16, VLockZ *
            // 16) is added to the local offsets.
            Vector3 spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 13), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 10));
            terrainSystem.CreateWorldItem("Class A Solar Array", spawnLocation, Vector3.Up, vlock, flag);
            spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 2), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 5));
            terrainSystem.CreateWorldItem("Class A Solar Array", spawnLocation, Vector3.Up, vlock, flag);
            spawnLocation = new Vector3((float)(vlock.VLockX * 16 + 12), (float)(structHeight + 1), (float)(vlock.VLockZ * 16 + 5));
            terrainSystem.CreateWorldItem("Singlex Processing Core", spawnLocation, Vector3.Up, vlock, flag);
        }
    }
}
