/*
 * Idle-goal behaviour for an entity. Each update it looks for a kill target, and if it finds one
 * that is not a bot, it switches the state machine to the kill-enemy goal with a move-and-attack
 * action. Targets are world avatars, so MaybeMakeAnEntity looks up or registers an EntityBase for
 * the avatar in LifeManager.LifeSystem. Taking damage while no kill target is set makes the caller
 * resolve the attacker and either fight back or flee. On entry the action becomes wander for
 * mobile entities and idle otherwise.
 */
using AiLab.NeedMachines.States;
using AiLab.StateMachines;

using AiLab.NeedMachines.Needs;
using AiLab.Pathfinding;
using AiLab.WorldModel;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Prilerel.GameObjects;
using Prilerel.Primitive;
using Prilerel.Mobs;

using MachineAIGame.WorldModel;

using AiLab.EntityObjects;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;


namespace AiLab.NeedMachines.States {
    public partial class IdleGoalState : State
    {
        public static partial void Update(EntityBase caller){
            StateMachineBase machine = caller._stateMachine;
            WorldAvatar target = EntityBase.FindKillTarget(caller);

            // The kill target is set before the goal and action change, so the kill-enemy action
            // states find a target. Their update leaves the goal when KillTarget is null.
            if (target != null && !target.Gamer.IsBot){
                EntityBase worldSearch = MaybeMakeAnEntity(caller, target);
                machine.SetKillTarget(worldSearch);
                machine.ChangeGoalState(GoalStateType.KILLENEMY);
                machine.ChangeActionState(ActionStateType.MOVEANDATTACK);
            }
            return;
        }

        protected static EntityBase MaybeMakeAnEntity(EntityBase caller, WorldAvatar targetWorldAvatar){
            StateMachineBase machine = caller._stateMachine;

            // Reuses the entity LifeSystem already holds for this avatar. Only when there is none
            // is a new one built at the avatar's position, attached and added.
            EntityBase worldSearch = LifeManager.LifeSystem.GetEntityFromWorldAvatar(targetWorldAvatar);
            if (worldSearch == null){
                worldSearch = new EntityBase(targetWorldAvatar.Position);
                worldSearch.AttachWorldAvatar(targetWorldAvatar);
                LifeManager.LifeSystem.AddEntity(worldSearch);
            }

            return worldSearch;
        }

        public static void HandleDamageReaction(EntityBase caller, LifeManager.DamageType type, byte amount, int attackerId){
            // Reacts only while no kill target is set, so a caller already fighting ignores
            // further hits. The damage type and amount are not used.
            if (caller._stateMachine.KillTarget == null){
                EntityBase entity = LifeManager.LifeSystem.GetEntityFromPlayerUniqueID(attackerId);


                if (entity == null){

                    WorldAvatar search = null;
                    // When LifeSystem has no entity for the attacker id, the caller's avatar
                    // snapshot is scanned, skipping empty slots. The first non-bot avatar with
                    // that id is used.
                    for (int i = 0; i < caller._worldAvatarSnap.Length; i++){
                        WorldAvatar worldAvatar = caller._worldAvatarSnap.UnsafeAccess(i);

                        if (worldAvatar == null){
                            continue;
                        }

                        if (!worldAvatar.Gamer.IsBot && worldAvatar.UniqueId == attackerId){
                            search = worldAvatar;
                            break;
                        }
                    }
                    if (search != null){
                        entity = MaybeMakeAnEntity(caller, search);
                    }
                }

                if (entity != null){
                    float distSq = Vector3.DistanceSquared(caller.Position, entity.worldAvatar.Position);

                    // Squared distance is compared with GetHostileRange() times 1.5. An attacker
                    // inside that bound is fought in melee, and one beyond it makes the caller
                    // flee.
                    if (distSq < caller.GetHostileRange() * 1.5f){
                        caller._stateMachine.SetKillTarget(entity);
                        caller._stateMachine.ChangeGoalState(GoalStateType.KILLENEMY);
                        caller._stateMachine.ChangeActionState(ActionStateType.ATTACKMELEE);
            
                    }
                    else{
                        caller._stateMachine.ChangeActionState(ActionStateType.FLEE);
                    }
                }
                
            }

            return;
        }

        public static partial void Enter(EntityBase caller){
            if (caller.isMobile){
                caller._stateMachine.ChangeActionState(ActionStateType.WANDER);
            }
            else{
                caller._stateMachine.ChangeActionState(ActionStateType.IDLEACTION);
            }
        }
        public static partial void Exit(EntityBase caller){
        }

        protected static void DetermineNextNeed(){
        }
    }
}
