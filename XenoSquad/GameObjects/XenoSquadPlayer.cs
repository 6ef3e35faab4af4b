#region using statements

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Prilerel;
using Prilerel.Audio;
using Prilerel.Bullets;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.GameObjects;
using static Prilerel.GameObjects.BulletSetup;
using static Prilerel.GameObjects.ItemSetup;
using static Prilerel.GlobalHelpers;
using Prilerel.Items;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using static Prilerel.Primitive.Animated.BoneIntersectSphere;
using Prilerel.Primitive.Models;
using Prilerel.TerrainSystem;
using Prilerel.World;

using PrilerelContentProcesser;

using XenoSquad.ClassSystem;
using XenoSquad.ClassSystem.SkillSystem;
using XenoSquad.GameWorld;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Models;
using XenoSquad.GameObjects.Player;

using Math = System.Math;

#endregion using statements

namespace XenoSquad.GameObjects
{
    /// <summary>
    /// Represents a PC character body in the game world.
    /// </summary>
    public class XenoSquadPlayer : PrilerelPlayer
    {
        #region Fields

        private const float ENERGY_OHK = 1000f;
        private const float EMP_DURATION_SEC = 5f;
        private const float SEEING_RED_SEC_MAX = 5f;
        private const float DEEP_WOUNDS_TRIGGER_HITPOINTS = 20f;
        private const byte CLASS_MEDIC = 2;
        private const byte INTERACTIVE_TERRAIN_VOXEL = 97;
        private const int EXPLOSION_HIT_PARTS = 5;

        private XSProfileData _profile;
        private XSPlayerCharacter _currentProfile;
        private bool _eatWeaponSwap;
        private int _activeGrenadeIndex;
        private LoadOut _equipment;
        private float _maxBatterySetup;
        private float _maxBattery;
        private float _currentBattery;
        private float _empTimer;
        private int _killSpreeCount;
        private int hitXCount;
        private Weapon _droppedWeapon;

        private int _selectedToolIndex = -1;
        private int _pendingToolIndex = -1;
        private readonly List<IToolBase> _tools = new List<IToolBase>();
        private readonly List<IToolBase> _grenades = new List<IToolBase>();
        private float[] _locationDamage_HUD = new float[21];
        private float[] _locationDamageCurrent = new float[18];

        #endregion Fields

        #region Properties

        public XSProfileData Profile
        {
            get { return _profile; }
        }

        /// <summary>
        /// The current loadout.
        /// </summary>
        public LoadOut CurrentLoadOut { get; private set; }
        /// <summary>
        /// The current loadout condensed to a network friendly form.
        /// </summary>
        public long CurrentNetworkLoadOut { get; private set; }

        /// <summary>
        /// The armor currently worn.
        /// </summary>
        private Armor Armor { get; set; }

        /// <summary>
        /// Whether the player should have the hit X shown.
        /// </summary>
        public bool ShowHitX { get; private set; }

        /// <summary>
        /// Battery level based on current over max.
        /// </summary>
        public float BatteryLevel
        {
            get { return _currentBattery / _maxBattery; }
        }

        /// <summary>
        /// The actual power in the battery.
        /// </summary>
        public float CurrentPower
        {
            get { return _currentBattery; }
        }

        /// <summary>
        /// Overriden to disable the HUD when EMP'd.
        /// </summary>
        public override bool HUDDisabled
        {
            get { return base.HUDDisabled || (_empTimer > 0f && !Dead); }
        }

        /// <summary>
        /// The current spree count.
        /// </summary>
        public int KillSpreeCount { get { return _killSpreeCount; } }

        /// <summary>
        /// Get/Set jetpacking state.
        /// </summary>
        public bool UsingJetpack { get; private set; }

        /// <summary>
        /// The numberic representation of the player's class.
        /// </summary>
        public byte PlayerClass { get; private set; }

        /// <summary>
        /// The player with whom the crosshair is currently aligned.
        /// </summary>
        public XenoSquadPlayer TargetedPlayer { get; private set; }

        #endregion Properties

        #region Public and private methods

        /// <summary>
        /// Default constructor.
        /// </summary>
        public XenoSquadPlayer()
            : this(new XSPlayerSetup())
        {
            // no-op
        }

        /// <summary>
        /// Sets up player with the given setup.
        /// </summary>
        /// <param name="playerSetup">Player setup object with parameters.</param>
        public XenoSquadPlayer(XSPlayerSetup playerSetup)
            : base(playerSetup)
        {
            _profile = playerSetup.Profile;
            _maxBattery = 1f;
            _maxBatterySetup = playerSetup.MaxBattery;
        }

        public override int GetLevel()
        {
            return _currentProfile.Level;
        }

        public override void GrantXP(XPType xpType, int amount)
        {
            _currentProfile.AdjustExperience(amount);
            switch (xpType)
            {
                case XPType.KILL:
                case XPType.SPREE_BONUS:
                    // Kill XP also trains the skill of the weapon in hand. Dig and build XP only
                    // train it when the tool is an energy weapon.
                    if (CurrentTool is Weapon)
                        BoostManager.AddXP((CurrentTool as Weapon).WeaponSkill, amount);
                    break;
                case XPType.DIG:
                case XPType.BUILD:
                    if (CurrentTool is EnergyWeapon && CurrentTool is Weapon)
                        BoostManager.AddXP((CurrentTool as Weapon).WeaponSkill, amount);
                    break;
            }
        }

        /// <summary>
        /// Gets/sets the player marine model
        /// </summary>
        public PlayerModel_Marine PlayerModel
        {
            get { return base.PlayerModel as PlayerModel_Marine; }
            set { base.PlayerModel = value; }
        }

        public void Initialize(PrilerelNetworkGamer gamer, BaseModel model)
        {
            Gamer = gamer;

            if (Gamer != null)
                Gamer.Tag = this;       // Set the player on the gamer object
            InitializeModel(model as AnimatedModel);
            Reset();
        }

        /// <summary>
        /// Reset player for new game
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (_profile != null)
            {
                _killSpreeCount = 0;

                _currentProfile = _profile.CurrentProfile(true);
                PlayerClass = _currentProfile.Class;
                BoostManager.SetSkills(_currentProfile.CharacterSkills);

                LoadOut currentLoadOut = _currentProfile.PlayerLoadOut;

                SetEquipment(currentLoadOut);
                // Stats are recalculated after the equipment is set, because the boosts added by
                // SetEquipment feed them.
                RecalcStats();

                // Each PowerPacks rank adds one full setup capacity. Example: setup 100 at rank 2
                // gives 300. The battery starts full after every reset.
                _maxBattery = _maxBatterySetup + GetSkillRank((int)BoostType.PowerPacks) * _maxBatterySetup;
                _currentBattery = _maxBattery;

                // Clearing the indices and the active tool makes SwitchTool take its no-tool
                // branch, which selects index 0 and pulls it up with no pull-down.
                _selectedToolIndex = -1;
                _pendingToolIndex = -1;
                _activeTool = null;
                SwitchTool();

                // Give additional magazines to expert sniper players
                if (GetSkillRank((int)BoostType.Scavenger) > 0 && _activeTool is RangeWeapon)
                {
                    RangeWeapon rwep = _activeTool as RangeWeapon;
                    rwep.Clip.AddExtraClips(GetSkillRank((int)BoostType.Scavenger));
                }

                Camera.Zoom(1);
            }
        }

