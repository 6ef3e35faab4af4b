/*
 * Implements wandering as a loop of choosing a random standable cell near the entity and walking a
 * path to it. Each Update honours the errorDelay back-off, picks a new target when there is no
 * path or the target has been reached, and then calls CalculatePath. ChooseNextWanderPoint draws
 * the offset, and FindWanderPoint moves it vertically to a cell where Walkable is set above a cell
 * where it is clear, then sets it as the move target. A failure anywhere sets errorDelay to 5,
 * while retryDelay spaces out route requests.
 */
using System;
using System.Linq;
using Prilerel.World;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using AiLab.EntityObjects;
using Microsoft.Xna.Framework;
using AiLab.Pathfinding;
using AiLab.StateMachines;
using AiLab.WorldModel;
using static Prilerel.GlobalHelpers;
using VET = PrilerelContentProcesser.VoxelType;

namespace AiLab.StateMachines.States.ActionStates
{
    public class WanderState : NeedMachines.States.State
    {
        //~ Fields -------------------------------------------------
        public static ActionStateType TYPE = ActionStateType.WANDER;

        public const int WANDER_DIST_SCAN = 7;

        //~ Static Methods -------------------------------------------------
        public static void Update(EntityBase caller)
        {
            StateMachineBase brain = caller._stateMachine;

            // Walk speed and the walk animation are applied only while a path is held.
            if (caller.thePath != null)
            {
                caller.currentSpeed = caller.WalkSpeed;
                caller.CurrentAnimation = EntityBase.AnimationType.WALK;
            }

            if (caller.errorDelay > 0)
            {
                caller.errorDelay -= (float)LifeManager.LastDTsec;
                return;
            }

            // retryDelay counts down on every tick that is not paused by errorDelay.
            caller.retryDelay -= (float)LifeManager.LastDTsec;

            // Arrival means the entity's position, as a Vector3i, equals MoveTarget exactly.
            if (caller.thePath == null || new Vector3i(caller.Position) == brain.MoveTarget)
            {
                if (!ChooseNextWanderPoint(caller))
                {
                    caller.errorDelay = 5f;
                    return;
                }
                caller.retryDelay = -1;
            }

            CalculatePath(caller);
        }
        public static void Enter(EntityBase caller)
        {
        }
        public static void Exit(EntityBase caller)
        {
        }

        protected static void CalculatePath(EntityBase caller)
        {
            StateMachineBase brain = caller._stateMachine;

            // No new route is requested while a path is held or before retryDelay reaches zero.
            if (caller.thePath == null && caller.retryDelay <= 0)
            {
                caller.thePath = PathFinder.FindPath(World.WORLD, new Vector3i(caller.Position), brain.MoveTarget);

                if (caller.thePath != null)
                {
                    // Skips the first node; if nothing follows it, the path goes back to the pool
                    // and the entity stays pathless.
                    caller.thePath.Next();
                    if (caller.thePath.PastEnd())
                    {
                        caller.thePath.ReleasePath();
                        caller.thePath = null;
                        return;
                    }

                    // The delay scales with the remaining nodes times 2 over WalkSpeed and is
                    // floored at 0.3.
                    caller.retryDelay = Math.Max(0.3f, caller.thePath.NodesRemaining() * (2 / caller.WalkSpeed));
                }
                else
                    caller.errorDelay = 5f;
            }
        }

        protected static bool ChooseNextWanderPoint(EntityBase caller)
        {
            int x = 0, z = 0;

            // The loop rejects offsets with x² + z² under 7, including the starting (0,0). x =
            // (Next(15) − 7) / 2 gives −3..3 and z = 7 − Next(14) gives −6..7; e.g. x = 0, z = 2
            // scores 4 and is redrawn, while x = 1, z = 3 scores 10 and is kept.
            while (x*x+z*z < WANDER_DIST_SCAN)
            {
                x = (GlobalRandom.Next(WANDER_DIST_SCAN*2+1) - WANDER_DIST_SCAN)/2;
                z = WANDER_DIST_SCAN - GlobalRandom.Next(WANDER_DIST_SCAN*2);
            }

            Matrix rotationMatrix = Matrix.CreateFromAxisAngle(caller.Rotation, 0);
            Vector3i randWanderPos = new Vector3i(caller.Position + rotationMatrix.Forward * (float)x + rotationMatrix.Left * (float)z);

            return FindWanderPoint(caller, randWanderPos);
        }

        protected static bool FindWanderPoint(EntityBase caller, Vector3i target)
        {
            // Reading the cell under the target first gives the upward scan its starting cell
            // below; an IAI_ERROR cell fails the search.
            VET type = (VET)World.WORLD.VoxelAt(target.X, target.Y - 1, target.Z);
            if (type == VET.IAI_ERROR) return false;

            // SCAN UP
            int scanUp = 9999;
            VET nextVox;
            // At offset i the pair tested is the cell i above the target and the one under it; the
            // scan stops after 7 cells or above height 125.
            for (int i = 0; i < WANDER_DIST_SCAN; ++i)
            {
                if (target.Y + i > 125) break;
                nextVox = (VET)World.WORLD.VoxelAt(target.X, target.Y + i, target.Z);

                if (nextVox == VET.IAI_ERROR) return false;

                if (VET_TerrainSystem._voxelCodex.Walkable[(int)nextVox] && !VET_TerrainSystem._voxelCodex.Walkable[(int)type])
                {
                    scanUp = i;
                    break;
                }
                type = nextVox;
            }

            // SCAN DOWN
            type = (VET)World.WORLD.VoxelAt(target.X, target.Y, target.Z);

            if ( type == VET.IAI_ERROR ) return false;

            int scanDown = 9999;
            // At offset i, type is the cell i − 1 below and nextVox the cell i below, so a hit
            // records i − 1. E.g. at Y 40, with 40 and 39 walkable and 38 not, it hits at i = 2
            // and the target becomes Y 39.
            for (int i = 0; i < WANDER_DIST_SCAN; ++i)
            {
                if (target.Y - i <= 0) break;
                nextVox = (VET)World.WORLD.VoxelAt(target.X, target.Y - i, target.Z);

                if (VET_TerrainSystem._voxelCodex.Walkable[(int)type] && !VET_TerrainSystem._voxelCodex.Walkable[(int)nextVox])
                {
                    scanDown = i - 1;
                    break;
                }
                type = nextVox;
            }

            // With both scans successful the smaller offset wins, and equal offsets choose the
            // upward cell; 9999 stands for a scan that found nothing.
            if (scanDown < 9999 && scanDown < scanUp)
            {
                caller.retryDelay = -1;
                target.Y = target.Y - scanDown;
                caller._stateMachine.SetMoveTarget(target);
                return true;
            }
            else if (scanUp < 9999)
            {
                caller.retryDelay = -1;
                target.Y = target.Y + scanUp;
                caller._stateMachine.SetMoveTarget(target);
                return true;
            }

            return false;
        }
    }
}
