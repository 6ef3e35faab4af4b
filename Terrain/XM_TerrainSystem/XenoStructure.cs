/*
 * Base type for generated structures. It holds a world location, by default touches no vlock and
 * builds nothing, and provides helpers that write into one vlock in local coordinates while
 * keeping its light sources in step.
 */
using System;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;

namespace Terrain.XM_TerrainSystem {
    public class XenoStructure {
        public Vector3i StructureLocation {
            get;
            set;
        }

        public XenoStructure( Vector3i location ) {
            this.StructureLocation = location;
        }

        public virtual bool TestLocationInVlock( VLockData vlock ) {
            return false;
        }

        public virtual void BuildStructure( VLockData vlock, Xenominer_TerrainSystem terrainSystem ) {
        }

        /// <summary>
        /// Walks all 256 columns and sets the cells whose truncated distance from the centre equals
        /// radius, that is radius ≤ d &lt; radius + 1; radius 0 gives only the centre. Cells
        /// outside the vlock are never visited, so rings are clipped at its edges.
        /// </summary>
        protected void BuildCircularWall( VLockData vlock, int centerX, int centerZ, int y, int radius, byte type ) {
            for( int i = 0; i < 16; i++ ) {
                for( int j = 0; j < 16; j++ ) {
                    int dx = centerX - i;
                    int dz = centerZ - j;
                    if( ( int )Math.Sqrt( ( double )( dx * dx + dz * dz ) ) == radius ) {
                        XenoStructure.SetVoxel( vlock, i, y, j, type );
                    }
                }
            }
        }

        /// <summary>
        /// Masks the coordinates into the vlock, so out-of-range values wrap (x 16 becomes 0, y -1
        /// becomes 255). A replaced light is removed by world position. A new light type is
        /// registered with its local position and codex colour, and the method returns without
        /// calling vlock.SetVoxel.
        /// </summary>
        public static void SetVoxel( VLockData vlock, int x, int y, int z, byte type ) {
            x &= 15;
            y &= 255;
            z &= 15;
            byte b = vlock.GetVoxel_Forced( x, y, z );
            if( VET_TerrainSystem._voxelCodex.IsLight[ ( int )b ] ) {
                vlock.RemoveLightSource( new Vector3i( vlock.VLockX * 16 + x, y, vlock.VLockZ * 16 + z ) );
            }
            if( VET_TerrainSystem._voxelCodex.IsLight[ ( int )type ] ) {
                VoxLight voxLight = new VoxLight();
                voxLight.Color = new Vector3b( VET_TerrainSystem._voxelCodex.LightColor[ ( int )type ] );
                voxLight.Position = new Vector3i( x, y, z );
                voxLight.VoxType = type;
                vlock.SetLightSource_PreWorldCoord( voxLight );
                return;
            }
            vlock.SetVoxel( x, y, z, type );
        }
    }
}