        protected override void ResetHealth()
        {
            Array.Clear(_locationDamage_HUD, 0, _locationDamage_HUD.Length);
            Array.Clear(_locationDamageCurrent, 0, _locationDamageCurrent.Length);
            base.ResetHealth();
        }

        /// <summary>
        /// Adds a weapon to the players arsenal
        /// </summary>
        /// <param name="weaponId"></param>
        public void AddWeapon(int weaponId)
        {
            AddWeapon(weaponId, true);
        }

        private void AddWeapon(int weaponId, bool textureRequired)
        {
            Weapon newWeapon = ItemFactory.GetItem(weaponId) as Weapon;

            if (newWeapon != null)
                AddWeapon(newWeapon, textureRequired);
        }

        private void AddWeapon(Weapon weapon, bool textureRequired)
        {
            // Options are added without requiring a texture, but a primary or secondary weapon
            // whose texture is not loaded is silently left out.
            if (!textureRequired || weapon.Texture != null)
            {
                weapon.SetOwner(this);
                // Setup must run after SetOwner, because items set themselves up from their owner.
                weapon.Setup();      // Setup items after they have been assigned an owner
                IList<IToolBase> itemList = GetItemList(weapon);
                itemList.Add(weapon);
            }
        }

        private IList<IToolBase> GetItemList(Weapon item)
        {
            // HAND equipment goes in the grenade list and never into the cycle of switchable
            // tools.
            return item.EquipmentType == EquipmentType.HAND ?
                         _grenades :
                         _tools;
        }

        protected override void SwitchTool()
        {
            if (_activeTool != null)        // Only pull down if a tool is already in hand
            {
                if (_activeTool.PullingDown || _activeTool.PullingUp || _activeTool.Reloading)
                    return;                 // No additional pull downs while already pulling down/up

                _activeTool.StartPullDown();
                // The next index is only queued here. Update applies it once the pull-down reports
                // PullComplete.
                _pendingToolIndex = _selectedToolIndex;
                if (++_pendingToolIndex == _tools.Count)
                    _pendingToolIndex = 0;
            }
            else
            {
                if (++_selectedToolIndex == _tools.Count)
                    _selectedToolIndex = 0;     // wrap around

                _activeTool = CurrentTool;
                SetTool(_activeTool);           // Sets MaxDistance based on max distance of weapon

                if (_activeTool != null)
                    _activeTool.StartPullUp();
            }
        }

        protected void SwitchToPendingTool()
        {
            _selectedToolIndex = _pendingToolIndex;
            _pendingToolIndex = -1;

            _activeTool = CurrentTool;
            SetTool(_activeTool);           // Sets MaxDistance based on max distance of weapon

            if (_activeTool != null)
                _activeTool.StartPullUp();
        }

        public override void SetTool(IToolBase tool)
        {
            base.SetTool(tool);

            // The index always follows the tool that is set, and becomes -1 if the tool is not in
            // _tools. Setting a tool directly therefore cancels the cycle position.
            _selectedToolIndex = _tools.IndexOf(tool);
            int toolCode = tool != null ? (int)tool.EquipmentCode : 0;

            // Without a loadout, the model is given the raw tool code. No CurrentLoadOut or
            // network code is produced on this path.
            if(_equipment == null)
            {
                PlayerModel.SetEquipment((long)toolCode);
                return;
            }

            int itemId = tool is BaseItem ? (tool as BaseItem).ItemId : 0;
            PlayerModel.SetEquipment(_equipment, itemId);

            LoadOut loadOut = _equipment.Copy();
            // Index 0 is taken as the primary slot and any other index as secondary. This depends
            // on SetEquipment adding primary before secondary.
            if (_selectedToolIndex == 0)
                loadOut.PrimaryWeapon = toolCode;
            else
                loadOut.SecondaryWeapon = toolCode;

            CurrentLoadOut = loadOut;
            CurrentNetworkLoadOut = _equipment.ToCode(itemId);
        }

        /// <summary>
        /// Currently selected tool.
        /// </summary>
        public IToolBase CurrentTool
        {
            get
            {
                IToolBase tool = null;

                if (_tools.Count > 0 && _selectedToolIndex >= 0)
                    tool = _tools[_selectedToolIndex];

                return tool;
            }
        }

        public IToolBase PendingTool
        {
            get
            {
                IToolBase tool = null;

                if (_tools.Count > 0 && _pendingToolIndex >= 0)
                    tool = _tools[_pendingToolIndex];

                return tool;
            }
        }

        public IToolBase GetAltWeapon()
        {
            if (_tools.Count == 0)
                return null;

            int altIndex = (_selectedToolIndex + 1) % _tools.Count;
            return _tools[altIndex];
        }

        #endregion Public and private methods

        /// <summary>
        /// Gets the currently active Primary grenade being used
        /// </summary>
        /// <returns></returns>
        public RangeWeapon GetPrimaryGrenade()
        {
            // The modulo keeps the index valid if the grenade list shrinks after a swap.
            return _grenades.Count > 0 ? (_grenades[_activeGrenadeIndex % _grenades.Count]) as RangeWeapon : null;

        }

        /// <summary>
        /// Gets the currently active Secondary grenade being used
        /// </summary>
        /// <returns></returns>
        public RangeWeapon GetSecondaryGrenade()
        {
            // The secondary grenade is the next one in the cycle, and is null when fewer than two
            // grenades exist.
            return _grenades.Count > 1 ? (_grenades[(_activeGrenadeIndex + 1) % _grenades.Count]) as RangeWeapon : null;
        }

        /// <summary>
        /// Swaps between available grenades
        /// </summary>
        public void SwapGrenades()
        {
            if (_grenades.Count == 0)
                return;

            _activeGrenadeIndex = (_activeGrenadeIndex + 1) % _grenades.Count;
        }

        /// <summary>
        /// Sets the useable equipment for this player
        /// </summary>
        /// <param name="equipment">An array of equipment that the player is able to use</param>
        public void SetEquipment(LoadOut equipment)
        {
            _tools.Clear();
            _grenades.Clear();
            _equipment = equipment;
            AddWeapon(equipment.PrimaryWeapon);
            AddWeapon(equipment.SecondaryWeapon);
            Armor = ItemFactory.GetItem(equipment.Armor) as Armor;

            AddOptions(equipment.Auxilary);
            AddOptions(equipment.Boosts);

            int grenadeCount = 0;
            // Every HAND item is taken to be a RangeWeapon. The foreach cast throws for any other
            // type.
            foreach (RangeWeapon grenade in _grenades)
            {
                // Grenade indices follow the order in which items were added, counting from zero.
                grenade.GrenadeIndex = grenadeCount;
                ++grenadeCount;
            }
        }

