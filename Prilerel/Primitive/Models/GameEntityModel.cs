/*
 * Drives an avatar's skeletal animation as a graph of states keyed by weapon. Each
 * AnimationStateTransition node names a frame range, looping flags, cut-over frames and a rate,
 * and links to the states it can move to. AnimationStateInterpreter keeps two tables keyed by
 * weapon code, one for idle, movement and death nodes and one for fire overlays. EvaluateState
 * runs once per frame for an avatar. It handles a pending death, resets to the weapon's Idle node
 * when needed, and sorts movement relative to the avatar's down axis into jump, fall, idle, walk
 * or run. It then plays the new clip, layers or ends a fire clip, and advances the model by time
 * or distance. State persists between frames in player._modelState and in the entity model's
 * firing flags.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Prilerel.GameObjects;
using Prilerel.Primitive.Animated;

namespace Prilerel.Primitive.Models
{
    /// <summary>
    /// One node of a weapon's animation graph. TransitionStates maps the (int)AnimationState of
    /// each reachable target to its node, and the constructor makes it empty so lookups never meet
    /// a null table.
    /// </summary>
    public class AnimationStateTransition
    {
        public AnimationStateTransition()
        {
            TransitionStates = new Dictionary<int, AnimationStateTransition>();
        }

        public AnimationStateInterpreter.AnimationState ThisState { get; set; }
        /// <summary>
        /// EvaluateState compares this with entityModel.WeaponCode, and a mismatch discards the
        /// node in favour of the new weapon's Idle node.
        /// </summary>
        public long ThisWeaponCode { get; set; }

        public Dictionary<int, AnimationStateTransition> TransitionStates { get; set; }

        public int StartFrame { get; set; }
        public int EndFrame { get; set; }
        /// <summary>
        /// Frame at which a Walk node hands over to WalkLoop; EvaluateState compares it against a
        /// projected frame.
        /// </summary>
        public int CutOverFrameForward { get; set; }
        public int CutOverFrameReverse { get; set; }

        public bool Loop { get; set; }
        public bool LoopLast { get; set; }
        /// <summary>
        /// When true the clip advances by elapsed seconds, otherwise by distance moved.
        /// RateMultiplier scales either basis.
        /// </summary>
        public bool SetByTime { get; set; }

        public float RateMultiplier { get; set; }
    }

    public class AnimationStateInterpreter
    {
        /// <summary>
        /// Values run None=0, Idle=1 through Fall=6, then Die1=8. The aliases share Die1 to Die3's
        /// values, so DeathHeadShot, Death_Dth1a_Dual and FallDeath all resolve to Die1's table
        /// key.
        /// </summary>
        public enum AnimationState
        {
            None = 0,
            Idle,
            Walk,
            WalkLoop,
            Run,
            Jump,
            Fall,
            Die1 = 8,
            Die2,
            Die3,
            DeathHeadShot = Die1,
            DeathBackShot = Die2,
            DeathFrontShot = Die3,
            Death_Dth1a_Dual = Die1,
            FallDeath = Die1
        };

        public AnimationStateInterpreter()
        {
        }

        /// <summary>
        /// Returns null when the target state has no entry, and callers treat null as "no
        /// transition".
        /// </summary>
        protected AnimationStateTransition FindState(Dictionary<int, AnimationStateTransition> states, AnimationState searchState)
        {
            AnimationStateTransition result;
            states.TryGetValue((int)searchState, out result);
            return result;
        }

        /// <summary>
        /// Outer key is the weapon code and inner key the state value. Weapon code 0 serves as the
        /// fallback table in FindWeaponIdleState.
        /// </summary>
        protected Dictionary<long, Dictionary<int, AnimationStateTransition>> WeaponsIdleTable = new Dictionary<long, Dictionary<int, AnimationStateTransition>>();

        /// <summary>
        /// Creates the weapon's inner table on first use. A later node with the same ThisState for
        /// the same weapon replaces the earlier one.
        /// </summary>
        public void AddWeaponsIdleState(long weaponCode, AnimationStateTransition insertState)
        {
            Dictionary<int, AnimationStateTransition> stateTable;
            if (!WeaponsIdleTable.TryGetValue(weaponCode, out stateTable))
            {
                stateTable = new Dictionary<int, AnimationStateTransition>();
                WeaponsIdleTable[weaponCode] = stateTable;
            }
            stateTable[(int)insertState.ThisState] = insertState;
        }

        /// <summary>
        /// The code-0 fallback applies only when the weapon has no table at all. A weapon table
        /// that lacks the requested state returns null without falling back.
        /// </summary>
        public AnimationStateTransition FindWeaponIdleState(long weaponFiringCode, AnimationState searchState)
        {
            Dictionary<int, AnimationStateTransition> stateTable;
            if (WeaponsIdleTable.TryGetValue(weaponFiringCode, out stateTable))
            {
                AnimationStateTransition result;
                stateTable.TryGetValue((int)searchState, out result);
                return result;
            }
            if (WeaponsIdleTable.TryGetValue(0, out stateTable))    // Return the default "unarmed" state if the weapon isn't found
            {
                AnimationStateTransition result;
                stateTable.TryGetValue((int)searchState, out result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// Fire overlay nodes, keyed like WeaponsIdleTable, with no default-weapon fallback.
        /// </summary>
        protected Dictionary<long, Dictionary<int, AnimationStateTransition>> WeaponsFireTable = new Dictionary<long, Dictionary<int, AnimationStateTransition>>();

        public void AddWeaponsFireState(long weaponCode, AnimationStateTransition insertState)
        {
            Dictionary<int, AnimationStateTransition> stateTable;
            if (!WeaponsFireTable.TryGetValue(weaponCode, out stateTable))
            {
                stateTable = new Dictionary<int, AnimationStateTransition>();
                WeaponsFireTable[weaponCode] = stateTable;
            }
            stateTable[(int)insertState.ThisState] = insertState;
        }

        /// <summary>
        /// Returns null when either the weapon code or the state is absent.
        /// </summary>
        public AnimationStateTransition FindWeaponFireState(long weaponFiringCode, AnimationState searchState)
        {
            Dictionary<int, AnimationStateTransition> stateTable;
            if (WeaponsFireTable.TryGetValue(weaponFiringCode, out stateTable))
            {
                AnimationStateTransition result;
                stateTable.TryGetValue((int)searchState, out result);
                return result;
            }
            return null;
        }

        /// <summary>
        /// The idle table must hold an Idle node for the model's weapon code, or for code 0,
        /// because the movement checks below read curState without a null test. The fire table must
        /// cover every state the avatar can be in while firing.
        /// </summary>
        public void EvaluateState(WorldAvatar player, AnimatedModel entityModel, GameTime gameTime)
        {
            if (player.PlayerModel == null)
                return;

            AnimationStateTransition curState = player._modelState;
 
            // possible state transition if not null
            AnimationStateTransition possibleNextState = null;

            // the following determine basis (source) for animating model
            float distToTravel = 0.0f;

            //
            //  player.Dead - the player is currently dead
            //  player.TriggerAnimDie - the player's pain state processing in HandleDamage() indicates that a transition to
            //                          a final "Dead" state has been triggered
            //

            // first determine if the player is in a normal dying state
            if (player.TriggerAnimDie)
            {
                // The death clip comes from the idle table under the avatar's chosen death state.
                // If none exists, the flags below are still cleared and the current state is kept.
                possibleNextState = FindWeaponIdleState(entityModel.WeaponCode, player.DeathAnimation);
                if (possibleNextState != null)
                {
                    player._modelState = possibleNextState;
                    curState = possibleNextState;
                    player.PlayerModel.PlayClipSegment(possibleNextState.StartFrame, possibleNextState.EndFrame, possibleNextState.Loop, possibleNextState.LoopLast);
                }
                // Clearing every firing flag stops a fire overlay from starting or resuming over
                // the death clip.
                entityModel.RequestFire = false;
                entityModel.IsContinuousFire = false;
                entityModel.IsFiring = false;
                // Clearing the trigger makes the death clip start only once.
                player.TriggerAnimDie = false;
            }

            // A dead avatar only advances its current clip by time, with no transitions. With no
            // current state nothing advances.
            if (player.Dead)
            {
                if (curState != null)
                    player.PlayerModel.Update((float)gameTime.ElapsedGameTime.TotalSeconds * curState.RateMultiplier);
                return;
            }

            //
            // Run the states - if the current state is a pain state or an exiting state then it needs to reset to an animatable state
            //
            if (curState != null)
            {
                // No transition leaves a death node. Dropping it here lets the reset below choose
                // the Idle node once the avatar is alive again.
                if (curState.ThisState == AnimationState.Die1 || curState.ThisState == AnimationState.Die2 || curState.ThisState == AnimationState.Die3)
                {
                    curState = null;
                }
            }

            // Also runs after a weapon switch. Setting possibleNextState makes the transition
            // block below actually play the Idle clip.
            if ((curState == null) || (curState.ThisWeaponCode != entityModel.WeaponCode))
            {
                curState = FindWeaponIdleState(entityModel.WeaponCode, AnimationState.Idle);
                possibleNextState = curState;
                player._modelState = curState;
            }

            Vector3 movedVector = player.Position - player.PrevPosition;
            Vector3 forwardVector = player.LookVector;

            // Determine distance movement in some direction of 'gravity'
            float gravMoved = 0.0f;
            // Uses the first non-zero component of Down, checked in the order Y, Z, X. gravMoved
            // is movement against gravity: with Down=(0,-1,0) and a Y change of +0.2, gravMoved =
            // 0.2 (rising). That axis is then zeroed in both vectors so later steps measure only
            // sideways motion.
            if (player.Down.Y != 0) {
                gravMoved = movedVector.Y * -player.Down.Y;
                movedVector.Y = 0.0f;
                forwardVector.Y = 0.0f;
            } else if (player.Down.Z != 0) {
                gravMoved = movedVector.Z * -player.Down.Z;
                movedVector.Z = 0.0f;
                forwardVector.Z = 0.0f;
            } else if (player.Down.X != 0) {
                gravMoved = movedVector.X * -player.Down.X;
                movedVector.X = 0.0f;
                forwardVector.X = 0.0f;
            }

            // Treat jump as a running around, select the horizontal portion of the vector for movement with weapon
            float normMovedVector = movedVector.Length();       // Distance traveled excluding gravity

            // Determine what the players movement state is
            // Find possible next state
            // Is the player on the ground?  If not is he falling or rising?
            if (!player.IsOnGround())
            {
                // While airborne, rising or holding height leads to Jump and descending leads to
                // Fall. A lookup happens only if the avatar is not already in that state.
                if (gravMoved >= 0)
                {
                    if (curState.ThisState != AnimationState.Jump)
                        possibleNextState = FindState(curState.TransitionStates, AnimationState.Jump);
                } 
                else if (gravMoved < 0 && curState.ThisState != AnimationState.Fall) {
                        possibleNextState = FindState(curState.TransitionStates, AnimationState.Fall);
                }
            }

            // Determine basis for animation
            else if (normMovedVector == 0.0f)
            {
                // When standing still, the Idle link is preferred and the Fall link is a second
                // choice, for nodes that only reach Idle through Fall.
                if (curState.ThisState != AnimationState.Idle)
                {
                    possibleNextState = FindState(curState.TransitionStates, AnimationState.Idle);
                    if (possibleNextState == null)
                    {
                        possibleNextState = FindState(curState.TransitionStates, AnimationState.Fall);
                    }
                }
            }
            else
            {
                // Speed in units per second this frame. It stays 0 for idle or airborne frames, so
                // distance-driven clips do not advance then.
                distToTravel = (float)(normMovedVector / gameTime.ElapsedGameTime.TotalSeconds);

                movedVector.Normalize();
                forwardVector.Normalize();
                // The absolute value makes backward motion count like forward motion. The 0.25
                // floor keeps pure strafing animating. For example, a speed of 4 gives 1 sideways
                // (dot 0, below 1.1, so walk) and 4 straight ahead (dot 1, so run).
                float dotVect = Vector3.Dot(movedVector, forwardVector);
                if (dotVect < 0) dotVect = -dotVect;
                distToTravel = Math.Max(distToTravel * 0.25f, distToTravel * dotVect);

                if (distToTravel < 1.1f) // Walk
                {
                    // Walking speed cancels any fire overlay.
                    entityModel.IsFiring = false;
                    // Need to transition to "Walk" or back to "WalkLoop" as needed
                    if (curState.ThisState != AnimationState.WalkLoop) // We are walking hard style
                    {
                        if (curState.ThisState == AnimationState.Walk) // TransitionState 1-2
                        {
                            int i = 0;
                            if (curState.SetByTime)
                            {
                                // Projects the animation player's position one step ahead (elapsed
                                // seconds or distance, times the rate), scales by 30 and
                                // truncates. For example, position 0.5 plus 1.0 × 0.5 gives 30,
                                // which switches to WalkLoop if CutOverFrameForward ≤ 30.
                                i = (int)((entityModel.Player.Position + (float)gameTime.ElapsedGameTime.TotalSeconds * curState.RateMultiplier) * 30);
                            } 
                            else
                            {
                                i = (int)((entityModel.Player.Position + (distToTravel * curState.RateMultiplier)) * 30);
                            }

                            if (i >= curState.CutOverFrameForward)
                            {
                                possibleNextState = FindState(curState.TransitionStates, AnimationState.WalkLoop);
                            }
                        }
                        else
                        {
                            // Any state other than Walk or WalkLoop enters Walk first. WalkLoop is
                            // kept as long as the speed stays below 1.1.
                            possibleNextState = FindState(curState.TransitionStates, AnimationState.Walk);
                        }
                    }
                }
                else
                {
                    if (curState.ThisState != AnimationState.Run)
                    {
                        possibleNextState = FindState(curState.TransitionStates, AnimationState.Run);
                    }
                }
            }

            //
            // Do the state transition
            //
            if (possibleNextState != null)
            {
                // Request fire  verify state along with firing that selected is fire capable
                if (entityModel.IsFiring)
                {
                    // The fire node is looked up for the state being left. If it loops, a fire
                    // request is raised again so the overlay restarts on the new state's clip.
                    AnimationStateTransition fireState = FindWeaponFireState(entityModel.WeaponCode, curState.ThisState);
                    if (fireState.Loop)
                        entityModel.RequestFire = true;
                }
                player._modelState = possibleNextState;
                curState = possibleNextState;
                player.PlayerModel.PlayClipSegment(possibleNextState.StartFrame, possibleNextState.EndFrame, possibleNextState.Loop, possibleNextState.LoopLast);
            }

            // Perform fire
            if (entityModel.RequestFire)
            {
                // Plays the fire clip for the now-current state once per request, because the
                // request is cleared right after.
                entityModel.IsFiring = true;
                AnimationStateTransition fireState = FindWeaponFireState(entityModel.WeaponCode, curState.ThisState);
                player.PlayerModel.PlayClipSegment(fireState.StartFrame, fireState.EndFrame, fireState.Loop, fireState.LoopLast);
                entityModel.RequestFire = false;
            }

            // Shooting continues after movement has ceased
            // Restore back to walk
            if (entityModel.IsFiring)
            {
                AnimationStateTransition fireState = FindWeaponFireState(entityModel.WeaponCode, curState.ThisState);
                int curFrame = player.PlayerModel.Player.CurrentFrame();

                // This holds only the current state - not the weapon
                if (fireState.Loop)
                {
                    if (!entityModel.IsContinuousFire)
                    {
                        // Carries the offset into the looping fire clip over to the movement clip,
                        // wrapped to that clip's length. For example, fire starting at 40 and now
                        // at 47 gives 7, which wraps to 1 for movement frames 10 to 15, so
                        // playback resumes at 11.
                        int extra = curFrame - fireState.StartFrame;
                        extra %= (curState.EndFrame - curState.StartFrame) + 1;
                        entityModel.IsFiring = false;
                        player.PlayerModel.PlayClipSegment(curState.StartFrame, curState.EndFrame, curState.Loop, curState.LoopLast);
                        player.PlayerModel.Player.SetFrame(curState.StartFrame + extra);
                    }
                } 
                else
                {
                    // A one-shot fire clip ends exactly on its last frame, and the movement clip
                    // then restarts from its first frame.
                    if (curFrame == fireState.EndFrame)
                    {
                        entityModel.IsFiring = false;
                        player.PlayerModel.PlayClipSegment(curState.StartFrame, curState.EndFrame, curState.Loop, curState.LoopLast);
                    }
                }
            }

            //
            // Calculate updated animation using elapsed time or move distance as a basis
            //
            if (player._modelState.SetByTime)
            {
                if (entityModel.IsFiring)
                {
                    AnimationStateTransition fireState = FindWeaponFireState(entityModel.WeaponCode, curState.ThisState);

                    player.PlayerModel.Update((float)gameTime.ElapsedGameTime.TotalSeconds * fireState.RateMultiplier);
                }
                else
                {
                    player.PlayerModel.Update((float)gameTime.ElapsedGameTime.TotalSeconds * curState.RateMultiplier);
                }
            }
            else
            {
                if (entityModel.IsFiring)
                {
                    AnimationStateTransition fireState = FindWeaponFireState(entityModel.WeaponCode, curState.ThisState);

                    player.PlayerModel.UpdateDPos(distToTravel * fireState.RateMultiplier);
                }
                else
                {
                    player.PlayerModel.UpdateDPos(distToTravel * curState.RateMultiplier);
                }
            }
        }
    }
}
