using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;

namespace Terrain.XM_TerrainSystem {
    /// <summary>
    /// Tower built around the centre chunk: a stepped platform and lift hubs in the centre, ramps
    /// with support columns in the four side neighbours, and light columns in the four corner
    /// neighbours.
    /// </summary>
    public class XenoBotPilon : XenoStructure {
        private const int PLATFORMHEIGHT = 14;
        private const int RAMPDEPTH = 10;
        private const int PILONTOP = 100;

        public XenoBotPilon( Vector3i location )
            : base( location ) {
        }

        /// <summary>
        /// Same 3x3 chunk footprint as the crash site; every chunk of it gets a part of the tower.
        /// </summary>
        public override bool TestLocationInVlock( VLockData vlock ) {
            int num = ( int )this.StructureLocation.X >> 4;
            int num2 = ( int )this.StructureLocation.Z >> 4;
            int num3 = num - vlock.VLockX;
            int num4 = num2 - vlock.VLockZ;
            return num3 >= -1 && num3 <= 1 && num4 >= -1 && num4 <= 1;
        }

        public override void BuildStructure( VLockData vlock, Xenominer_TerrainSystem terrainSystem ) {
            // Y is an absolute height; every layer of the tower is offset from it.
            int num = this.StructureLocation.Y;
            // Shifts like TestLocationInVlock so negative X or Z map to the same chunk index.
            int num2 = vlock.VLockX - ( ( int )this.StructureLocation.X >> 4 );
            int num3 = vlock.VLockZ - ( ( int )this.StructureLocation.Z >> 4 );
            bool flag = VLockChangeLog.VLockInLog(vlock);
            if( num2 == 0 && num3 == 0 ) {
                // Six layers shrink by one block per side while going down: layer 0 spans 2..13 at
                // base + 14, layer 5 spans 7..8 at base + 9, giving an inverted step pyramid.
                for( int i = 0; i < 6; i++ ) {
                    for( int j = 2 + i; j < PLATFORMHEIGHT - i; j++ ) {
                        for( int k = 2 + i; k < PLATFORMHEIGHT - i; k++ ) {
                            XenoStructure.SetVoxel( vlock, j, num + PLATFORMHEIGHT - i, k, 59 );
                        }
                    }
                    XenoStructure.SetVoxel( vlock, 8, num + PLATFORMHEIGHT - 5, 8, 58 );
                    XenoStructure.SetVoxel( vlock, 7, num + PLATFORMHEIGHT - 5, 7, 58 );
                }

                // Extends the platform edge out to the chunk border on all four sides (columns
                // 5..10) so it meets the ramps built in the side chunks.
                for( int l = 0; l < 2; l++ ) {
                    for( int m = 5; m <= RAMPDEPTH; m++ ) {
                        XenoStructure.SetVoxel( vlock, l, num + PLATFORMHEIGHT, m, 59 );
                        XenoStructure.SetVoxel( vlock, 15 - l, num + PLATFORMHEIGHT, m, 59 );
                        XenoStructure.SetVoxel( vlock, m, num + PLATFORMHEIGHT, l, 59 );
                        XenoStructure.SetVoxel( vlock, m, num + PLATFORMHEIGHT, 15 - l, 59 );
                    }
                }
                XenoStructure.SetVoxel( vlock, 4, num + PLATFORMHEIGHT + 1, 7, 34 );
                XenoStructure.SetVoxel( vlock, 4, num + PLATFORMHEIGHT + 2, 7, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 1, 7, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 2, 7, 58 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 3, 7, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 4, 7, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 1, 6, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 2, 6, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 1, 8, 34 );
                XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT + 2, 8, 34 );
                XenoStructure.SetVoxel( vlock, 6, num + PLATFORMHEIGHT + 1, 5, 34 );
                XenoStructure.SetVoxel( vlock, 6, num + PLATFORMHEIGHT + 1, 9, 34 );

                XenoStructure.SetVoxel( vlock, 12, num + PLATFORMHEIGHT + 1, 7, 34 );
                XenoStructure.SetVoxel( vlock, 12, num + PLATFORMHEIGHT + 2, 7, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 1, 7, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 2, 7, 58 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 3, 7, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 4, 7, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 1, 6, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 2, 6, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 1, 8, 34 );
                XenoStructure.SetVoxel( vlock, 11, num + PLATFORMHEIGHT + 2, 8, 34 );
                XenoStructure.SetVoxel( vlock, 10, num + PLATFORMHEIGHT + 1, 5, 34 );
                XenoStructure.SetVoxel( vlock, 10, num + PLATFORMHEIGHT + 1, 9, 34 );

                Vector3 spawnLocation = new Vector3( ( float )( vlock.VLockX * 16 + 8 ), ( float )( num + PLATFORMHEIGHT + 1 ), ( float )( vlock.VLockZ * 16 + 7 ) );
                terrainSystem.CreateWorldItem( "Xenotech Gravity Platform", spawnLocation, Vector3.UnitY, vlock, flag );
                // Lift hubs are spaced from y 92 down to the platform top + 8. E.g. base 40: span
                // 92 - 62 = 30, count 30 / 16 + 1 = 2, step 30 / 2 = 15, so hubs at 92 and 77. A
                // span of zero gives a single hub at 92 and a span below zero gives none.
                int num4 = Math.Max( 1, ( 92 - ( num + PLATFORMHEIGHT + 8 ) ) / 16 + 1 );
                int num5 = Math.Max( 1, ( 92 - ( num + PLATFORMHEIGHT + 8 ) ) / num4 );
                for( int n = 92; n >= num + PLATFORMHEIGHT + 8; n -= num5 ) {
                    spawnLocation = new Vector3( ( float )( vlock.VLockX * 16 + 8 ), ( float )n, ( float )( vlock.VLockZ * 16 + 7 ) );
                    terrainSystem.CreateWorldItem( "Xenotech Gravity Platform", spawnLocation, Vector3.UnitY, vlock, flag );
                    this.SetHub( vlock, n );
                    this.HubSupportArms( vlock, n + 1, 3 );
                }
                // The top chamber sits at fixed y 104, above the highest hub at 92, no matter what
                // the base height is.
                this.SetTopChamber( vlock, 104 );
                this.HubSupportArms( vlock, 104, 3 );
            }
            if( num2 == -1 && num3 == 0 ) {
                this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 12, 2 );
                this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 12, 13 );
                // Ramp rises one block per x toward the centre chunk: at x 15 it reaches base +
                // 14, the platform height. Rails at z 5 and 10, deck at z 6..9, with a second deck
                // layer one block lower.
                for( int num7 = 15; num7 >= 0; num7-- ) {
                    XenoStructure.SetVoxel( vlock, num7, num + PLATFORMHEIGHT - 15 + num7, 5, 34 );
                    for( int num8 = 6; num8 <= 9; num8++ ) {
                        XenoStructure.SetVoxel( vlock, num7, num + PLATFORMHEIGHT - 15 + num7, num8, 59 );
                    }
                    XenoStructure.SetVoxel( vlock, num7, num + PLATFORMHEIGHT - 15 + num7, RAMPDEPTH, 34 );
                    for( int num9 = 6; num9 <= 9; num9++ ) {
                        XenoStructure.SetVoxel( vlock, num7, num + PLATFORMHEIGHT - 15 + num7 - 1, num9, 59 );
                    }
                }
            } else {
                if( num2 == 1 && num3 == 0 ) {
                    this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 3, 2 );
                    this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 3, 13 );
                    // Mirror of the west ramp: highest at x 0 next to the centre chunk and falling
                    // one block per x.
                    for( int num10 = 0; num10 <= 15; num10++ ) {
                        XenoStructure.SetVoxel( vlock, num10, num + PLATFORMHEIGHT - num10, 5, 34 );
                        for( int num11 = 6; num11 <= 9; num11++ ) {
                            XenoStructure.SetVoxel( vlock, num10, num + PLATFORMHEIGHT - num10, num11, 59 );
                        }
                        XenoStructure.SetVoxel( vlock, num10, num + PLATFORMHEIGHT - num10, RAMPDEPTH, 34 );
                        for( int num12 = 6; num12 <= 9; num12++ ) {
                            XenoStructure.SetVoxel( vlock, num10, num + PLATFORMHEIGHT - num10 - 1, num12, 59 );
                        }
                    }
                }
            }
            if( num3 == -1 && num2 == 0 ) {
                this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 2, 12 );
                this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 13, 12 );
                for( int num13 = 15; num13 >= 0; num13-- ) {
                    XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT - 15 + num13, num13, 34 );
                    for( int num14 = 6; num14 <= 9; num14++ ) {
                        XenoStructure.SetVoxel( vlock, num14, num + PLATFORMHEIGHT - 15 + num13, num13, 59 );
                    }
                    XenoStructure.SetVoxel( vlock, RAMPDEPTH, num + PLATFORMHEIGHT - 15 + num13, num13, 34 );
                    for( int num15 = 6; num15 <= 9; num15++ ) {
                        XenoStructure.SetVoxel( vlock, num15, num + PLATFORMHEIGHT - 15 + num13 - 1, num13, 59 );
                    }
                }
            } else {
                if( num3 == 1 && num2 == 0 ) {
                    this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 2, 3 );
                    this.PilonColumn( vlock, num - RAMPDEPTH, PILONTOP, 13, 3 );
                    for( int num16 = 0; num16 <= 15; num16++ ) {
                        XenoStructure.SetVoxel( vlock, 5, num + PLATFORMHEIGHT - num16, num16, 34 );
                        for( int num17 = 6; num17 <= 9; num17++ ) {
                            XenoStructure.SetVoxel( vlock, num17, num + PLATFORMHEIGHT - num16, num16, 59 );
                        }
                        XenoStructure.SetVoxel( vlock, RAMPDEPTH, num + PLATFORMHEIGHT - num16, num16, 34 );
                        for( int num18 = 6; num18 <= 9; num18++ ) {
                            XenoStructure.SetVoxel( vlock, num18, num + PLATFORMHEIGHT - num16 - 1, num16, 59 );
                        }
                    }
                }
            }
            // Corner chunks each get a single light column on the corner nearest the centre chunk,
            // then return because nothing else applies to them.
            if( num2 == -1 && num3 == -1 ) {
                this.LightColumn( vlock, num - RAMPDEPTH, 106, 15, 15 );
                return;
            }
            if( num2 == -1 && num3 == 1 ) {
                this.LightColumn( vlock, num - RAMPDEPTH, 106, 15, 0 );
                return;
            }
            if( num2 == 1 && num3 == 1 ) {
                this.LightColumn( vlock, num - RAMPDEPTH, 106, 0, 0 );
                return;
            }
            if( num2 == 1 && num3 == -1 ) {
                this.LightColumn( vlock, num - RAMPDEPTH, 106, 0, 15 );
            }
        }

        /// <summary>
        /// Every 16th block counting down from top - 1 becomes type 58 and the rest 59, so type 58
        /// blocks stand at top - 1, top - 17 and so on; type 34 caps the column at top.
        /// </summary>
        private void LightColumn( VLockData vlock, int bottom, int top, int centerX, int centerZ ) {
            for( int i = bottom; i < top; i++ ) {
                if( ( top - i - 1 ) % 16 == 0 ) {
                    XenoStructure.SetVoxel( vlock, centerX, i, centerZ, 58 );
                } else {
                    XenoStructure.SetVoxel( vlock, centerX, i, centerZ, 59 );
                }
            }
            XenoStructure.SetVoxel( vlock, centerX, top, centerZ, 34 );
        }

        /// <summary>
        /// Cross of plating from (8, 7) with type 58 blocks at the arm tips, floor arms beneath,
        /// and three stacked rings that widen upward from radius 5 to 7.
        /// </summary>
        private void SetHub( VLockData vlock, int height ) {
            // pressure plating
            for (int i = 4; i < 8; i++)
            {
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 6, 34);
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 7, 59);
                XenoStructure.SetVoxel(vlock, 8 - i, height + 1, 8, 34);

                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 6, 34);
                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 7, 59);
                XenoStructure.SetVoxel(vlock, 8 + i, height + 1, 8, 34);

                XenoStructure.SetVoxel(vlock, 7, height + 1, 7 - i, 34);
                XenoStructure.SetVoxel(vlock, 8, height + 1, 7 - i, 59);
                XenoStructure.SetVoxel(vlock, 9, height + 1, 7 - i, 34);

                XenoStructure.SetVoxel(vlock, 7, height + 1, 7 + i, 34);
                XenoStructure.SetVoxel(vlock, 8, height + 1, 7 + i, 59);
                XenoStructure.SetVoxel(vlock, 9, height + 1, 7 + i, 34);
            }
            // column
            XenoStructure.SetVoxel(vlock, 4, height + 1, 7, 58);
            XenoStructure.SetVoxel(vlock, 12, height + 1, 7, 58);
            XenoStructure.SetVoxel(vlock, 8, height + 1, 3, 58);
            XenoStructure.SetVoxel(vlock, 8, height + 1, 11, 58);
            // bottom pressure plating
            for (int i = 3; i < 8; i++)
            {
                XenoStructure.SetVoxel(vlock, 8 - i, height, 7, 34); // front bottom plating
                XenoStructure.SetVoxel(vlock, 8 + i, height, 7, 34); // back
                XenoStructure.SetVoxel(vlock, 8, height, 7 - i, 34); // left
                XenoStructure.SetVoxel(vlock, 8, height, 7 + i, 34); // right
            }
            // chamber wall
            this.BuildCircularWall(vlock, 8, 7, height - 1, 5, 59);
            this.BuildCircularWall(vlock, 8, 7, height, 6, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 1, 7, 34);
        }

        /// <summary>
        /// Radius 7 rings stacked from height + 1 to height + 5, closed below by rings of radius
        /// 2..6 and above by rings shrinking to radius 1, with a type 58 block at the top centre.
        /// </summary>
        private void SetTopChamber(VLockData vlock, int height) {
            this.BuildCircularWall(vlock, 8, 7, height - 1, 2, 34);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 3, 59);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 4, 59);
            this.BuildCircularWall(vlock, 8, 7, height - 1, 5, 34);
            this.BuildCircularWall(vlock, 8, 7, height - 0, 6, 34);
            this.BuildCircularWall(vlock, 8, 7, height + 1, 7, 60);
            this.BuildCircularWall(vlock, 8, 7, height + 2, 7, 60);
            this.BuildCircularWall(vlock, 8, 7, height + 3, 7, 60);
            this.BuildCircularWall(vlock, 8, 7, height + 4, 7, 34);
            this.BuildCircularWall(vlock, 8, 7, height + 5, 7, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 6, 6, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 6, 5, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 7, 4, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 7, 3, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 8, 2, 59);
            this.BuildCircularWall(vlock, 8, 7, height + 8, 1, 59);
            XenoStructure.SetVoxel(vlock, 8, height + 8, 7, 58);
        }

        /// <summary>
        /// Diagonal braces from each of the four chunk corners toward the middle, each step with a
        /// block below and one to each side; radius gives the number of steps.
        /// </summary>
        private void HubSupportArms(VLockData vlock, int height, int radius) {
            for (int i = 0; i < radius; i++) {
                XenoStructure.SetVoxel(vlock, i, height, i, 34);
                XenoStructure.SetVoxel(vlock, i, height - 1, i, 34);
                XenoStructure.SetVoxel(vlock, i + 1, height, i, 34);
                XenoStructure.SetVoxel(vlock, i, height, i + 1, 34);

                XenoStructure.SetVoxel(vlock, i, height, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, i, height - 1, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, i + 1, height, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, i, height, 15 - i - 1, 34);

                XenoStructure.SetVoxel(vlock, 15 - i, height, i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i, height - 1, i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i - 1, height, i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i, height, i + 1, 34);

                XenoStructure.SetVoxel(vlock, 15 - i, height, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i, height - 1, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i - 1, height, 15 - i, 34);
                XenoStructure.SetVoxel(vlock, 15 - i, height, 15 - i - 1, 34);
            }
        }

        /// <summary>
        /// Solid 3x3 core from bottom to top - 1, with four single-block posts two blocks off each
        /// diagonal. Callers pass x or z of 2 and 13, so the posts land at -0 and 15 at most and
        /// never wrap.
        /// </summary>
        private void PilonColumn(VLockData vlock, int bottom, int top, int centerX, int centerZ) {
            for (int x = -1; x <= 1; x++) {
                for (int z = -1; z <= 1; z++) {
                    XenoStructure.SetVoxel(vlock, centerX + x, bottom - 1, centerZ+z, 34);
                    XenoStructure.SetVoxel(vlock, centerX + x, top, centerZ + z, 34);
                }
            }
            XenoStructure.SetVoxel(vlock, centerX, bottom - 2, centerZ, 34);
            XenoStructure.SetVoxel(vlock, centerX, top+1, centerZ, 34);
            for (int y = bottom; y < top; y++) {
                XenoStructure.SetVoxel(vlock, centerX - 2, y, centerZ - 2, 34);
                XenoStructure.SetVoxel(vlock, centerX - 2, y, centerZ + 2, 34);
                XenoStructure.SetVoxel(vlock, centerX + 2, y, centerZ - 2, 34);
                XenoStructure.SetVoxel(vlock, centerX + 2, y, centerZ + 2, 34);

                for (int x = -1; x <= 1; x++) {
                    for (int z = -1; z <= 1; z++) {
                        XenoStructure.SetVoxel(vlock, centerX + x, y, centerZ + z, 59);
                    }
                }
            }
        }
    }
}
