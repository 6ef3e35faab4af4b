/*
 * Spreads explosion and flame damage outward from a voxel through a cube-shaped grid using a
 * breadth-first queue, recording the strength that reaches each cell. The constructor sizes a
 * strength grid and a queue once for a maximum radius; each dilation call clears the grid, seeds
 * the centre and then pushes the six face neighbours of every cell that still has strength left.
 * WripVoxelSpace turns the explosion pass into a batch of voxel removals, while FlameVoxelSpace
 * only fills the grid. DamageAt reads that grid, so it reports the most recent pass only.
 */
using System.Collections.Generic;
using Prilerel.GameObjects;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;

namespace Prilerel.World
{
    public class ExplosionHelper
    {
        private int _maxRadius;
        private int _cubeSide;

        /// <summary>
        /// Queue of offsets from the centre; a cell is pushed only while its _strength entry is
        /// still zero and is then given a positive value, so each cell is queued at most once and a
        /// cube-sized array is enough.
        /// </summary>
        private Vector3sb[] _dilationQueue;
        /// <summary>
        /// Strength that arrived at each cell in the last pass, laid out with Y slowest, then Z,
        /// then X; zero means unreached.
        /// </summary>
        private short[] _strength;
        private int _qStartIndex;
        private int _qEndIndex;

        public ExplosionHelper( int maxRadius )
        {
            _maxRadius = maxRadius;
            // Example: maxRadius 4 gives cubeSide 9 and 729 cells in both arrays.
            _cubeSide = _maxRadius * 2 + 1;
            _dilationQueue = new Vector3sb[_cubeSide * _cubeSide * _cubeSide];
            _strength = new short[_cubeSide * _cubeSide * _cubeSide];
        }

        #region Voxel Updates
        public void WripVoxelSpace( Vector3i explosionCenter, PrilerelGameWorld gameWorld, short explosionStrength, short maxDist )
        {
            var voxelBatch = DilateExplosionDamage( explosionCenter, gameWorld, explosionStrength, maxDist );

            // Empty batches are skipped, so no removal call is made when nothing was strong
            // enough.
            if (voxelBatch.Count != 0)
            {
                // The removal is attributed to this machine's local gamer and its Tag as a
                // PrilerelPlayer.
                gameWorld.RemoveVoxelBatch( voxelBatch, PrilerelNetworkHandler.NetworkHandler.ThisGamer, PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag as PrilerelPlayer );
            }
        }

        public void FlameVoxelSpace( Vector3i explosionCenter, PrilerelGameWorld gameWorld, short explosionStrength, short dStrength )
        {
            DilateFlameDamage( explosionCenter, gameWorld, explosionStrength, dStrength );
        }

