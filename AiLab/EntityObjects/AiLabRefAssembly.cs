namespace AiLab.EntityObjects
{
    /// <summary>
    /// Base class for AI entities. It holds position and rotation, follows paths one voxel at a
    /// time, smooths network updates, and tracks health. Update only runs the state machine and
    /// movement on the client whose ID matches _clientControllerID. Other clients move the entity
    /// through UpdateFromNetwork and UpdatePositionNetwork.
    /// </summary>
    public class EntityBase
    {
        /// <summary>
        /// Start point for network interpolation: the previous target position. On the first
        /// message it is set to the new position itself, so the entity does not slide in from the
        /// origin.
        /// </summary>
        protected Microsoft.Xna.Framework.Vector3 Net_LastPositon;
        protected Microsoft.Xna.Framework.Vector3 Net_TargetPosition;
        protected Microsoft.Xna.Framework.Vector3 Net_LastTargetRotation;
        protected Microsoft.Xna.Framework.Vector3 Net_TargetRotation;
        /// <summary>
        /// Receive times, in local game seconds, of the previous and latest network messages. Their
        /// difference is the time span that UpdatePositionNetwork stretches the interpolation over.
        /// </summary>
        protected double Net_LastUpdateTime;
        protected double Net_ThisUpdateTime;
        /// <summary>
        /// Squared distance. CalculatePath compares it with the squared, height-flattened offset to
        /// the kill target and skips pathing when the target is already inside it.
        /// </summary>
        public float MeleeRangeSq;
        public float RangedRangeSq;

        // The last time you "swung" your weapon. The time at which you will be able to swing again is: LastAttackDelta + AttackSpeedMS
        public double LastAttackDelta = 0.0;
        // You need to set this to true if the attack did some damage
        public bool AttackDidDamage = false;

        /// <summary>
        /// The path being followed. Null means no movement. Every place that drops it calls
        /// Path.ReleasePath before setting it to null.
        /// </summary>
        public AiLab.Pathfinding.Path thePath;
        /// <summary>
        /// CalculatePath sets this, when a path already exists, to three quarters of the estimated
        /// time left on the path. HandleMoveUpdate ends a path at the next node it reaches when
        /// this is zero or less and that step rose or fell by at most one unit.
        /// </summary>
        public float retryDelay; // used for hop when blocked
        /// <summary>
        /// CalculatePath sets this to 1 second when trimming leaves an empty path, and to 2 seconds
        /// when no path was found.
        /// </summary>
        public float errorDelay;

        /// <summary>
        /// Seconds already spent on the current path segment. It is reset to zero each time a
        /// segment is finished and the path advances.
        /// </summary>
        public float thisMoveTimeProgressed;

        public AiLab.EntityObjects.EntityBase.AnimationType CurrentAnimation;
        /// <summary>
        /// Length of the current clip in seconds. HandleMoveUpdate multiplies it by 1000 and
        /// compares it with LastAttackDelta, so the attack animation is held until that point.
        /// </summary>
        protected float _clipLength_sec = 0.0f;
        /// <summary>
        /// Track how long entity is dying.
        /// </summary>
        /// 
        public float DyingTimer;
        /// <summary>
        /// Seconds since cantReach was last emptied. Update clears the list once this reaches 5.
        /// </summary>
        protected float cantReachTimer = 0.0f;

        /// <summary>
        /// Unique ID.
        /// </summary>
        public int _entityID { get; protected set; }
        /// <summary>
        /// Unique id associated with the computer controlling the entity.
        /// Is equal to the player unique id or -1.
        /// </summary>
        public int _clientControllerID { get; set; }
        /// <summary>
        /// Unique ID associated with the user responsible for the entity.
        /// Player ID or -1.
        /// </summary>
        public int _ownerId { get; protected set; }
        /// <summary>
        /// Unique team ID.
        /// </summary>
        public byte _teamId { get; protected set; }
        /// <summary>
        /// Instance type.
        /// </summary>
        public byte _entityType { get; protected set; }

        /// <summary>
        /// Mob behavior.
        /// </summary>
        public AiLab.StateMachines.StateMachineBase _stateMachine { get; protected set; }
        /// <summary>
        /// Mob model.
        /// </summary>
        public Prilerel.GameObjects.WorldAvatar worldAvatar { get; protected set; }

        /// <summary>
        /// Tracked AI location.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 Position { get; protected set; }

        /// <summary>
        /// The direction the entity is facing.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 Rotation { get; protected set; }
        /// <summary>
        /// The direction the entity is facing.
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 TargetRotation { get; protected set; }

        /// <summary>
        /// If true the entity will never attack.
        /// </summary>
        public bool isPassive { get; protected set; }
        /// <summary>
        /// Entities with zero or negative WalkSpeed count as immobile.
        /// </summary>
        public bool isMobile => this.WalkSpeed > 0.0f;

        /// <summary>
        /// Squared distance: 625 is 25 squared.
        /// </summary>
        protected int HostileRangeSq = 625; // 25 tiles
        public int AttackSpeedMS = 2000;
        public float WalkSpeed = 0.8f;
        public float RunSpeed = 5.0f;
        /// <summary>
        /// Units per second used to time each path segment. CalculatePath switches it to RunSpeed
        /// when a chase path is found.
        /// </summary>
        public float currentSpeed = 0.8f;
        public float REPATHDELAYSECONDS = 4.0f;
        public float Health = 10.0f;
        public bool LoopAnimation = true;
        public bool Alive = true;

        /// <summary>
        /// Entities that CalculatePath could not reach. FindKillTarget skips their avatars, and
        /// Update empties the list every 5 seconds so they can be tried again.
        /// </summary>
        protected System.Collections.Generic.List<EntityBase> cantReach = new System.Collections.Generic.List<EntityBase>();

        /// <summary>
        /// Used when the game world initializes a mob in the game world.
        /// So we  know what this mob is.
        /// </summary>
        public Prilerel.GameObjects.WorldAvatarListSnapShot _worldAvatarSnap { get; protected set; }

        public enum AnimationType
        {
            IDLE,
            WALK,
            ATTACK,
            DIE,
            RUN
        }

        /// <summary>
        /// Starts the entity facing Forward with a fresh state machine. The state machine is
        /// created before InitStateMachine sets up its states for this entity.
        /// </summary>
        public EntityBase(Microsoft.Xna.Framework.Vector3 pos)
        {
            Position = pos;
            Rotation = Microsoft.Xna.Framework.Vector3.Forward;
            _stateMachine = new AiLab.StateMachines.StateMachineBase(this);
            // setup the state machines associated with this entity
            AiLab.StateMachines.StateMachineBase.InitStateMachine(this);
            this.Alive = true;
            this.DyingTimer = 0.0f;
            isPassive = false;
            // int.MinValue stands for no controller yet. Update will not run the state machine or
            // movement until AssignClientController sets an ID that matches LifeManager.ClientID.
            this._clientControllerID = int.MinValue;
        }

        /// <summary>
        /// Runs the position constructor first, then assigns the ID, so the state machine setup
        /// happens before _entityID is set.
        /// </summary>
        public EntityBase(int id, Microsoft.Xna.Framework.Vector3 pos) : this(pos)
        {
            this._entityID = id;
        }

        public EntityBase()
            : this(Microsoft.Xna.Framework.Vector3.Zero)
        {

        }

        /// <summary>
        /// Returns the nearest avatar in the current snapshot that is not a bot, is inside the
        /// hostile range, and is not in cantReach. Returns null for passive callers or when nothing
        /// qualifies. The snapshot is the one stored by the latest Update, so Update must have run
        /// at least once.
        /// </summary>
        public static Prilerel.GameObjects.WorldAvatar FindKillTarget(EntityBase caller)
        {
            if (caller.isPassive)
                return null;
            float closestDist = float.MaxValue;
            Prilerel.GameObjects.WorldAvatar bestTarget = null;
            for (int i = 0; i < caller._worldAvatarSnap.Length; ++i)
            {
                Prilerel.GameObjects.WorldAvatar target = caller._worldAvatarSnap.UnsafeAccess(i);
                if (target != null)
                {
                    if (target.Gamer.IsBot == false)
                    {
                        // Maps the avatar back to its entity so it can be checked against
                        // cantReach. Avatars with no entity are never skipped here.
                        EntityBase soul = AiLab.WorldModel.LifeManager.LifeSystem.GetEntityFromWorldAvatar(target);
                        if (soul != null && caller.cantReach.Contains(soul))
                            continue;
                        float distSq = Microsoft.Xna.Framework.Vector3.DistanceSquared(caller.Position, target.Position);
                        // GetHostileRange is compared with a squared distance, so overrides must
                        // return a squared value. With 625, an avatar 20 units away (400)
                        // qualifies and one 30 units away (900) does not.
                        if (distSq < caller.GetHostileRange() && distSq < closestDist)
                        {
                            closestDist = distSq;
                            bestTarget = target;
                        }
                    }
                }
            }
            return bestTarget;
        }

        /// <summary>
        /// The base version throws, so every entity that attacks must override it.
        /// </summary>
        public virtual float GetAttackDamage()
        {
            throw new System.Exception("You forgot to implement GetAttackDamage on your Entity");
        }

        /// <summary>
        /// The base version throws. The override's result is compared with squared distances in
        /// FindKillTarget.
        /// </summary>
        public virtual int GetHostileRange()
        {
            throw new System.Exception("You forgot to implement GetHostileRange on your Entity");
        }

        public virtual void UpdateSound()
        {
        }

        /// <summary>
        /// Adopts the avatar's position, so the AI position starts where the world model is.
        /// </summary>
        public void AttachWorldAvatar(Prilerel.GameObjects.WorldAvatar wa)
        {
            this.worldAvatar = wa;
            Position = wa.Position; // This line just ensures this instance's pos and the prilerel world pos are the same.
        }

        /// <summary>
        /// On the client whose LifeManager.ClientID equals this value, Update runs the state
        /// machine and path movement.
        /// </summary>
        public void AssignClientController(int uniqueId)
        {
            this._clientControllerID = uniqueId;
        }

        protected void SetOwnerID(int ownerId)
        {
            this._ownerId = ownerId;
        }

        protected void SetTeamID(byte teamId)
        {
            this._teamId = teamId;
        }

        /// <summary>
        /// Shared counter. GetNextID increments it before returning, so the first ID handed out is
        /// 1.
        /// </summary>
        public static int LastID = 0;
        public static int GetNextID()
        {
            EntityBase.LastID++;
            return EntityBase.LastID;
        }

        /// <summary>
        /// Updates the AI.
        /// </summary>
        public void Update(Prilerel.GameObjects.WorldAvatarListSnapShot snap)
        {
            // A zero frame time makes the whole update a no-op. The snapshot is not stored, timers
            // do not advance, and death is not processed.
            if (AiLab.WorldModel.LifeManager.LastDTsec == 0.0)
                return;

            // Clears cantReach every 5 seconds of accumulated frame time. For example, at 0.1 s
            // frames it is cleared on the 50th update.
            cantReachTimer += (float)AiLab.WorldModel.LifeManager.LastDTsec;
            if (cantReachTimer >= 5.0f)
            {
                cantReach.Clear();
                cantReachTimer = 0.0f;
            }

            // Stored before the state machine runs, because FindKillTarget reads the snapshot from
            // this property.
            this._worldAvatarSnap = snap;

            // Once health is at or below zero, Die runs exactly once, guarded by Alive. After
            // that, each update only adds to DyingTimer, and no AI or movement runs.
            if (this.Health <= 0.0f)
            {
                if (this.Alive)
                {
                    this.Alive = false;
                    Die();
                }
                DyingTimer += (float)AiLab.WorldModel.LifeManager.LastDTsec;
                return;
            }

            // Only the controlling client computes AI. The state machine runs before movement, so
            // a path it creates in this update is followed in the same frame.
            if (this._clientControllerID == AiLab.WorldModel.LifeManager.ClientID)
            {
                this._stateMachine.Update();
                this.HandleMoveUpdate();
            }
        }

        /// <summary>
        /// Hook called once, from Update, on the first update after health drops to zero or below.
        /// </summary>
        public virtual void Die()
        {

        }

        /// <summary>
        /// Drops the path without changing Position, unlike CancelTarget and ReleasePath.
        /// </summary>
        public void Clean()
        {
            if (thePath != null)
            {
                thePath.ReleasePath();
                thePath = null;
            }
        }

        /// <summary>
        /// Abandons the current chase. It snaps to the centre of the node being walked to, releases
        /// the path, clears the kill target, and puts both action and goal states back to idle.
        /// </summary>
        public void CancelTarget()
        {
            if (thePath != null)
            {
                // Must be read before ReleasePath, since the path is not used after it is
                // released.
                this.Position = thePath.CenteredPosition();
                thePath.ReleasePath();
                thePath = null;
            }
            if (_stateMachine != null)
            {
                _stateMachine.SetKillTarget(null);
                _stateMachine.ChangeActionState(AiLab.StateMachines.ActionStateType.IDLEACTION);
                _stateMachine.ChangeGoalState(AiLab.StateMachines.GoalStateType.IDLE);
            }
            CurrentAnimation = EntityBase.AnimationType.IDLE;
        }

        /// <summary>
        /// Moves the entity along thePath using LastDTsec. Each segment runs from
        /// CenteredPosition(-1) to CenteredPosition(). Time left over after a finished segment
        /// carries into the next one, so one frame can cross several nodes. Afterwards it blends
        /// the facing toward the upcoming segment.
        /// </summary>
        public void HandleMoveUpdate()
        {
            if (this.thePath == null)
            {
                // With no path, an attack animation is kept until LastAttackDelta reaches the clip
                // length in milliseconds. Otherwise the entity goes idle and its facing is
                // flattened onto the horizontal plane.
                if (this.CurrentAnimation == AnimationType.ATTACK
                    && this.LastAttackDelta < _clipLength_sec * 1000.0f)
                    return;
                this.CurrentAnimation = AiLab.EntityObjects.EntityBase.AnimationType.IDLE;
                Microsoft.Xna.Framework.Vector3 rot = Rotation;
                rot.Y = 0;
                if (rot != Microsoft.Xna.Framework.Vector3.Zero)
                    Rotation = Microsoft.Xna.Framework.Vector3.Normalize(rot);
                return;
            }

            // Frame time still to be spent. Each finished segment subtracts its remaining time
            // from this.
            float dt = (float)AiLab.WorldModel.LifeManager.LastDTsec;
            Microsoft.Xna.Framework.Vector3 lastNodePosition = Microsoft.Xna.Framework.Vector3.Zero;
            Microsoft.Xna.Framework.Vector3 currNodePosition = Microsoft.Xna.Framework.Vector3.Zero;
            Microsoft.Xna.Framework.Vector3 heading = Microsoft.Xna.Framework.Vector3.Zero;

            // Loops until the frame time is used up or the path ends. Every exit path sets dt to
            // zero.
            while (dt > 0)
            {
                lastNodePosition = thePath.CenteredPosition(-1);
                currNodePosition = thePath.CenteredPosition();

                // If the node being walked to is no longer walkable, the path is dropped and the
                // entity is put back on the node it came from.
                if (!global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)global::Prilerel.World.World.WORLD.VoxelAt(currNodePosition)])
                {
                    thePath.ReleasePath();
                    thePath = null;
                    Position = lastNodePosition;
                    dt = 0;
                    heading = Microsoft.Xna.Framework.Vector3.Zero;
                    break;
                }

                // Segment vector. Its Y part decides between a level step, a small step up or
                // down, and a jump.
                heading = currNodePosition - lastNodePosition;

                // Segments that change height. Steps of up to 1.01 units get a timed transition
                // with a small hop. Larger changes get a jump whose duration depends only on the
                // height.
                if (heading.Y != 0)
                {
                    // Only horizontal distance sets the time. For example, a step of (1, 1, 0) at
                    // speed 0.8 takes 1.25 s.
                    float dist = (float)System.Math.Sqrt(heading.X * heading.X
                                              + heading.Z * heading.Z);
                    float timeReq = dist / currentSpeed;

                    float timeLeft;

                    // The lerp adds a hop of 0.25 × (0.5 − |0.5 − t|). It is zero at both ends and
                    // peaks at 0.125 units halfway.
                    if (heading.Y <= 1.01f && heading.Y >= -1.01f)
                    {
                        //TRANSITION
                        timeLeft = timeReq - thisMoveTimeProgressed;
                        if (timeLeft > dt)
                        {
                            thisMoveTimeProgressed += dt;
                            float interpolant = thisMoveTimeProgressed / timeReq;
                            Position = Microsoft.Xna.Framework.Vector3.Lerp(lastNodePosition, currNodePosition, interpolant) + new Microsoft.Xna.Framework.Vector3(0f, 0.25f * (0.5f - System.Math.Abs(0.5f - interpolant)), 0f);
                        }
                    }
                    else
                    {
                        //JUMP
                        float jumpTime = (float)System.Math.Sqrt((System.Math.Abs(heading.Y) * 2.0f) / 10.0f);
                        // The jump time is sqrt(2h / 10), the free-fall time over height h with
                        // acceleration 10. For h = 2 that is about 0.632 s. The interpolant is the
                        // square root of progress, so motion is fastest at the start and slows
                        // toward the landing.
                        timeReq = jumpTime;
                        timeLeft = timeReq - this.thisMoveTimeProgressed;
                        if (timeLeft > dt)
                        {
                            this.thisMoveTimeProgressed += dt;
                            float interpolant = (float)System.Math.Sqrt((this.thisMoveTimeProgressed / timeReq));
                            Position = Microsoft.Xna.Framework.Vector3.Lerp(lastNodePosition, currNodePosition, interpolant) + new Microsoft.Xna.Framework.Vector3(0f, 0.25f * (0.5f - System.Math.Abs(0.5f - interpolant)), 0f);
                        }
                    }
                    // When the segment is not done, the whole frame was spent inside it. Otherwise
                    // only the remaining segment time is subtracted, and the loop continues on the
                    // next segment.
                    if (timeLeft > dt)
                    {
                        dt = 0;
                    }
                    else
                    {
                        dt -= timeLeft;
                        thisMoveTimeProgressed = 0.0f;
                        thePath.Next();
                        // && binds tighter than ||. The path ends when it is past its last node,
                        // or when retryDelay is at or below zero and the step just taken rose or
                        // fell by at most one unit. Either way the entity is placed on the node it
                        // just reached.
                        if(thePath.PastEnd() || (this.retryDelay <= 0.0f) && (heading.Y <= 1.0f && heading.Y >= -1.0f))
                        {
                            thePath.ReleasePath();
                            thePath = null;
                            Position = currNodePosition;
                            dt = 0;
                            heading = Microsoft.Xna.Framework.Vector3.Zero;
                        }
                    }
                }
                else
                {
                    // Level segment: plain linear motion. For example, with 1-unit nodes at speed
                    // 5, each segment takes 0.2 s. A 0.5 s frame finishes two segments and spends
                    // 0.1 s in the third.
                    float dist = (float)System.Math.Sqrt(heading.X * heading.X
                                              + heading.Z * heading.Z);
                    float timeReq = dist / currentSpeed;
                    float timeLeft = (timeReq - this.thisMoveTimeProgressed);

                    if (timeLeft > dt)
                    {
                        this.thisMoveTimeProgressed += dt;
                        dt = 0;
                        Position = Microsoft.Xna.Framework.Vector3.Lerp(lastNodePosition, currNodePosition, thisMoveTimeProgressed / timeReq);

                    }
                    else
                    {
                        // The position is not set here. The next loop pass sets it on the
                        // following segment, or the path end places it on the node.
                        dt -= timeLeft;
                        thisMoveTimeProgressed = 0.0f; // cap for garbage prevention
                        thePath.Next();
                        if(thePath.PastEnd() || (this.retryDelay <= 0.0f) && (heading.Y <= 1.0f && heading.Y >= -1.0f))
                        {
                            thePath.ReleasePath();
                            thePath = null;
                            Position = currNodePosition;
                            dt = 0;
                            heading = Microsoft.Xna.Framework.Vector3.Zero;
                        }
                    }
                }
            }

            // Heading is zero when the path ended during this frame, so no direction is derived
            // from it.
            if (heading != Microsoft.Xna.Framework.Vector3.Zero)
                heading = Microsoft.Xna.Framework.Vector3.Normalize(heading); 
            this.TargetRotation = heading;
            if (thePath != null)
            {
                // Blends the current heading with the direction to the next node. The weight is
                // the distance travelled from the previous node. On a level 1-unit step it grows
                // from 0 at the previous node to 1 at the next one.
                int rem = thePath.NodesRemaining();
                if (rem != 0)
                {
                    float weight = Microsoft.Xna.Framework.Vector3.Distance(Position, lastNodePosition);
                    Microsoft.Xna.Framework.Vector3 nextHeading = thePath.CenteredPosition(1) - Position;
                                        
                    if (rem > 1)
                    {
                        // When more than one node remains, the vertical part of the look-ahead
                        // comes from the node two ahead, so the entity turns toward an upcoming
                        // climb or drop early.
                        nextHeading.Y = thePath.CenteredPosition(2).Y - Position.Y;
                    }

                    // this heading is a weighted average of where the avatar 
                    // will be and where it should be. As the avatar moves 
                    // nearer to the next subtarget ("path node") our estimates 
                    // of where the avatar will be naturally improve. The 
                    // secondary heading has a weight of zero when the avatar 
                    // is exactly at the previous subtarget and 
                    // a weight of 1 when we know the avatar has reached the
                    // subtarget.
                    TargetRotation *= (1.0f - weight);
                    TargetRotation += nextHeading * weight;
                }

                // Falls back to Forward because normalizing a zero vector would divide by a zero
                // length.
                if (TargetRotation == Microsoft.Xna.Framework.Vector3.Zero)
                {
                    TargetRotation = Microsoft.Xna.Framework.Vector3.Forward;
                }
                TargetRotation = Microsoft.Xna.Framework.Vector3.Normalize(TargetRotation);

                // Turns 7% of the way toward the target facing on each call, so the turn rate
                // depends on how often this runs.
                this.Rotation = Microsoft.Xna.Framework.Vector3.Lerp(Rotation, TargetRotation, 0.07f);
            }
            else
            {
                // Reached when the path was dropped or finished during this update.
                this.CurrentAnimation = AiLab.EntityObjects.EntityBase.AnimationType.IDLE;
            }
        }

        /// <summary>
        /// Requires a non-null path. Snaps to the centre of the node being walked to, then drops
        /// the path.
        /// </summary>
        public void ReleasePath()
        {
            Position = thePath.CenteredPosition();
            thePath.ReleasePath();
            thePath = null;
        }
        /// <summary>
        /// Update the mob based on client side information.
        /// </summary>
        /// <param name="msg"></param>
        public void UpdateFromNetwork(AiLab.Networking.Mobs.MobUpdateMsg msg)
        {
            // A default target position is taken to mean no message has arrived yet.
            bool firstUpdate = Net_TargetPosition == default(Microsoft.Xna.Framework.Vector3);
            // The previous target becomes the new start, so interpolation continues from where the
            // last one aimed.
            Net_LastPositon = firstUpdate ? msg.Position : Net_TargetPosition;
            Net_LastTargetRotation = firstUpdate ? msg.LeftRightRotation : Net_TargetRotation;
            Net_TargetPosition = msg.Position;
            Net_TargetRotation = msg.LeftRightRotation;
            // Times are shifted before the new one is stored. Their gap is the span
            // UpdatePositionNetwork spreads the motion over.
            Net_LastUpdateTime = Net_ThisUpdateTime;
            Net_ThisUpdateTime = msg.TotalGameTimeSec;
        }
        /// <summary>
        /// Moves the entity between the last two received states, lagging one message behind. For
        /// example, with messages 0.2 s apart and 0.1 s since the latest, the interpolant is 0.1 /
        /// 0.201 ≈ 0.50, the midpoint.
        /// </summary>
        public virtual void UpdatePositionNetwork(Microsoft.Xna.Framework.GameTime gameTime)
        {

            // Does nothing until a network update has arrived.
            if (Net_TargetPosition == default(Microsoft.Xna.Framework.Vector3))
                return;

            double delta = Net_ThisUpdateTime - Net_LastUpdateTime;
            double dtNet = gameTime.TotalGameTime.TotalSeconds - Net_ThisUpdateTime;

            // The added 0.001 keeps the division finite when two messages share a receive time.
            // The clamp holds the entity at the latest target while the next message is late.
            float interpolant = Microsoft.Xna.Framework.MathHelper.Clamp((float)(dtNet / (delta + 0.001f)), 0.0f, 1.0f);

            this.Position = Microsoft.Xna.Framework.Vector3.Lerp(Net_LastPositon, Net_TargetPosition, interpolant);
            this.Rotation = Microsoft.Xna.Framework.Vector3.Lerp(Net_LastTargetRotation, Net_TargetRotation, interpolant);

        }

        public static System.Collections.Generic.List<EntityBase> entityTypes = new System.Collections.Generic.List<EntityBase>();
        /// <summary>
        /// Both Clone overloads throw in the base class, so any entity type that gets cloned must
        /// override them.
        /// </summary>
        public virtual EntityBase Clone(int id, Microsoft.Xna.Framework.Vector3 pos)
        {
            throw new System.Exception("You forgot to implement clone on your Entity");
        }
        public virtual EntityBase Clone()
        {
            throw new System.Exception("You forgot to implement clone on your Entity");
        }
        /// <summary>
        /// The base version reports no hit and leaves the ref outputs unchanged.
        /// </summary>
        public virtual bool Intersect(Microsoft.Xna.Framework.Ray ray, Microsoft.Xna.Framework.Vector3 playerPosition, 
            float rayLength, 
            ref Microsoft.Xna.Framework.Vector3 hitPoint, ref Microsoft.Xna.Framework.Vector3 hitNormal,
    ref Prilerel.Primitive.Animated.BoneIntersectSphere.HitLocation hitLocation)
        {
            // All entities are just bushes on the client.
            return false;
        }

        #region Local Update
        public virtual void TriggerSound(EntityBase.AnimationType aniType)
        {
        }
        public virtual void TriggerSound(string soundType)
        {
        }
        #endregion

        /// <summary>
        /// An empty default box in the base version.
        /// </summary>
        public virtual Microsoft.Xna.Framework.BoundingBox Bounds()
        {
            // All entities are just bushes on the client.
            return default(Microsoft.Xna.Framework.BoundingBox);
        }

        /// <summary>
        /// Health is reduced first, then the goal state decides the reaction. Death itself is
        /// handled by the next Update, which sees health at or below zero. The byte amount limits a
        /// single hit to 0–255.
        /// </summary>
        public void DoDamage(AiLab.WorldModel.LifeManager.DamageType type, byte amount, int attackerID)
        {
            TakeDamage(type, amount);
            HandleDamageReaction(type, amount, attackerID);
        }
        /// <summary>
        /// Starts a chase path toward the state machine's kill target, or, if a path already
        /// exists, only refreshes retryDelay. Requires KillTarget and its worldAvatar to be
        /// non-null when no path exists.
        /// </summary>
        public static void CalculatePath(EntityBase caller)
        {
            AiLab.StateMachines.StateMachineBase stateMachine = caller._stateMachine;
            if (caller.thePath == null)
            {
                // Offset from the target to the caller. Height differences within ±1.5 are
                // ignored, so a target one step up or down counts as level. For example, (3, 1, 4)
                // becomes (3, 0, 4), a squared length of 25.
                Microsoft.Xna.Framework.Vector3 pathDest = caller.Position - stateMachine.KillTarget.worldAvatar.Position;
                if (pathDest.Y >= -1.5f && pathDest.Y <= 1.5f)
                {
                    pathDest.Y = 0.0f;
                }
                float pathLength = pathDest.LengthSquared();
                if (pathLength < stateMachine.Owner.MeleeRangeSq)
                {
                    // close enough
                    return;
                }
                // The path starts at the caller's voxel and ends one voxel below the target's
                // position.
                global::Prilerel.Primitive.Vector3i start = new global::Prilerel.Primitive.Vector3i(caller.Position);

                global::Prilerel.Primitive.Vector3i endPos = new global::Prilerel.Primitive.Vector3i(stateMachine.KillTarget.worldAvatar.Position + Microsoft.Xna.Framework.Vector3.Down);

                // Lowers the goal while the voxel beneath it is walkable, so it sits on top of the
                // first non-walkable voxel. Y is never taken below 1.
                while (endPos.Y > 1 && global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)global::Prilerel.World.World.WORLD.VoxelAt(endPos.X, endPos.Y - 1, endPos.Z)])
                {
                    endPos.Y -= 1;
                }

                // FindPath returns null when nothing is found within its search limit.
                caller.thePath = AiLab.Pathfinding.PathFinder.FindPath(global::Prilerel.World.World.WORLD, start, endPos);
                if (caller.thePath != null)
                {
                    // The first node is the start voxel itself, so the path is advanced once. A
                    // path that is then past its end is dropped.
                    caller.thePath.Next(); //gets our first "real" position

                    if (caller.thePath.PastEnd())
                    {
                        caller.thePath.ReleasePath();
                        caller.thePath = null;
                    }
                    if (caller.thePath != null)
                    {
                        int numRemaining = caller.thePath.NodesRemaining();
                        // When the nodes at offsets numRemaining − 1 and numRemaining lie less
                        // than √3 apart (squared distance under 3), and this is not a fall path,
                        // the path is shortened by one node. If that empties it, errorDelay is set
                        // to 1 s.
                        if (numRemaining >= 0 && !(caller.thePath.isFallPath) && Microsoft.Xna.Framework.Vector3.DistanceSquared(caller.thePath.CenteredPosition(numRemaining - 1), caller.thePath.CenteredPosition(numRemaining)) < 3)
                        {
                            caller.thePath.DecrementPathLength();
                            if (caller.thePath.PastEnd())
                            {
                                caller.thePath.ReleasePath();
                                caller.thePath = null;
                                caller.errorDelay = 1.0f;
                                return;
                            }
                        }
                        // A usable path switches the entity to running, with the run animation and
                        // sound.
                        caller.currentSpeed = caller.RunSpeed;
                        caller.CurrentAnimation = AiLab.EntityObjects.EntityBase.AnimationType.RUN;
                        caller.TriggerSound(AiLab.EntityObjects.EntityBase.AnimationType.RUN);
                    }
                }
                else
                {
                    // MeleeRangeSq is squared, so doubling it marks targets beyond about 1.41
                    // times the melee range. Those are added to cantReach and dropped, and
                    // FindKillTarget ignores them until the list is next cleared.
                    if(pathLength > stateMachine.Owner.MeleeRangeSq*2)
                    {
                        caller.cantReach.Add(stateMachine.KillTarget);
                        stateMachine.SetKillTarget(null);
                    }
                    caller.errorDelay = 2.0f; // too make sure the mobs stay where they are until we find another option
                }
            }
            else
            {
                // NodesRemaining is divided by a float, so the result is fractional. For example,
                // 8 nodes at speed 5 give 8 / 5 × 0.75 = 1.2 s.
                caller.retryDelay = (caller.thePath.NodesRemaining() / caller.currentSpeed) * 0.75f;
            }
        }

        /// <summary>
        /// Only the IDLE goal state reacts to damage here. In any other goal state the damage only
        /// lowers health.
        /// </summary>
        private void HandleDamageReaction(AiLab.WorldModel.LifeManager.DamageType type, byte amount, int attackerID)
        {
            switch (this._stateMachine.GoalState)
            {
                case StateMachines.GoalStateType.IDLE:
                    NeedMachines.States.IdleGoalState.HandleDamageReaction(this, type, amount, attackerID);
                    break;

            }
        }

        /// <summary>
        /// There is no lower bound, so health can go negative. Update treats any value at or below
        /// zero as dead.
        /// </summary>
        private void TakeDamage(AiLab.WorldModel.LifeManager.DamageType type, byte amount)
        {
            this.Health -= amount;
        }

    }
}

