/*
 * Casts a ray from the eye along the look vector through the voxel grid, one cell per step, to
 * find the first targetable voxel and the cell just before it. FindTarget does the walk, asking
 * CanTarget about each cell through World.World.WORLD. FindVoxelTarget calls it and turns the hit
 * voxel into an exact point by intersecting the ray with a slightly enlarged box around that
 * voxel. FindTarget_ActiveVoxel runs the same walk but also counts an empty face neighbour of a
 * given active voxel as a hit when the look direction permits that side; the target then becomes
 * the cell after that neighbour.
 */
using System;
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;
using Prilerel.Primitive;
using Prilerel.World;

namespace Prilerel.Helpers
{
    public class RayTarget
    {
        /// <summary>
        /// Returns true only when a targetable cell is reached before maxDist, the cell before it
        /// is not targetable, and neither lies at Y 128 or above; otherwise both out cells are
        /// null.
        /// </summary>
        public static bool FindTarget(float maxDist, out Vector3i? current, out Vector3i? adjacent, out float distance, Vector3 lookVector, Vector3 eyePosition)
        {
            bool targetAcquired = false;
            current = null;
            adjacent = null;
            distance = 0f;

            Vector3i test = new Vector3i(eyePosition);

            // Each axis steps toward the sign of its look component; a zero component steps
            // negative.
            Vector3i step = new Vector3i(
                lookVector.X > 0f ? 1 : -1,
                lookVector.Y > 0f ? 1 : -1,
                lookVector.Z > 0f ? 1 : -1
            );

            // Per-axis ray length to cross one whole cell, with components clamped at 1E-05 so
            // none divides by zero; a look X of 0.5 gives 2.
            Vector3 direc = new Vector3(
                1 / MathHelper.Max(Math.Abs(lookVector.X), 1E-05f),
                1 / MathHelper.Max(Math.Abs(lookVector.Y), 1E-05f),
                1 / MathHelper.Max(Math.Abs(lookVector.Z), 1E-05f)
            );

            // Offset of the eye within its cell per axis, turned below into the distance to the
            // next boundary in the step direction.
            Vector3 dist = new Vector3(
                (eyePosition.X - (int)eyePosition.X),
                (eyePosition.Y - (int)eyePosition.Y),
                (eyePosition.Z - (int)eyePosition.Z)
             );

            if (step.X > 0) dist.X = 1 - dist.X;
            if (step.Y > 0) dist.Y = 1 - dist.Y;
            if (step.Z > 0) dist.Z = 1 - dist.Z;
            // Scaled into ray length to the first boundary on each axis: eye X 3.25 stepping +X
            // with direc.X 2 gives (1 - 0.25) * 2 = 1.5.
            dist *= direc;

            while (distance < maxDist)
            {
                // The cell being left becomes adjacent, so on a hit it is the side facing the eye.
                adjacent = test;

                // Advances the axis whose next boundary is nearest; on a tie X loses to Y or Z,
                // and Y loses to Z.
                if (dist.X < dist.Y)
                {
                    if (dist.X < dist.Z)
                    {
                        test.X += step.X;
                        dist.X += direc.X;
                        // distance grows by the absolute look component of the crossed axis, and
                        // this running sum is what maxDist limits.
                        distance += 1/direc.X;
                    }
                    else
                    {
                        test.Z += step.Z;
                        dist.Z += direc.Z;
                        distance += 1/direc.Z;
                    }
                }
                else
                {
                    if (dist.Y < dist.Z)
                    {
                        test.Y += step.Y;
                        dist.Y += direc.Y;
                        distance += 1/direc.Y;
                    }
                    else
                    {
                        test.Z += step.Z;
                        dist.Z += direc.Z;
                        distance += 1/direc.Z;
                    }
                }

                if (distance > maxDist) break;

                if (CanTarget(test))
                {
                    current = test;
                    // If the previous cell is also targetable, as when the eye starts inside solid
                    // voxels, the hit is rejected and the walk still ends.
                    targetAcquired = !adjacent.HasValue || !CanTarget(adjacent.Value);
                    break;
                }
            }

            if (!targetAcquired)
            {
                current = null;
                adjacent = null;
            }
            else if (current.Value.Y >= 128 || adjacent.Value.Y >= 128)
            {
                // Cells at Y 128 or above are rejected even after a hit.
                current = adjacent = null;
                targetAcquired = false;
            }

            return targetAcquired;
        }

