/*
 * Drives an entity with two layered state machines, a goal state and an action state, each
 * dispatched through a switch to the static Update, Enter and Exit methods of the matching state
 * class. Update runs the goal first and then the action on each tick. Changing either state
 * records the old one as previous, exits it and enters the new one. The flee action ends itself
 * after a set time by returning to the action that came before it.
 */
using System;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using AiLab.EntityObjects;
using AiLab.WorldModel;
using AiLab.NeedMachines.States;
using AiLab.StateMachines.States.ActionStates;
using AiLab.StateMachines.States.GoalStates;

namespace AiLab.StateMachines
{
    public class StateMachineBase
    {
        //~ Fields -------------------------------------------------
        protected EntityBase _owner;
        /// <summary>
        /// Each previous field holds only one step of history.
        /// </summary>
        protected ActionStateType _curActionState;
        protected ActionStateType _prevActionState;
        protected GoalStateType _goalState;
        protected GoalStateType _prevGoalState;
        protected EntityBase _killTarget;
        /// <summary>
        /// Time accumulated while fleeing; it is reset to 0 once FLEE_TIME_MAX is reached.
        /// </summary>
        protected double _fleeTime;
        /// <summary>
        /// Starts at the origin until a state sets a target.
        /// </summary>
        protected Vector3i _moveTarget = new Vector3i(Vector3.Zero);

        //~ Properties -------------------------------------------------
        public EntityBase Owner { get { return _owner; } }
        public ActionStateType CurrentActionState { get { return _curActionState; } }
        public ActionStateType PreviousActionState { get { return _prevActionState; } }
        public GoalStateType GoalState { get { return _goalState; } }
        public GoalStateType PreviousGoalState { get { return _prevGoalState; } }
        public EntityBase KillTarget { get { return _killTarget; } }
        public Vector3i MoveTarget { get { return _moveTarget; } }

        //~ Constructors -------------------------------------------------
        public StateMachineBase(EntityBase owner)
        {
            _owner = owner;
            _curActionState = ActionStateType.IDLEACTION;
            _prevActionState = ActionStateType.IDLEACTION;
            _goalState = GoalStateType.IDLE;
            _prevGoalState = GoalStateType.IDLE;
        }

        //~ Static Methods -------------------------------------------------
        public static void InitStateMachine(EntityBase owner)
        {
            // Requires owner._stateMachine to be set; it exits and re-enters IDLE, so
            // IdleGoalState.Exit runs before the first Enter and the previous goal becomes IDLE.
            owner._stateMachine.ChangeGoalState(GoalStateType.IDLE);
        }

        //~ Methods -------------------------------------------------
        public void SetKillTarget(EntityBase entity)
        {
            _killTarget = entity;
        }

        public void SetMoveTarget(Vector3i pos)
        {
            _moveTarget = pos;
        }

        public void HandleGoal(GoalStateType goal, HandleType handleType)
        {
            // Dispatch goes by the current _goalState; ChangeGoalState sets that field between its
            // EXIT and ENTER calls so that each call reaches the right state class. NONE has no
            // case and does nothing.
            switch (_goalState)
            {
                case GoalStateType.KILLENEMY:
                    switch (handleType)
                    {
                        case HandleType.UPDATE: KillEnemyGoalState.Update(Owner); break;
                        case HandleType.ENTER: KillEnemyGoalState.Enter(Owner); break;
                        case HandleType.EXIT: KillEnemyGoalState.Exit(Owner); break;
                    }
                    break;
                case GoalStateType.IDLE:
                    switch (handleType)
                    {
                        case HandleType.UPDATE: IdleGoalState.Update(Owner); break;
                        case HandleType.ENTER: IdleGoalState.Enter(Owner); break;
                        case HandleType.EXIT: IdleGoalState.Exit(Owner); break;
                    }
                    break;
            }
        }

        public void HandleAction(ActionStateType action, HandleType handleType)
        {
            // Dispatch goes by _curActionState; MOVETOTARGET, ATTACKMELEE and ATTACKRANGED, like
            // IDLEACTION and NONE, reach the default and do nothing here.
            switch (_curActionState)
            {
                case ActionStateType.MOVEANDATTACK:
                    switch (handleType)
                    {
                        case HandleType.UPDATE: MoveAndAttackState.Update(Owner); break;
                        case HandleType.ENTER: MoveAndAttackState.Enter(Owner); break;
                        case HandleType.EXIT: MoveAndAttackState.Exit(Owner); break;
                    }
                    break;
                case ActionStateType.WANDER:
                    switch (handleType)
                    {
                        case HandleType.UPDATE: WanderState.Update(Owner); break;
                        case HandleType.ENTER: WanderState.Enter(Owner); break;
                        case HandleType.EXIT: WanderState.Exit(Owner); break;
                    }
                    break;
                case ActionStateType.FLEE:
                    switch (handleType)
                    {
                        case HandleType.UPDATE:
                            // Once the accumulated time reaches FLEE_TIME_MAX (5), the timer
                            // resets and the machine returns to the action before FLEE, skipping
                            // FleeState.Update for that tick. E.g. WANDER then FLEE: after 5 it
                            // goes back to WANDER, and FLEE becomes the previous action.
                            _fleeTime += LifeManager.LastDTsec;
                            if (_fleeTime >= FleeState.FLEE_TIME_MAX)
                            {
                                _fleeTime = 0;
                                ChangeActionState(_prevActionState);
                                // This break leaves only the inner switch; the outer break follows
                                // it.
                                break;
                            }
                            FleeState.Update(Owner);
                            break;
                        case HandleType.ENTER: FleeState.Enter(Owner); break;
                        case HandleType.EXIT: FleeState.Exit(Owner); break;
                    }
                    break;
                case ActionStateType.IDLEACTION:
                case ActionStateType.NONE:
                default:
                    break;
            }
        }

        public void Update()
        {
            // The goal runs before the action, so an action change made during the goal's update
            // is the one updated on the same tick.
            HandleGoal(GoalState, HandleType.UPDATE);
            HandleAction(_curActionState, HandleType.UPDATE);
        }

        public void ChangeActionState(ActionStateType newState)
        {
            _prevActionState = _curActionState;
            HandleAction(_curActionState, HandleType.EXIT);
            _curActionState = newState;
            HandleAction(_curActionState, HandleType.ENTER);
        }

        public void ChangeGoalState(GoalStateType newState)
        {
            _prevGoalState = _goalState;
            HandleGoal(_goalState, HandleType.EXIT);
            _goalState = newState;
            HandleGoal(_goalState, HandleType.ENTER);
        }

        public void RevertToPreviousAction()
        {
            // The current action becomes the previous one, so calling this twice returns to the
            // original action.
            ChangeActionState(_prevActionState);
        }

        public void RevertToPreviousGoal()
        {
            ChangeGoalState(_prevGoalState);
        }

        public bool isInState(State state)
        {
            return state.Equals(_curActionState);
        }
    }
}
