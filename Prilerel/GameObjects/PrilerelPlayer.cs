/*
 * The player avatar in the voxel world. Movement, camera, gravity direction, velocity and position
 * are all held by one XSPlayerController, and most physical members simply forward to it. The
 * constructor loads hit points, radiation values and skills from a PlayerSetup and routes the
 * controller's fall damage into TakeFallDamage. Each frame, HandleInput passes input to the
 * controller and then drives the active tool and the hold-to-pick-up button. Update then advances
 * the controller, boosts and tool, detects damage by comparing hit points with the previous frame,
 * runs timed regeneration, and decays the stun and seeing-red timers. Many members are virtual
 * with empty or fixed bodies, so their behaviour comes from subclasses.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Audio;
using Prilerel.Bullets;
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.World;
using PrilerelContentProcesser;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Player;
using static Prilerel.GlobalHelpers;
using Math = System.Math;

namespace Prilerel.GameObjects
{
    /// <summary>
    /// The regeneration state machine lives in _isRegenning, _lastDamageTime, _regenTime and
    /// LastHitPoints. Only Update reads and writes all four, so a subclass that damages or heals
    /// the player only needs to change HitPoints for the machine to react on the next frame.
    /// </summary>
    public class PrilerelPlayer : WorldAvatar
    {
        // modified during recalc stats
        protected int _regenTime = 5;
        /// <summary>
        /// Starts true, so regeneration runs from the first Update until hit points reach the
        /// maximum, without waiting for _regenTime.
        /// </summary>
        protected bool _isRegenning = true;
        /// <summary>
        /// Holds TotalGameTime in seconds of the last detected hit-point drop. It starts at 0, so a
        /// player spawned below max with regeneration off would resume after _regenTime seconds of
        /// game time.
        /// </summary>
        protected double _lastDamageTime;
        protected bool _isAlive = true;

        /// <summary>
        /// Hit points at the end of the previous Update. A drop below this value is how damage
        /// taken during the frame is detected.
        /// </summary>
        private float LastHitPoints;

        /// <summary>
        /// CalculateMaxHP applies this value, but the constructor takes MaxHitPoints from
        /// PlayerSetup, so it only applies after RecalcStats runs.
        /// </summary>
        public const int DEFAULT_MAX_HP = 150;
        /// <summary>
        /// The seconds without damage needed before regeneration restarts. CalcRegenTime copies it
        /// into _regenTime.
        /// </summary>
        public const int DEFAULT_REGEN = 5;
        public const int REGEN_PER_SECOND = 25;
        /// <summary>
        /// Created once in the constructor and never replaced. Position, Down, Forward, Velocity,
        /// the camera and spawn point all read through it.
        /// </summary>
        protected readonly XSPlayerController _playerController;
        /// <summary>
        /// Keyed by (int)GearType, so each gear slot holds at most one item. GetEquippedItem and
        /// UpdateRadResistance read it.
        /// </summary>
        private readonly Dictionary<int, Gear> _equipment = new Dictionary<int, Gear>();

        /// <summary>
        /// Seconds the pickup button has been held without a break. It is reset to zero on any
        /// frame the button is up.
        /// </summary>
        private double _downTime;

        protected IToolBase _activeTool;

        public bool LightOn { get; private set; }

        public BoostManager BoostManager { get; private set; }

        #region RAD Level

        /// <summary>
        /// Set from PlayerSetup in the constructor. It is the only one of the three radiation
        /// values with a public setter.
        /// </summary>
        public float Radiation { get; set; }
        public float RadLevel { get; private set; }
        public float RadCleansing { get; private set; }

        #endregion

        #region Skill Hit Effects

        public virtual bool HUDDisabled { get; protected set; }

        /// <summary>
        /// Seconds of stun left. Update subtracts the frame time and clamps at 0, so 2.0 becomes
        /// 1.984 after a 16 ms frame and reaches 0 after about two seconds.
        /// </summary>
        public float StunnedAmount { get; set; }

        public float SeeingRedAmount { get; set; }

        #endregion

        public override string StringTag
        {
            get { return Gamer.Gamertag; }
        }

        public string GamerTag
        {
            get { return Gamer.Gamertag; }
        }

        /// <summary>
        /// The setter discards its value, so the id always comes from Gamer.
        /// </summary>
        public override int UniqueId
        {
            get { return Gamer.UniqueID; }
            set { }
        }

        public override byte TeamId { get; set; }

        public override void Die()
        {
        }

        public override void Write(DynamicCustomBinaryBuffer buffer)
        {
        }

        public override void Read(DynamicCustomBinaryBuffer buffer)
        {
        }

        /// <summary>
        /// The order matters: HitPoints must be set before LastHitPoints, and the controller must
        /// exist before Camera is taken from it.
        /// </summary>
        public PrilerelPlayer(PlayerSetup playerSetup)
        {
            BoostManager = new BoostManager {PerkCount = playerSetup.PerkCount};
            BoostManager.SetSkills(playerSetup.Skills);

            LightOn = true;
            MaxHitPoints = playerSetup.MaxHitPoints;
            HitPoints = playerSetup.CurrentHitPoints;
            // Seeding this here stops the first Update from treating the starting hit points as a
            // drop and resetting the damage timer.
            LastHitPoints = HitPoints;

            RadLevel = playerSetup.RadLevel;
            RadCleansing = playerSetup.RadCleaning;
            Radiation = playerSetup.Radiation;

            _playerController = new XSPlayerController(playerSetup.Spawn, this)
                                {
                                    FallDamageHandler = TakeFallDamage
                                };
            // The avatar and the controller share one camera, so the look rotation used by Drop
            // and Intersect is the one the controller updates.
            Camera = _playerController.Camera;
            AudioListener = new AudioListener();
        }

        public int GetSkillRank(int skillId)
        {
            return BoostManager.Rank(skillId);
        }

        public virtual int GetLevel()
        {
            return 0;
        }

        public virtual void GrantXP(XPType xpType, int amount)
        {
        }

        public virtual void Reset()
        {
            // Only restores health and clears hit effects. Position, tool and regeneration flags
            // are left as they are.
            ResetHealth();
        }

        protected virtual void ResetHealth()
        {
            StunnedAmount = 0;
            SeeingRedAmount = 0;
            // If regeneration is running, the next Update sees HP at max after healing and turns
            // _isRegenning off.
            HitPoints = MaxHitPoints;
        }

        public virtual void HandleInput(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            // The controller processes input first, then the active tool's targeting and
            // activation run in the same frame.
            _playerController.HandleInput(gameTime, input, playerIndex);
            // ElapsedGameTime.Milliseconds is only the millisecond component, 0 to 999, not the
            // total elapsed milliseconds.
            Targeted((float) gameTime.ElapsedGameTime.Milliseconds);
            HandleToolInput(gameTime, input, playerIndex, world);
        }

        public double MoveDistance
        {
            get { return _playerController.MoveDistance; }
        }

        #region Tool Handling

        /// <summary>
        /// Returns whether the active tool reported being used. Pickup handling runs either way, so
        /// a tool press and a held pickup button can happen in the same frame.
        /// </summary>
        protected virtual bool HandleToolInput(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            var used = false;
            if (_activeTool != null)
                used = _activeTool.Activate(gameTime, input, playerIndex, world);

            // The pickup button must be held for more than one second. PickupItem is then called
            // on every frame until it is released, and releasing resets the timer.
            if (input.IsButtonDown(Buttons.X, playerIndex) || input.IsKeyDown(Keys.X, playerIndex))
            {
                _downTime += gameTime.ElapsedGameTime.TotalSeconds;
                // With 16.7 ms frames, _downTime passes 1.0 on about the 61st consecutive frame
                // held, and PickupItem is then called every frame after that.
                if (_downTime > 1.0)
                    PickupItem();
            }
            else
                _downTime = 0;
            return used;
        }

        protected virtual void SwitchTool()
        {
        }
        protected virtual void PickupItem()
        {
        }

        public override void StopAnimationsAndSounds()
        {
        }

        #endregion

        /// <summary>
        /// Static and independent of LightOn: it always returns the same bluish-white colour and a
        /// radius of 15 through the out parameter.
        /// </summary>
        public static Vector4 GetLightColor(out float radius)
        {
            radius = 15;
            return new Vector4(151/255f, 173/255.0f, 1f, 1f);
        }

        public void ToggleLight()
        {
            LightOn = !LightOn;
        }

        public float RadResist { get; private set; }

        /// <summary>
        /// RadResist is cached, so this must be called again whenever _equipment changes. For
        /// example, gear with 2 and 4 gives 6, while a single piece with 1 is raised to 3.
        /// </summary>
        public void UpdateRadResistance()
        {
            float radRes = 0;
            foreach (var gear in _equipment.Values)
                radRes += gear.RadResistance;

            // The total gear resistance is raised to at least 3, so with no gear RadResist is 3.
            RadResist = Math.Max(radRes, 3);
        }

        /// <summary>
        /// Does nothing without an active tool. HandleInput calls it every frame.
        /// </summary>
        public void Targeted(float dt)
        {
            if (_activeTool != null)
                _activeTool.Targeted(dt);
        }

        #region Inventory and hotbar

        public virtual void SetTool(IToolBase tool)
        {
            _activeTool = tool;
        }

        public IToolBase GetTool()
        {
            return _activeTool;
        }

        public Gear GetEquippedItem(GearType gearType)
        {
            // A gear type with no equipped item returns null instead of throwing.
            if (!_equipment.TryGetValue((int) gearType, out var g))
                return null;
            return g;
        }

        /// <summary>
        /// The base version accepts every item and stores nothing.
        /// </summary>
        public virtual bool AddToInventory(BaseItem item)
        {
            return true;
        }

        public virtual bool UsePower(float power)
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The order of steps is: movement, death timer, boosts, tool, damage detection,
        /// regeneration restart, healing, hit-point snapshot, then decay of hit effects.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // PrevPosition must be read before the controller moves the player this frame.
            PrevPosition = Position;
            // The controller moves the player here, so later reads of Position in this frame
            // return the new location.
            _playerController.Update(gameTime);
            var timeSpan = gameTime.ElapsedGameTime;
            var elapsedSeconds = (float) timeSpan.TotalSeconds;
            if (Dead)
            {
                // DeadDT accumulates seconds while Dead is true. It is not reset here.
                DeadDT += elapsedSeconds;
            }
            BoostManager.Update(gameTime);

            if (_activeTool != null)
                _activeTool.Update(gameTime);

            // Any hit-point drop since last frame restarts the no-damage timer, even while
            // regeneration is running.
            if (HitPoints < LastHitPoints)
                _lastDamageTime = gameTime.TotalGameTime.TotalSeconds;

            // Regeneration is re-armed only when it is off and the player is below max, so the
            // sound cannot repeat while regeneration is already running.
            if (!_isRegenning && HitPoints < MaxHitPoints)
            {
                var totalTotalSeconds = gameTime.TotalGameTime;
                // Regeneration restarts once _regenTime seconds have passed since the last damage.
                // For example, with damage at 10 s and _regenTime 5, it resumes at 15 s, and the
                // sound plays once on each restart.
                if (totalTotalSeconds.TotalSeconds - _lastDamageTime >= _regenTime)
                {
                    _isRegenning = true;
                    AudioManager.PlaySound("NanoTech");
                }
            }

            if (_isRegenning)
            {
                // Heals 25% of max HP per second: with 150 max HP and a 16 ms frame that is 0.6
                // HP. It stops once HP reaches the maximum.
                var amount = (float) (MaxHitPoints*0.25f*gameTime.ElapsedGameTime.TotalSeconds);
                Heal(amount);
                // Cleared once hit points reach the maximum. After that, new damage must wait the
                // full _regenTime before healing starts again.
                _isRegenning = HitPoints < MaxHitPoints;
            }
            // Must run after damage detection and healing, so healing is not mistaken for damage
            // on the next frame.
            LastHitPoints = HitPoints;
            // Both timers count down in real seconds and never go below zero.
            StunnedAmount = Math.Max(0, StunnedAmount - elapsedSeconds);
            SeeingRedAmount = Math.Max(0, SeeingRedAmount - elapsedSeconds);
        }

        /// <summary>
        /// Does nothing if there is no model or the model has no transition helper.
        /// </summary>
        protected void UpdateAnimatedModel(GameTime gameTime)
        {
            if (PlayerModel != null && PlayerModel.AnimationTransitionHelper != null)
                PlayerModel.AnimationTransitionHelper
                    .EvaluateState(this, PlayerModel, gameTime);
        }

        public virtual void DrawPlayer(Camera camera, PrilerelGameWorld world, GameTime gameTime)
        {
        }

        public virtual void DrawPlayerTool(Camera camera, PrilerelGameWorld world, GameTime gameTime)
        {
            // The tool is not drawn while the player is dead.
            if (_activeTool != null && !Dead)
                _activeTool.Draw(world, this, gameTime, camera);
        }

        public void SetSpawnPoint(Vector3i spawnPoint)
        {
            // Block coordinates are moved to the block centre, for example (3,4,5) becomes
            // (3.5,4.5,5.5).
            SetSpawnPoint(spawnPoint.asVector3() + Vector3.One*0.5f);
        }

        public void SetSpawnPoint(Vector3 spawnPoint)
        {
            _playerController.SetSpawnPosition(spawnPoint);
        }

        /// <summary>
        /// Boost stats are recalculated before max HP and regen time are derived. The base versions
        /// set constants and do not clamp current HitPoints to a new maximum.
        /// </summary>
        protected virtual void RecalcStats()
        {
            BoostManager.RecalcStats();
            CalculateMaxHP();
            CalcRegenTime();
        }

        protected virtual void CalculateMaxHP()
        {
            MaxHitPoints = DEFAULT_MAX_HP;
        }

        protected virtual void CalcRegenTime()
        {
            _regenTime = DEFAULT_REGEN;
        }

        public virtual void RegisterKill(ref bool playedSound)
        {
        }

        /// <summary>
        /// GlobalRandom.NextDouble() is in [0,1), so the offset is in [-0.5, 0.5) rad. A draw of
        /// 0.8 turns the throw 0.3 rad. The item starts at the player's Position.
        /// </summary>
        public void Drop(PrilerelGameWorld world, BaseItem item)
        {
            // Drops go forward along the facing, rotated about the player's Down axis. A random
            // yaw offset within ±0.5 rad spreads the dropped items.
            var impulse = Vector3.Transform(Vector3.Forward,
                Quaternion.CreateFromAxisAngle(Down, -Camera.RightLeftRotation + (float) (GlobalRandom.NextDouble() - 0.5)));
            world.Drop(item, Position, impulse);
        }

        public override bool Intersect(Ray ray, float rayLength, ref Vector3 hitPoint, ref Vector3 hitNormal, bool exact,
            ref BoneIntersectSphere.HitLocation hitLocation)
        {
            // The model is placed 1.5 units along Down from Position, and oriented by the look
            // direction and current gravity.
            Vector3 translationDown = Down*1.5f;
            // Scale is applied first, then rotation, then translation, matching XNA's row-vector
            // order. This places the model in world space for the ray test.
            Matrix rot = DirectionCodeDecoder.GetRenderRotMatrix(this.Camera.LookVector, Down);
            Matrix renderMatrix = Matrix.CreateScale(this.PlayerModel.ScaleNorm)
                                       * rot
                                       * Matrix.CreateTranslation(this.Position + translationDown);

            return this.PlayerModel.Intersect(ray, renderMatrix, rayLength, ref hitPoint, ref hitNormal, exact, ref hitLocation);
        }

        public void ApplyGravity(GravityShift shift)
        {
            _playerController.ApplyGravity(shift);
        }

        /// <summary>
        /// Setting Down changes the controller's gravity direction, which also reorients Drop,
        /// Intersect and the rendered model.
        /// </summary>
        public override Vector3 Down
        {
            get { return _playerController.Down; }
            set { _playerController.Down = value; }
        }

        public override Vector3 Forward
        {
            get { return _playerController.PersonalForward; }
            set { _playerController.PersonalForward = value; }
        }

        public override Vector3 Velocity
        {
            get { return _playerController.Velocity; }
        }

        public override void ThrowPlayer(Vector3 throwVelocity)
        {
            _playerController.ThrowPlayer(throwVelocity);
        }

        /// <summary>
        /// Counts as grounded whenever the voxel under the feet is anything other than None.
        /// </summary>
        public override bool IsOnGround()
        {
            return _playerController.FootVoxel != VoxelType.None;
        }

        #region Input

        public override Vector3 Position
        {
            // Reading Position also moves the audio listener to follow the controller, so sound
            // follows the player even when the position changes inside the controller.
            get
            {
                AudioListener.Position = _playerController.Position;
                return _playerController.Position;
            }
            set
            {
                _playerController.SetPosition(value);
                AudioListener.Position = value;
            }
        }
        #endregion

        public PlayerViewState GatherViewState()
        {
            return _playerController.GatherViewState();
        }

        public bool IsPlayerVoxel(Vector3i worldPosition)
        {
            return _playerController.IsPlayerVoxel(worldPosition);
        }

        public bool IsJetPacking
        {
            get { return _playerController.IsJetPacking; }
        }

        /// <summary>
        /// Bounds come from a static helper on PlayerController that is given this avatar, not from
        /// the _playerController instance.
        /// </summary>
        public override BoundingBox AvatarBounds(bool tight)
        {
            return PlayerController.AvatarBounds(tight, this);
        }

        #region Hit detection

        public bool InvertY
        {
            get { return _playerController.InvertY; }
            set { _playerController.InvertY = value; }
        }

        public float Sensitivity
        {
            get { return _playerController.Sensitivity; }
            set { _playerController.Sensitivity = value; }
        }

        public Vector3 SpawnPosition
        {
            get { return _playerController.SpawnPosition; }
        }

        public enum ShakeType
        {
            FALL,
            CRIT,
            EXPLOSION,
            MELEE,
        }

        /// <summary>
        /// Damage without a location is treated as a hit to the feet.
        /// </summary>
        public override void DoDamage(float amount)
        {
            DoDamage(amount, BoneIntersectSphere.HitLocation.Feet);
        }

        public virtual void DoDamage(float amount, BoneIntersectSphere.HitLocation hitLocation)
        {
            DoDamage(amount, hitLocation, null, 0);
        }

        /// <summary>
        /// Every DoDamage overload ends here, and the base body does nothing, so hit points change
        /// only through an override.
        /// </summary>
        public virtual void DoDamage(float amount, BoneIntersectSphere.HitLocation hitLocation, Bullet bullet, short explosionDamage)
        {
        }

        /// <summary>
        /// The controller calls this through FallDamageHandler. Fall damage then goes through
        /// DoDamage and is recorded as a feet hit.
        /// </summary>
        public virtual void TakeFallDamage(float damage)
        {
            // Observers never take fall damage.
            if (IsObserver)
                return;
            DoDamage(damage);
        }

        /// <summary>
        /// The base version returns false. Update calls it each regeneration frame, so the actual
        /// healing comes from an override.
        /// </summary>
        public override bool Heal(float amount)
        {
            return false;
        }

        /// <summary>
        /// Returns 1 whatever the shooter, weapon, location or blast damage.
        /// </summary>
        public virtual float CalculateDamage(WorldAvatar shooter, Bullet bullet, Weapon weapon, BoneIntersectSphere.HitLocation hitLocation, short explosionBlastDamage, ref bool playedSound)
        {
            return 1;
        }

        public virtual void MaybeDoScreenShake(ShakeType shakeReason)
        {
        }

        #endregion
    }
}
