using AiLab.EntityObjects;
using AiLab.WorldModel;
using AiLab.EntityObjects.EntityModel.Actions.NeedActions;
using AiLab.StateMachines;

namespace AiLab.NeedMachines.States
{
    /// <summary>
    /// The idle goal's type and hooks; IdleGoalState.cs, the other part of this partial class,
    /// implements Update, Enter and Exit.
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