namespace AiLab.NeedMachines.Souls
{
    /// <summary>
    /// An entity driven by needs. It holds survival and basic need objects, a separate state
    /// machine exposed as StateManager, and a queue of need actions. It is constructed at
    /// Vector3.One.
    /// </summary>
    public class Soul : AiLab.EntityObjects.EntityBase
    {

        /// <summary>
        /// A second StateMachineBase, created by Initialize. It is separate from the inherited
        /// _stateMachine.
        /// </summary>
        protected AiLab.StateMachines.StateMachineBase _stateManager;
        /// <summary>
        /// Fundamental needs.
        /// </summary>
        public AiLab.NeedMachines.Needs.Need[] SurvivalNeeds => this._survivalNeeds;
        /// <summary>
        /// Needs that emerge after fundamental needs are met.
        /// </summary>
        public AiLab.NeedMachines.Needs.Need[] BasicNeeds => this._basicNeeds;
        public AiLab.StateMachines.StateMachineBase StateManager => _stateManager;
        /// <summary>
        /// Five survival needs take need types 0 to 4. Initialize numbers the six basic needs from
        /// _survivalNeeds.Length upward, giving types 5 to 10.
        /// </summary>
        protected AiLab.NeedMachines.Needs.Need[] _survivalNeeds = new AiLab.NeedMachines.Needs.Need[5];
        protected AiLab.NeedMachines.Needs.Need[] _basicNeeds = new AiLab.NeedMachines.Needs.Need[6];

