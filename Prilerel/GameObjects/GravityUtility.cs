using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using PrilerelContentProcesser;

namespace Prilerel.GameObjects
{
    /// <summary>
    /// Gravity for bodies in the voxel world. Bodies fall along their own down; a gravity pad or
    /// gravity inhibitor below them, within AntiGravityRange cells, turns the pull round and lifts
    /// them instead.
    /// </summary>
    public static class GravityUtility
    {
        /// <summary>
        /// Pull along a unit down in cells per second squared: a jump at 8 cells per second
        /// rises 1.5 cells.
        /// </summary>
        public const float Gravity = 21.333f;

        /// <summary>
        /// Fastest fall along a unit down, the speed at which a landing does full damage.
        /// </summary>
        public const float TerminalVelocity = 32f;

        /// <summary>
        /// Fastest rise over a pad; the body hovers where the pad's reach ends.
        /// </summary>
        public const float LiftVelocity = 4f;

        public const int AntiGravityRange = 8;

        /// <summary>
        /// Returns the velocity after dt seconds of gravity along down (its length scales the
        /// pull). inAntiGrav tells whether a pad or inhibitor lifted the body.
        /// </summary>
        public static Vector3 ApplyGravity(Vector3d position, Vector3 velocity, Vector3 down, float dt, out bool inAntiGrav)
        {
            inAntiGrav = false;
            float strength = down.Length();
            if (strength == 0)
                return velocity;
            Vector3 unitDown = down / strength;

            int range = AntiGravityRange;
            VoxelType below = findBlockWithinRange(new Vector3i(position), ToStep(unitDown), ref range);
            inAntiGrav = below == VoxelType.GravPad || below == VoxelType.GravityInhibitor;

            velocity += down * ((inAntiGrav ? -Gravity : Gravity) * dt);

            // Speed along down is held between the lift speed upward and the terminal speed
            // downward; speed across down is left alone.
            float along = Vector3.Dot(velocity, unitDown);
            float limited = MathHelper.Clamp(along, -LiftVelocity * strength, TerminalVelocity * strength);
            return velocity + unitDown * (limited - along);
        }

        /// <summary>
        /// Steps from start one cell at a time by step, at most maxDist cells, and returns the
        /// first cell type a body cannot pass (Unloaded for a cell not loaded yet); maxDist is set
        /// to the cells travelled. With nothing in reach it returns Air and leaves maxDist.
        /// </summary>
        public static VoxelType findBlockWithinRange(Vector3i start, Vector3i step, ref int maxDist)
        {
            for (int i = 1; i <= maxDist; i++)
            {
                var type = (VoxelType)World.World.WORLD.VoxelAt(start.X + step.X * i, start.Y + step.Y * i, start.Z + step.Z * i);
                if (type == VoxelType.Unloaded || !VET_TerrainSystem._voxelCodex.Walkable[(int)type])
                {
                    maxDist = i;
                    return type;
                }
            }
            return VoxelType.Air;
        }

        /// <summary>
        /// The whole-cell step nearest to a direction, along its strongest axis.
        /// </summary>
        private static Vector3i ToStep(Vector3 direction)
        {
            float x = Math.Abs(direction.X), y = Math.Abs(direction.Y), z = Math.Abs(direction.Z);
            if (x >= y && x >= z)
                return new Vector3i(Math.Sign(direction.X), 0, 0);
            if (y >= z)
                return new Vector3i(0, Math.Sign(direction.Y), 0);
            return new Vector3i(0, 0, Math.Sign(direction.Z));
        }
    }
}
