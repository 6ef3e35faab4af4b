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
    public partial class IdleGoalState : State
    {
        //~ Static Fields -------------------------------------------------
        public static GoalStateType TYPE = GoalStateType.IDLE;

        //~ Static Methods -------------------------------------------------
        public static partial void Update(EntityBase caller);

        public static partial void Enter(EntityBase caller);

        public static partial void Exit(EntityBase caller);
    }
}
