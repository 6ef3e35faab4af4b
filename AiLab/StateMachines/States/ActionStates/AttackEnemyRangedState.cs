/*
 * Ranged attack action. Each update leaves the kill-enemy goal if the target is gone; otherwise it
 * advances the attack timer. Outside an attack animation, a target within RangedRangeSq starts a
 * swing once LastAttackDelta passes AttackSpeedMS. During the animation, damage lands once after
 * more than a second. In a network game a hit-player message is then broadcast unless the target
 * is this client.
 */
using AiLab.NeedMachines.States;
using AiLab.StateMachines;
using AiLab.WorldModel;
using Prilerel.Primitive;
using AiLab.NeedMachines.Needs;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MachineAIGame;

using Prilerel.GameObjects;

using AiLab.EntityObjects;

namespace AiLab.StateMachines.States.ActionStates {
    class AttackEnemyRangedState : State
    {
        public new static ActionStateType TYPE = ActionStateType.ATTACKRANGED;

        public static void Update(EntityBase caller){
            StateMachineBase machine = caller._stateMachine;

            if (machine.KillTarget == null){
                machine.HandleGoal(GoalStateType.KILLENEMY, HandleType.EXIT);
                return;
            }

            MaybeAttackTarget(caller);
        }
       
        public static void Enter(EntityBase caller){
        }
        public static void Exit(EntityBase caller){
        }

        protected static void MaybeAttackTarget(EntityBase caller){
            if (caller == null || caller._stateMachine.KillTarget == null){
                return;
            }
      
            StateMachineBase machine = caller._stateMachine;
           
            // LastDTsec is in seconds, so it is scaled to milliseconds to match AttackSpeedMS and
            // the 1000 threshold.
            caller.LastAttackDelta += AiLab.WorldModel.LifeManager.LastDTsec*1000;

            if (caller.CurrentAnimation == EntityBase.AnimationType.ATTACK){

                // AttackDidDamage limits each swing to one hit. AttackTarget clears it and resets
                // the timer, so damage comes more than a second after the swing starts.
                if (!caller.AttackDidDamage && caller.LastAttackDelta > 1000){

                    caller._stateMachine.KillTarget.worldAvatar.DoDamage(caller.GetAttackDamage());
                    caller.AttackDidDamage = true;

                    // Hits on this client's own avatar are not sent.
                    if (Prilerel.Network.PrilerelNetworkHandler.NetworkHandler.IsNetworkGame
                        && caller._stateMachine.KillTarget.worldAvatar.UniqueId != AiLab.WorldModel.LifeManager.ClientID) {
                            Prilerel.Network.NetworkMessage mobMessage = AiLab.Networking.Mobs.MobHitPlayer.PackMessage(
                                (float)2,
                                caller._stateMachine.KillTarget.worldAvatar.UniqueId);
                            mobMessage.Gamer_To = null;

                            mobMessage.Gamer_From = Prilerel.Network.PrilerelNetworkHandler.NetworkHandler.ThisGamer;
                            mobMessage.Broadcast = true;
                            Prilerel.Network.PrilerelNetworkHandler.NetworkHandler.SendMessageR(mobMessage);
                    }
                }
            }
            else {
                float distSq = Vector3.DistanceSquared(machine.Owner.Position, machine.KillTarget.worldAvatar.Position);
                // Compares squared distances, so no square root is taken.
                if (distSq <= machine.Owner.RangedRangeSq){
                    AttackTarget(caller);
                }
            }
        }

        protected static void AttackTarget(EntityBase caller){
            // Starting a swing resets the shared timer. Both this cooldown and the one-second
            // damage delay count from that reset.
            if (caller.LastAttackDelta > caller.AttackSpeedMS){
                caller.LastAttackDelta = 0;
                caller.CurrentAnimation = EntityBase.AnimationType.ATTACK;
                caller.AttackDidDamage = false;
                caller.TriggerSound(EntityBase.AnimationType.ATTACK);
            }
        }
    }
}