        private void AddOptions(Options options)
        {
            foreach (Option option in options)
            {
                switch (option.Type)
                {
                    case OptionType.Item:
                        // Don't need textures to be loaded for these items, only codes needed
                        AddWeapon(option.ItemId, false);
                        break;
                    case OptionType.Boost:
                        // Boost ids index the static table directly, and an id outside the table
                        // throws.
                        XSBoost boost = XSStaticBoostTable.Boosts[option.ItemId];
                        if (boost.IsGearBoost)
                            BoostManager.AddGearBoost(boost);
                        else
                            BoostManager.AddPerk(boost);
                        break;
                }
            }
        }

        protected override void CalculateMaxHP()
        {
            // Max hit points are 150 plus Integrity percent of the previous MaxHitPoints, so the
            // result depends on what that field held before this call.
            MaxHitPoints = 150 + (int)(MaxHitPoints * GetSkillRank((int)BoostType.Integrity) * .01f);
        }

        /// <summary>
        /// Calculates the time needed for the player to regenerate hp.
        /// </summary>
        protected override void CalcRegenTime()
        {
            base.CalcRegenTime();
            // Each Soldier rank shortens regeneration time by one unit.
            _regenTime -= GetSkillRank((int)BoostType.Soldier);
        }

        #region Drawing
        /// <summary>
        /// Initializes the player .X model.
        /// </summary>
        /// <param name="baseModel">Model object containing the animation data.</param>
        public virtual void InitializeModel(AnimatedModel baseModel)
        {
            PlayerModel = new PlayerModel_Marine(baseModel);
            PlayerModel.setAnimationModel(PlayerModel, PlayerModel.Clips[0]);

            PlayerModel.SetMeshVisibility("Body", true);
            PlayerModel.SetMeshVisibility("Jump_pack", false);

            // Set default armors
            PlayerModel.SetMeshVisibility("Helmet_01", true);

            PlayerModel.SetMeshVisibility("Helmet_02", false);
            PlayerModel.SetMeshVisibility("Helmet_03", false);

            PlayerModel.SetMeshVisibility("Armor_01_R", false);
            PlayerModel.SetMeshVisibility("Armor_02_R", false);
            PlayerModel.SetMeshVisibility("Armor_03_R", false);

            PlayerModel.SetMeshVisibility("Armor_01_L", false);
            PlayerModel.SetMeshVisibility("Armor_02_L", false);
            PlayerModel.SetMeshVisibility("Armor_03_L", false);

            // Set default weapons
            PlayerModel.SetMeshVisibility("Power_fist", false);
            PlayerModel.SetMeshVisibility("Battle_claw", false);
            PlayerModel.SetMeshVisibility("Chain_sword", false);
            PlayerModel.SetMeshVisibility("Pistol_01", true);
            PlayerModel.SetMeshVisibility("Pistol_02", true);
            PlayerModel.SetMeshVisibility("Spear", false);

            PlayerModel.SetMeshVisibility("Rifle", false);
            PlayerModel.SetMeshVisibility("Machine_gun", false);
            PlayerModel.SetMeshVisibility("Shotgun", false);
            PlayerModel.SetMeshVisibility("Sniper", false);
            PlayerModel.SetMeshVisibility("Grenade_launcher", false);
            PlayerModel.SetMeshVisibility("Flamethrower", false);
            PlayerModel.SetMeshVisibility("Rocket_launcher", false);
            PlayerModel.SetMeshVisibility("Energy_weapon", false);

            PlayerModel.SetMeshVisibility("Shield_3_4", false);
            PlayerModel.SetMeshVisibility("Hammer", false);
            PlayerModel.SetMeshVisibility("Shield_1_2", false);

            PlayerModel.SetMeshVisibility("Axe", false);
            PlayerModel.SetMeshVisibility("Sword_01", false);
        }
        #endregion

        #region Input handling
        public override void HandleInput(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            if (Dead)
                return;

            base.HandleInput(gameTime, input, playerIndex, world);

            if (PlayerInputHandler.IsWeaponSwitch(input, playerIndex))
            {
                // After a pickup the next switch press is swallowed, because the same button also
                // picks up weapons.
                if (_eatWeaponSwap)
                    _eatWeaponSwap = false;
                else
                    SwitchTool();
            }
            else if (PlayerInputHandler.IsWeaponReload(input, playerIndex))
                Reload();
            else if (PlayerInputHandler.IsZoom(input, playerIndex))
                Zoom();
            else if (PlayerInputHandler.IsSwapGrenade(input, playerIndex))
                SwapGrenades();
            else if (PlayerInputHandler.IsAmmoSelector(input, playerIndex))
                IncrementAmmoSelector();
            else if (PlayerInputHandler.IsPositionEcho(input, playerIndex))
                Logger.DebugLog("{0}", Position.ToString());
            else
            {
                // Pickups and terrain interaction are only checked on frames with none of the
                // other actions, so they cannot share a frame with a switch or reload.
                CheckDroppedItems(world, input, playerIndex, gameTime);
                CheckEnvironment(input, playerIndex);
            }

            HandleGravity(input, playerIndex);
            HandleJetpack(input, playerIndex, gameTime);
        }

        protected override bool HandleToolInput(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            bool hadInput = base.HandleToolInput(gameTime, input, playerIndex, world);
            if (!hadInput)
                hadInput = HandleSecondaryWeaponInput(gameTime, input, playerIndex, world);

            return hadInput;
        }

        /// <summary>
        /// Processes input for secondary weapons (alt fire and grenades).
        /// </summary>
        private bool HandleSecondaryWeaponInput(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            bool altFireLeftFiring = PlayerInputHandler.IsAltLeft(input, playerIndex);
            bool altFireRightFiring = PlayerInputHandler.IsAltRight(input, playerIndex);

            // Alt fire weapons
            if (altFireLeftFiring || altFireRightFiring)
            {
                IToolBase tool = GetTool();
                if (tool != null && tool.ActivateSecondary(altFireLeftFiring))
                    return true;
            }


            RangeWeapon grenade = GetPrimaryGrenade();
            if (grenade != null && grenade.Activate(gameTime, input, playerIndex, world))
                return true;

            return false;
        }

        #endregion

        private void HandleGravity(InputState input, PlayerIndex playerIndex)
        {
            if (PlayerInputHandler.IsGravityUp(input, playerIndex))
                _playerController.ApplyGravity(GravityShift.RotateUp);
            else if (PlayerInputHandler.IsGravityDown(input, playerIndex))
                _playerController.ApplyGravity(GravityShift.RotateDown);
            else if (PlayerInputHandler.IsGravityRight(input, playerIndex))
                _playerController.ApplyGravity(GravityShift.RotateRight);
            else if (PlayerInputHandler.IsGravityLeft(input, playerIndex))
                _playerController.ApplyGravity(GravityShift.RotateLeft);
            else if (PlayerInputHandler.IsGravityReset(input, playerIndex))
                _playerController.ApplyGravity(GravityShift.ResetGravity);
        }