        private List<Vector3i> DilateExplosionDamage( Vector3i explosionCenter, PrilerelGameWorld gameWorld, short explosionStrength, short maxDist )
        {
            var voxelsToRemove = new List<Vector3i>();
            System.Array.Clear( _strength, 0, _strength.Length );

            // Scales the distance falloff: a cell at half of maxDist gives distPercent 0.25.
            var distanceSquared = maxDist * maxDist;

            _qStartIndex = 0;
            _qEndIndex = 0;

            // Grid index of offset (0,0,0); neighbour indices add 1 for X, cubeSide for Z and
            // cubeSide squared for Y. With maxRadius 4 it is 5*81 + 5*9 + 5 = 455.
            int c = (_maxRadius + 1) * _cubeSide * _cubeSide + (_maxRadius + 1) * _cubeSide + (_maxRadius + 1); //Center offset
            _strength[c] = explosionStrength;
            _dilationQueue[_qEndIndex] = new Vector3sb( 0, 0, 0 );
            ++_qEndIndex;

            // Extra strength granted only to the first solid voxel dequeued; it is zeroed
            // afterwards, so later solid voxels must be broken by their own propagated strength.
            short consumedSource = explosionStrength;

            while (_qStartIndex < _qEndIndex)
            {
                Vector3sb n = _dilationQueue[_qStartIndex];
                ++_qStartIndex;

                // Offsets always lie strictly between -maxRadius and maxRadius, so each component
                // here ends up between 2 and 2*maxRadius and stays inside the grid.
                int index = (n.Y * _cubeSide + n.Z) * _cubeSide + n.X + c;
                var strength = _strength[index];
                Vector3i timePos = explosionCenter + n;

                var val = gameWorld.World.VoxelAt( timePos );

                // A voxel value of 254 stops the spread at this cell without being removed or
                // passing strength on.
                if (val == 254)
                {
                    continue;
                }

                if (val != 0)
                {
                    // Example: with a codex density of 1 the threshold is 200; a strength of 120
                    // plus an unused source bonus of 120 exceeds it, so the voxel is removed, and
                    // strength drops to 120 - 200, which stops further spread.
                    var density = VET_TerrainSystem._voxelCodex.Density[val] * 200;
                    if (strength + consumedSource > density)
                    {
                        voxelsToRemove.Add( timePos );
                    }
                    strength -= (short)(density);

                    consumedSource = 0;
                }

                float noise = (1 + PerlinSimplexNoise.noise( timePos.X, timePos.Y, timePos.Z )) * 0.20f;
                float distPercent = (Vector3i.DistanceSquared( explosionCenter, timePos ) / (float)distanceSquared);

                // Falloff combines a noise term and the squared-distance ratio, scaled by half the
                // original strength. Example: explosionStrength 100, noise term 0.2 and
                // distPercent 0.25 take 0.45 * 50 = 22 off.
                strength -= (short)((noise + distPercent) * (explosionStrength * 0.5f));

                // A cell left with zero or less keeps its incoming value in _strength but pushes
                // no neighbours.
                if (strength <= 0) continue;

                // n is stepped by one along Y, X and Z in turn and returned to this cell's offset
                // between axes; a neighbour takes its strength from the first cell that reaches
                // it, not the largest.
                n.Y += 1;//UP

                if (n.Y < _maxRadius && (explosionCenter.Y + n.Y) < 128) //Keep Enclosed to below 128
                {
                    var next = index + _cubeSide * _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Y -= 2;//DOWN

                // Also keeps world Y above 0, so no cell at or below the floor is visited.
                if (n.Y > -_maxRadius && (explosionCenter.Y + n.Y) > 0)
                {
                    var next = index - _cubeSide * _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Y += 1;
                n.X -= 1;

                if (n.X > -_maxRadius)//WEST;
                {
                    var next = index - 1;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.X += 2;//EAST

                if (n.X < _maxRadius)
                { 
                    var next = index + 1;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.X -= 1;
                n.Z -= 1;

                if (n.Z > -_maxRadius)//SOUTH
                { 
                    var next = index - _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Z += 2;//NORTH

                if (n.Z < _maxRadius)
                { 
                    var next = index + _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }
            }

            return voxelsToRemove;
        }

        /// <summary>
        /// Same grid and traversal as the explosion pass, but nothing is removed; the filled grid
        /// only serves later DamageAt calls.
        /// </summary>
        private void DilateFlameDamage( Vector3i explosionCenter, PrilerelGameWorld gameWorld, short explosionStrength, short dStrength )
        {
            System.Array.Clear( _strength, 0, _strength.Length );

            _qStartIndex = 0;
            _qEndIndex = 0;

            int c = (_maxRadius + 1) * _cubeSide * _cubeSide + (_maxRadius + 1) * _cubeSide + (_maxRadius + 1); //Center offset
            _strength[c] = explosionStrength;
            _dilationQueue[_qEndIndex] = new Vector3sb( 0, 0, 0 );
            ++_qEndIndex;

            while (_qStartIndex < _qEndIndex)
            {
                Vector3sb n = _dilationQueue[_qStartIndex];
                ++_qStartIndex;

                int index = (n.Y * _cubeSide + n.Z) * _cubeSide + n.X + c;
                var strength = _strength[index];
                Vector3i timePos = explosionCenter + n;

                var val = gameWorld.World.VoxelAt( timePos );

                if (val == 254)
                {
                    continue;
                }

                if (val != 0)
                {
                    var density = VET_TerrainSystem._voxelCodex.Density[val];
                    if (density > 0)
                    {
                        // Any voxel with positive density absorbs the flame, so it keeps its
                        // incoming strength in the grid but spreads nothing.
                        strength = 0;
                    }
                }

                // Flame loses a fixed dStrength per step. Example: strength 50 and dStrength 10
                // store 40, 30, 20 and 10 at one to four steps out, and the cell holding 10 pushes
                // nothing further.
                strength -= dStrength;

                if (strength <= 0) continue;

                n.Y += 1;//UP

                if (n.Y < _maxRadius && (explosionCenter.Y + n.Y) < 128) //Keep Enclosed to below 128
                { 
                    var next = index + _cubeSide * _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Y -= 2;//DOWN

                if (n.Y > -_maxRadius && (explosionCenter.Y + n.Y) > 0)
                {
                    var next = index - _cubeSide * _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Y += 1;
                n.X -= 1;

                if (n.X > -_maxRadius)//WEST;
                {
                    var next = index - 1;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.X += 2;//EAST

                if (n.X < _maxRadius)
                {
                    var next = index + 1;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.X -= 1;
                n.Z -= 1;

                if (n.Z > -_maxRadius)//SOUTH
                {
                    var next = index - _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }

                n.Z += 2;//NORTH

                if (n.Z < _maxRadius)
                {
                    var next = index + _cubeSide;
                    if (_strength[next] == 0)
                    {
                        _strength[next] = strength;
                        _dilationQueue[_qEndIndex] = n;
                        ++_qEndIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the strength stored for testLocation by the latest dilation pass, or 0 when the
        /// offset is outside the grid or was never reached; the centre passed in should be the one
        /// used for that pass.
        /// </summary>
        public short DamageAt( Vector3i explosionCenter, Vector3i testLocation )
        {
            short retVal = 0;

            var distVect = testLocation - explosionCenter;

            if (distVect.Y < _maxRadius && distVect.Y > -_maxRadius &&
                distVect.X < _maxRadius && distVect.X > -_maxRadius &&
                distVect.Z < _maxRadius && distVect.Z > -_maxRadius)
            {
                // Same index as the dilation's centre offset c plus the offset's Y, Z and X terms.
                int c = (distVect.Y + _maxRadius + 1) * _cubeSide * _cubeSide + (distVect.Z + _maxRadius + 1) * _cubeSide + (distVect.X + _maxRadius + 1);
                retVal = _strength[c];
            }

            return retVal;
        }
        #endregion Voxel Updates
    }
}
