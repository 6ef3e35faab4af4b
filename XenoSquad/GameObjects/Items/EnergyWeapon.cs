/*
 * A voxel tool that removes the targeted voxel while the right trigger is held and places a stored
 * voxel in the adjacent cell on a left trigger press. Targeted ray-casts from the owner's camera
 * and sets the shared target state: the target voxel, the adjacent cell, the hit point, the face
 * offset and the fade opacities. Activate reads that state and routes to Dig or Place. Dig
 * accumulates cut time through PrimaryBlast, then removes the voxel and adds it to Storage.
 * DrawExtra renders glow cubes and the beam from the same fields, and the Net_ methods replay the
 * beam and effects for remote copies.
 */
using System;
using XenoSquad.GameObjects.Player;
using XenoSquad.Screens.Hud;
using Prilerel;
using PrilerelContentProcesser;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Audio;
using Prilerel.Helpers;
using Prilerel.Items;
using Prilerel.Primitive;
using Prilerel.World;
using Prilerel.Network;
using Prilerel.GameObjects;
using Prilerel.RenderProcessors;
using static Prilerel.World.EffectVoxMap;
using Prilerel.ParticleSystems;
using Prilerel.TerrainSystem;
using Prilerel.Bullets;
using System.Linq;

namespace XenoSquad.GameObjects.Items
{
    public class EnergyWeapon : RangeWeapon
    {
        /// <summary>
        /// Milliseconds that must pass between placements in Place; PrimaryBlast also uses it as
        /// the whole cut time in creative mode.
        /// </summary>
        private const int MinBuildTime = 250;
        /// <summary>
        /// Floor, in milliseconds, for the density-based cut time outside creative mode.
        /// </summary>
        private const float MinCutTime = 450f;
        /// <summary>
        /// Scales the cut time; a value of 1 leaves it unchanged.
        /// </summary>
        private const int CUT_MULTIPLIER = 1;

        /// <summary>
        /// Source of the colours and AllowedDensity, and shared with Clone and Storage.
        /// </summary>
        private readonly EnergyWeaponSetup _setup;
        /// <summary>
        /// The previous target, its face and its type are kept so DrawExtra can fade the old
        /// highlight out with _fadeLastOpacity.
        /// </summary>
        private Vector3i? _lastTargetVoxel;
        private Vector3 _lastFaceVector;
        private VoxelType _lastVoxType;

        /// <summary>
        /// A single cube reused by every draw; its Position is reassigned before each
        /// RenderGlowCube call.
        /// </summary>
        private readonly GlowCube _gcube = new GlowCube(Prilerel.GameManager.Game.GraphicsDevice);
        /// <summary>
        /// Offset from the target voxel to the adjacent cell, such as (0,1,0) for a top face; it
        /// drives the highlighted face and the particle direction.
        /// </summary>
        private Vector3 _currentFaceVector;
        /// <summary>
        /// Cell next to the target where Place puts a new voxel.
        /// </summary>
        private Vector3i? _adjTargetVoxel;
        /// <summary>
        /// Set by Place and cleared by Dig; while set, Targeted uses FindTarget_ActiveVoxel instead
        /// of FindTarget.
        /// </summary>
        private Vector3i? _lastPlacedVoxel;

        /// <summary>
        /// Filled by reference from FindTarget_ActiveVoxel; when true, DrawExtra highlights the
        /// adjacent cell instead of the target.
        /// </summary>
        private bool isActiveVoxelNeighbor;

        /// <summary>
        /// Targeted lowers this by 0.004 per ms, so a full fade-out takes 250 ms.
        /// </summary>
        private float _fadeLastOpacity;

        /// <summary>
        /// Targeted raises this by 0.002 per ms, so a full fade-in takes 500 ms.
        /// </summary>
        private float _fadeInOpacity;

