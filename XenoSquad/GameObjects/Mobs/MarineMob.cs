/*
 * Runs a marine-style mob: activation and targeting, firing, patrol or pursuit movement with hop
 * and jetpack recovery, drawing and death. UpdateActivationState picks the target avatar and
 * refreshes _distanceToTarget and _directionToTarget, which Update, TryToShoot and TryToMove then
 * read. Each Update counts down its timers, tries to shoot first, and only then decides whether to
 * move. TryToMove either pursues the agro direction or follows the patrol route, and flags a hop
 * when the mob barely moved. The constructor has to build the model before Setup runs, because
 * Setup casts PlayerModel to PlayerModel_Marine.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Prilerel.GameObjects;
using Prilerel.Primitive.Models;
using Prilerel;
using PrilerelContentProcesser;
using Prilerel.World;
using Prilerel.Bullets;
using Prilerel.Mobs;
using Prilerel.Items;
using Prilerel.Primitive.Animated;
using static Prilerel.Primitive.Animated.BoneIntersectSphere;
using Prilerel.Helpers;
using Prilerel.Maps;
using Prilerel.Primitive;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Models;
using XenoSquad.GameWorld;
using XenoSquad.ClassSystem;


namespace XenoSquad.GameObjects.Mobs
{
    /// <summary>
    /// Mob whose stats, weapon, patrol route and activation box come from a
    /// MarineMobDefinitionTemplate; the public read-only properties below read straight from that
    /// template on each access.
    /// </summary>
    public class MarineMob : Mob
    {
        /// <summary>
        /// Distance, in world units, inside which an agroed mob stops advancing, a position target
        /// counts as reached, and TryToMove does not flag a hop for barely moving.
        /// </summary>
        private const float AgroedNearEnoughDistance = 5.0f;

        protected MarineMobDefinitionTemplate _marineMobTemplate;

        /// <summary>
        /// Index into PatrolPoints of the point being walked to; it wraps modulo the point count
        /// unless the route is one-time.
        /// </summary>
        private Int32 _patrolIndex;

        /// <summary>
        /// Set when a one-time route reaches its last point; after that UpdatePatrolPoints returns
        /// false and full-jetpack climbing toward the patrol end stops.
        /// </summary>
        private Boolean _routeComplete;

        /// <summary>
        /// Each place in this class that sets one of these two flags true sets the other false, so
        /// at most one is true; UpdateActivationState reads them to decide whether a position
        /// target is still being chased.
        /// </summary>
        private Boolean IsTargetingAvatar = false;
        private Boolean IsTargetingPosition = false;

        /// <summary>
        /// Avatar to shoot at; it is set on activation or by AgroeOnTarget, and
        /// UpdateActivationState does not clear it when the mob deactivates.
        /// </summary>
        private WorldAvatar _currentTarget;

        /// <summary>
        /// Countdowns in seconds that Update decrements every frame; a shot is only attempted once
        /// _fireDelay is at or below zero, and movement is skipped while _moveDelay is above zero.
        /// </summary>
        private Single _fireDelay;
        private Single _moveDelay;

        /// <summary>
        /// TryToMove sets _startJump when the mob barely moved; on its next pass it either issues a
        /// hop or escalates. _midJump then blocks new stuck detection until a frame with no
        /// vertical movement.
        /// </summary>
        private Boolean _startJump;
        private Boolean _midJump;

        /// <summary>
        /// Positions where the last hop and the last jetpack burst started; a squared distance
        /// below 1 from them means that attempt did not get the mob free.
        /// </summary>
        private Vector3 _lastJumpPoint = Vector3.Zero;
        private Vector3 _lastJetPoint = Vector3.Zero;

        private Boolean _seeking;
        /// <summary>
        /// _isRunning makes patrol movement use RunSpeed and lengthens jetpack bursts.
        /// _highAlertScanTime holds the seconds of alert left; while it is positive Update scans
        /// for the target about twice a second.
        /// </summary>
        private Boolean _isRunning;
        private Single _highAlertScanTime;

        /// <summary>
        /// MaxValue and Forward are the values for no target; UpdateActivationState and
        /// UpdatePatrolPoints refresh them.
        /// </summary>
        private Single _distanceToTarget = Single.MaxValue;
        private Vector3 _directionToTarget = Vector3.Forward;

        /// <summary>
        /// _jetPackBurst is the remaining thrust time in seconds, and _jetStrength is the thrust
        /// passed to AdjustJetpackThrust while that time is positive.
        /// </summary>
        private Single _jetPackBurst;
        private Single _jetStrength;
        /// <summary>
        /// _currentPositionTarget comes from AgroeOnTargetPosition; _patrolEndTarget is the last
        /// patrol point, possibly jittered by Setup.
        /// </summary>
        private Vector3 _currentPositionTarget = Vector3.Zero;
        private Vector3 _patrolEndTarget = Vector3.Zero;

        /// <summary>
        /// Neck bone that Jetpack.EmitJetPackEffects takes as the anchor for the jetpack effects.
        /// </summary>
        private Bone jetPack;

        /// <summary>
        /// Counts stuck passes where both a hop and a jetpack burst failed; more than 10 makes the
        /// mob kill itself. Any pass with enough movement resets it to 0.
        /// </summary>
        private Int32 _aiFrustrationLevel;

        public Int32 WeaponId { get { return _marineMobTemplate.WeaponId; } }
        public Int32 BulletId { get { return _marineMobTemplate.BulletId; } }

        public Single ActivationRadius_XZ { get { return _marineMobTemplate.ActivationRadius_XZ; } }
        public Single ActivationDist_Y_Down { get { return _marineMobTemplate.ActivationDist_Y_Down; } }
        public Single ActivationDist_Y_Up { get { return _marineMobTemplate.ActivationDist_Y_Up; } }

        public Boolean FullPursuit { get { return _marineMobTemplate.FullPursuit; } }

        public Boolean IsFullJetpack { get { return _marineMobTemplate.IsFullJetpack; } }

        public Boolean PositionAgroRouteInstead { get { return _marineMobTemplate.PositionAgroRouteInstead; } }

        public Vector3[] PatrolPoints { get { return _marineMobTemplate.PatrolPoints; } }
        public Boolean IsOneTimeRoute { get { return _marineMobTemplate.IsOneTimeRoute; } }
        public Boolean RandomizeEndPoint { get { return _marineMobTemplate.RandomizeEndPoint; } }

        /// <summary>
        /// Created in Setup and set to null in ImplementDeath, so code that can run after death
        /// must null-check it, as StopAnimationsAndSounds does.
        /// </summary>
        public RangeWeapon Weapon { get; set; }


        /// <summary>
        /// Order matters here: InitializeModel creates the PlayerModel_Marine that Setup casts, and
        /// the controller must exist before its camera is shared with the mob.
        /// </summary>
        public MarineMob(MarineMobDefinitionTemplate template, Int32 uniqueId)
            : base(template, uniqueId)
        {
            _marineMobTemplate = template;

            AnimatedModel animModel = BaseModel.GetModel("XENO_MARINE") as AnimatedModel;

            InitializeModel(animModel);

            // The controller starts at the template's StationPoint; sharing its camera means
            // SetCameraRotations steers the controller's facing too.
            _playerController = new MobPlayerController(_marineMobTemplate.StationPoint, this);
            base.Camera = _playerController.Camera;
            this.Camera.LookVector = Vector3.Forward;

            this.Setup();
        }

        private void Setup()
        {
            HitPoints = _marineMobTemplate.StartingHitPoints;

            // The template's WeaponId must produce a RangeWeapon, because the cast result is used
            // at once; the weapon is then bound to this mob and loaded with the template's bullet.
            Weapon = ItemFactory.GetItem(_marineMobTemplate.WeaponId) as RangeWeapon;
            Weapon.SetOwner(this);
            Weapon.Setup();
            Weapon.LockNLoad(_marineMobTemplate.BulletId);

            // Equipment is a bit mask: bit 1 ORed with the armor, helmet and weapon codes. Die
            // rebuilds the same mask without the weapon code.
            Int64 equipCode = 1 | LoadOut.GetEquipmentCode(_marineMobTemplate.ArmorId)
                | LoadOut.GetEquipmentCode(_marineMobTemplate.HelmetId) 
                | Weapon.EquipmentCode;
            (this.PlayerModel as PlayerModel_Marine).SetEquipment( equipCode );

            // With RandomizeEndPoint on a one-time route, X and Z of the end point each shift by
            // -4 + NextDouble*8, a value in [-4, 4); for example NextDouble 0.25 gives -2.
            if (PatrolPoints.Length > 0)
            {
                _patrolEndTarget = PatrolPoints[PatrolPoints.Length - 1];
                if (RandomizeEndPoint && IsOneTimeRoute)
                {
                    _patrolEndTarget = PatrolPoints[PatrolPoints.Length - 1];
                    _patrolEndTarget.X += -4.0f + (Single)(GlobalHelpers.GlobalRandom.NextDouble() * 8.0);
                    _patrolEndTarget.Z += -4.0f + (Single)(GlobalHelpers.GlobalRandom.NextDouble() * 8.0);
                }
            }

        }

        /// <summary>
        /// Wraps the model, starts its first clip, shows the body and the first helmet, and hides
        /// every other listed mesh; Setup then applies the equipment mask.
        /// </summary>
        private void InitializeModel(AnimatedModel model)
        {
            this.PlayerModel = new PlayerModel_Marine(model);
            this.PlayerModel.setAnimationModel(this.PlayerModel, this.PlayerModel.Clips[0]);

            this.PlayerModel.SetMeshVisibility("Body", true);
            this.PlayerModel.SetMeshVisibility("Jump_pack", false);

            this.PlayerModel.SetMeshVisibility("Helmet_01", true);
            this.PlayerModel.SetMeshVisibility("Helmet_02", false);
            this.PlayerModel.SetMeshVisibility("Helmet_03", false);

            this.PlayerModel.SetMeshVisibility("Armor_01_R", false);
            this.PlayerModel.SetMeshVisibility("Armor_02_R", false);
            this.PlayerModel.SetMeshVisibility("Armor_03_R", false);
            this.PlayerModel.SetMeshVisibility("Armor_01_L", false);
            this.PlayerModel.SetMeshVisibility("Armor_02_L", false);
            this.PlayerModel.SetMeshVisibility("Armor_03_L", false);

            this.PlayerModel.SetMeshVisibility("Power_fist", false);
            this.PlayerModel.SetMeshVisibility("Battle_claw", false);
            this.PlayerModel.SetMeshVisibility("Chain_sword", false);

            this.PlayerModel.SetMeshVisibility("Pistol_01", false);
            this.PlayerModel.SetMeshVisibility("Pistol_02", false);
            this.PlayerModel.SetMeshVisibility("Spear", false);
            this.PlayerModel.SetMeshVisibility("Rifle", false);
            this.PlayerModel.SetMeshVisibility("Machine_gun", false);
            this.PlayerModel.SetMeshVisibility("Shotgun", false);
            this.PlayerModel.SetMeshVisibility("Sniper", false);
            this.PlayerModel.SetMeshVisibility("Grenade_launcher", false);
            this.PlayerModel.SetMeshVisibility("Flamethrower", false);
            this.PlayerModel.SetMeshVisibility("Rocket_launcher", false);
            this.PlayerModel.SetMeshVisibility("Energy_weapon", false);
            this.PlayerModel.SetMeshVisibility("Shield_3_4", false);
            this.PlayerModel.SetMeshVisibility("Hammer", false);
            this.PlayerModel.SetMeshVisibility("Shield_1_2", false);
            this.PlayerModel.SetMeshVisibility("Axe", false);
            this.PlayerModel.SetMeshVisibility("Sword_01", false);

            Int32 mark = 0;
            // FindBone takes a running counter by reference; the bone it returns anchors the
            // jetpack effects.
            this.jetPack = this.PlayerModel.FindBone("Bip01_Neck", ref mark);
        }

        /// <summary>
        /// Only the first avatar in range that is neither a mob nor an observer counts. The result
        /// is true only when the mob switches between active and inactive. While already active, it
        /// refreshes the distance and direction but keeps _currentTarget.
        /// </summary>
        public override Boolean UpdateActivationState(Prilerel.GameObjects.WorldAvatarListSnapShot avatars)
        {
            for (int i = 0; i < avatars.Length; i++)
            {
                WorldAvatar avatar = avatars.UnsafeAccess(i);
                if (!avatar.IsMob && !avatar.IsObserver && InActivationRange(avatar.Position))
                {
                    var deltaP = (avatar.Position - this.Position);
                    _distanceToTarget = deltaP.Length();
                    // The 0.01 floor avoids dividing by zero when the avatar sits on the mob; at
                    // distance 0 the direction becomes the zero vector.
                    _directionToTarget = deltaP / Math.Max(0.01f, _distanceToTarget);
                    if (!IsActive)
                    {
                        IsAgroed = false;
                        IsActive = true;
                        _currentTarget = avatar;
                        IsTargetingAvatar = true;
                        IsTargetingPosition = false;
                        return true;
                    }
                    else
                    {
                        // While chasing a position, distance and direction are recomputed on the
                        // horizontal plane toward that position and override the avatar values
                        // just computed.
                        if (IsTargetingPosition)
                        {
                            deltaP = (_currentPositionTarget - this.Position);
                            deltaP.Y = 0;
                            _distanceToTarget = deltaP.Length();
                            // Inside 5 units the position target is done: the mob switches to the
                            // avatar when seeking, and otherwise drops agro unless it is already
                            // targeting the avatar.
                            if (_distanceToTarget <= AgroedNearEnoughDistance)
                            {
                                IsTargetingPosition = false;
                                if (_seeking)
                                {
                                    IsTargetingAvatar = true;
                                }
                                else if (!IsTargetingAvatar)
                                {
                                    IsAgroed = false;
                                }
                            }
                            else
                            {
                                _directionToTarget = deltaP / Math.Max(0.01f, _distanceToTarget);
                            }
                        }
                        return false;
                    }
                }
            }
            // No qualifying avatar is in range, so an active mob goes back to its no-target values
            // and reports the change.
            if (IsActive)
            {
                _distanceToTarget = Single.MaxValue;
                _directionToTarget = Vector3.Forward;
                IsActive = false;
                IsAgroed = false;
                IsTargetingAvatar = false;
                IsTargetingPosition = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares squared horizontal distance with the squared radius, so no square root is
        /// needed. For radius 20, an offset of (12, y, 16) gives 144 + 256 = 400, which is not
        /// below 400, so it is out. The signed vertical offset must also lie within
        /// [ActivationDist_Y_Down, ActivationDist_Y_Up] inclusive.
        /// </summary>
        public override Boolean InActivationRange(Vector3 testPosition)
        {
            Vector3 deltaP;
            Single deltaY;
            Single dist;

            deltaP = testPosition - this.Position;
            deltaY = deltaP.Y;
            deltaP.Y = 0;

            dist = deltaP.LengthSquared();
            
            if (dist < (ActivationRadius_XZ * ActivationRadius_XZ) && 
                deltaY >= _marineMobTemplate.ActivationDist_Y_Down &&
                deltaY <= _marineMobTemplate.ActivationDist_Y_Up)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null target is ignored and changes nothing.
        /// </summary>
        public override void AgroeOnTarget(WorldAvatar target)
        {
            if (target != null)
            {
                _currentTarget = target;
                IsAgroed = true;
                IsTargetingAvatar = true;
                IsTargetingPosition = false;
            }
        }

        /// <summary>
        /// Immobile mobs only get the 30-second alert. With PositionAgroRouteInstead and zero
        /// frustration, the mob keeps its route but runs. Otherwise it agroes on the position.
        /// TryToMove calls this with frustration above zero, so its random escape point always
        /// takes the position branch.
        /// </summary>
        public override void AgroeOnTargetPosition(Vector3 targetPosition)
        {
            if (IsMobile)
            {
                if (PositionAgroRouteInstead && _aiFrustrationLevel == 0)
                {
                    _isRunning = true;
                }
                else
                {
                    IsAgroed = true;
                    IsTargetingAvatar = false;
                    IsTargetingPosition = true;
                    _currentPositionTarget = targetPosition;
                }
            }
            _highAlertScanTime = 30.0f;
        }

        public override void ResetAgro()
        {
            IsTargetingAvatar = false;
            IsTargetingPosition = false;
            IsAgroed = false;
            _seeking = false;
            _highAlertScanTime = 0.0f;
        }

        /// <summary>
        /// ResetAgro zeroes the scan time, so the new scan time has to be set after it.
        /// </summary>
        private void ReverToHighAlert(Single scanTime)
        {
            if (PositionAgroRouteInstead)
            {
                _isRunning = true;
            }
            ResetAgro();
            _highAlertScanTime = scanTime;
        }



        /// <summary>
        /// Inactive mobs are not drawn. The world matrix applies scale, then facing rotation, then
        /// a translation relative to the camera position, with the model shifted by 1.5 times the
        /// mob's Down vector.
        /// </summary>
        public override void Draw(Camera camera, GameTime gameTime)
        {
            if (!IsActive) return;

            XenoSquadWorld world = XenoSquadWorld.XenoSquadGameWorld;

            Vector3 mobCenter = this.Down;
            Vector3 offset = Vector3.Transform(new Vector3(0, 0.1f, 0.0f), camera.cameraRotation);
            Vector3 camReflectDir = Vector3.Normalize(camera.LookVector + this.Down * 0.2f);

            Single lightRadius;
            Vector4 lightColor;

            lightColor = PrilerelPlayer.GetLightColor(out lightRadius);

            Vector3 pOffset = mobCenter * 1.5f;

            Matrix dirRotMtx = DirectionCodeDecoder.GetRenderRotMatrix(Camera.LookVector, this.Down);

            Matrix objectMtx = Matrix.CreateScale(this.PlayerModel.ScaleNorm)
                * dirRotMtx
                * Matrix.CreateTranslation(this.Position - camera.position + pOffset);

            // The texture is chosen by team, so TeamId must index into MarineTeamTextures.
            this.PlayerModel.m_texture = GameModels.MarineTeamTextures[(Int32)this.TeamId];

            this.PlayerModel.Draw(camera, objectMtx,
                world.SunDir,
                world.SunLevel(this.Position),
                camReflectDir,
                offset,
                lightColor,
                lightRadius,
                world.LightLevel(this.Position),
                world.Brightness);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // PrevPosition is recorded before any movement so TryToMove can measure how far this
            // frame moved the mob.
            this.PrevPosition = this.Position;

            this._highAlertScanTime -= (Single)gameTime.ElapsedGameTime.TotalSeconds;
            this._fireDelay -= (Single)gameTime.ElapsedGameTime.TotalSeconds;
            this._moveDelay -= (Single)gameTime.ElapsedGameTime.TotalSeconds;

            // A dead mob only advances its death timer and the controller, so physics still runs
            // on the body.
            if (Dead)
            {
                DeadDT += (Single)gameTime.ElapsedGameTime.TotalSeconds;
                this._playerController.Update(gameTime);
            }
            else
            {
                Boolean skipMovement = _moveDelay > 0.0f;

                //Fire first then decide on movement
                if (_currentTarget != null && !IsPassive && _fireDelay <= 0.0f)
                {
                    
                    // Line of sight is tested out to the larger of the weapon range and the
                    // template attack range.
                    Boolean lineOfSite = this.LineOfSite(_currentTarget.Position,
                        Math.Max(Weapon.WeaponRange, _marineMobTemplate.AttackRange));
                    
                    if (lineOfSite)
                    {

                        // A shot keeps the mob in place this frame and forces agro on the avatar.
                        // Seeing the target inside AttackRange without shooting also agroes it.
                        if (TryToShoot())
                        {
                            skipMovement = true;
                            IsAgroed = true;
                            IsTargetingAvatar = true;
                            IsTargetingPosition = false;
                        }
                        else if (_distanceToTarget < AttackRange)
                        {
                            IsAgroed = true;
                            IsTargetingAvatar = true;
                            IsTargetingPosition = false;
                        }
                    }
                    else if (_highAlertScanTime <= 0.0f && IsAgroed)
                    {
                        ReverToHighAlert(30.0f);
                    }

                    if (_highAlertScanTime > 0.0f && !skipMovement)
                    {
                        // The scan runs only when doubled scan time crosses a whole number during
                        // this frame, which is about twice a second. For example, a previous time
                        // of 10.52 with dt 0.04 gives floor 21 versus floor 20, so it scans.
                        if (lineOfSite && !IsAgroed && 
                            (Int32)((_highAlertScanTime + (Single)(gameTime.ElapsedGameTime.TotalSeconds)) * 2) != (Int32)(_highAlertScanTime*2))
                        {
                            if (ScanForTargetPlayer(_currentTarget))
                            {
                                AgroeOnTarget(_currentTarget);
                                _highAlertScanTime = 0.0f;
                            }
                        }
                    }

                    // The delay is set after every attempt, whether it hit or not. For example,
                    // reset 0.5, min 1, max 3 and random 0.5 give 0.5 + 1 + 2*0.5 = 2.0 seconds.
                    _fireDelay = Weapon.ActivationResetTimeS + _marineMobTemplate.AttackSpeedDelayMin +
                        (_marineMobTemplate.AttackSpeedDelayMax - _marineMobTemplate.AttackSpeedDelayMin) * (Single)GlobalHelpers.GlobalRandom.NextDouble();
                    // After shooting, movement pauses for the same delay; continuous-fire weapons
                    // pause at least 0.15 seconds.
                    if (skipMovement)
                    {
                        _moveDelay = _fireDelay;
                        if (Weapon.ContinuousFiring)
                        {
                            _moveDelay = Math.Max(0.15f, _fireDelay);
                        }
                    }
                }

                // FullPursuit or an active jetpack lets the mob move even while paused for
                // shooting; otherwise only the controller's physics advances.
                if (IsMobile && (!skipMovement || this.FullPursuit || this._playerController.IsJetPacking))
                {
                    TryToMove(gameTime);
                }
                else 
                {
                    this._playerController.Update(gameTime);
                }
            }

            this.UpdateAnimatedModel(gameTime);
            MiniMapActiveDT = Math.Max(0, MiniMapActiveDT - (Single)gameTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// Needs sight to the target's position, then two of three extra probes to pass: one offset
        /// by the current target's Down vector, and two offset one unit either way along the
        /// horizontal axis less aligned with the line to the target.
        /// </summary>
        protected Boolean ScanForTargetPlayer(WorldAvatar targetPlayer)
        {
            if (targetPlayer == null)
            {
                return false;
            }
            Vector3 deltaP = targetPlayer.Position - this.Position;

            if (this.LineOfSite(targetPlayer.Position, _marineMobTemplate.AttackRange))
            {
                Boolean topFlag = this.LineOfSite(targetPlayer.Position + _currentTarget.Down, _marineMobTemplate.AttackRange);

                deltaP.X = Math.Abs(deltaP.X);
                deltaP.Z = Math.Abs(deltaP.Z);
                if (deltaP.X > deltaP.Z)
                { deltaP.X = 0; deltaP.Z = 1; }
                else
                { deltaP.X = 1; deltaP.Z = 0; }

                Boolean side1 = this.LineOfSite(targetPlayer.Position + deltaP, _marineMobTemplate.AttackRange);
                Boolean side2 = this.LineOfSite(targetPlayer.Position - deltaP, _marineMobTemplate.AttackRange);

                if ( (side1 && side2) || (side1 && topFlag) || (side2 && topFlag) )
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Expects a non-null _currentTarget. It shoots only when the target is alive, within
        /// attack range or the mob is agroed, and within weapon range. Weapons with a reset time
        /// under 0.2 seconds start continuous firing; others play one fire animation. The bullet
        /// leaves from the eye position toward the target.
        /// </summary>
        protected Boolean TryToShoot()
        {
            Boolean shot = false;

            if (!IsPassive && !_currentTarget.Dead)
            {

                if (_distanceToTarget < _marineMobTemplate.AttackRange || IsAgroed)
                {
                    if (_distanceToTarget < Weapon.WeaponRange)
                    {
                        Vector3 lookVec = Vector3.Normalize(_currentTarget.Position - this.Position);
                        SetCameraRotations(lookVec);

                        Weapon.SetNetworkToolTip(this);
                        Weapon.AccuracyAdjustment = _marineMobTemplate.BaseAccuracyAdust;
                        if (Weapon.ActivationResetTimeS < 0.2f)
                        {
                            Weapon.StartFiring();
                        }
                        else
                        {
                            this.PlayerModel.FireOnce(Weapon.EquipmentCode);
                        }

                        Weapon.ImpFire(Weapon.Clip.Bullet, Weapon, this, Weapon.ToolTip,
                            this.EyePosition, lookVec, 0, XenoSquadWorld.XenoSquadGameWorld);

                        // Keeps the mob marked on the minimap for 3 seconds after each shot.
                        this.MiniMapActiveDT = 3.0f;
                        
                        shot = true;
                        return shot;
                    }
                }

                // If the target is out of range the weapon stops; if the mob is passive or the
                // target is dead, it stops only when the fire sound loops.
                Weapon.StopFiring();
            }
            else if (Weapon.FireSoundIsLooped)
            {
                Weapon.StopFiring();
            }

            return shot;
        }
        /// <summary>
        /// Handles a pending hop first, then falling and jetpack thrust, then steers by agro or
        /// patrol, applies full-jetpack climbing, runs the controller, and finally checks whether
        /// the mob is stuck.
        /// </summary>
        protected void TryToMove(GameTime gameTime)
        {
            Single ellapsedTime = (Single)gameTime.ElapsedGameTime.TotalSeconds;

            if (this._startJump)
            {
                // Still within 1 unit of the last hop's start means the hop failed. If the last
                // jet burst also failed, frustration rises; otherwise a jetpack burst of 3 seconds
                // starts, or 4 when running or agroed, at strength 2.5.
                if (Vector3.DistanceSquared(this._lastJumpPoint, this.Position) < 1.0f)
                {
                    _startJump = false;
                    _midJump = false;
                    if (Vector3.DistanceSquared(this._lastJetPoint, this.Position) < 1.0f)
                    {
                        _aiFrustrationLevel++;
                        if (_aiFrustrationLevel > 10)
                        {
                            Suicide();
                            return;
                        }
                        //Rotate new target point a bit.
                        Single rads = MathHelper.ToRadians((Single)(GlobalHelpers.GlobalRandom.NextDouble() * 360.0));
                        Vector3 offset = this.LookVector;
                        offset.Y = 0.001f;
                        offset.Normalize();
                        offset = Vector3.Transform(offset, Matrix.CreateRotationY(rads));
                        AgroeOnTargetPosition(this.Position + 5.0f * 3.0f * offset);
                    }
                    else
                    {
                        _jetPackBurst = 3.0f;
                        if (_isRunning || this.IsAgroed)
                        {
                            _jetPackBurst += 1.0f;
                        }
                        _lastJetPoint = this.Position;
                        _jetStrength = 2.5f;
                    }
                }
                else
                {
                    // A first stuck pass issues a hop: forward at run speed plus 2.5 upward. It
                    // records where the hop started so the next stuck pass can tell whether it
                    // helped.
                    SetCameraRotations(_directionToTarget);
                    _directionToTarget.Y = 0.0f;

                    _lastJumpPoint = this.Position;
                    this._playerController.SetMoveVector_Mob(ellapsedTime * _marineMobTemplate.RunSpeed * this.Forward + Vector3.Up * 2.5f);
                    this._playerController.Update(gameTime);
                    _startJump = false;
                    _midJump = true;
                    return;
                }

            }
            
            // Falling faster than 8 units per second triggers a short braking burst of 0.25
            // seconds at strength 1.
            if (this._playerController.Velocity.Y < -8.0f)
            {
                _jetPackBurst = 0.25f;
                _jetStrength = 1.0f;
            }

            // When the burst runs out, thrust is zeroed once; after that the negative value skips
            // this block. For example, 0.25 with dt 0.1 gives 0.15 and 0.05 with thrust, then
            // -0.05 cuts it.
            if (_jetPackBurst >= 0.0f)
            {
                _jetPackBurst -= ellapsedTime;

                if (_jetPackBurst <= 0.0f)
                {
                    this._playerController.AdjustJetpackThrust(0, 0.0f);
                }
                else
                {
                    this._playerController.AdjustJetpackThrust(_jetStrength, ellapsedTime);
                    Jetpack.EmitJetPackEffects(this, jetPack, gameTime);
                }
            }

            if (IsAgroed)
            {
                SetCameraRotations(_directionToTarget);
                _directionToTarget.Y = 0.001f;
                // An agroed mob faces the target and runs, stopping inside 5 units.
                if (_distanceToTarget > AgroedNearEnoughDistance)
                {
                    this._playerController.SetMoveVector_Mob(ellapsedTime * _marineMobTemplate.RunSpeed * this.Forward);
                }
            }
            else
            {
                // A patrol step walks or runs. With no usable route the mob only turns, updates
                // physics and returns, which skips climbing and stuck checks.
                if (UpdatePatrolPoints())
                {
                    SetCameraRotations(_directionToTarget);
                    _directionToTarget.Y = 0.001f;
                    if (this._isRunning)
                    {
                        this._playerController.SetMoveVector_Mob(ellapsedTime * _marineMobTemplate.RunSpeed * this.Forward);
                    }
                    else
                    {
                        this._playerController.SetMoveVector_Mob(ellapsedTime * _marineMobTemplate.WalkSpeed * this.Forward);
                    }
                }
                else
                {
                    SetCameraRotations(_directionToTarget);
                    this._playerController.Update(gameTime);
                    return;
                }
            }

            // Climbs toward 2 units above the target when agroed, or 5 above the patrol end before
            // the route is complete. Thrust is applied only when the low 8 bits of the light level
            // at the mob's voxel equal 15.
            if (IsFullJetpack && _currentTarget != null)
            {
                if (IsAgroed || !_routeComplete)
                {
                    Single jetHeight = 0.0f;
                    if (IsAgroed)
                    {
                        jetHeight = _currentTarget.Position.Y + 2.0f - this.Position.Y;
                    }
                    else
                    {
                        jetHeight = _patrolEndTarget.Y + 5.0f - this.Position.Y;
                    }
                    if (jetHeight > 0.0f)
                    {
                        Int32 light = World.WORLD.LightLevelAt((Int32)this.Position.X, (Int32)this.Position.Y, (Int32)this.Position.Z);
                        if ((light & 255) == 15)
                        {
                            _jetPackBurst = 0.25f;
                            // Strength grows with the height gap and is capped at 0.5. A gap of 1
                            // gives 0.21; a gap of 3 would give 0.61 and is capped.
                            _jetStrength = (Math.Min(0.5f, 0.01f + jetHeight / 5.0f));
                        }
                    }
                    else if (this._playerController.Velocity.Y < - 2.0f)
                    {
                        _jetPackBurst = 0.25f;
                        _jetStrength = (0.1f);
                    }
                }
            }


            this._playerController.Update(gameTime);

            Vector3 deltaMove = this.Position - this.PrevPosition;

            // A frame with no vertical movement ends the hop, so stuck detection can run again.
            if (deltaMove.Y == 0.0f)
            {
                _midJump = false;
            }
            Single moveSqrd = deltaMove.LengthSquared();
            // The mob counts as stuck when it moved less than about 55 percent, the square root of
            // 0.3, of a walking step. For example, dt 0.016 and walk speed 5 give a threshold of
            // 0.00192 squared, about 0.044 units.
            if (_distanceToTarget > AgroedNearEnoughDistance &&
                moveSqrd < (ellapsedTime * _marineMobTemplate.WalkSpeed * _marineMobTemplate.WalkSpeed * ellapsedTime * 0.3f) &&
                !_midJump)
            {
                _startJump =  true;
            }
            else
            {
                _aiFrustrationLevel = 0;
            }
           
        }

        /// <summary>
        /// Sets the look vector and derives the camera's left-right and up-down angles from dir
        /// through ref fields.
        /// </summary>
        private void SetCameraRotations(Vector3 dir)
        {
            this.LookVector = dir;
            ExtraVectorMath.GetRotationAngles(dir, ref this.Camera.RightLeftRotation, ref this.Camera.UpDownRotation);
        }

        /// <summary>
        /// Returns false with no points or a finished route, so the caller idles. Reaching means a
        /// horizontal squared distance under 0.25, that is 0.5 units. Non-one-time routes wrap, so
        /// with 3 points index 2 goes to 0.
        /// </summary>
        private Boolean UpdatePatrolPoints()
        {
            if (PatrolPoints == null || PatrolPoints.Length == 0 || _routeComplete)
            {
                return false;
            }

            Vector3 deltaP;
            Vector3 target;
            Single length;

            // The last index aims at the possibly jittered end point; on the frame the index
            // advances, the raw point is used until the next call.
            if (_patrolIndex == PatrolPoints.Length - 1)
            {
                target = _patrolEndTarget;
            }
            else
            {
                target = PatrolPoints[_patrolIndex];
            }

            deltaP = target - this.Position;
            deltaP.Y = 0;

            length = deltaP.LengthSquared();

            if (length < 0.25f)
            {
                if (IsOneTimeRoute && (_patrolIndex + 1) == PatrolPoints.Length)
                {
                    _routeComplete = true;
                    return false;
                }
                _patrolIndex = (_patrolIndex + 1) % PatrolPoints.Length;
                target = PatrolPoints[_patrolIndex];
            }

            // Unlike the activation direction, this one keeps the vertical difference.
            _directionToTarget = Vector3.Normalize(target - this.Position);

            return true;
        }

        protected void UpdateAnimatedModel(GameTime gameTime)
        {
            //Animation Update
            if (this.PlayerModel != null && this.PlayerModel.AnimationTransitionHelper != null)
            {
                this.PlayerModel.AnimationTransitionHelper.EvaluateState(this, this.PlayerModel, gameTime);
            }
        }

        public override Boolean IsOnGround() { return this._playerController.FootVoxel != VoxelType.None; }

        /// <summary>
        /// Blast damage takes precedence and is divided as an integer before conversion, so 25
        /// gives 2. Otherwise weapon and bullet primary damage are added.
        /// </summary>
        public Single CalculateDamage(Bullet bullet, Weapon weapon, HitLocation hitLocation, Int16 explosionBlastDamage)
        {
            Single damage = 0.0f;

            if (explosionBlastDamage != 0)
            {
                damage = explosionBlastDamage/10;
            }
            else
            {
                damage = weapon.WeaponDamage + bullet.PrimaryDamage;
            }

            return damage;
        }

        /// <summary>
        /// Repeat calls are ignored. One of three death animations starting at Die1 is chosen at
        /// random, the jetpack is shut off, and the equipment mask is rebuilt without the weapon
        /// before the base death runs.
        /// </summary>
        public override void Die()
        {
            if (Dead)
            {
                return;
            }

            Int32 deathVariant = GlobalHelpers.GlobalRandom.Next(3);

            this.TriggerAnimDie = true;
            this.DeathAnimation = AnimationStateInterpreter.AnimationState.Die1 + deathVariant;

            this.DeadDT = 0.0f;
            this._jetPackBurst = 0.0f;
            this._playerController.AdjustJetpackThrust(0, 0.0f);

            Int64 equipCode = 1 | LoadOut.GetEquipmentCode(_marineMobTemplate.ArmorId)
                | LoadOut.GetEquipmentCode(_marineMobTemplate.HelmetId);
            (this.PlayerModel as PlayerModel_Marine).SetEquipment(equipCode);

            base.Die();
        }

        protected override void ImplementDeath()
        {
            Weapon.StopFiring();
            // The weapon is dropped forward, rotated about the mob's Down axis by minus its yaw
            // plus a random offset in [-0.5, 0.5) radians.
            Vector3 pathLook = Vector3.Transform(Vector3.Forward,
                Quaternion.CreateFromAxisAngle(this.Down, -Camera.RightLeftRotation + (Single)(GlobalHelpers.GlobalRandom.NextDouble() - 0.5)));
            XenoSquadWorld.XenoSquadGameWorld.Drop(Weapon, this.Position, pathLook);
            // From here on Weapon is null, which is why later callers must check it.
            Weapon = null;
            base.ImplementDeath();
        }

        public override void StopAnimationsAndSounds()
        {
            // Copies the property to a local before the null check, so the check and the call use
            // the same reference.
            Weapon weapon = Weapon;
            if (weapon != null)
            {
                weapon.StopFiring();
            }
        }

        /// <summary>
        /// Marks the mob dead directly instead of calling Die, with DeadDT starting at 100 rather
        /// than 0.
        /// </summary>
        private void Suicide()
        {
            Weapon.StopFiring();
            Dead = true;
            DeadDT = 100.0f;
        }
    }
}