        /// <summary>
        /// sin 20°, about 0.342; CanTarget_ActiveVoxel tests a neighbour side unless the look
        /// vector points toward the opposite side by more than this.
        /// </summary>
        private static float testAngle = (float)Math.Sin(MathHelper.ToRadians(20f));

        public static bool CanTarget(Vector3i position)
        {
            // NULL, AIR and WATER are passed through; every other voxel type is a target.
            VoxelType voxelType = (VoxelType)World.World.WORLD.VoxelAt(position);

            switch (voxelType)
            {
                case VoxelType.NULL:
                case VoxelType.AIR:
                case VoxelType.WATER:
                    return false;

                default:
                    return true;
            }
        }

       

        

        #region Activevoxel stuffs
        public static bool FindVoxelTarget(out Vector3i? voxHit, out Vector3 targetPoint, Vector3 eyePosition, Vector3 lookVector, float maxRange)
        {
            Vector3i? adjacentVoxel;
            // Discards the adjacent cell from the full overload.
            return FindVoxelTarget(out voxHit, out adjacentVoxel, out targetPoint, eyePosition, lookVector, maxRange);
        }

        public static bool FindVoxelTarget(out Vector3i? voxHit, out Vector3i? adjacentVoxHit, out Vector3 targetPoint, Vector3 eyePosition, Vector3 lookVector, float maxRange)
        {
            BoundingBox hitBox = new BoundingBox();
            Ray lookRay = new Ray();
            float dist = 0f;
            if (FindTarget(maxRange, out voxHit, out adjacentVoxHit, out dist, lookVector, eyePosition))
            {
                Vector3 pos = voxHit.Value.asVector3();
                // The box is built relative to the eye, so the default ray at the origin stands
                // for the eye. The 0.02 of padding on each side makes it 1.04 wide, so a ray
                // grazing an edge still hits.
                hitBox.Min = (pos - eyePosition) - new Vector3(0.02f);
                hitBox.Max = hitBox.Min + new Vector3(1.04f);
                lookRay.Direction = lookVector;
                float? intersectionDist = hitBox.Intersects(lookRay);

                if (intersectionDist.HasValue)
                {
                    // The hit point is taken back to world space by adding the eye position.
                    targetPoint = (lookVector * intersectionDist.Value) + eyePosition;
                    return true;
                }
                else
                {
                    // A voxel found by FindTarget but missed by the box returns false with voxHit
                    // still set.
                    targetPoint = (lookVector * maxRange) + eyePosition;
                    return false;
                }
            }
            else
            {
                targetPoint = (lookVector * maxRange) + eyePosition;
                return false;
            }
        }