        /// <summary>
        /// Pending need actions. AddActions can replace this list object, so keep no outside
        /// reference to it.
        /// </summary>
        protected System.Collections.Generic.List<AiLab.EntityObjects.EntityModel.Actions.NeedActions.NeedActionBase> ActionQueue = new System.Collections.Generic.List<AiLab.EntityObjects.EntityModel.Actions.NeedActions.NeedActionBase>();

        public Soul() : base(Microsoft.Xna.Framework.Vector3.One)
        {
            Initialize();
        }

        /// <summary>
        /// Builds new need objects every time it is called, replacing the earlier ones and their
        /// values.
        /// </summary>
        public void Initialize()
        {
            _stateManager = new AiLab.StateMachines.StateMachineBase(this);

            for (int i = 0; i < _survivalNeeds.Length; i++)
            {
                _survivalNeeds[i] = new AiLab.NeedMachines.Needs.SurvivalNeed(this, (AiLab.NeedMachines.Needs.NeedTypes)i);
            }
            for (int i = 0; i < _basicNeeds.Length; i++)
            {
                _basicNeeds[i] = new AiLab.NeedMachines.Needs.BasicNeed(this,
                    (AiLab.NeedMachines.Needs.NeedTypes)(i + this._survivalNeeds.Length));
            }
        }

