/*
 * Static goal state that keeps a mob pursuing its kill target each tick. When the target is
 * missing or has no health left, Update returns both goal and action to idle, and it also cancels
 * the target in the dead case. While the target is within hostile range, a mobile owner is
 * switched to MOVEANDATTACK. Out of range, the action is cleared and the previous goal is
 * restored. Enter, Exit and HandleDamageReaction do nothing.
 */
using Prilerel.Primitive;
using AiLab.EntityObjects;
using AiLab.NeedMachines.States;
using AiLab.StateMachines.States.ActionStates;
using Microsoft.Xna.Framework;
using AiLab.WorldModel;


namespace AiLab.StateMachines.States.GoalStates
{
    public class KillEnemyGoalState : State
    {
        #region Fields
         
        public static GoalStateType TYPE = GoalStateType.KILLENEMY;

        #endregion

        #region Functionality

        public static void Update(EntityBase caller)
        {

            StateMachineBase stateMachine = caller._stateMachine;

            if (stateMachine.KillTarget == null)
            {
                stateMachine.ChangeGoalState(GoalStateType.IDLE);
                stateMachine.ChangeActionState(ActionStateType.IDLEACTION);
            }
            else if (stateMachine.KillTarget.Health <= 0.0f)
            {
                // The dead target is dropped before the state change, so the idle states start
                // with no target.
                caller.CancelTarget();
                stateMachine.ChangeGoalState(GoalStateType.IDLE);
                stateMachine.ChangeActionState(ActionStateType.IDLEACTION);
            }
            else
            {
                // Measures to the target's world avatar position, not KillTarget.Position as the
                // melee state does.
                float distance = Vector3.DistanceSquared(
                    stateMachine.Owner.Position, stateMachine.KillTarget.worldAvatar.Position);

                // The squared distance is compared with GetHostileRange() exactly as that method
                // returns it.
                if (distance < stateMachine.Owner.GetHostileRange())
                {
                    // Checking the current action avoids re-entering MOVEANDATTACK every tick;
                    // immobile owners keep their current action.
                    if (stateMachine.Owner.isMobile &&
                       stateMachine.CurrentActionState != ActionStateType.MOVEANDATTACK)
                    {
                        stateMachine.ChangeActionState(ActionStateType.MOVEANDATTACK);
                    }
                }
                else
                {
                    // Only switches when needed, so an action already at NONE is not re-entered.
                    if (stateMachine.CurrentActionState != ActionStateType.NONE)
                    {
                        stateMachine.ChangeActionState(ActionStateType.NONE);
                    }
                    // Runs on every out-of-range tick, after the action has been cleared.
                    stateMachine.RevertToPreviousGoal();
                }

            }
        }

        public static void Enter(EntityBase caller)
        {
            
        }

        public static void Exit(EntityBase caller)
        {
            
        }

        public static void HandleDamageReaction(EntityBase caller, LifeManager.DamageType type, byte amount)
        {
            
        }
        #endregion
    }
}
