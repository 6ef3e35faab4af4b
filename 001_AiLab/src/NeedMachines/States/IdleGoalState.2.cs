using AiLab.EntityObjects;
using AiLab.WorldModel;
using AiLab.EntityObjects.EntityModel.Actions.NeedActions;
using AiLab.StateMachines;

namespace AiLab.NeedMachines.States
{
    /// <summary>
    /// The idle goal does nothing on enter, update or exit; entities in it just run whatever action
    /// state they already have.
    /// </summary>
    public class IdleGoalState : State
    {
        //~ Static Fields -------------------------------------------------
        public static GoalStateType TYPE = GoalStateType.IDLE;

        //~ Static Methods -------------------------------------------------
        public static void Update(EntityBase caller)
        {
        }

        public static void Enter(EntityBase caller)
        {
        }

        public static void Exit(EntityBase caller)
        {
        }
    }
}