        /// <summary>
        /// Appends in the given order and keeps duplicates. Copying when the queue is empty means
        /// later changes to the caller's list do not reach the queue.
        /// </summary>
        public void AddActions(System.Collections.Generic.List<AiLab.EntityObjects.EntityModel.Actions.NeedActions.NeedActionBase> actions)
        {
            // When the queue is empty it becomes a copy of the passed list.
            if (ActionQueue.Count == 0)
                ActionQueue = new System.Collections.Generic.List<AiLab.EntityObjects.EntityModel.Actions.NeedActions.NeedActionBase>(actions);
            else
                foreach (AiLab.EntityObjects.EntityModel.Actions.NeedActions.NeedActionBase n in actions)
                    ActionQueue.Add(n);
        }

        /// <summary>
        /// Updates all survival needs, then all basic needs. It takes different parameters from
        /// EntityBase.Update, so calling it does not run the AI or movement update.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime,MachineAIGame.WorldModel.SimulTime polisTime)
        {
            foreach (AiLab.NeedMachines.Needs.Need n in _survivalNeeds)
                n.Update(gameTime, polisTime);
            foreach (AiLab.NeedMachines.Needs.Need n in _basicNeeds)
                n.Update(gameTime, polisTime);
        }

    }
}

namespace AiLab.EntityObjects.EntityModel.Actions.NeedActions
{
    /// <summary>
    /// An action that, on completion, grants need rewards and queues follow-up actions. Duration
    /// defaults to 360.
    /// </summary>
    public class NeedActionBase
    {
        public NeedActionTypes ActionType;
        public int Duration;
        public System.Collections.Generic.List<NeedActionBase> ActionsToQueue = new System.Collections.Generic.List<NeedActionBase>();
        public System.Collections.Generic.List<NeedMachines.Needs.NeedTuple> Rewards = new System.Collections.Generic.List<NeedMachines.Needs.NeedTuple>();
        public System.Collections.Generic.List<EntityObjects.EntityBase> Output = new System.Collections.Generic.List<EntityObjects.EntityBase>();

