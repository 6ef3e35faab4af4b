/*
 * Builds a large tower spread over the 3x3 block of vlocks around its location, with a different
 * part in each vlock. The home vlock gets an inverted stepped platform, two mirrored wall clusters
 * on top, a gravity-platform item, a stack of lift hubs up to y 92 and a domed chamber at y 104.
 * The four side vlocks each get two pillars and a ramp falling away from the platform edge, and
 * the four corner vlocks each get one light column. Each BuildStructure call handles only the
 * vlock it is given, choosing the part from that vlock's offset to the home vlock.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem {
    public class XenoBotPilon : XenoStructure {
        /// <summary>
        /// Height of the platform top above StructureLocation.Y. The six platform layers hang from
        /// it down to base + 9, and each side ramp starts at this height at the home vlock's edge.
        /// </summary>
        private const int PLATFORMHEIGHT = 14;
        /// <summary>
        /// Used both as the depth below the base where pillars and light columns start (base - 10)
        /// and as the local coordinate of each ramp's second side wall; the first side wall is at
        /// 5.
        /// </summary>
        private const int RAMPDEPTH = 10;
        /// <summary>
        /// Top y of the side-vlock pillars; their caps reach up to 101.
        /// </summary>
        private const int PILONTOP = 100;

        public XenoBotPilon( Vector3i location )
            : base( location ) {
        }

        /// <summary>
        /// Same 3x3 test as CrashSite: &gt;&gt; 4 floors world X and Z to a vlock index, negatives
        /// included.
        /// </summary>
        public override bool TestLocationInVlock( VLockData vlock ) {
            int structureChunkX = ( int )this.StructureLocation.X >> 4;
            int structureChunkZ = ( int )this.StructureLocation.Z >> 4;
            int chunkOffsetX = structureChunkX - vlock.VLockX;
            int chunkOffsetZ = structureChunkZ - vlock.VLockZ;
            return chunkOffsetX >= -1 && chunkOffsetX <= 1 && chunkOffsetZ >= -1 && chunkOffsetZ <= 1;
        }

        public override void BuildStructure( VLockData vlock, Xenominer_TerrainSystem terrainSystem ) {
            // Only Y is taken from the location for heights. X and Z choose the home vlock but not
            // a cell within it, so every part is laid out from fixed local positions in its vlock.
            int baseHeight = this.StructureLocation.Y;
            // Shifts like TestLocationInVlock so negative X or Z map to the same chunk index.
            int chunkOffsetX = vlock.VLockX - ( ( int )this.StructureLocation.X >> 4 );
            int chunkOffsetZ = vlock.VLockZ - ( ( int )this.StructureLocation.Z >> 4 );
            // Read once before any edits and passed to every CreateWorldItem call in this method.
            bool inLog = VLockChangeLog.VLockInLog(vlock);
            if( chunkOffsetX == 0 && chunkOffsetZ == 0 ) {
                // Builds six layers, each one voxel lower and one cell narrower on every side.
                // Layer 0 at base + 14 spans x and z 2..13, and layer 5 at base + 9 spans 7..8.
                for( int i = 0; i < 6; i++ ) {
                    for( int j = 2 + i; j < PLATFORMHEIGHT - i; j++ ) {
                        for( int k = 2 + i; k < PLATFORMHEIGHT - i; k++ ) {
                            XenoStructure.SetVoxel( vlock, j, baseHeight + PLATFORMHEIGHT - i, k, ( byte )VoxelType.XENOWALL2 );
                        }
                    }
                    // These lights are written on every pass. The last pass places them after
                    // layer 5 has filled those same cells with wall, so the bottom layer ends up
                    // holding the two lights.
                    XenoStructure.SetVoxel( vlock, 8, baseHeight + PLATFORMHEIGHT - 5, 8, ( byte )VoxelType.XENOLIGHT );
                    XenoStructure.SetVoxel( vlock, 7, baseHeight + PLATFORMHEIGHT - 5, 7, ( byte )VoxelType.XENOLIGHT );
                }

                // Two-cell-wide strips at the platform top run from the platform edge out to the
                // vlock edges (0..1 and 14..15) over cells 5..10. This matches the ramp's width,
                // so each side ramp's top step, at the same height across the border, meets the
                // platform.
                for( int l = 0; l < 2; l++ ) {
                    for( int m = 5; m <= RAMPDEPTH; m++ ) {
                        XenoStructure.SetVoxel( vlock, l, baseHeight + PLATFORMHEIGHT, m, ( byte )VoxelType.XENOWALL2 );
                        XenoStructure.SetVoxel( vlock, 15 - l, baseHeight + PLATFORMHEIGHT, m, ( byte )VoxelType.XENOWALL2 );
                        XenoStructure.SetVoxel( vlock, m, baseHeight + PLATFORMHEIGHT, l, ( byte )VoxelType.XENOWALL2 );
                        XenoStructure.SetVoxel( vlock, m, baseHeight + PLATFORMHEIGHT, 15 - l, ( byte )VoxelType.XENOWALL2 );
                    }
                }
                // Two clusters mirrored about x = 8 (4 with 12, 5 with 11, 6 with 10), each
                // reaching base + 18 with a light at base + 16.
                XenoStructure.SetVoxel( vlock, 4, baseHeight + PLATFORMHEIGHT + 1, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 4, baseHeight + PLATFORMHEIGHT + 2, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 1, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 2, 7, ( byte )VoxelType.XENOLIGHT );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 3, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 4, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 1, 6, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 2, 6, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 1, 8, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT + 2, 8, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 6, baseHeight + PLATFORMHEIGHT + 1, 5, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 6, baseHeight + PLATFORMHEIGHT + 1, 9, ( byte )VoxelType.XENOTECH_WALL );

                XenoStructure.SetVoxel( vlock, 12, baseHeight + PLATFORMHEIGHT + 1, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 12, baseHeight + PLATFORMHEIGHT + 2, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 1, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 2, 7, ( byte )VoxelType.XENOLIGHT );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 3, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 4, 7, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 1, 6, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 2, 6, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 1, 8, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 11, baseHeight + PLATFORMHEIGHT + 2, 8, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 10, baseHeight + PLATFORMHEIGHT + 1, 5, ( byte )VoxelType.XENOTECH_WALL );
                XenoStructure.SetVoxel( vlock, 10, baseHeight + PLATFORMHEIGHT + 1, 9, ( byte )VoxelType.XENOTECH_WALL );

                // Places the item at local (8, 7), one voxel above the platform top, converted to
                // world coordinates.
                Vector3 spawnLocation = new Vector3( ( float )( vlock.VLockX * 16 + 8 ), ( float )( baseHeight + PLATFORMHEIGHT + 1 ), ( float )( vlock.VLockZ * 16 + 7 ) );
                terrainSystem.CreateWorldItem( "Xenotech Gravity Platform", spawnLocation, Vector3.UnitY, vlock, inLog );
                // Lift hubs are spaced from y 92 down to the platform top + 8. E.g. base 40: span
                // 92 - 62 = 30, count 30 / 16 + 1 = 2, step 30 / 2 = 15, so hubs at 92 and 77. A
                // span of zero gives a single hub at 92 and a span below zero gives none.
                int hubCount = Math.Max( 1, ( 92 - ( baseHeight + PLATFORMHEIGHT + 8 ) ) / 16 + 1 );
                // Clamped to at least 1 so the downward loop always advances, even when the span
                // is 0.
                int hubStep = Math.Max( 1, ( 92 - ( baseHeight + PLATFORMHEIGHT + 8 ) ) / hubCount );
                // The lower bound is inclusive, so the lowest hub can fall exactly on base + 22:
                // with base 40, a step of 15 gives hubs at 92, 77 and 62. Each hub gets its own
                // gravity-platform item, its rings and plating, and support arms one voxel above
                // it.
                for( int hubHeight = 92; hubHeight >= baseHeight + PLATFORMHEIGHT + 8; hubHeight -= hubStep ) {
                    spawnLocation = new Vector3( ( float )( vlock.VLockX * 16 + 8 ), ( float )hubHeight, ( float )( vlock.VLockZ * 16 + 7 ) );
                    terrainSystem.CreateWorldItem( "Xenotech Gravity Platform", spawnLocation, Vector3.UnitY, vlock, inLog );
                    this.SetHub( vlock, hubHeight );
                    this.HubSupportArms( vlock, hubHeight + 1, 3 );
                }
                // The chamber's floor rings sit at 103 and its cap at 112. The support arms at 104
                // also fill 103.
                this.SetTopChamber( vlock, 104 );
                this.HubSupportArms( vlock, 104, 3 );
            }
            // For the neighbour at lower X, the ramp runs along x from base + 14 at local x 15,
            // next to the home vlock, down one voxel per cell to base - 1 at x 0. With base 40, x
            // 15 is at 54 and x 0 at 39. Side walls stand on z 5 and 10, and the floor on z 6..9
            // is doubled one voxel below.
            if( chunkOffsetX == -1 && chunkOffsetZ == 0 ) {
                // Pillars stand at local (12, 2) and (12, 13), from base - 10 up to y 100.
                this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 12, 2 );
                this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 12, 13 );
                for( int x = 15; x >= 0; x-- ) {
                    XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + x, 5, ( byte )VoxelType.XENOTECH_WALL );
                    for( int z = 6; z <= 9; z++ ) {
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + x, z, ( byte )VoxelType.XENOWALL2 );
                    }
                    XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + x, RAMPDEPTH, ( byte )VoxelType.XENOTECH_WALL );
                    for( int z = 6; z <= 9; z++ ) {
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + x - 1, z, ( byte )VoxelType.XENOWALL2 );
                    }
                }
            } else {
                // Mirrors the case above for the neighbour at higher X: the top step is at local x
                // 0, next to the home vlock, and the pillars sit at x 3.
                if( chunkOffsetX == 1 && chunkOffsetZ == 0 ) {
                    this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 3, 2 );
                    this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 3, 13 );
                    for( int x = 0; x <= 15; x++ ) {
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - x, 5, ( byte )VoxelType.XENOTECH_WALL );
                        for( int z = 6; z <= 9; z++ ) {
                            XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - x, z, ( byte )VoxelType.XENOWALL2 );
                        }
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - x, RAMPDEPTH, ( byte )VoxelType.XENOTECH_WALL );
                        for( int z = 6; z <= 9; z++ ) {
                            XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - x - 1, z, ( byte )VoxelType.XENOWALL2 );
                        }
                    }
                }
            }
            // The same pair of cases along Z, with side walls on x 5 and 10 and the floor on x
            // 6..9. Each ramp case requires the other offset to be 0, so corner vlocks get no
            // ramp.
            if( chunkOffsetZ == -1 && chunkOffsetX == 0 ) {
                this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 2, 12 );
                this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 13, 12 );
                for( int z = 15; z >= 0; z-- ) {
                    XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT - 15 + z, z, ( byte )VoxelType.XENOTECH_WALL );
                    for( int x = 6; x <= 9; x++ ) {
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + z, z, ( byte )VoxelType.XENOWALL2 );
                    }
                    XenoStructure.SetVoxel( vlock, RAMPDEPTH, baseHeight + PLATFORMHEIGHT - 15 + z, z, ( byte )VoxelType.XENOTECH_WALL );
                    for( int x = 6; x <= 9; x++ ) {
                        XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - 15 + z - 1, z, ( byte )VoxelType.XENOWALL2 );
                    }
                }
            } else {
                if( chunkOffsetZ == 1 && chunkOffsetX == 0 ) {
                    this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 2, 3 );
                    this.PilonColumn( vlock, baseHeight - RAMPDEPTH, PILONTOP, 13, 3 );
                    for( int z = 0; z <= 15; z++ ) {
                        XenoStructure.SetVoxel( vlock, 5, baseHeight + PLATFORMHEIGHT - z, z, ( byte )VoxelType.XENOTECH_WALL );
                        for( int x = 6; x <= 9; x++ ) {
                            XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - z, z, ( byte )VoxelType.XENOWALL2 );
                        }
                        XenoStructure.SetVoxel( vlock, RAMPDEPTH, baseHeight + PLATFORMHEIGHT - z, z, ( byte )VoxelType.XENOTECH_WALL );
                        for( int x = 6; x <= 9; x++ ) {
                            XenoStructure.SetVoxel( vlock, x, baseHeight + PLATFORMHEIGHT - z - 1, z, ( byte )VoxelType.XENOWALL2 );
                        }
                    }
                }
            }
            // In each corner vlock, the light column stands in the cell nearest the home vlock,
            // touching its corner diagonally; offset (-1, -1), for example, uses local (15, 15).
            // The early returns only skip the remaining corner tests.
            if( chunkOffsetX == -1 && chunkOffsetZ == -1 ) {
                this.LightColumn( vlock, baseHeight - RAMPDEPTH, 106, 15, 15 );
                return;
            }
            if( chunkOffsetX == -1 && chunkOffsetZ == 1 ) {
                this.LightColumn( vlock, baseHeight - RAMPDEPTH, 106, 15, 0 );
                return;
            }
            if( chunkOffsetX == 1 && chunkOffsetZ == 1 ) {
                this.LightColumn( vlock, baseHeight - RAMPDEPTH, 106, 0, 0 );
                return;
            }
            if( chunkOffsetX == 1 && chunkOffsetZ == -1 ) {
                this.LightColumn( vlock, baseHeight - RAMPDEPTH, 106, 0, 15 );
            }
        }

        /// <summary>
        /// Fills bottom..top-1 with wall and places a light wherever top - i - 1 is a multiple of
        /// 16, so lights count down from the top. With top 106 they fall at 105, 89, 73, 57 and so
        /// on down to bottom. i stays below top, so the modulo never sees a negative value. The top
        /// cell is capped with tech wall, and if bottom is not below top only the cap is placed.
        /// </summary>
        private void LightColumn( VLockData vlock, int bottom, int top, int centerX, int centerZ ) {
            for( int i = bottom; i < top; i++ ) {
                if( ( top - i - 1 ) % 16 == 0 ) {
                    XenoStructure.SetVoxel( vlock, centerX, i, centerZ, ( byte )VoxelType.XENOLIGHT );
                } else {
                    XenoStructure.SetVoxel( vlock, centerX, i, centerZ, ( byte )VoxelType.XENOWALL2 );
                }
            }
            XenoStructure.SetVoxel( vlock, centerX, top, centerZ, ( byte )VoxelType.XENOTECH_WALL );
        }

        /// <summary>
        /// Lays out one hub around local (8, 7), the point the gravity-platform items use, on rows
        /// height - 1, height and height + 1.
        /// </summary>
        private void SetHub( VLockData vlock, int height ) {
            // pressure plating
            for (int i = 4; i < 8; i++)
            {
                // Four arms, three cells wide (wall in the middle, tech wall at the sides), run
                // from distance 4 to 7 along -x, +x, -z and +z. The x arms are centred on z 7 and
                // the z arms on x 8.
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 6, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 7, (byte)VoxelType.XENOWALL2);
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 8, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 6, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 7, (byte)VoxelType.XENOWALL2);
                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 8, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, 7, height + 1, 7 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 8, height + 1, 7 - i, (byte)VoxelType.XENOWALL2);
                XenoStructure.SetVoxel(vlock, 9, height + 1, 7 - i, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, 7, height + 1, 7 + i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 8, height + 1, 7 + i, (byte)VoxelType.XENOWALL2);
                XenoStructure.SetVoxel(vlock, 9, height + 1, 7 + i, (byte)VoxelType.XENOTECH_WALL);
            }
            // column
            XenoStructure.SetVoxel(vlock, 4, height + 1, 7, (byte)VoxelType.XENOLIGHT);
            // These lights, and the one above, replace the middle cell of each arm at distance 4
            // from (8, 7).
            XenoStructure.SetVoxel(vlock, 12, height + 1, 7, (byte)VoxelType.XENOLIGHT);
            XenoStructure.SetVoxel(vlock, 8, height + 1, 3, (byte)VoxelType.XENOLIGHT);
            XenoStructure.SetVoxel(vlock, 8, height + 1, 11, (byte)VoxelType.XENOLIGHT);
            // bottom pressure plating
            for (int i = 3; i < 8; i++)
            {
                // Builds a plus-shaped plate one layer lower, from distance 3 to 7 on each axis,
                // leaving the centre and distances 0..2 open.
                XenoStructure.SetVoxel(vlock, 8 - i, height, 7, (byte)VoxelType.XENOTECH_WALL); // front bottom plating
                XenoStructure.SetVoxel(vlock, 8 + i, height, 7, (byte)VoxelType.XENOTECH_WALL); // back
                XenoStructure.SetVoxel(vlock, 8, height, 7 - i, (byte)VoxelType.XENOTECH_WALL); // left
                XenoStructure.SetVoxel(vlock, 8, height, 7 + i, (byte)VoxelType.XENOTECH_WALL); // right
            }
            // chamber wall
            this.BuildCircularWall(vlock, 8, 7, height - 1, 5, (byte)VoxelType.XENOWALL2);
            // The rings widen upward: radius 5 below, 6 at hub level and 7 on the arm layer. They
            // are drawn last, so the radius-7 ring overwrites arm cells whose truncated distance
            // is 7, such as (1, 7) and (15, 7).
            this.BuildCircularWall(vlock, 8, 7, height, 6, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 1, 7, (byte)VoxelType.XENOTECH_WALL);
        }

        /// <summary>
        /// Builds a chamber around (8, 7) from rings. The floor at height - 1 uses radii 2..5,
        /// leaving cells nearer than 2 open, and radius 6 sits at height. The radius-7 wall has
        /// glass from height + 1 to + 3, then rings shrink from 7 to 1 up to height + 8, with a
        /// light at the centre of the top layer.
        /// </summary>
        private void SetTopChamber(VLockData vlock, int height) {
            this.BuildCircularWall(vlock, 8, 7, height - 1, 2, (byte)VoxelType.XENOTECH_WALL);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 3, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 4, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 5, (byte)VoxelType.XENOTECH_WALL);
            this.BuildCircularWall(vlock, 8, 7, height - 0, 6, (byte)VoxelType.XENOTECH_WALL);
            this.BuildCircularWall(vlock, 8, 7, height + 1, 7, (byte)VoxelType.XENOGLASS);
            this.BuildCircularWall(vlock, 8, 7, height + 2, 7, (byte)VoxelType.XENOGLASS);
            this.BuildCircularWall(vlock, 8, 7, height + 3, 7, (byte)VoxelType.XENOGLASS);
            this.BuildCircularWall(vlock, 8, 7, height + 4, 7, (byte)VoxelType.XENOTECH_WALL);
            this.BuildCircularWall(vlock, 8, 7, height + 5, 7, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 6, 6, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 6, 5, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 7, 4, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 7, 3, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 8, 2, (byte)VoxelType.XENOWALL2);
            this.BuildCircularWall(vlock, 8, 7, height + 8, 1, (byte)VoxelType.XENOWALL2);
            XenoStructure.SetVoxel(vlock, 8, height + 8, 7, (byte)VoxelType.XENOLIGHT);
        }

        /// <summary>
        /// Builds thick diagonal struts from all four vlock corners towards the middle. For each
        /// step i it places the diagonal cell at height and height - 1, plus that cell's two
        /// neighbours one cell inward along x and z. Radius 3 covers steps 0..2, so each strut
        /// reaches three cells in from its corner.
        /// </summary>
        private void HubSupportArms(VLockData vlock, int height, int radius) {
            for (int i = 0; i < radius; i++) {
                XenoStructure.SetVoxel(vlock, i, height, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i, height - 1, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i + 1, height, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i, height, i + 1, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, i, height, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i, height - 1, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i + 1, height, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, i, height, 15 - i - 1, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, 15 - i, height, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i, height - 1, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i - 1, height, i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i, height, i + 1, (byte)VoxelType.XENOTECH_WALL);

                XenoStructure.SetVoxel(vlock, 15 - i, height, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i, height - 1, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i - 1, height, 15 - i, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, 15 - i, height, 15 - i - 1, (byte)VoxelType.XENOTECH_WALL);
            }
        }

        /// <summary>
        /// Builds a pillar centred on (centerX, centerZ): a 3x3 wall core from bottom to top - 1,
        /// four tech-wall posts two cells out on the diagonals, 3x3 tech caps at bottom - 1 and
        /// top, and single tech cells at bottom - 2 and top + 1. Every centre passed in keeps the
        /// posts within 0..15.
        /// </summary>
        private void PilonColumn(VLockData vlock, int bottom, int top, int centerX, int centerZ) {
            for (int x = -1; x <= 1; x++) {
                for (int z = -1; z <= 1; z++) {
                    XenoStructure.SetVoxel(vlock, centerX + x, bottom - 1, centerZ+z, (byte)VoxelType.XENOTECH_WALL);
                    XenoStructure.SetVoxel(vlock, centerX + x, top, centerZ + z, (byte)VoxelType.XENOTECH_WALL);
                }
            }
            XenoStructure.SetVoxel(vlock, centerX, bottom - 2, centerZ, (byte)VoxelType.XENOTECH_WALL);
            XenoStructure.SetVoxel(vlock, centerX, top+1, centerZ, (byte)VoxelType.XENOTECH_WALL);
            for (int y = bottom; y < top; y++) {
                XenoStructure.SetVoxel(vlock, centerX - 2, y, centerZ - 2, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, centerX - 2, y, centerZ + 2, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, centerX + 2, y, centerZ - 2, (byte)VoxelType.XENOTECH_WALL);
                XenoStructure.SetVoxel(vlock, centerX + 2, y, centerZ + 2, (byte)VoxelType.XENOTECH_WALL);

                for (int x = -1; x <= 1; x++) {
                    for (int z = -1; z <= 1; z++) {
                        XenoStructure.SetVoxel(vlock, centerX + x, y, centerZ + z, (byte)VoxelType.XENOWALL2);
                    }
                }
            }
        }
    }
}
