/*
 * Moves a point through the voxel world, stopping at solid voxels and sliding along them.
 * TryToMove loads the start position into shared fields, then FillBoundingBoxArray turns each
 * non-walkable voxel around the start and end of the move into a padded box, in coordinates local
 * to the scanned region. A loop follows: FindRayHit casts one ray per tracked point against those
 * boxes, the move advances to just short of the nearest hit, and GenerateDirectionMask zeroes the
 * axis of the struck face so the rest of the move goes on along the other axes. All working data
 * lives in instance fields and reused arrays, so one instance handles one move at a time.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.World;
using System;
using PrilerelContentProcesser;
#endregion
namespace Prilerel.Helpers
{
	public class CollisionHelper
	{
        private const double VOX_PAD = 0.3;
        /// <summary>
        /// Half-width added around each solid voxel on the axes across PersonalDown, so a point ray
        /// keeps a body of this radius clear of walls.
        /// </summary>
        private const float fVOX_PAD = 0.3f;

        private const double dHEAD = -0.4d;
        private const double dFOOT = 1.49999;
        private const double dHEADTOP = -0.41;
        private const float fHEADTOP = -0.401f;
        private const float fFOOT = 1.499f;
        /// <summary>
        /// Shared instance; TryToMove keeps its working state in this instance's fields and arrays,
        /// so calls through it must not overlap.
        /// </summary>
        public static CollisionHelper Helper = new CollisionHelper();

        /// <summary>
        /// Number of filled entries at the front of bbArray; entries past it are stale.
        /// </summary>
        int m_bbIndexes;
        /// <summary>
        /// Number of tracked points and rays used; the arrays hold 3, so it must not exceed 3.
        /// </summary>
        int dPositionCount;

        /// <summary>
        /// Running result in double precision; each step of the loop is added to it.
        /// </summary>
        Vector3d dPosition;
        Vector3d dPersonalDown;

        Vector3 PersonalDown;
        /// <summary>
        /// Velocity masked together with dir, so a blocked axis loses its velocity too.
        /// </summary>
        Vector3 m_velocity;

        /// <summary>
        /// Returns the new position. Only dPositions[0] and iPositions[0] are written here;
        /// inDPositionCount sets how many of the three slots the scan and the ray passes read.
        /// </summary>
        public Vector3 TryToMove(Vector3 inPosition, Vector3 inMoveVector, Vector3 inVelocity, int inDPositionCount, Vector3 inPersonalDown)
        {
            dPositionCount = inDPositionCount;
            dPosition = new Vector3d(inPosition);
            dPersonalDown = new Vector3d(inPersonalDown);
            PersonalDown = inPersonalDown;
            dPositions[0] = dPosition;
            iPositions[0].Set(dPositions[0]);
            Vector3 moveVector = inMoveVector;
            m_velocity = inVelocity;

            float magnitude = moveVector.Length();
            // A zero move returns the start position unchanged, with no voxel scan.
            if (magnitude != 0f)
            {
                Vector3 dir = Vector3.Normalize(moveVector);
                FillBoundingBoxArray(moveVector, dir);
                do
                {
                    float minRayHitDist = 0f;
                    int rayHitIndex = FindRayHit(out minRayHitDist);

                    // 9999 is the value FindRayHit leaves when no ray hit any box, so the whole
                    // remaining move is free.
                    if (minRayHitDist == 9999f && magnitude > 0.001f)
                    {
                        dPosition.AddVFloat(moveVector);
                        break;
                    }
                    else if (magnitude < minRayHitDist)
                    {
                        // Reached when the nearest hit lies beyond the remaining move, or when
                        // nothing was hit and at most 0.001 remains; the step stops 0.001 short of
                        // the full length, and a remainder of 0.001 or less is dropped.
                        if (!(magnitude > 0.001f))
                            break;

                        moveVector = pRays[rayHitIndex].Direction * (magnitude - 0.001f);
                        dPosition.AddVFloat(moveVector);
                        break;
                    }

                    Vector3 thisMove;
                    Vector3 directionMask;

                    // Stopping 0.001 before the face keeps the next ray cast outside the box; when
                    // already within 0.001, the mask is still taken from the contact point but no
                    // distance is moved.
                    if (minRayHitDist > 0.001f)
                    {
                        thisMove = pRays[rayHitIndex].Direction * (minRayHitDist - 0.001f);
                        directionMask = GenerateDirectionMask(rayHitIndex, thisMove, dir);
                        dPosition.AddVFloat(thisMove);
                    }
                    else
                    {
                        thisMove = pRays[rayHitIndex].Direction * minRayHitDist;
                        directionMask = GenerateDirectionMask(rayHitIndex, thisMove, dir);
                        thisMove = Vector3.Zero;
                    }

                    // Rays move in local coordinates together with dPosition, so the boxes need
                    // not be rebuilt between steps.
                    for (int i = 0; i < dPositionCount; i++)
                        pRays[i].Position += thisMove;

                    // Example: a move of (1,0,1) that hits an X face gets mask (0,1,1); dir
                    // becomes (0,0,0.707), normalised to (0,0,1), and the Z part slides along the
                    // wall.
                    m_velocity *= directionMask;
                    dir *= directionMask;
                    if (dir != Vector3.Zero)
                        dir = Vector3.Normalize(dir);

                    for (int i = 0; i < dPositionCount; i++)
                        pRays[i].Direction = dir;

                    // The remainder drops the blocked axis too; the loop ends when it is 0.001 or
                    // shorter, or when every axis of dir is blocked.
                    moveVector = moveVector - thisMove;
                    moveVector *= directionMask;
                    magnitude = moveVector.Length();
                }
                while (!(magnitude <= 0.001f) && !(dir == Vector3.Zero));
            }
            return dPosition.asVector3();
        }

        /// <summary>
        /// Reused across calls; starts with room for 125 boxes and grows when needed.
        /// </summary>
        BoundingBox[] bbArray = new BoundingBox[125];

        /// <summary>
        /// Builds boxes for the voxels a move can touch and sets each ray's start and direction.
        /// The region is the range covering each tracked point's voxel and its end voxel, widened
        /// by one voxel per side. Each move component is clamped to ±5 first, which bounds how far
        /// the scan reaches.
        /// </summary>
        void FillBoundingBoxArray(Vector3 moveVector, Vector3 dir)
        {
            moveVector.X = Math.Max(-5f, Math.Min(5f, moveVector.X));
            moveVector.Y = Math.Max(-5f, Math.Min(5f, moveVector.Y));
            moveVector.Z = Math.Max(-5f, Math.Min(5f, moveVector.Z));
            int x0 = int.MaxValue;
            int x1 = int.MinValue;
            int y0 = int.MaxValue;
            int y1 = int.MinValue;
            int z0 = int.MaxValue;
            int z1 = int.MinValue;
            Vector3 padding = new Vector3(fVOX_PAD, fVOX_PAD, fVOX_PAD);
            // Padding is kept only on axes across PersonalDown: with down (0,-1,0), One minus its
            // square is (1,0,1), giving padding (0.3,0,0.3).
            padding *= Vector3.One - PersonalDown * PersonalDown;
            Vector3i movedVoxel = default(Vector3i);
            for (int i = 0; i < dPositionCount; i++)
            {
                x0 = Math.Min(iPositions[i].X, x0);
                x1 = Math.Max(iPositions[i].X, x1);
                y0 = Math.Min(iPositions[i].Y, y0);
                y1 = Math.Max(iPositions[i].Y, y1);
                z0 = Math.Min(iPositions[i].Z, z0);
                z1 = Math.Max(iPositions[i].Z, z1);
                // The cast truncates, so an end X of 101.0 gives voxel 101 while 100.99 gives 100.
                movedVoxel.X = (int)(dPositions[i].X + moveVector.X);
                movedVoxel.Y = (int)(dPositions[i].Y + moveVector.Y);
                movedVoxel.Z = (int)(dPositions[i].Z + moveVector.Z);
                x0 = Math.Min(movedVoxel.X, x0);
                x1 = Math.Max(movedVoxel.X, x1);
                y0 = Math.Min(movedVoxel.Y, y0);
                y1 = Math.Max(movedVoxel.Y, y1);
                z0 = Math.Min(movedVoxel.Z, z0);
                z1 = Math.Max(movedVoxel.Z, z1);
            }
            // Example: a range of 100..101 on X becomes 99..102.
            x0--;
            x1++;
            // Only rows 0 to 127 are scanned on Y; X and Z are not clamped.
            y0 = Math.Max(0, y0 - 1);
            y1 = Math.Min(127, y1 + 1);
            z0--;
            z1++;
            m_bbIndexes = 0;
            for (int j = y0; j <= y1; j++)
            {
                for (int k = z0; k <= z1; k++)
                {
                    for (int l = x0; l <= x1; l++)
                    {
                        if(!TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)World.World.WORLD.VoxelAt(l,j,k)])
                        {
                            // Grows by 10 entries when full; the grown array is kept for later
                            // calls.
                            if (m_bbIndexes == bbArray.Length)
                            {
                                BoundingBox[] grownArray = new BoundingBox[m_bbIndexes + 10];
                                Array.Copy(bbArray, grownArray, bbArray.Length);
                                bbArray = grownArray;
                            }
                            // Coordinates are relative to the region's low corner (x0,y0,z0). Each
                            // box is the unit voxel widened by padding on both sides: voxel l =
                            // x0+2 with padding 0.3 spans X 1.7 to 3.3.
                            bbArray[m_bbIndexes].Min.X = l - x0 - padding.X;
                            bbArray[m_bbIndexes].Min.Y = j - y0 - padding.Y;
                            bbArray[m_bbIndexes].Min.Z = k - z0 - padding.Z;
                            bbArray[m_bbIndexes].Max.X = bbArray[m_bbIndexes].Min.X + 2f * padding.X + (float)(1 - 0 + (1 - 1));
                            bbArray[m_bbIndexes].Max.Y = bbArray[m_bbIndexes].Min.Y + 2f * padding.Y + (float)(1 - 0 + (1 - 1));
                            bbArray[m_bbIndexes].Max.Z = bbArray[m_bbIndexes].Min.Z + 2f * padding.Z + (float)(1 - 0 + (1 - 1));
                            m_bbIndexes++;
                        }
                    }
                }
            }
            Vector3d dOffset;

            dOffset.X = x0;
            dOffset.Y = y0;
            dOffset.Z = z0;

            // Rays start at each point's position moved into the same local frame as the boxes.
            for (int i = 0; i < dPositionCount; i++)
            {
                pRays[i].Position = (dPositions[i] - dOffset).asVector3();
                pRays[i].Direction = dir;
            }
        }

        /// <summary>
        /// One ray per tracked point, in the boxes' local coordinates.
        /// </summary>
        Ray[] pRays = new Ray[3];
        float[] minDist = new float[3];
        int[] minBBIndex = new int[3];

        /// <summary>
        /// For each ray, finds the nearest box hit at a positive distance, leaving 9999 and index
        /// -1 when there is none. It then returns the ray with the smallest distance, with that
        /// distance in minRayHitDist; on a tie the lower index wins.
        /// </summary>
        private int FindRayHit(out float minRayHitDist)
        {
            for (int i = 0; i < dPositionCount; i++)
            {
                minDist[i] = 9999f;
                minBBIndex[i] = -1;
                for (int j = 0; j < m_bbIndexes; j++)
                {
                    float? hitDistance = bbArray[j].Intersects(pRays[i]);
                    if (hitDistance.HasValue && hitDistance.Value > 0f && hitDistance.Value < minDist[i])
                    {
                        minDist[i] = hitDistance.Value;
                        minBBIndex[i] = j;
                    }
                }
            }
            int result = 0;
            minRayHitDist = minDist[0];
            for (int i = 1; i < dPositionCount; i++)
                if (minDist[i] < minRayHitDist)
                {
                    result = i;
                    minRayHitDist = minDist[i];
                }
            return result;
        }
        /// <summary>
        /// Picks the axis whose face of the hit box lies closest to the contact point, comparing
        /// squared distances to the Min and Max faces, and returns One with that axis zeroed. Only
        /// axes where dir is nonzero qualify; on a tie the earlier of X, Y, Z wins, and if none
        /// qualify X is zeroed. Example: contact (1.7,0.5,2.0) on a box with Min (1.7,0,1) gives
        /// fromMin.X = 0, so X is blocked.
        /// </summary>
        private Vector3 GenerateDirectionMask(int rayHitIndex, Vector3 thisMove, Vector3 dir)
        {
            Vector3 result = Vector3.One;
            Vector3 contactPoint = pRays[rayHitIndex].Position + thisMove;
            Vector3 fromMin = contactPoint - bbArray[minBBIndex[rayHitIndex]].Min;
            Vector3 fromMax = contactPoint - bbArray[minBBIndex[rayHitIndex]].Max;
            fromMin *= fromMin;
            fromMax *= fromMax;
            float nearestFaceDistSq = 9999f;
            int blockedAxis = 0;
            if (dir.X != 0f)
            {
                if (fromMin.X < nearestFaceDistSq)
                {
                    nearestFaceDistSq = fromMin.X;
                    blockedAxis = 0;
                }
                if (fromMax.X < nearestFaceDistSq)
                {
                    nearestFaceDistSq = fromMax.X;
                    blockedAxis = 0;
                }
            }
            if (dir.Y != 0f)
            {
                if (fromMin.Y < nearestFaceDistSq)
                {
                    nearestFaceDistSq = fromMin.Y;
                    blockedAxis = 1;
                }
                if (fromMax.Y < nearestFaceDistSq)
                {
                    nearestFaceDistSq = fromMax.Y;
                    blockedAxis = 1;
                }
            }
            if (dir.Z != 0f)
            {
                if (fromMin.Z < nearestFaceDistSq)
                {
                    nearestFaceDistSq = fromMin.Z;
                    blockedAxis = 2;
                }
                if (fromMax.Z < nearestFaceDistSq)
                {
                    blockedAxis = 2;
                }
            }
            if (blockedAxis == 0)
            {
                result.X = 0f;
            }
            else if (blockedAxis == 1)
            {
                result.Y = 0f;
            }
            else
            {
                result.Z = 0f;
            }
            return result;
        }

        /// <summary>
        /// World positions of the tracked points; TryToMove writes index 0.
        /// </summary>
        Vector3d[] dPositions = new Vector3d[3];
        /// <summary>
        /// Integer voxel coordinates of the tracked points, read with dPositions to bound the voxel
        /// scan.
        /// </summary>
        public Vector3i[] iPositions = new Vector3i[3];
        VoxelType[] vTypes = new VoxelType[3];

        Vector3d dOne = new Vector3d(1.0, 1.0, 1.0);
    }
}
