/*
 * Melee chase-and-attack action. Each update leaves the kill-enemy goal when the target is gone,
 * waits out errorDelay and counts down retryDelay. It then recomputes the path toward the target
 * and tries to attack. An entity in the RUN animation hits at once when its cooldown expires.
 * Otherwise it plays ATTACK and deals one hit more than a second later. In a network game, every
 * hit on an avatar other than this client's is broadcast as a hit-player message.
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
    class MoveAndAttackState : State
    {
        public new static ActionStateType TYPE = ActionStateType.MOVEANDATTACK;

        public static void Update(EntityBase caller){
            StateMachineBase machine = caller._stateMachine;

            if (machine.KillTarget == null){
                machine.HandleGoal(GoalStateType.KILLENEMY, HandleType.EXIT);
                return;
            }

            // While an error delay is pending, the entity neither paths nor attacks, and the
            // attack timer does not advance.
            if (caller.errorDelay > 0 ){
                caller.errorDelay -= (float)LifeManager.LastDTsec;
                return;
            }

            // retryDelay is lowered each update with no floor here, so it can go negative.
            caller.retryDelay -= (float)LifeManager.LastDTsec;

            EntityBase.CalculatePath(caller);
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
           
            // Frame seconds times 1000 gives milliseconds, the unit of AttackSpeedMS and the 1000
            // ms damage delay.
            caller.LastAttackDelta += AiLab.WorldModel.LifeManager.LastDTsec*1000;

            if (caller.CurrentAnimation == EntityBase.AnimationType.ATTACK){

                if (!caller.AttackDidDamage && caller.LastAttackDelta > 1000){

                    caller._stateMachine.KillTarget.worldAvatar.DoDamage(caller.GetAttackDamage());
                    caller.AttackDidDamage = true;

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

               
                if (machine.KillTarget != null){
                    Vector3 distV = machine.Owner.Position - machine.KillTarget.worldAvatar.Position;

                    // IMPORTANT! We want to make mobs that stay right under a target ALWAYS attack,
                    // This bool here means we don't take into account the vertical height to determine
                    // if they can attack
                    if (distV.Y >= -1.5f && distV.Y <= 1.5f) {
                        distV.Y = 0f;
                    }

                    // Example: a target 1.0 above and 1.2 away horizontally gives distV.Y = -1,
                    // which is flattened, so the distance is 1.2. A target 2.0 above keeps Y and
                    // measures about 2.33.
                    float distSq = distV.LengthSquared();
                    if (distSq <= machine.Owner.MeleeRangeSq){
                        AttackTarget(caller);
                    }
                }
            }
        }

        protected static void AttackTarget(EntityBase caller){
            // Both branches need the cooldown to have passed, and resetting LastAttackDelta here
            // restarts it.
            if (caller.LastAttackDelta > caller.AttackSpeedMS){                
                caller.LastAttackDelta = 0;

                // A running entity strikes immediately instead of starting the ATTACK animation.
                if (caller.CurrentAnimation == EntityBase.AnimationType.RUN){

                    caller._stateMachine.KillTarget.worldAvatar.DoDamage(caller.GetAttackDamage());
                    caller.AttackDidDamage = true;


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


                    // The path is released only when CenteredPosition() and CenteredPosition(-1)
                    // are within 1 unit of height of each other.
                    if (caller.thePath != null){
                        float heightDif = caller.thePath.CenteredPosition().Y - caller.thePath.CenteredPosition(-1).Y;

                        if (heightDif >= -1f && heightDif <= 1f){
                            caller.ReleasePath();
                        }
                    }
                }
                else{
                    // Begins a swing. The hit lands later in MaybeAttackTarget after more than
                    // 1000 ms, and clearing AttackDidDamage arms it for exactly one hit.
                    caller.CurrentAnimation = EntityBase.AnimationType.ATTACK;
                    caller.AttackDidDamage = false;
                }
                // The attack sound plays for both a running hit and a new swing.
                caller.TriggerSound(EntityBase.AnimationType.ATTACK);
            }
        }
    }
}