        /// <summary>
        /// Voxel the current dig applies to; Dig only advances the cut while this equals
        /// CurrentTargetVoxel, and otherwise restarts.
        /// </summary>
        private Vector3i? _deresTargetVoxel;
        /// <summary>
        /// World point where the view ray meets the target cube; it is the beam end and the
        /// particle origin.
        /// </summary>
        private Vector3 _gunTargetPoint;
        /// <summary>
        /// Dig progress as elapsed time over cut time; it is also the tool jitter and the glow
        /// alpha, and NoBlast makes it oscillate.
        /// </summary>
        private float _deResFraction;
        /// <summary>
        /// Milliseconds accumulated on the current dig; DrawExtra draws the beam only while it is
        /// non-zero.
        /// </summary>
        private float _primaryActivatedTime;
        private static readonly Vector4 EdgeGlowColor = new Vector4(0.9f, 0.1f, 0.1f, 1);
        /// <summary>
        /// Passed in place of a unit face vector when the cube is highlighted for translucent
        /// voxels or active-neighbour targets.
        /// </summary>
        private static readonly Vector3 GlowFaceAll = new Vector3(2, 0, 0);
        /// <summary>
        /// Static and mutable, so the W written at draw time is shared by every instance; each draw
        /// sets it from dig progress before use.
        /// </summary>
        private static Vector4 _centerGlowColor = new Vector4(0.9f, 0.5f, 0.1f, 1);
        private static Vector4 _crackColor = new Vector4(1f, 1f, 0f, 1);
        /// <summary>
        /// Time of the last successful placement in total milliseconds, truncated to an int.
        /// </summary>
        private float _lastBuild;
        /// <summary>
        /// Running seconds counter; particle emission fires when it crosses a 1/30 s or 1/20 s
        /// boundary.
        /// </summary>
        private float _plasmaBeamFraction;
        /// <summary>
        /// Guard flags so the power-out sound plays once, and so the de-rez sound is stopped only
        /// if it was started.
        /// </summary>
        private bool _playedNoPower;
        private bool _playedPrimary;
        private BoundingBox _bb;
        /// <summary>
        /// _ray.Position is never set, so the ray starts at the origin; Targeted builds _bb
        /// relative to the camera to match.
        /// </summary>
        private Ray _ray;
        /// <summary>
        /// Beam pulse phase in seconds, wrapped into 0..1 and passed negated to the beam renderer.
        /// </summary>
        private float _pulseOffset;

        public bool IsDigging { get; private set; }

        public int AllowedDensity
        {
            get { return _setup.AllowedDensity; }
        }

        public Vector4 BeamCore
        {
            get { return _setup.BeamCore; }
        }

        public Vector4 BeamPulse
        {
            get { return _setup.BeamPulse; }
        }

        public Vector4 BeamInnerPulse
        {
            get { return _setup.BeamInnerPulse; }
        }

        public Color DerezCore
        {
            get { return _setup.DerezCore; }
        }

        public Color DerezPlasma
        {
            get { return _setup.DerezPlasma; }
        }

        public Color DerezBurst
        {
            get { return _setup.DerezBurst; }
        }

        /// <summary>
        /// Read through the WeaponSetup view of the setup object.
        /// </summary>
        public override bool MainItem
        {
            get { return ((WeaponSetup)_setup).MainItem; }
        }

        public EnergyWeaponStorage Storage { get; private set; }

        public EnergyWeapon(EnergyWeaponSetup setup)
            : base(setup)
        {
            _setup = setup;
            // The clip counter is hidden for this weapon.
            this.DisplayClip = false;
        }

        /// <summary>
        /// Only the setup is passed on, so targeting, dig progress and Storage are not carried into
        /// the clone.
        /// </summary>
        protected override Prilerel.Items.BaseItem Clone()
        {
            return new EnergyWeapon(_setup);
        }

        /// <summary>
        /// Storage must exist before base.Setup runs; an owner that is not a XenoSquadPlayer is
        /// passed as null.
        /// </summary>
        public override void Setup()
        {
            Storage = new EnergyWeaponStorage(_setup, Owner as XenoSquadPlayer);
            base.Setup();
        }