        private void HandleJetpack(InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            float thrust;
            bool hasJetpack = CurrentLoadOut.HasJetpack(out thrust);
            // BoltonPack ranks are added to thrust even when the loadout has no jetpack.
            // UsingJetpack then stays false, so elapsed time is zero.
            thrust += GetSkillRank((int)BoostType.BoltonPack);

            bool wasJetpacking = UsingJetpack;
            // Jetpacking can only start above 10% battery. Once it is running, it continues until
            // the battery reaches zero, which stops it toggling on and off at the threshold.
            this.UsingJetpack = hasJetpack &&
                                PlayerInputHandler.IsJetpack(input, playerIndex) &&
                                (CurrentPower > (_maxBattery * 0.1f) || (wasJetpacking && CurrentPower > 0f));

            bool jetpackButtonPressed = PlayerInputHandler.IsJetpack(input, playerIndex);
            // The power-out sound repeats every frame the button is held at or below 1% battery.
            if(jetpackButtonPressed && CurrentPower <= (_maxBattery * .01f))
                AudioManager.PlaySound("PowerOut", true);

            // Passing zero time when not jetpacking lets the controller keep its thrust without
            // applying it.
            float elapsedTime = UsingJetpack ? (float)gameTime.ElapsedGameTime.TotalSeconds : 0f;
            _playerController.AdjustJetpackThrust(thrust, elapsedTime);
        }

        public bool ShowWeaponSwitch { get; private set; }
        public bool ShowVoxelInteract { get; private set; }

        #region Update methods
        public override void DrawPlayer(Camera camera, PrilerelGameWorld world, GameTime gameTime)
        {
        }

        #region Update