        public static bool FindTarget_ActiveVoxel(float maxDist, out Vector3i? current, out Vector3i? adjacent, out float distance, Vector3 lookVector, Vector3 eyePosition, Vector3i activeVoxel, ref bool isActiveNeighbor)
        {
            // isActiveNeighbor is cleared at entry; it stays true on return when the target came
            // from the neighbour path.
            isActiveNeighbor = false;
            bool targetAcquired = false;
            current = null;
            adjacent = null;
            distance = 0f;

            Vector3i test = new Vector3i(eyePosition);

            Vector3i step = new Vector3i(
                lookVector.X > 0f ? 1 : -1,
                lookVector.Y > 0f ? 1 : -1,
                lookVector.Z > 0f ? 1 : -1
            );

            Vector3 direc = new Vector3(
                1 / MathHelper.Max(Math.Abs(lookVector.X), 1E-05f),
                1 / MathHelper.Max(Math.Abs(lookVector.Y), 1E-05f),
                1 / MathHelper.Max(Math.Abs(lookVector.Z), 1E-05f)
            );

            Vector3 dist = new Vector3(
                (eyePosition.X - (int)eyePosition.X),
                (eyePosition.Y - (int)eyePosition.Y),
                (eyePosition.Z - (int)eyePosition.Z)
             );

            if (step.X > 0) dist.X = 1 - dist.X;
            if (step.Y > 0) dist.Y = 1 - dist.Y;
            if (step.Z > 0) dist.Z = 1 - dist.Z;
            dist = dist * direc;

            while (distance < maxDist)
            {
                adjacent = test;

                if (dist.X < dist.Y)
                {
                    if (dist.X < dist.Z)
                    {
                        test.X += step.X;
                        dist.X += direc.X;
                        distance += 1 / direc.X;
                    }
                    else
                    {
                        test.Z += step.Z;
                        dist.Z += direc.Z;
                        distance += 1 / direc.Z;
                    }
                }
                else
                {
                    if (dist.Y < dist.Z)
                    {
                        test.Y += step.Y;
                        dist.Y += direc.Y;
                        distance += 1 / direc.Y;
                    }
                    else
                    {
                        test.Z += step.Z;
                        dist.Z += direc.Z;
                        distance += 1 / direc.Z;
                    }
                }

                if (distance > maxDist)
                {
                    break;
                }

                // Set on the previous step, so the cell just past the active voxel's neighbour
                // becomes the target with no type check.
                if (isActiveNeighbor)
                {
                    current = test;
                    targetAcquired = true;
                    break;
                }

                if (CanTarget_ActiveVoxel(test, activeVoxel, lookVector, ref isActiveNeighbor))
                {
                    if (isActiveNeighbor)
                    {
                        // Walks one more cell so the check above takes the next cell as current.
                        continue;
                    }
                    current = test;
                    // isActiveNeighbor is false here, so this is the same previous-cell rule as
                    // FindTarget.
                    targetAcquired = isActiveNeighbor || !adjacent.HasValue || !CanTarget(adjacent.Value);
                    break;
                }
            }

            if (!targetAcquired)
            {
                current = null;
                adjacent = null;
            }
            else if (current.Value.Y >= 128 || adjacent.Value.Y >= 128)
            {
                current = adjacent = null;
                targetAcquired = false;
            }

            return targetAcquired;
        }

        /// <summary>
        /// Solid cells are targets with the flag cleared. Empty cells count only when they equal a
        /// face neighbour of activeVoxel on a side the look vector permits; each neighbour is made
        /// by shifting one coordinate and undone before the next test.
        /// </summary>
        public static bool CanTarget_ActiveVoxel(Vector3i position, Vector3i activeVoxel, Vector3 lookVector, ref bool isActiveNeighbor)
        {
            VoxelType voxelType = (VoxelType)World.World.WORLD.VoxelAt(position);

            switch (voxelType)
            {
                case VoxelType.NULL:
                case VoxelType.AIR:
                case VoxelType.WATER:
                {
                    // The +X side is allowed unless look X is below -testAngle, and -X unless it
                    // is above testAngle: look X 0.9 tests only +X, while 0.1 tests both.
                    if (lookVector.X >= -testAngle)
                    {
                        activeVoxel.X++;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.X--;
                    }
                    if (lookVector.X <= testAngle)
                    {
                        activeVoxel.X--;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.X++;
                    }
                    if (lookVector.Y >= -testAngle)
                    {
                        activeVoxel.Y++;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.Y--;
                    }
                    if (lookVector.Y <= testAngle)
                    {
                        activeVoxel.Y--;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.Y++;
                    }
                    if (lookVector.Z >= -testAngle)
                    {
                        activeVoxel.Z++;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.Z--;
                    }
                    if (lookVector.Z <= testAngle)
                    {
                        activeVoxel.Z--;

                        if (position == activeVoxel)
                        {
                            isActiveNeighbor = true;
                            return true;
                        }

                        activeVoxel.Z++;
                    }
                    // An empty cell that is no permitted neighbour is not a target and leaves the
                    // flag unchanged.
                    return false;
                }

                default:
                {
                    isActiveNeighbor = false;
                    return true;
                }
            }
        }
        #endregion
    }
}