        public NeedActionBase()
        {
            Duration = 360; // In seconds (6 minutes)
        }

        /// <summary>
        /// GenerateOutput runs for any caller. Rewards and follow-up actions apply only when the
        /// caller is a Soul.
        /// </summary>
        public void OnComplete(EntityObjects.EntityBase caller)
        {
            GenerateOutput();
            if (caller is NeedMachines.Souls.Soul)
            {
                NeedMachines.Souls.Soul s = (NeedMachines.Souls.Soul)caller;
                GrantRewards(s);
                AssignFurtherActions(s);
            }
        }
        /// <summary>
        /// Need types below BASIC_OFFSET index SurvivalNeeds directly. Others index BasicNeeds
        /// after subtracting BASIC_OFFSET, so type BASIC_OFFSET + 2 raises BasicNeeds[2].
        /// </summary>
        protected void GrantRewards(NeedMachines.Souls.Soul caller)
        {
            foreach (NeedMachines.Needs.NeedTuple n in Rewards)
                if ((int)n.NeedType < NeedMachines.Needs.Need.BASIC_OFFSET)
                    caller.SurvivalNeeds[(int)n.NeedType].Value += n.Amount;
                else
                    caller.BasicNeeds[(int)n.NeedType - NeedMachines.Needs.Need.BASIC_OFFSET].Value += n.Amount;
        }
        protected void GenerateOutput()
        {
            foreach (EntityObjects.EntityBase e in Output)
            {
            }
        }
        /// <summary>
        /// Follow-ups go into the soul's queue. If that queue was empty, it becomes a copy of
        /// ActionsToQueue.
        /// </summary>
        protected void AssignFurtherActions(NeedMachines.Souls.Soul caller)
        {
            caller.AddActions(ActionsToQueue);
        }
    }
}