        public override void Update(GameTime gameTime)
        {
            IToolBase toolBase = GetTool();

            if (toolBase != null)
            {
                // Dampers reduces the movement penalty to accuracy by one percent per rank.
                toolBase.UpdateAccuracy(MoveDistance * (1 - (GetSkillRank((int)BoostType.Dampers) * .01f)));
                if (toolBase.PullComplete)
                {
                    // A finished pull with no pending switch is a finished pull-up, so the flag is
                    // cleared to stop it from firing again.
                    if (_pendingToolIndex != -1)
                        SwitchToPendingTool();
                    else
                        toolBase.PullComplete = false;
                }
            }

            // Targets are only tracked for non-energy weapons.
            if (toolBase is Weapon && !(toolBase is EnergyWeapon))
                TargetedPlayer = XenoSquadPlayerSystem.FindTargetedPlayer(this) as XenoSquadPlayer;
            else
                TargetedPlayer = null;
                


            UpdateEquipment(gameTime);

            if (IsJetPacking)
                Jetpack.EmitJetPackEffects(this, gameTime);

            RangeWeapon grenade = GetPrimaryGrenade();
            if (grenade != null)
                grenade.Update(gameTime);

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float prevEmp = _empTimer;
            // The power-up sound plays once, on the frame the EMP timer reaches zero.
            _empTimer = Math.Max(0f, _empTimer - elapsedTime);
            if (prevEmp > 0f && _empTimer <= 0f)
                AudioManager.PlaySound("SwitchPowerUp");
            MiniMapActiveDT = Math.Max(0f, MiniMapActiveDT - elapsedTime);

            // Falling below Y = 1 is fatal. Resetting the controller stops further falling so this
            // does not fire every frame.
            if (Position.Y < 1f && !Dead)   // Fall to death check
            {
                TakeFallDamage(100f);
                _playerController.ResetForRespawn(0f);      // Stops the falling on death
            }

            // Update the hit indicator
            if (ShowHitX)
            {
                // The hit marker stays up for 16 updates. The count is by frame, not by time.
                hitXCount++;
                if (hitXCount > 15)
                {
                    hitXCount = 0;
                    ShowHitX = false;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Increment the Ammo Selector Type
        /// </summary>
        private void IncrementAmmoSelector()
        {
            RangeWeapon rw = _activeTool as RangeWeapon;

            if (rw != null)
            {
                rw.IncrementAmmoSelector();
            }
        }

        private void Reload()
        {
            RangeWeapon rw = _activeTool as RangeWeapon;

            if (rw != null)
            {
                rw.Reload();
            }
        }

        private void Zoom()
        {
            RangeWeapon rw = _activeTool as RangeWeapon;

            if (rw != null)
            {
                if (!rw.IsReady)
                    return;

                rw.IncrementZoom();
            }
        }

        private void UpdateEquipment(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float powerNeed = 0;

            if (_playerController.Down != Vector3.Down)
            {
                // A shifted gravity costs 10 per second. If the battery cannot cover it, gravity
                // is reset, but the cost for this frame is still charged.
                powerNeed = elapsedTime * 10;
                if (_currentBattery - powerNeed <= 0f)
                {
                    // Not enough power; Cancel gravity
                    _playerController.ApplyGravity(GravityShift.ResetGravity);
                }
            }

            if (UsingJetpack)
                powerNeed = elapsedTime * 40;

            EnergyWeapon energyweapon = GetTool() as EnergyWeapon;
            if (energyweapon != null && energyweapon.IsDigging)
            {
                VoxelType vox = energyweapon.CurrentVoxType;
                Int32 vxDensity = VET_TerrainSystem._voxelCodex.Density[(Byte)vox];
                // Digging costs the dug voxel type's density per second.
                powerNeed = elapsedTime * vxDensity;
            }

            float batteryDrain = 4f;
            if (PlayerClass == CLASS_MEDIC)
                batteryDrain = 6;
            // Base recharge is 4 per second, or 6 for the medic class, and LectroShield adds one
            // percent per rank. Example: medic with rank 50 gives 6 + 3 = 9.
            batteryDrain += batteryDrain * GetSkillRank((int)BoostType.LectroShield) * 0.01f;

            if(_empTimer <= 0f)
                powerNeed += -elapsedTime * batteryDrain;
            
            UsePower(powerNeed, false);
        }

        public override bool UsePower(float power)
        {
            return UsePower(power, true);
        }

        /// <summary>
        /// With check true, a draw that would go below zero is undone and reported as failed. With
        /// check false, the battery is clamped at zero instead. Either way, a negative draw that
        /// overfills is clamped to the maximum.
        /// </summary>
        private bool UsePower(float power, bool check)
        {
            bool result = true;      // assume power is available until otherwise
            _currentBattery -= power;

            if (_currentBattery < 0f)
            {
                if (check)
                {
                    _currentBattery += power;   // Disallow power usage
                    result = false;
                }
                else
                {
                    // Allow negative power, but clamp at 0f
                    _currentBattery = 0f;
                }
            }
            else if (_currentBattery > _maxBattery)
                _currentBattery = _maxBattery;

            return result;
        }
        #endregion Update

        /// <summary>
        /// The damage levels by location to be displayed on the HUD.
        /// </summary>
        public float[] LocationDamage_HUD
         {
            get { return _locationDamage_HUD; }
        }
        /// <summary>
        /// The damage levels by location for internal use.
        /// </summary>
        public float[] LocationDamageCurrent
        {
            get { return _locationDamageCurrent; }
        }

        /// <summary>
        /// Calculates the total damage dealt to this player from the weapon used.
        /// </summary>
        /// <param name="shooter">The player doing the damage.</param>
        /// <param name="weapon">The weapon used to cause the damage.</param>
        /// <param name="hitLocation">The body location that was hit.</param>
        /// <returns>The amount of damage this player should sustain.</returns>
        public override float CalculateDamage(WorldAvatar shooter, Bullet bullet, Weapon weapon, HitLocation hitLocation, Int16 explosionBlastDamage, ref bool playedSound)
        {
            if (weapon == null)
            {
                return 0f;
            }

            XenoSquadPlayer xsPlayer = shooter as XenoSquadPlayer;

            // Weapon damage is counted twice, once flat and once scaled by the shooter's weapon
            // skill, and the bullet's primary damage is added on top with the same scaling.
            // Example: weapon 10, bullet 5, skill rank 100 gives 10 + 10*1.1 + 5*1.1 = 26.5. The
            // shooter is cast to XenoSquadPlayer without a null check, so a shooter of any other
            // type cannot reach this point.
            float damage = weapon.WeaponDamage + 
                            (weapon.WeaponDamage * (1f + (xsPlayer.GetSkillRank(weapon.WeaponSkill) * 0.001f))) + 
                            (bullet.PrimaryDamage * (1f + (xsPlayer.GetSkillRank(weapon.WeaponSkill) * 0.001f)));

            // critBonus and critMultiplier are only applied when the roll crits. Outside a crit
            // the damage stays unscaled, whatever BatteringRam adds here.
            float critBonus = 2f;
            float critMultiplier = 1f;
            if (GetSkillRank((int)BoostType.BatteringRam) != 0)
                critMultiplier += GetSkillRank((int)BoostType.BatteringRam) * 0.01f;
            SoundByte sound = SoundByte.none;
            bool isSniperShot = string.Compare(weapon.ModelName, "Sniper") == 0 && hitLocation == HitLocation.Head;

            // The crit roll is out of 10000, so a base of 2 is a 0.02% chance. Each weapon-skill
            // rank adds 0.025 and each MarksMan rank adds 0.01. A sniper head shot always counts
            // as a crit, whatever the roll.
            if (GlobalRandom.Next(10000) < critBonus + (xsPlayer.GetSkillRank(weapon.WeaponSkill) * 0.025f) + (xsPlayer.GetSkillRank((int)BoostType.MarksMan) * 0.01f) || isSniperShot)
            {
                sound = SoundByte.skillful;
                switch (hitLocation)
                {
                    case HitLocation.Torso:
                        critBonus -= 0.25f;
                        break;
                    case HitLocation.RightArm:
                    case HitLocation.LeftArm:
                        critBonus -= 0.5f;
                        break;
                    case HitLocation.FootL: // If crit then has to be skillful
                    case HitLocation.FootR:
                        sound = SoundByte.sweep;
                        break;
                    case HitLocation.None:
                        critMultiplier += 0.25f;
                        critBonus += 0.5f;
                        sound = SoundByte.humiliating;
                        break;
                    case HitLocation.Head:
                        critMultiplier += 2f;
                        critBonus += 8f;

                        if (isSniperShot)
                        {
                            // This overrides the computed damage and is then still multiplied by
                            // the head-crit factors below, so the result is far above ENERGY_OHK.
                            damage = ENERGY_OHK; // Automatic 1 hit kill for sniper head shots!
                            sound = SoundByte.none; // Don't play any sound since there won't be a victim
                        }

                        break;
                }

                // Both factors multiply the damage together. Example: a head crit with no
                // BatteringRam gives 3 * 10 = 30 times the base damage, while a torso crit gives 1
                // * 1.75.
                damage *= critMultiplier;
                damage *= critBonus;
            }

            switch (sound)
            {
                case SoundByte.skillful:
                    AudioManager.PlaySound("Skillful");
                    playedSound = true;
                    break;
                case SoundByte.sweep:
                    AudioManager.PlaySound("SweepTheLeg");
                    playedSound = true;
                    break;
            }

            return damage;
        }

        #region Player Health

        /// <summary>
        /// Heals the player if he needs it, returning whether he did or not.
        /// </summary>
        /// <param name="amount">The amount of HP to heal.</param>
        /// <returns>True if some healing occurred, otherwise false.</returns>
        public override bool Heal(float amount)
        {
            HitPoints = Math.Min(MaxHitPoints, HitPoints + amount);
            return true;
        }

        /// <summary>
        /// Takes fall damage from falling too far. Also does screen shake.
        /// </summary>
        /// <param name="damage">The amount of damage sustained.</param>
        public override void TakeFallDamage(float damage)
        {
            if (IsObserver)
                return;

            // The damage passed in is multiplied by 300, so the fall-to-death call with 100
            // becomes 30000. Each Parachute rank removes 25%, and at rank 4 or higher the result
            // is zero or negative.
            damage *= 300;
            damage -= damage * (GetSkillRank((int)BoostType.Parachute) * .25f);
            DoDamage(damage);

            // Die is only called once. The Dead check stops a second fall-death notification for a
            // player already dead.
            if (HitPoints <= 0f && !Dead)
            {
                Die(AnimationStateInterpreter.AnimationState.FallDeath);
                ArenaController arenaController = Prilerel.GameManager.Game.GameController as ArenaController;
                if (arenaController != null)
                    arenaController.NotifyRespawnFallDeath(UniqueId);
            }

            MaybeDoScreenShake(ShakeType.FALL);
        }

        /// <summary>
        /// Deals damage to the player.
        /// </summary>
        /// <param name="amount">The amount of damage to do.</param>
        public override void DoDamage(float amount)
        {
            // Busted reduces damage by one percent per rank. At rank 100 the damage is skipped
            // entirely, before any reduction matters.
            amount *= 1 - (GetSkillRank((int)BoostType.Busted) * 0.01f);
            if (GetSkillRank((int)BoostType.Busted) == 100)
            {
                return;
            }
            base.DoDamage(amount);
        }

        /// <summary>
        /// Deals damage to the player.
        /// </summary>
        /// <param name="amount">The amount of damage to do.</param>
        public override void DoDamage(float amount, HitLocation hitLocation, Bullet bullet, Int16 explosionBlastDamage)
        {
            // Same Busted rule as the single-argument overload. EMP battery drain is also skipped
            // at rank 100, because the return comes first.
            amount *= 1f - (GetSkillRank((int)BoostType.Busted) * 0.01f);
            if (GetSkillRank((int)BoostType.Busted) == 100)
            {
                return;
            }

            // play sounds meant to highlight when the small arms or heavy fire hits the armor. No bracketing, can play multiple time per second
            // If one just played sound, it might not have been an armor impact. Magma wave is triple-hit
            bool playedArmorSound = false;
            bool playedGruntSound = false;

            Armor myArmor = ItemFactory.Factory.GetItem_ReadOnly(CurrentLoadOut.Armor) as Armor;

            if (bullet == null)
                bullet = ItemFactory.Factory.GetItem_ReadOnly(5040) as Bullet;

            if (myArmor == null)
                myArmor = ItemFactory.Factory.GetItem(10100) as Armor;

            // EMP bullets drain the battery
            if (bullet != null)
            {
                if (bullet.PrimaryDamageType == Damage_Type.EMP)
                {
                    AudioManager.PlaySound("BatteryRecharge");
                    // An EMP hit empties the battery and starts the EMP timer. While the timer
                    // runs, UpdateEquipment gives no recharge and HUDDisabled reports true.
                    _currentBattery = 0f;
                    _empTimer = EMP_DURATION_SEC;
                }
            }

            // EMP and stun hits do no locational damage
            if (bullet.PrimaryDamageType == Damage_Type.EMP || bullet.PrimaryDamageType == Damage_Type.Stun)
                return;

            if (myArmor == null)
            {
                DamageLocation(null, bullet, (int)hitLocation, amount, ref playedArmorSound, ref playedGruntSound);
                return;
            }
            
            // If there has been an explosion in the area, the blast damage from the magma should be distributed to each player.
            // All other damage is given exclusively to a specific location of the body
            // Collect armor health and calculate total possible health of the body if it has not already been done
            float totalDamage = 0;
            // A nonzero explosionBlastDamage takes over the damage path, whatever amount was
            // passed in.
            if (explosionBlastDamage != 0)
            {
                amount = explosionBlastDamage;
                // For blasts the passed amount is replaced by the blast damage. Both explosive
                // resistance and general resistance are read as percentages. Example: 100 blast
                // with 20 and 10 gives 100 * 0.8 * 0.9 = 72.
                totalDamage = amount * (1 - myArmor.ResistanceMap[Damage_Type.Explosive] * .01f) * (1 - myArmor.DamageResistance * .01f); // Take estimated shot as all outside damage
            }
            else
            {
                if (bullet != null)
                {
                    totalDamage += bullet.PrimaryDamage;
                }
                // Here ResistanceMap is used as a fraction, not scaled by .01 as in the blast
                // branch above, so a map value of 1 or more cancels or reverses the amount part.
                // The bullet's primary damage is added before general resistance is applied.
                totalDamage += amount * (1 - myArmor.ResistanceMap[bullet.PrimaryDamageType]);
                totalDamage *= 1 - myArmor.DamageResistance * .01f;
            }
            // Recharge battery with heat damage
            _currentBattery += totalDamage * (GetSkillRank((int)BoostType.BoltDrain) * .01f);

            if (hitLocation == HitLocation.DamageColdZone1 ||
                hitLocation == HitLocation.DamageColdZone2)
            {
                totalDamage *= 1f - (GetSkillRank((int)BoostType.HeatWarp) * .01f);
                // The total is split across every armour location. Only the indices below
                // DamageColdZone1 receive a share, so if LocationMaxAV is longer than that, part
                // of the damage is never applied.
                float value = totalDamage / (myArmor.LocationMaxAV.Length);

                // Every index below DamageColdZone1 is taken to be a body location. The zone
                // values must stay after all body parts in HitLocation.
                int delegations = ((int)HitLocation.DamageColdZone1);

                for (int i = 0; i < delegations; ++i)
                {
                    DamageLocation(myArmor, bullet, i, value, ref playedArmorSound, ref playedGruntSound);
                }

                if (bullet.PrimaryDamageType == Damage_Type.Explosive || bullet.PrimaryDamageType == Damage_Type.Incendiary)
                {
                    MaybeDoScreenShake(ShakeType.EXPLOSION);
                }

                // Any location damage stops regeneration, so it restarts from the base timing.
                _isRegenning = false;

                return;
            }
            
            if (bullet.PrimaryDamageType == Damage_Type.Explosive)
            {
                totalDamage *= 1f - (GetSkillRank((int)BoostType.HeatWarp) * .01f);
                // Example: 100 explosive damage after HeatWarp is split into five hits of 20 each.
                float value = totalDamage / EXPLOSION_HIT_PARTS; // Five equal parts in the body
                for (int i = 0; i < EXPLOSION_HIT_PARTS; ++i)
                {
                    // Hits after the first pick random body locations, so the same location can be
                    // hit more than once.
                    int locationIndex = GlobalRandom.Next((int)HitLocation.DamageColdZone1);    // All non-zone hit locations
                    if (i == 0)
                    {
                        locationIndex = (int)hitLocation; // First iteration is the center where the bomb distance calc is made, remaining are random locations
                    }
                    DamageLocation(myArmor, bullet, locationIndex, value, ref playedArmorSound, ref playedGruntSound);
                }
                MaybeDoScreenShake(ShakeType.EXPLOSION);
            }
            else
            {
                DamageLocation(myArmor, bullet, (int)hitLocation, totalDamage, ref playedArmorSound, ref playedGruntSound);
            }

            _isRegenning = false;
        }

        public void FlagHitTarget()
        {
            ShowHitX = true;
        }

        private void DamageLocation(Armor myArmor, Bullet blt, int loc, float locDamage, ref bool playedArmorSound, ref bool playedGruntSound)
        {
            float maxLocAV = myArmor == null ? 0f : myArmor.LocationMaxAV[loc];

            float initialLocDamage = _locationDamageCurrent[loc];

            float updatedLocDamage = 0;
            float damageBleedthrough = 0;

            switch (blt.PrimaryDamageType)
            {
                // Cold damage does a fract of damage over time to armor (reducing its current AV), and passes the remaining damage directly
                case Damage_Type.Cold:
                    if (myArmor != null)
                    {
                        // Cold bleedthrough grows with how much of the location's armour is
                        // already used up. Example: max AV 50 with 20 current damage lets 40% of
                        // locDamage through. When maxLocAV is zero this divides by zero.
                        damageBleedthrough = (locDamage * (1f - ((maxLocAV - _locationDamageCurrent[loc]) / maxLocAV)));
                    }
                    else
                    {
                        damageBleedthrough = locDamage;
                    }
                    break;

                // Burning damage does distribution particular distribution. (70% chance to hit current pool, 30% chance to hit HP)
                // When the current pool is less than max AV, all damage goes to AV until AV is gone. Then weighted proabilities kick in
                case Damage_Type.Burning:
                    // Burning puts 70% into the armour pool. Only the part of that 70% that pushes
                    // the pool past max AV, capped at what was just added, reaches hit points. The
                    // other 30% always goes straight through.
                    _locationDamageCurrent[loc] += locDamage * 0.7f;
                    updatedLocDamage = _locationDamageCurrent[loc];
                    if (updatedLocDamage > maxLocAV) 
                    {
                        damageBleedthrough = Math.Min(updatedLocDamage - maxLocAV, updatedLocDamage - (initialLocDamage));
                    }
                    damageBleedthrough += locDamage * 0.3f;
                    break;

                // Lightning are capacitors. The more charged they become, lightning can boil out and hit HP instead.
                case Damage_Type.Lightning:
                        // Lightning always passes 30% through, plus any of the other 70% that is
                        // above 80% of the location's max AV. The armour pool itself is not
                        // raised.
                        damageBleedthrough = locDamage * 0.3f + Math.Max(0, locDamage * .7f - (maxLocAV * .8f)); // Break even between armor protection and hp damage at 75% capacity
                    break;

                // Piercing damage goes to armor first; once local armor is exceeded, the bleedthrough is doubled.
                case Damage_Type.Piercing:
                    _locationDamageCurrent[loc] += locDamage;
                    updatedLocDamage = _locationDamageCurrent[loc];
                    if (updatedLocDamage > maxLocAV)
                    {
                        // Only the overflow from this hit is counted, never overflow that was
                        // already there before the hit, and that overflow is doubled. Example: max
                        // 50, pool 45, hit 10 gives min(5, 10) * 2 = 10 damage to hit points.
                        damageBleedthrough = Math.Min(updatedLocDamage - maxLocAV, updatedLocDamage - (initialLocDamage)) * 2;
                    }
                    break;
                case Damage_Type.EMP:
                case Damage_Type.Stun:
                case Damage_Type.Vehicular:
                    return;

                default:
                    // On default damage types (guns, knives), all damage goes towards armor until it is gone
                    _locationDamageCurrent[loc] += locDamage;
                    updatedLocDamage = _locationDamageCurrent[loc];
                    if (updatedLocDamage > maxLocAV)
                    {
                        // The min keeps a location that is already past max AV from counting its
                        // earlier overflow again. Only this hit's share bleeds through.
                        damageBleedthrough = Math.Min(updatedLocDamage - maxLocAV, updatedLocDamage - initialLocDamage);
                    }
                    break;
            }

            switch (blt.SecondaryDamageType)
            {
                case Damage_Type.Cold:
                    if (myArmor != null)
                    {
                        // The secondary Cold component adds to the primary bleedthrough. It uses
                        // the pool after the primary step changed it, so it must stay after the
                        // first switch.
                        damageBleedthrough += (locDamage * (1f - ((maxLocAV - _locationDamageCurrent[loc]) / maxLocAV)));
                    }
                    else
                    {
                        damageBleedthrough += locDamage;
                    }
                    break;
            }

            ApplyDamage(damageBleedthrough, ref playedGruntSound);

            // The armor hit sound is played once per hit, except for cold, stun and vehicular damage
            if (blt.PrimaryDamageType != Damage_Type.Cold &&
               blt.PrimaryDamageType != Damage_Type.Stun &&
               blt.PrimaryDamageType != Damage_Type.Vehicular &&
               !playedArmorSound)
            {
                playedArmorSound = true;
                AudioManager.PlaySound("ArmorHit");

            }

            // The HUD value is the location's fraction of armour used, capped at 1. The 0.01 floor
            // avoids a division by zero when the location has no armour.
            _locationDamage_HUD[loc] = Math.Min(1f, _locationDamageCurrent[loc] / (Math.Max(0.01f, maxLocAV)));
        }

        protected void ApplyDamage(float amount, ref bool playedGruntSound)
        {
            // Zero or negative bleedthrough is ignored, so armour that absorbs everything causes
            // no flesh sound, seeing-red or grunt.
            if (amount <= 0f)
                return;

            HitPoints -= amount;
            // Seeing-red gains 1 plus up to 2 more per hit, one per 10 damage, and is capped at
            // SEEING_RED_SEC_MAX. Example: 35 damage adds 1 + 2 = 3.
            SeeingRedAmount = Math.Min(SEEING_RED_SEC_MAX, SeeingRedAmount + 1f + Math.Min(2f, amount / 10f));
            AudioManager.PlaySound("FleshHit");

            // The grunt plays at most once per DoDamage call, because the flag is shared through
            // ref across all locations of a blast.
            if (HitPoints < MaxHitPoints * 0.3f && !playedGruntSound)
            {
                playedGruntSound = true;
                AudioManager.PlaySound("DamageGrunt");
            }

            // Deep Wounds adds a temporary BatteringRam boost every time a damaging hit leaves hit
            // points between 0 and 20. It is added on each such hit, not once.
            int skillRank = GetSkillRank((int)BoostType.DeepWound);
            if (skillRank > 0 && HitPoints > 0f && HitPoints < DEEP_WOUNDS_TRIGGER_HITPOINTS)
            {
                BoostManager.AddTempBoost(
                    XSBoost.TempBoost(
                        BoostType.Wild,
                        "Deep Wounds",
                        new List<Skill>
                        {
                            new Skill((int)BoostType.BatteringRam, skillRank, 0),
                        },
                        5
                        , "5% Damage Bonus"
                        , ""
                    ));
            }
        }

        public override void MaybeDoScreenShake(ShakeType shakeReason)
        {
            int shakeSkillLevel = GetSkillRank((int)BoostType.ParkInside);
            bool doShake = true;
            switch (shakeReason)
            {
                case ShakeType.CRIT:
                    // ParkInside ranks 4–7 and 12–15 suppress crit shake.
                    if (shakeSkillLevel >= 4 && shakeSkillLevel < 8 || shakeSkillLevel >= 12 && shakeSkillLevel < 16)
                        doShake = false;
                    break;
                case ShakeType.EXPLOSION:
                    if (shakeSkillLevel >= 8 && shakeSkillLevel < 16)
                        doShake = false;
                    break;
                case ShakeType.FALL:
                    // Odd ParkInside ranks suppress fall shake.
                    if (shakeSkillLevel % 2 == 1)
                        doShake = false;
                    break;
                case ShakeType.MELEE:
                    // The first test is always true. In effect, ranks 2 or more suppress melee
                    // shake unless rank % 4 is 0 or 1, which leaves ranks 2, 3, 6, 7 and so on.
                    if (shakeSkillLevel >= 2)
                        if ((shakeSkillLevel % 2 == 0 || shakeSkillLevel % 2 == 1) && (shakeSkillLevel % 4 != 0 && shakeSkillLevel % 4 != 1))
                            doShake = false;
                    break;
            }
            if (doShake)
            {
                switch (shakeReason)
                {
                    case ShakeType.FALL:
                    case ShakeType.CRIT:
                    case ShakeType.MELEE:
                        // The screen shake is a stun amount. Explosions add twice as much as the
                        // other causes.
                        StunnedAmount += 0.5f;
                        break;
                    case ShakeType.EXPLOSION:
                        StunnedAmount += 1f;
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Register a kill
        /// </summary>
        public override void RegisterKill(ref bool playedSound)
        {
            HandleKillCount(ref playedSound);
        }

        /// <summary>
        /// Log's the kill count for a player
        /// </summary>
        protected void HandleKillCount(ref bool playedSound)
        {
            _killSpreeCount++;
            // Announcements play only at these exact counts. Other counts, and counts above 20,
            // play nothing.
            switch (_killSpreeCount)
            {
                case 3:
                    AudioManager.PlaySound("Deadly");
                    playedSound = true;
                    break;
                case 5:
                    AudioManager.PlaySound("Uncanny");
                    playedSound = true;
                    break;
                case 7:
                    AudioManager.PlaySound("Relentless");
                    playedSound = true;
                    break;
                case 9:
                    AudioManager.PlaySound("Slayer");
                    playedSound = true;
                    break;
                case 10:
                    AudioManager.PlaySound("Merciless");
                    playedSound = true;
                    break;
                case 15:
                    AudioManager.PlaySound("Predator");
                    playedSound = true;
                    break;
                case 20:
                    AudioManager.PlaySound("MyVengeanceUponThee");
                    playedSound = true;
                    break;
            }
        }
        
        public  virtual void Die(AnimationStateInterpreter.AnimationState deathType)
        {
            TriggerAnimDie = true;
            DeathAnimation = deathType;

            Dead = true;
            DeadDT = 0f;
            _playerController.ResetDown();

            // On death, drop the active weapon and get a fresh one of the same kind
            if (_activeTool != null && Gamer.UniqueID == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID)   // Ensure only Local Player drops his weapon
            {
                Weapon wep = _activeTool as Weapon;
                // This assumes the active tool is a Weapon, with no null check.
                wep.StopFiring();
                RangeWeapon rw = wep as RangeWeapon;
                if (rw != null)
                {
                    rw.ResetZoom();
                }

                if (_tools.Remove(_activeTool))
                {
                    Drop(XenoSquadWorld.XenoSquadGameWorld, wep);

                    Weapon weapon = ItemFactory.GetItem(wep.ItemId) as Weapon;
                    AddWeapon(weapon, weapon.Texture != null);
                    SetTool(weapon);
                }
            }

            PlayerModel.RemoveWeaponFromEquipment();
            
            base.Die();
        }

        public override void StopAnimationsAndSounds()
        {
            if (_activeTool != null)
            {
                Weapon wep = _activeTool as Weapon;
                if (wep != null)
                {
                    wep.StopFiring();
                }
            }

            AudioManager.StopSound("jetpack");
        }

        #endregion Update methods

        #region World Model system

        protected enum SoundByte
        {
            none,
            humiliating,
            skillful,
            sweep,
        }
        #endregion World Model system

        #region Network Functions

        /// <summary>
        /// Checks the closest item to the player and determines if it has been picked up
        /// </summary>
        /// <param name="input">Input from the host device for this player (used for matching a weapon with its current weapon set)</param>
        /// <param name="playerIndex">Player index for this player(used for matching a weapon with its current weapon set)</param>
        /// <param name="gameTime">The current game time</param>
        private void CheckDroppedItems(PrilerelGameWorld world, InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            ShowWeaponSwitch = false;

            // Find new weapon pickups
            BaseItem item = world.GetDroppedItemAt(Position);
            if (item == null)
                return;
            Weapon weapon = item as Weapon;
            if (weapon == null)
                return;

            // A newly reached item is only remembered on the first frame, and the pickup hold is
            // reset. The button has to be pressed again while standing on it.
            if (_droppedWeapon != weapon)
            {
                PlayerInputHandler.ResetPickupHold(input, playerIndex);
                _droppedWeapon = weapon;
                return;     // HACK needed to stop grabbing the weapon before having pressed button for new position; no need to read player input
            }

            // Replenish ammo from any type that's already owned
            RangeWeapon rangeWeapon = weapon as RangeWeapon;

            if (rangeWeapon != null)
            {
                bool tookAmmo = false;
                RangeWeapon wep1 = GetTool() as RangeWeapon;
                RangeWeapon wep2 = GetAltWeapon() as RangeWeapon;

                // Ammo goes to the matching held weapon first, then to the other one. A matching
                // pickup never offers a swap.
                if (wep1 != null && wep1.EquipmentCode == rangeWeapon.EquipmentCode)
                {
                    wep1.Clip.Add(rangeWeapon.Clip);
                    tookAmmo = true;
                }
                else if (wep2 != null && wep2.EquipmentCode == rangeWeapon.EquipmentCode)
                {
                    wep2.Clip.Add(rangeWeapon.Clip);
                    tookAmmo = true;
                }
                else
                {
                    // No ammo to take, allow for offer to swap weapons
                    ShowWeaponSwitch = true;
                    if (PlayerInputHandler.IsWeaponPickup(input, playerIndex))
                    {
                        world.PickupItem(item, this, (i) => PickupWeapon(world, i));
                        _droppedWeapon = null;
                        // The next switch press is ignored because the pickup and switch buttons
                        // overlap.
                        _eatWeaponSwap = true;
                    }
                }

                // Don't add another clip if ammo already taken into offhand
                if (tookAmmo)
                {
                    AudioManager.PlaySound("Reload");
                    // After its ammo is taken, the item is stripped of ammo instead of being
                    // removed.
                    world.DropItem_STRIPAMMO(rangeWeapon);
                }
            }
        }

        private void CheckEnvironment(InputState input, PlayerIndex playerIndex)
        {
            ShowVoxelInteract = false;
            RangeWeapon rangeWeapon = GetTool() as RangeWeapon;
            if (rangeWeapon != null)
            {
                // Only the interactive voxel type triggers the refill offer. A zero type never
                // counts.
                if ((byte)rangeWeapon.CurrentVoxType != 0 && rangeWeapon.CurrentVoxType == (VoxelType)INTERACTIVE_TERRAIN_VOXEL)
                {
                    ShowVoxelInteract = true;
                    if (PlayerInputHandler.IsWeaponPickup(input, playerIndex))
                    {
                        rangeWeapon.Clip.GatherAmmo();
                        rangeWeapon.Reload();
                    }
                }
            }
        }

        /// <summary>
        /// Picks up a weapon at a specific location in the World
        /// </summary>
        /// <returns>Returns true if weapon was picked up</returns>
        public bool PickupWeapon(PrilerelGameWorld world, BaseItem item)
        {
            bool taken = false;
            Weapon weapon = item as Weapon;
            if (weapon != null)
            {
                // The held tool is only dropped if it is in the tool list. The new weapon is added
                // at the end, so its slot index can change.
                if (_tools.Remove(_activeTool))
                {
                    Drop(world, _activeTool as BaseItem);
                }

                AddWeapon(weapon, weapon.Texture != null);
                SetTool(weapon);             // Put the weapon in the arsenal

                taken = true;
                RecalcStats();   // Weapon pickup can cause stat changes
            }

            return taken;
        }
        #endregion Network Functions

        #region Implement Network Player

        /// <summary>
        /// Gets the value which represents which player team (XS_VoxelWorld.MARINE or XS_VoxelWorld.PROTOMORPH) the player belongs to
        /// </summary>
        public override byte TeamId { get; set; }

        #endregion

        public void SaveProfile()
        {
            // This saves the profile returned by CurrentProfile(true), the same call Reset uses.
            _profile.CurrentProfile(true).Save();
        }
    }
}