        /// <summary>
        /// The checks run in a fixed order: weapon pull or reload cancels everything, then the
        /// wheel or alt input is handled, then the loss of trigger or target resets the dig, a held
        /// right trigger digs, and a left press places. Every path returns true.
        /// </summary>
        public override bool Activate(
            GameTime gameTime,
            InputState input,
            PlayerIndex playerIndex,
            PrilerelGameWorld world)
        {
            var rightStr = input.GetRightTriggerState(playerIndex);
            var leftStr = input.GetLeftTriggerState(playerIndex);

            if (PullingDown || PullingUp || PullComplete || Reloading)
            {
                ResetPrimary();
                _deresTargetVoxel = default(Vector3i?);
                return true;
            }

            // In creative mode the wheel cycles BlockHack; going below zero wraps by adding 99, so
            // -1 becomes 98. Upward the value grows unbounded and is reduced modulo 99 at
            // placement.
            if (GlobalHelpers.IsCreativeMode)
            {
                if (input.IsMouseWheelScrolledDown())
                {
                    if (BlockHack._blockHack != null)
                    {
                        BlockHack._blockHack.Value--;
                        if (BlockHack._blockHack.Value < 0)
                        {
                            BlockHack._blockHack.Value += 99;
                        }
                    }
                }

                else if (input.IsMouseWheelScrolledUp() && BlockHack._blockHack != null)
                {
                    BlockHack._blockHack.Value++;
                }
            }
            else
            {
                if (PlayerInputHandler.IsAltLeft(input, playerIndex))
                {
                    Storage.Move(false);
                }
                else if (PlayerInputHandler.IsAltRight(input, playerIndex))
                {
                    Storage.Move(true);
                }
            }

            // The dig is reset on release or when the target is lost, but the method returns only
            // when there is no target, so a left-trigger placement can still follow.
            if (!CurrentTargetVoxel.HasValue || rightStr == PressState.Released || rightStr == PressState.None)
            {
                ResetPrimary();
                _deresTargetVoxel = default(Vector3i?);

                if (!CurrentTargetVoxel.HasValue)
                {
                    return true;
                }
            }

            // A held right trigger digs and skips placement for this frame.
            if (rightStr == PressState.Held || rightStr == PressState.Pressed)
            {
                IsDigging = true;
                Dig(gameTime.ElapsedGameTime.Milliseconds, rightStr, world);
                return true;
            }

            IsDigging = false;

            // Placement happens only on a fresh press, not while the trigger is held.
            if (leftStr == PressState.Pressed)
            {
                VoxelType selected;

                if (GlobalHelpers.IsCreativeMode)
                {
                    // For example, a value of 100 selects type 100 % 99 = 1.
                    selected = (VoxelType)((byte)((int)BlockHack._blockHack.Value % 99));
                }
                else
                {
                    selected = Storage.CurrentVoxel;
                }

                // These two types are never placed as themselves; Dirt is placed instead.
                if (selected == VoxelType.MagmaSand ||
                    selected == VoxelType.WaterTable)
                {
                    selected = VoxelType.Dirt;
                }

                // The cost is density times 3. GetPowerUsage returns -1 when the type is denser
                // than AllowedDensity.
                if ((Owner as PrilerelPlayer).UsePower(GetPowerUsage(selected, false)))
                {
                    // Only factory results that are VoxelTypeItem get placed.
                    var item = ItemFactory.GetItem(selected) as VoxelTypeItem;

                    if (item != null)
                    {
                        Place(item, gameTime, world);
                    }
                }
                return true;
            }

            return true;
        }

        public override bool ActivateSecondary(bool left)
        {
            // Left moves Storage with false and right with true, matching the alt-left and
            // alt-right handling in Activate.
            Storage.Move(!left);
            return true;
        }

        public override float GetToolJitter()
        {
            return _deResFraction;
        }

        /// <summary>
        /// dt is in milliseconds, and the caller guarantees that CurrentTargetVoxel has a value.
        /// The first frame on a new voxel only arms _deresTargetVoxel; later frames feed
        /// PrimaryBlast, and the voxel is removed once it reports the cut time exceeded.
        /// </summary>
        protected void Dig(float dt, PressState pressState, PrilerelGameWorld world)
        {
            var cv = CurrentTargetVoxel.Value;
            VoxelType voxelType = (VoxelType)World.WORLD.VoxelAt(cv);
            // Clearing this makes Targeted fall back to the plain FindTarget search.
            this._lastPlacedVoxel = null;

            // Out of power, progress is zeroed and the power-out sound plays once, guarded by
            // _playedNoPower.
            if (!CheckPower())
            {
                this.PlayActivateSound(false, true);
                _primaryActivatedTime = 0f;
                _deResFraction = 0f;
                return;
            }

            if (CurrentTargetVoxel == _deresTargetVoxel)
            {
                if (PrimaryBlast(voxelType, dt))
                {
                    PlayActivateSound(true, true);

                    if (world.RemoveVoxel(
                        CurrentTargetVoxel.Value,
                        Owner.Gamer,
                        Owner as PrilerelPlayer))
                    {
                        // Stats and XP are recorded only on the host or in single player; the
                        // effects below run on every client.
                        if (PrilerelNetworkHandler.NetworkHandler.IsHost || GlobalHelpers.IsSinglePlayerMode)
                        {
                            ArenaStatEvents.ArenaEvents.IncrementEvent(Owner.UniqueId, ExoDroneEventType.VoxelsRemoved, (int)(byte)voxelType);
                            XenoSquadPlayerSystem.MaybeGrantBuildDigXP(Owner as XenoSquadPlayer, cv, (byte)voxelType, true);
                        }

                        // Model voxels give no smoke and are not added to Storage.
                        if (!VET_TerrainSystem._voxelCodex.IsModel[(byte)voxelType])
                        {
                            // Adding 0.5 on each axis moves the point from the cube corner to its
                            // centre.
                            var location = CurrentTargetVoxel.Value.asVector3() + Vector3.One * .5f;
                            ParticleSystemTask.Construct_ExplosionSmokeMedium(location, Color.WhiteSmoke, 4f, 5);
                            ParticleSystemTask.Construct_ExplosionSmokeAccent(location, DerezBurst, 2f, 2);

                            Storage.Add(voxelType);
                        }
                    }
                }
            }
            else
            {
                ResetPrimary();
                _deresTargetVoxel = CurrentTargetVoxel;
            }
        }