namespace AiLab.EntityObjects.EntityModel.Actions.NeedActions
{
    /// <summary>
    /// Changes only ActionType. Duration stays at the base 360, and the reward and follow-up lists
    /// start empty.
    /// </summary>
    public class EatAction : NeedActionBase
    {
        public EatAction()
        {
            ActionType = NeedActionTypes.EAT;
        }
    }
}

namespace AiLab.Pathfinding
{
    /// <summary>
    /// Voxel A* path search plus a straight-down fall path. The open list, closed list, crumb pool
    /// and neighbour buffer are static and shared, so only one search may run at a time.
    /// </summary>
    public static class PathFinder
    {
        /// <summary>
        /// Order matters to GetAvailableNeighbors: entries 0 and 1 are up and down (1 is the fall
        /// step), and 2 to 5 are the four horizontal steps.
        /// </summary>
        private static global::Prilerel.Primitive.Vector3i[] surrounding = new global::Prilerel.Primitive.Vector3i[6]
        {
            new global::Prilerel.Primitive.Vector3i( 0, 1, 0),
            new global::Prilerel.Primitive.Vector3i( 0,-1, 0),
            new global::Prilerel.Primitive.Vector3i( 0, 0, 1),
            new global::Prilerel.Primitive.Vector3i(-1, 0, 0),
            new global::Prilerel.Primitive.Vector3i( 1, 0, 0),
            new global::Prilerel.Primitive.Vector3i( 0, 0,-1)
        };
        /// <summary>
        /// Pool of reusable crumbs. Searches take crumbs from here and return every crumb they used
        /// before returning.
        /// </summary>
        private static System.Collections.Generic.List<AiLab.Pathfinding.BreadCrumb> freeList = new System.Collections.Generic.List<AiLab.Pathfinding.BreadCrumb>();
        /// <summary>
        /// Ordered by cost, so the cheapest crumb is extracted first.
        /// </summary>
        private static AiLab.Pathfinding.MinHeap openList = new AiLab.Pathfinding.MinHeap(256);
        private static System.Collections.Generic.List<AiLab.Pathfinding.BreadCrumb> closedList = new System.Collections.Generic.List<AiLab.Pathfinding.BreadCrumb>();
        /// <summary>
        /// WALLWEIGHT is the base cost of stepping into a non-walkable voxel, in place of 1.
        /// FALLWEIGHT is added for a step with nothing solid beneath.
        /// </summary>
        public const float WALLWEIGHT = 12.0f;
        public const float FALLWEIGHT = 4.0f;
        private static AiLab.Pathfinding.Neighbor[] _neighbors = new AiLab.Pathfinding.Neighbor[6];
        /// <summary>
        /// Returns a path from start toward end, or null. The search runs from end back to start,
        /// so following each crumb's next link from the start voxel leads toward the end.
        /// </summary>
        public static AiLab.Pathfinding.Path FindPath(global::Prilerel.World.World world, global::Prilerel.Primitive.Vector3i start, global::Prilerel.Primitive.Vector3i end)
        {
            // A walkable voxel under the start means no footing, so the only path offered is a
            // straight drop.
            if (global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt((start.asVector3() + Microsoft.Xna.Framework.Vector3.Down))])
            {
                return FindFallPath(world, start);
            }

