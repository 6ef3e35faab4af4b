/*
 * Static action state run each tick for a mob fighting its kill target at melee range. Update
 * exits the kill-enemy goal when there is no target. Otherwise it calls AttackTarget only while
 * the squared distance to the target is within the owner's squared melee range. AttackTarget
 * advances a millisecond attack timer and resets it once the timer passes the attack interval;
 * Enter and Exit do nothing.
 */
using Prilerel.Primitive;
using AiLab.EntityObjects;
using AiLab.NeedMachines.States;
using Microsoft.Xna.Framework;
using AiLab.WorldModel;


namespace AiLab.StateMachines.States.ActionStates
{
    public class AttackEnemyMeleeState : State
    {
        #region Fields
        public static ActionStateType TYPE = ActionStateType.ATTACKMELEE;
        #endregion

        #region Functionality

        public static void Update(EntityBase caller)
        {
            StateMachineBase stateMachine = caller._stateMachine;

            if (stateMachine.KillTarget == null)
            {
                stateMachine.HandleGoal(GoalStateType.KILLENEMY, HandleType.EXIT);
            }
            else
            {
                // Squared distance, matched against MeleeRangeSq, so neither side needs a square
                // root.
                float distance = Vector3.DistanceSquared(
                    stateMachine.Owner.Position, stateMachine.KillTarget.Position);

                if (distance <= stateMachine.Owner.MeleeRangeSq)
                {
                    AttackTarget(caller);
                }
            }
        }

        public static void Enter(EntityBase caller)
        {
            
        }

        public static void Exit(EntityBase caller)
        {
            
        }

        protected static void AttackTarget(EntityBase caller)
        {
            // Guards direct calls as well, since the target can be cleared between ticks.
            if (caller == null || caller._stateMachine.KillTarget == null)
            {
                return;
            }

            // LastDTsec is in seconds, so it is scaled to milliseconds; a 0.25 s tick adds 250.
            caller.LastAttackDelta = caller.LastAttackDelta + LifeManager.LastDTsec * 1000.0f;
            // Strictly greater: with AttackSpeedMS 1000 and 250 ms ticks, the fourth tick reaches
            // exactly 1000, and the fifth resets the timer.
            if (caller.LastAttackDelta > caller.AttackSpeedMS)
            {
                caller.LastAttackDelta = 0.0;
            }
        }
        #endregion
    }
}