        public bool CheckPower()
        {
            // Returns false for any owner that is not a XenoSquadPlayer.
            var xs = Owner as XenoSquadPlayer;

            if (xs != null)
            {
                return xs.CurrentPower > 0f;
            }

            return false;
        }

        /// <summary>
        /// Returns false when there is no target, no adjacent cell, or less than 250 ms has passed
        /// since the last build; otherwise it returns whether the world accepted the voxel.
        /// </summary>
        protected bool Place(VoxelTypeItem item, GameTime gameTime, PrilerelGameWorld world)
        {
            if (!CurrentTargetVoxel.HasValue)
            {
                return false;
            }

            if (!_adjTargetVoxel.HasValue)
            {
                return false;
            }

            if (gameTime.TotalGameTime.TotalMilliseconds - _lastBuild < MinBuildTime)
            {
                return false;
            }

            Vector3 position = _adjTargetVoxel.Value.asVector3();
            item.Position = _adjTargetVoxel.Value;
            // This is set before SetVoxel, so it holds the cell even when placement is refused.
            _lastPlacedVoxel = _adjTargetVoxel;
            if (world.SetVoxel(item, Owner.Gamer, Owner as PrilerelPlayer))
            {
                if (PrilerelNetworkHandler.NetworkHandler.IsHost || GlobalHelpers.IsSinglePlayerMode)
                {
                    XenoSquadPlayerSystem.MaybeGrantBuildDigXP(Owner as XenoSquadPlayer, _adjTargetVoxel.Value, (byte)item.VoxType, false);
                }
                // Unlike XP, the VoxelsSet event is counted on every client.
                ArenaStatEvents.ArenaEvents.IncrementEvent(Owner.UniqueId, ExoDroneEventType.VoxelsSet);


                // The beam runs from the tool tip toward the aim point, with its start pulled back
                // 0.125 along that direction.
                var velocity = Vector3.Normalize(_gunTargetPoint - ToolTip);
                var playerTooltip = ToolTip - (velocity * .125f);

                _playedNoPower = false;

                Place_IMP(Clip.Bullet, playerTooltip, position, _gunTargetPoint);
                _lastBuild = (int)gameTime.TotalGameTime.TotalMilliseconds;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Local placement effects: a non-positional sound, a glow animation on the new cube and a
        /// pick bullet along the beam; Place_IMP_Net differs only by playing the sound at the cube.
        /// </summary>
        public void Place_IMP(Bullet blt, Vector3 toolTip, Vector3 cubeLocation, Vector3 beamTarget)
        {
            PlayActivateSound(true, false);
            GlowCubeAnimate.GlowACube(cubeLocation, 1.02f, 1f, EdgeGlowColor, _centerGlowColor, _crackColor);
            BulletSystem.FirePICK(blt, toolTip, beamTarget);
        }

        public void Place_IMP_Net(Bullet blt, Vector3 toolTip, Vector3 cubeLocation, Vector3 beamTarget)
        {
            PlayActivateSoundAtPosition(true, cubeLocation);
            GlowCubeAnimate.GlowACube(cubeLocation, 1.02f, 1f, EdgeGlowColor, _centerGlowColor, _crackColor);
            BulletSystem.FirePICK(blt, toolTip, beamTarget);
        }

        /// <summary>
        /// The cost is density times the rate; for example density 4 costs 12 to place and 200 to
        /// dig. It is -1 when the type exceeds AllowedDensity.
        /// </summary>
        protected virtual float GetPowerUsage(VoxelType voxelType, bool primary)
        {
            var density = VET_TerrainSystem._voxelCodex.Density[(int)voxelType];
            if (density > AllowedDensity)
            {
                return -1f;
            }
            return density * PowerUsage(primary);
        }

        protected virtual float PowerUsage(bool primary)
        {
            // Placement rate; the dig rate of 50 is returned when primary is true.
            if (!primary)
            {
                return 3f;
            }
            return 50f;
        }

        /// <summary>
        /// Clears all dig progress and resets both sound flags, so the power-out and de-rez sounds
        /// can play again on the next dig.
        /// </summary>
        protected void ResetPrimary()
        {
            StopFiring();
            _primaryActivatedTime = 0f;
            _deResFraction = 0f;

            if (_playedPrimary)
            {
                AudioManager.StopSound("DeRez_Long");
            }

            _playedNoPower = false;
            _playedPrimary = false;
        }

        /// <summary>
        /// Advances the dig by dt milliseconds and returns true once the accumulated time exceeds
        /// the cut time. For example, with AllowedDensity 6 and density 4, the cut time is
        /// 4/(6/3)*750 = 1500 ms; density 1 gives 375, which is raised to 450.
        /// </summary>
        protected virtual bool PrimaryBlast(VoxelType currentVoxel, float dt)
        {
            StartFiring();
            _primaryActivatedTime += dt;
            var seconds = dt * 0.001f;
            _pulseOffset += seconds;

            // Keeps the pulse phase inside 0..1.
            if (_pulseOffset > 1f)
            {
                _pulseOffset -= 1f;
            }

            int density = VET_TerrainSystem._voxelCodex.Density[(byte)currentVoxel];
            float cutTime;

            // A voxel denser than the tool allows is never cut; NoBlast gives feedback instead.
            if (density <= AllowedDensity)
            {
                _playedPrimary = true;
                // Called every frame while cutting; ResetPrimary stops it when _playedPrimary is
                // set.
                AudioManager.PlaySound("DeRez_Long", true);

                if (GlobalHelpers.IsCreativeMode)
                {
                    cutTime = MinBuildTime;
                }
                else
                {
                    cutTime = (((float)density / (((float)AllowedDensity) / 3f)) * 750f);
                    cutTime = Math.Max(cutTime, MinCutTime);
                    cutTime *= CUT_MULTIPLIER;
                }

                _deResFraction = _primaryActivatedTime / cutTime;
            }
            else
            {
                StopFiring();
                NoBlast(dt);
                return false;
            }

            // Counts the 1/30 s boundaries crossed this frame. For example, a counter of 0.03 plus
            // 0.016 s gives (int)1.38 = 1 against (int)0.9 = 0, so one emission.
            var tenthBefore = (int)((_plasmaBeamFraction + seconds) * 30);
            var tenth = (int)(_plasmaBeamFraction * 30);

            if (tenthBefore != tenth)
            {
                ParticleSystemTask.Construct_EmitBeamContactPoint(
                    tenthBefore - tenth,
                    _gunTargetPoint + Owner.Camera.LookVector * -.25f,
                    _currentFaceVector,
                    DerezCore,
                    DerezPlasma);
            }

            // The same boundary test at 20 per second drives the tip sparks.
            tenthBefore = (int)((_plasmaBeamFraction + seconds) * 20.0f);
            tenth = (int)(_plasmaBeamFraction * 20.0f);

            if (tenth != tenthBefore)
            {
                ParticleSystemTask.Construct_EmitMine_Tip(
                    _gunTargetPoint + Owner.Camera.LookVector * -.25f,
                    Color.White,
                    DerezCore,
                    2f);
            }

            _plasmaBeamFraction += seconds;

            // The comparison is strict, so a voxel is removed only after the cut time is passed.
            return _primaryActivatedTime > cutTime;
        }

        private void NoBlast(float delta)
        {
            // This is true only on the first frame after a reset, because PrimaryBlast has just
            // added dt to zero, so the refusal sound plays once per attempt.
            if (_primaryActivatedTime == delta)
            {
                AudioManager.StopSound("DeRez_Long");
                AudioManager.PlaySound("NoPlace");
            }
            // Oscillates between -0.5 and 0.5 with a 2-second period, which shakes the tool while
            // it cannot cut.
            _deResFraction = (float)Math.Sin(_primaryActivatedTime / 1000f * Math.PI) * 0.5f;
        }

        protected virtual void PlayActivateSound(bool activated, bool primary)
        {
            if (!activated)
            {
                // If we've not played the no power sound...
                if (!_playedNoPower)
                {
                    // The loop and any earlier power-out sound are stopped before it is played
                    // again, so they do not overlap.
                    AudioManager.StopSound("DeRez_Long");
                    AudioManager.StopSound("PowerOut");
                    AudioManager.PlaySound("PowerOut");

                    _playedNoPower = true;
                }
            }
            else
            {
                _playedNoPower = false;
                AudioManager.PlaySound(primary ? "GetVoxel" : "PlaceVoxel");
            }
        }

        protected virtual void PlayActivateSoundAtPosition(bool primary, Vector3 position)
        {
            AudioManager.PlaySoundOnceAtPosition(primary ? "GetVoxel" : "PlaceVoxel", position);
        }

        public override void StopFiring()
        {
            // The de-rez sound is stopped before the base class handles the stop.
            AudioManager.StopSound("DeRez_Long");

            base.StopFiring();
        }

        /// <summary>
        /// Fades the two highlights, then ray-casts within WeaponRange from the owner's camera. A
        /// hit blocked by the owner's avatar is discarded. The method then clears the target,
        /// updates the face on the same voxel, or switches to a new voxel, and finally recomputes
        /// the hit point on the cube.
        /// </summary>
        public override void Targeted(float deltaMs)
        {
            this._fadeLastOpacity = Math.Max(0f, _fadeLastOpacity - 0.004f * deltaMs);

            this._fadeInOpacity = Math.Min(1f, _fadeInOpacity + 0.002f * deltaMs);
            Vector3i? cl;
            Vector3i? ac;
            float distance = 0f;
            bool result = false;
            bool wasActive = isActiveVoxelNeighbor;
            isActiveVoxelNeighbor = false;

            if (_lastPlacedVoxel != null)
            {
                result = RayTarget.FindTarget_ActiveVoxel(WeaponRange, out cl, out ac, out distance, Owner.Camera.LookVector, Owner.Camera.position, _lastPlacedVoxel.Value, ref isActiveVoxelNeighbor);
            }
            else
            {
                result = RayTarget.FindTarget(WeaponRange, out cl, out ac, out distance, Owner.Camera.LookVector, Owner.Camera.position);
            }

            if (result && XenoSquadPlayerSystem.IntersectsWithAvatar(Owner.Camera.position, Owner.Camera.LookVector, distance, Owner, true))
            {
                result = false;
            }

            if (!result)
            {
                // The target is cleared only once; the fade-out starts from however far the
                // current highlight had faded in.
                if (CurrentTargetVoxel != null)
                {
                    _lastTargetVoxel = null;
                    _lastFaceVector = Vector3.Zero;
                    _lastVoxType = VoxelType.Null;
                    CurrentTargetVoxel = null;
                    _fadeLastOpacity = _fadeInOpacity;
                    _deresTargetVoxel = default(Vector3i?);
                    _deResFraction = 0f;
                }
                return;
            }

            // Only a change of adjacent cell is handled on the same voxel, which moves the
            // highlight to another face. The old and new targets are the same voxel, so the old
            // face fades out while the new one fades in.
            if (cl.Equals(CurrentTargetVoxel))
            {
                if (ac != null
                    && _adjTargetVoxel != null
                    && ac.Value != _adjTargetVoxel.Value)
                {
                    _adjTargetVoxel = ac;
                    var v1 = (CurrentTargetVoxel.Value).asVector3();
                    var v2 = (_adjTargetVoxel.Value).asVector3();
                    Vector3 v3 = v2 - v1;

                    // Only face neighbours continue, since (1,0,0) has squared length 1 and a
                    // diagonal such as (1,1,0) has 2. _adjTargetVoxel is already updated before
                    // this return.
                    if (v3.LengthSquared() != 1f) return;

                    _lastTargetVoxel = CurrentTargetVoxel;
                    _lastVoxType = CurrentVoxType;
                    CurrentTargetVoxel = cl;
                    CurrentVoxType = (VoxelType)World.WORLD.VoxelAt(CurrentTargetVoxel.Value);
                    if (!wasActive) _fadeLastOpacity = _fadeInOpacity;
                    _fadeInOpacity = 0f;
                    _lastFaceVector = _currentFaceVector;
                    _currentFaceVector = v3;
                }
            }
            else
            {
                // A new voxel resets all dig progress, so digging always restarts from zero.
                _lastTargetVoxel = CurrentTargetVoxel;
                _lastVoxType = CurrentVoxType;
                CurrentTargetVoxel = cl;
                CurrentVoxType = (VoxelType)World.WORLD.VoxelAt(CurrentTargetVoxel.Value);
                if (!wasActive) _fadeLastOpacity = _fadeInOpacity;
                _fadeInOpacity = 0f;
                _deResFraction = 0f;
                _deresTargetVoxel = default(Vector3i?);
                _primaryActivatedTime = 0f;

                if (CurrentTargetVoxel != null && ac != null)
                {
                    _adjTargetVoxel = ac;
                    var v1 = (CurrentTargetVoxel.Value).asVector3();
                    var v2 = (_adjTargetVoxel.Value).asVector3();
                    var v3 = v2 - v1;
                    v3.Normalize();

                    if (v3.LengthSquared() != 1f && v3.Y == 0f)
                    {
                        CurrentTargetVoxel = default(Vector3i?);
                        return;
                    }

                    _lastFaceVector = _currentFaceVector;
                    _currentFaceVector = v3;
                }
            }

            if (CurrentTargetVoxel.HasValue)
            {
                var vT = CurrentTargetVoxel.Value.asVector3();
                var p = Owner.Camera.position;

                // The box is built relative to the camera because _ray starts at the origin. It is
                // enlarged by 0.02 on each side to a size of 1.04.
                _bb.Min = (vT - p) + -.02f * Vector3.One;
                _bb.Max = _bb.Min + 1.04f * Vector3.One;

                _ray.Direction = Owner.Camera.LookVector;

                var distanceb = _bb.Intersects(_ray);

                //find point on target cube
                if (distanceb != null)
                {
                    // The hit distance is converted back to a world point; without a hit, the
                    // previous point is kept.
                    _gunTargetPoint = Owner.Camera.LookVector * distanceb.Value + Owner.Camera.position;
                }
            }
        }

        /// <summary>
        /// Draws three layers: the fading old highlight, the current highlight with glow driven by
        /// dig progress, and the beam while a dig is in progress.
        /// </summary>
        protected override void DrawExtra(
            PrilerelGameWorld world,
            PrilerelPlayer player,
            GameTime gameTime)
        {
            var renderCamera = player.Camera;

            if (_lastTargetVoxel != null && _fadeLastOpacity != 0f)
            {
                Vector4 gCube4 = GetReticleColor(_lastTargetVoxel.Value).ToVector4();
                _gcube.Position = _lastTargetVoxel.Value.asVector3();
                gCube4.W = this._fadeLastOpacity;

                // Translucent voxel types are highlighted with GlowFaceAll instead of a single
                // face.
                if (!VertexLightProcessor._translucentTypes[(int)this._lastVoxType])
                {
                    EffectsHelper.RenderGlowCube(renderCamera, _gcube, 1.02f, _lastFaceVector, gCube4, Vector4.Zero, Vector4.Zero, Vector4.Zero);
                }
                else
                {
                    EffectsHelper.RenderGlowCube(renderCamera, _gcube, 1.02f, GlowFaceAll, gCube4, Vector4.Zero, Vector4.Zero, Vector4.Zero);
                }
            }

            if (CurrentTargetVoxel != null)
            {
                var v = CurrentTargetVoxel.Value;

                // When aiming beside the last placed voxel, the empty adjacent cell is highlighted
                // instead.
                if (isActiveVoxelNeighbor && _adjTargetVoxel.HasValue)
                {
                    v = _adjTargetVoxel.Value;
                }

                Vector4 gCube = GetReticleColor(v).ToVector4();
                _gcube.Position = v.asVector3();
                gCube.W = this._fadeInOpacity;
                // The centre glow is 0.75 of progress, and cracks appear only past half progress;
                // at 0.8 the centre alpha is 0.6 and the crack alpha is 0.15.
                _centerGlowColor.W = Math.Max(0f, _deResFraction - .0f) * .75f;
                _crackColor.W = Math.Max(0f, _deResFraction - .5f) * 0.5f;

                if (!VertexLightProcessor._translucentTypes[(int)this.CurrentVoxType] && !isActiveVoxelNeighbor)
                {
                    EffectsHelper.RenderGlowCube(renderCamera, _gcube, 1.02f, _currentFaceVector, gCube, EdgeGlowColor, _centerGlowColor, _crackColor);
                }
                else
                {
                    EffectsHelper.RenderGlowCube(renderCamera, _gcube, 1.02f, GlowFaceAll, gCube, EdgeGlowColor, _centerGlowColor, _crackColor);
                }
            }

            if (_primaryActivatedTime != 0f)
            {
                // The beam starts 0.19 behind the tool tip and ends 0.25 short of the hit point;
                // the distance passed in is a quarter of the beam length.
                var velocity = Vector3.Normalize(_gunTargetPoint - ToolTip);
                var weaponPoint = ToolTip - (velocity * .19f);
                var weaponTail = _gunTargetPoint - (velocity * .25f);
                float currentDistance = Vector3.Distance(weaponTail, ToolTip) * .25f;

                Matrix cylinderWorld = Cylinder.PointCylinder(weaponTail, ToolTip, 0.1f);
                EffectsHelper.RenderWeaponCylinder(renderCamera, velocity, cylinderWorld,
                    weaponPoint, this.BeamCore, BeamPulse, BeamInnerPulse,
                    -_pulseOffset, currentDistance);
            }
        }

        public override Color GetReticleColor()
        {
            if (CurrentTargetVoxel == null)
            {
                return base.GetReticleColor();
            }

            return GetReticleColor(CurrentTargetVoxel.Value);
        }

        /// <summary>
        /// Red when CurrentVoxType is denser than AllowedDensity, blue otherwise; the location
        /// parameter is not read.
        /// </summary>
        private Color GetReticleColor(Vector3i location)
        {
            int density = VET_TerrainSystem._voxelCodex.Density[(int)CurrentVoxType];
            if (AllowedDensity < density)
            {
                return GlobalHelpers.HudRedColor;
            }
            return GlobalHelpers.HudBlueColor;
        }

        #region Network
        /// <summary>
        /// Replays a remote player's dig. While ContinuousFiring, it advances the timers and
        /// retargets, restarts the time when the target changes, and emits contact particles at 30
        /// per second. The network tool tip is always updated.
        /// </summary>
        public override void Net_Update(GameTime gameTime, PrilerelGameWorld gameWorld)
        {
            if (ContinuousFiring)
            {
                var deltaMS = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                _primaryActivatedTime += deltaMS;
                var deltaS = deltaMS * 0.001f;

                _pulseOffset += deltaS;
                if (_pulseOffset > 1f)
                {
                    _pulseOffset -= 1f;
                }

                // This is captured before Targeted runs, so a target change or loss made by
                // Targeted is detected just below.
                _deresTargetVoxel = CurrentTargetVoxel;

                Targeted(deltaMS);

                if (!_deresTargetVoxel.HasValue
                    || !CurrentTargetVoxel.HasValue
                    || _deresTargetVoxel.Value != CurrentTargetVoxel.Value)
                {
                    _primaryActivatedTime = 0f;
                }

                var tenthBefore = (int)((_plasmaBeamFraction + deltaS) * 30);
                var tenth = (int)(_plasmaBeamFraction * 30);

                if (tenthBefore != tenth)
                {
                    ParticleSystemTask.Construct_EmitBeamContactPoint(
                        tenthBefore - tenth,
                        _gunTargetPoint + Owner.Camera.LookVector * -.25f,
                        _currentFaceVector, DerezCore, DerezPlasma);
                }

                _plasmaBeamFraction += deltaS;
            }
            else
            {
                // While not firing, the pulse phase stays at zero.
                _pulseOffset = 0f;
            }

            SetNetworkToolTip(Owner);
        }

        /// <summary>
        /// Draws nothing unless the remote player is firing. The glow uses all faces with no base
        /// colour, and its strength comes from the clamped activation time.
        /// </summary>
        public void Net_Draw(PrilerelGameWorld world, PrilerelPlayer player,
            Camera renderCamera, GameTime gameTime)
        {
            if (!ContinuousFiring) return;

            if (CurrentTargetVoxel != null)
            {
                var v = CurrentTargetVoxel.Value;

                Vector4 glowColor = GetReticleColor(v).ToVector4();
                _gcube.Position = v.asVector3();

                var time = Math.Min(1f, _primaryActivatedTime * 2.5f);
                _centerGlowColor.W = Math.Max(0f, time - .0f) * .75f;
                _crackColor.W = Math.Max(0f, time - .5f) * 0.5f;

                EffectsHelper.RenderGlowCube(renderCamera, _gcube, 1.02f,
                    GlowFaceAll, Vector4.Zero, EdgeGlowColor, _centerGlowColor,
                    _crackColor);
            }

            {
                // The remote beam spans the full length from the tool tip to the hit point, with
                // no pull-back.
                var velocity = Vector3.Normalize(_gunTargetPoint - ToolTip);
                var weaponPoint = _gunTargetPoint;
                var weaponTail = ToolTip;
                float currentDistance = Vector3.Distance(weaponPoint, weaponTail) * .25f;

                Matrix cylinderWorld = Cylinder.PointCylinder(weaponPoint, weaponTail, 0.1f);
                EffectsHelper.RenderWeaponCylinder(renderCamera, velocity, cylinderWorld,
                    weaponTail, this.BeamCore, BeamPulse, BeamInnerPulse,
                    -_pulseOffset, currentDistance);
            }
        }

        /// <summary>
        /// Effects only, for a dig reported over the network: a positional sound and smoke at the
        /// cube centre. The world itself is not changed here.
        /// </summary>
        public void Net_Dig(Vector3i position)
        {
            var loc = position.asVector3() + 0.5f * Vector3.One;

            PlayActivateSoundAtPosition(true, loc);

            ParticleSystemTask.Construct_ExplosionSmokeMedium(loc,
                Color.WhiteSmoke, 4f, 5);
            ParticleSystemTask.Construct_ExplosionSmokeAccent(loc,
                DerezBurst, 2f, 2);
        }
        #endregion
    }
}