            AiLab.Pathfinding.Path ret = FindPathReversed(world, end, start);
            return ret;
        }

        /// <summary>
        /// Reuses a pooled crumb when one exists, re-initialising it at the new position. Otherwise
        /// it allocates a new one.
        /// </summary>
        private static BreadCrumb GetBreadCrumb(global::Prilerel.Primitive.Vector3i pos)
        {
            AiLab.Pathfinding.BreadCrumb toRet = null;
            if (freeList.Count != 0)
            {
                toRet = freeList[freeList.Count - 1]; freeList.RemoveAt(freeList.Count - 1);
                toRet.Init(pos);
                return toRet;
            }
            // failsafe
            toRet = new BreadCrumb(pos);
            return toRet;
        }

        // ASTAR
        private static AiLab.Pathfinding.Path FindPathReversed(global::Prilerel.World.World world, global::Prilerel.Primitive.Vector3i start, global::Prilerel.Primitive.Vector3i end)
        {
            // Here start is the searched-from point and end is the goal. FindPath swaps the
            // caller's order.
            var _current = GetBreadCrumb(start); // a "node" in the pathfinding terminology, though node and "bread crumb" are very interchangable here
            AiLab.Pathfinding.Path ret;

            // Equal ends give a one-node path, and the crumb goes straight back to the pool.
            if (start == end)
            {
                ret = AiLab.Pathfinding.Path.CreatePath(_current, false);
                freeList.Add(_current);
                return ret;
            }

            _current.cost = 0.0f;
            _current.gScore = 0.0f;

            // After 150 expansions the search gives up and returns null, even if a path exists.
            int iters = 0;
            const int max_iters = 150;

            openList.Add(_current);

            while (openList.Count > 0 && iters++ < max_iters)
            {
                _current = openList.ExtractFirst();
                closedList.Add(_current);

                // Fills the shared _neighbors buffer. Only the first avail entries are valid for
                // this crumb.
                int avail = GetAvailableNeighbors(world, _current);
                for (int i = 0; i < avail; i++)
                {
                    var pos = _neighbors[i].pos;

                    bool inClosed = false;
                    // Closed-list membership is a linear scan, so cost grows with the number of
                    // expanded crumbs.
                    for (int j = 0; j < closedList.Count; j++)
                    {
                        if (closedList[j].position == pos)
                        {
                            inClosed = true;
                            break;
                        }
                    }

                    if (!inClosed)
                    {
                        // g is the parent's score plus the step length times its weight. Cost adds
                        // the distance to the goal as the A* estimate. For example, a plain step
                        // from g = 3 gives g = 4.
                        float g = _current.gScore + (_neighbors[i].length * _neighbors[i].weight);
                        // A position already in the open list keeps its first score and parent and
                        // is not re-scored.
                        var inOpen = openList.Find(pos);
                        if (inOpen == null)
                        {
                            inOpen = GetBreadCrumb(pos);
                            inOpen.next = _current;
                            inOpen.gScore = g;
                            inOpen.cost = g + (float)inOpen.position.Distance(end);
                            // The goal is accepted when it is generated, not when it is extracted.
                            // The first crumb to reach it ends the search.
                            if (inOpen.position == end)
                            {
                                // ostensibly complete! :D  just need to build the path
                                var toRet = Path.CreatePath(inOpen, false);
                                freeList.Add(inOpen);
                                // Clear returns open crumbs to the pool, and the loop below
                                // returns the closed ones, leaving all three lists ready for the
                                // next search.
                                openList.Clear(freeList);
                                for (int j = 0; j < closedList.Count; j++)
                                {
                                    freeList.Add(closedList[j]);
                                }
                                closedList.Clear();
                                return toRet;
                            }
                            openList.Add(inOpen);
                        }
                    }
                }
            }
            // no path found ;x
            openList.Clear(freeList);
            for (int j = 0; j < closedList.Count; j++)
            {
                freeList.Add(closedList[j]);
            }
            closedList.Clear();
            return null;
        }

        /// <summary>
        /// Builds a two-node path from start straight down to the lowest walkable voxel above the
        /// first non-walkable one. It is marked as a fall path.
        /// </summary>
        private static AiLab.Pathfinding.Path FindFallPath(global::Prilerel.World.World world, global::Prilerel.Primitive.Vector3i start)
        {
            var start_node = GetBreadCrumb(start); // a "node" in the pathfinding terminology, though node and "bread crumb" are very interchangable here
            start_node.cost = 0.0f;
            start_node.gScore = 0.0f;
            global::Prilerel.Primitive.Vector3i n;
            n = start;
            n.Y -= 1;
            // For example, starting at Y 10 with voxels 9 to 6 walkable and 5 not, the loop stops
            // at 5 and the end node is placed at 6.
            while (global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(n)])
            {
                n.Y -= 1;
            }
            n.Y += 1;
            var end_node = GetBreadCrumb(n);
            start_node.next = end_node;
            var ret = AiLab.Pathfinding.Path.CreatePath(start_node, true);
            freeList.Add(start_node);
            freeList.Add(end_node);
            return ret;
        }

        /// <summary>
        /// Writes neighbours into _neighbors and returns how many it wrote. Entries past the count
        /// keep stale data from earlier calls.
        /// </summary>
        private static int GetAvailableNeighbors(global::Prilerel.World.World world, AiLab.Pathfinding.BreadCrumb current)
        {
            bool below_walkable = global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(current.position.X, current.position.Y - 1, current.position.Z)];
            // A crumb with no footing whose parent is above it has only one neighbour: straight
            // down, at FALLWEIGHT. Mid-fall paths can only keep falling.
            if (below_walkable && current.next != null && current.next.position.Y > current.position.Y)
            {
                _neighbors[0].pos = current.position + surrounding[1];
                _neighbors[0].length = 1.0f;
                _neighbors[0].weight = FALLWEIGHT;
                return 1;
            }
            int j = 0;

            // Up and down are always offered. The cost is 1, or WALLWEIGHT if the voxel is not
            // walkable, plus FALLWEIGHT if that voxel has nothing solid beneath.
            for (int i = 0; i < 2; i++)
            {
                var pos = current.position + surrounding[i];
                bool solid_n = !global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(pos)];
                bool sink_n = global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(pos.X, pos.Y - 1, pos.Z)];

                _neighbors[j].pos = pos;
                _neighbors[j].length = 1.0f;
                _neighbors[j].weight = (solid_n ? WALLWEIGHT : 1.0f) + (sink_n ? FALLWEIGHT : 0.0f);
                j++;
            }

            for (int i = 2; i < 6; i++)
            {
                var pos = current.position + surrounding[i];
                bool solid_n = !global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(pos)];
                // Y is not checked since it is not safe to ever move diagonally on the Y Axis
                bool sink_n = global::Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex.Walkable[(int)world.VoxelAt(pos.X, pos.Y - 1, pos.Z)];

                // Horizontal steps are left out when neither this crumb nor the neighbour has
                // footing.
                if (!below_walkable || !sink_n)
                {
                    _neighbors[j].pos = pos;
                    _neighbors[j].length = 1.0f;
                    // From a supported crumb, a walkable neighbour costs 1 and one over a gap
                    // costs 5. From an unsupported crumb, a supported walkable neighbour costs 5,
                    // and a non-walkable one costs 16.
                    _neighbors[j].weight = (solid_n ? WALLWEIGHT : 1.0f) + (sink_n ? FALLWEIGHT : 0.0f) + (below_walkable ? FALLWEIGHT : 0.0f);
                    j++;
                }
            }

            return j;
        }
    }
}

