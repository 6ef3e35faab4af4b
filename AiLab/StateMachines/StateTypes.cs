/*
 * Enumerates the action and goal states the state machine switches on, and the three hook kinds it
 * dispatches.
 */
namespace AiLab.StateMachines
{
    public enum ActionStateType
    {
        NONE,
        IDLEACTION,
        MOVETOTARGET,
        ATTACKMELEE,
        MOVEANDATTACK,
        WANDER,
        FLEE,
        ATTACKRANGED
    }

    public enum GoalStateType
    {
        NONE,
        IDLE,
        KILLENEMY
    }

    public enum HandleType
    {
        UPDATE,
        EXIT,
        ENTER
    }
}