namespace AiLab.Networking.Mobs
{
    /// <summary>
    /// Message sent when the client gets a position + rotation update from the server.
    /// </summary>
    public class MobUpdateMsg
    {
        /// <summary>
        /// Size breakdown: 4 bytes of ID, 12 bytes for three position floats, and 3 bytes of packed
        /// rotation.
        /// </summary>
        public const int MSGPackLength = (4 + 12 + 3); // used to size the binary packed message buffer.

        public int mobID;
        public Microsoft.Xna.Framework.Vector3 Position;
        /// <summary>
        /// X = Left/Right Y=!
        /// </summary>
        public Microsoft.Xna.Framework.Vector3 LeftRightRotation;
        /// <summary>
        /// Not sent over the network. UnPack fills it from the receiver's own clock.
        /// </summary>
        public double TotalGameTimeSec;
        public MobUpdateMsg()
        {

        }

        /// <summary>
        /// Writes the ID, the position, then three rotation bytes in that order, and UnPack reads
        /// them in the same order.
        /// </summary>
        public static Prilerel.Network.NetworkMessage PackMessage(AiLab.EntityObjects.EntityBase entity)
        {
            Prilerel.IO.DynamicCustomBinaryBuffer buffer = new Prilerel.IO.DynamicCustomBinaryBuffer(MSGPackLength);
            buffer.Write(entity._entityID);
            buffer.Write(entity.Position);
            Microsoft.Xna.Framework.Vector3 normaled_rot = entity.Rotation;
            normaled_rot.Normalize();
            // Each normalized component in −1..1 maps to 0..200. The float-to-byte cast truncates,
            // so 0.707 gives 170 and −0.5 gives 50.
            byte x = (byte)(100 + (normaled_rot.X * 100.0f));
            byte y = (byte)(100 + (normaled_rot.Y * 100.0f));
            byte z = (byte)(100 + (normaled_rot.Z * 100.0f));
            buffer.Write(x);
            buffer.Write(y);
            buffer.Write(z);
            Prilerel.Network.NetworkMessage msg = new Prilerel.Network.NetworkMessage()
            {
                BigEndian = Prilerel.Network.NetworkMessage.EndianNess,
                Code = Prilerel.Network.MobNetCode.MOBUPDATE,
                Buffer = buffer
            };
            return msg;
        }

        public static MobUpdateMsg UnPack(Prilerel.Network.NetworkMessage msg, Microsoft.Xna.Framework.GameTime gameTime)
        {
            Prilerel.IO.DynamicCustomBinaryBuffer buffer = msg.Buffer;
            // Multi-byte values are byte-swapped when the sender's endianness differs from the
            // local one. The single rotation bytes need no swap.
            bool mirror = (msg.BigEndian != Prilerel.Network.NetworkMessage.EndianNess);
            int mobId = buffer.ReadInt32(mirror);
            Microsoft.Xna.Framework.Vector3 position = buffer.ReadVector3(mirror);
            byte x = buffer.ReadByte();
            byte y = buffer.ReadByte();
            byte z = buffer.ReadByte();
            // Reverses the byte mapping with a step of 0.01. For example, 170 decodes to 0.70. The
            // result is not re-normalized.
            MobUpdateMsg m = new MobUpdateMsg()
            {
                mobID = mobId,
                Position = position,
                LeftRightRotation = new Microsoft.Xna.Framework.Vector3(((float)x - 100.0f) / 100.0f, ((float)y - 100.0f) / 100.0f, ((float)z - 100.0f) / 100.0f),
                TotalGameTimeSec = gameTime.TotalGameTime.TotalSeconds
            };
            return m;
        }
    }
    /// <summary>
    /// Message sent when the server says a mob is hitting a player.
    /// </summary>
    public class MobHitPlayer
    {
        /// <summary>
        /// 4 bytes of damage float plus 4 bytes of player ID, written and read in that order.
        /// </summary>
        public const int MSGPackLength = (4 + 4); // used to size the binary packed message buffer.
        public float damage;
        public int playerUID;
        public MobHitPlayer()
        {
        }

        public static Prilerel.Network.NetworkMessage PackMessage(float damage, int playerUID)
        {
            Prilerel.IO.DynamicCustomBinaryBuffer buffer = new Prilerel.IO.DynamicCustomBinaryBuffer(MSGPackLength);
            buffer.Write(damage);
            buffer.Write(playerUID);
            Prilerel.Network.NetworkMessage msg = new Prilerel.Network.NetworkMessage()
            {
                BigEndian = Prilerel.Network.NetworkMessage.EndianNess,
                Code = Prilerel.Network.MobNetCode.MOB_HITPLAYER,
                Buffer = buffer
            };
            return msg;
        }

        /// <summary>
        /// Reads the fields in the same order PackMessage writes them, swapping bytes when
        /// endianness differs.
        /// </summary>
        public static MobHitPlayer UnPack(Prilerel.Network.NetworkMessage msg)
        {
            Prilerel.IO.DynamicCustomBinaryBuffer buffer = msg.Buffer;
            bool mirror = (msg.BigEndian != Prilerel.Network.NetworkMessage.EndianNess);
            float damage = buffer.ReadFloat(mirror);
            int playerUId = buffer.ReadInt32(mirror);
            MobHitPlayer m = new MobHitPlayer()
            {
                damage = damage,
                playerUID = playerUId
            };
            return m;
        }
    }
}
