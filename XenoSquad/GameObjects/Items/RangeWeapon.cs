/*
 * Ties an ammo clip, zoom, recoil and fire timing to player input for a ranged weapon. Activate
 * reads the triggers and, depending on the fire action, calls Fire, which spends a round and
 * restarts the sine-shaped recoil timer that Update advances. Fire then hands the shot to ImpFire
 * for muzzle effects, the bullet system and sound. Reload saves the zoom and drops it to 1 until
 * UpdateReload sees reloading end, and switching ammo type schedules a reload a quarter second
 * later. Zoom limits and fire-rate reduction come from the owner's skill ranks, and Net_Update
 * drives continuous fire without reading input.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.Audio;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using static Prilerel.GlobalHelpers;
using Prilerel.Items;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.ParticleSystems;
using Prilerel.World;
using XenoSquad.GameObjects.Player;
using XenoSquad.ClassSystem.SkillSystem;

namespace XenoSquad.GameObjects.Items
{
    public class RangeWeapon : Weapon
    {
        public readonly RangeWeaponSetup _weaponSetup;

        /// <summary>
        /// Zoom level to return to once the current reload finishes; Reload sets it and
        /// UpdateReload puts it back to 1.
        /// </summary>
        private int _restoreZoom;
        /// <summary>
        /// Seconds left before the reload that follows an ammo selector change; while it is above
        /// zero, IsReady is false.
        /// </summary>
        private float  _ammoSelectorReloadTrigger;

        public WeaponFireActionType WeaponFireAction
        {
            get { return _weaponSetup.WeaponFireAction; }
        }

        public string PrimaryFailSound
        {
            get { return _weaponSetup.PrimaryFailSound; }
        }

        public string SecondaryFailSound
        {
            get { return _weaponSetup.SecondaryFailSound; }
        }

        public float RecoilTimeS
        {
            get { return _weaponSetup.RecoilTimeS; }
        }

        public Vector3 RecoilDistance
        {
            get { return _weaponSetup.RecoilDistance; }
        }

        public float BaseAimErrorRAD
        {
            get { return _weaponSetup.BaseAimErrorRAD; }
        }

        public AmmoClip Clip
        {
            get;
            private set;
        }

        public int MaxZoom
        {
            get { return _weaponSetup.MaxZoom; }
        }

        public int Zoom
        {
            get;
            set;
        }

        public bool ClipReload
        {
            get
            {
                return _weaponSetup.ClipReload;
            }
        }

        public bool DisplayClip
        {
            get;
            protected set;
        }

        public int GrenadeIndex
        {
            get;
            set;
        }

        public RangeWeapon(RangeWeaponSetup setup)
            :base(setup)
        {
            _weaponSetup = setup;

            Clip = new AmmoClip(setup.MaxAmmo, setup.TotalAmmo, setup.ClipSize, _weaponSetup.BulletIDs);
            // Zoom 1 means no magnification, and SetZoom never goes below it.
            Zoom = 1;
            DisplayClip = true;
        }
        
        public void LockNLoad(int bulletId)
        {
            Clip.SetBullet(bulletId);
        }

        public void IncrementAmmoSelector()
        {
            Clip.IncrementAmmoSelector();

            // The reload is deferred, and Update triggers it when this reaches zero; until then
            // IsReady stays false, which blocks both Fire and Reload.
            _ammoSelectorReloadTrigger = 0.25f;
        }

        protected override BaseItem Clone()
        {
            return new RangeWeapon(_weaponSetup);
        }

        public override bool IsSame(Weapon weapon)
        {
            RangeWeapon rWeapon = weapon as RangeWeapon;

            // Matching base weapons is not enough; the loaded bullet type must match as well.
            return base.IsSame(rWeapon) && rWeapon.GetBulletId() == GetBulletId();
        }

        public void Reload()
        {
            // Has no effect during a reload, pull-down, pull-up or pending ammo switch.
            if (!IsReady)
                return;

            // Clip-reload weapons also enter the timed reload state, and Clip.Reload is told which
            // kind of reload this is.
            if (ClipReload)
                StartReload();

            Clip.Reload(ClipReload);

            // The current zoom is saved before being reset to 1 so that UpdateReload can restore
            // it.
            _restoreZoom = Zoom;

            ResetZoom();
        }

        public override void StartPullDown()
        {
            base.StartPullDown();

            ResetZoom();
        }

        public void IncrementZoom()
        {
            Zoom += 1;
            // Wraps back to 1 only after passing both the weapon's MaxZoom and the owner's
            // ZoomVision rank: with MaxZoom 2 and rank 3, zoom 3 is allowed and the next step
            // returns to 1.
            if (Zoom > MaxZoom && Zoom > (Owner as PrilerelPlayer).GetSkillRank((int)XSStaticSkillTable.ZoomVision))
            {
                Zoom = 1;
            }
            SetZoom(Zoom);
        }

        public void ResetZoom()
        {
            SetZoom(1);
        }

        public void SetZoom(int zoom)
        {
            // Clamps into 1..max(MaxZoom, ZoomVision rank) before updating the owner's camera: a
            // request of 5 with MaxZoom 2 and rank 3 gives 3, and a request of 0 gives 1.
            int maxZoom = Math.Max(MaxZoom, (Owner as PrilerelPlayer).GetSkillRank((int)XSStaticSkillTable.ZoomVision));
            Zoom = Math.Max(1, Math.Min(zoom, maxZoom));

            Owner.Camera.Zoom(Zoom);
        }

        protected override void UpdateReload(float dt)
        {
            base.UpdateReload(dt);

            // Once the base reports that reloading is done, the saved zoom is re-applied and the
            // saved value returns to 1.
            if (!Reloading)
            {
                SetZoom(_restoreZoom);
                _restoreZoom = 1;
            }
        }

        public override int GetBulletId()
        {
            return Clip.Bullet.ItemId;
        }

        public override void UpdateAccuracy(double moveDistance)
        {
            base.UpdateAccuracy(moveDistance);

            // During recoil _recoilDelta grows from 0 to π, so this adds between 0 and about 0.94
            // to the accuracy adjustment, and nothing while the gun is at rest.
            AccuracyAdjustment += (float)(_recoilDelta * 0.3);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            Recoil(gameTime);

            // Counts down the ammo-switch delay and fires the deferred Reload once when it runs
            // out; zero means no reload is pending.
            if(_ammoSelectorReloadTrigger > 0)
            {
                _ammoSelectorReloadTrigger -= (float) gameTime.ElapsedGameTime.TotalSeconds;

                if(_ammoSelectorReloadTrigger <= 0)
                {
                    _ammoSelectorReloadTrigger = 0;

                    Reload();
                }
            }
        }

        /// <summary>
        /// Starts far past any recoil time so the gun rests until the first shot, which resets it
        /// in Fire.
        /// </summary>
        private float _recoilTimeS = 999;
        private float _recoilDelta;
        protected virtual void Recoil(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _recoilTimeS += dt;

            // The gun offset follows sin of the elapsed fraction times π: with RecoilTimeS 0.2, at
            // 0.1 s the angle is π/2 and the offset is the full RecoilDistance, easing back to
            // rest at 0.2 s.
            if (_recoilTimeS < RecoilTimeS)
            {
                _recoilDelta = (_recoilTimeS / RecoilTimeS) * (float)  Math.PI; //going from 0 -> PI
                float sinFactor = (float)Math.Sin(_recoilDelta);
                _gunTransform.Translation = (_originalGunTransform.Translation + RecoilDistance * (sinFactor));
            }
            else
            {
                // Outside recoil, the gun sits at its original translation and adds nothing to
                // accuracy.
                _recoilDelta = 0;
                _gunTransform.Translation = _originalGunTransform.Translation;
            }
        }

        protected override void CheckActivationResetTime(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _idleTime += dt;

            // For the local player, the reset time drops 1% per FireRateIncrease rank, so 0.5 s
            // with rank 20 becomes 0.5 - 0.1 = 0.4 s; owner-less weapons and network-player
            // weapons keep the base time.
            float rof = (Owner == null || Owner is XenoSquadNetworkPlayer)
                ? ActivationResetTimeS
                : ActivationResetTimeS - ((ActivationResetTimeS) * ((Owner as PrilerelPlayer).GetSkillRank((int)XSStaticSkillTable.FireRateIncrease) * (0.01f)));

            // Ranks above 100 would make the time negative, so it is held at 0.
            rof = Math.Max(0, rof);

            // For burst weapons, a full reset interval clears the burst count. Inside the
            // interval, up to three shots may follow at 30% of it (0.4 s becomes 0.12 s); after
            // three, CanActivate is left as it was.
            if (WeaponFireAction == WeaponFireActionType.Burst)
            {
                if (_idleTime > rof)
                {
                    _burstCount = 0;
                    CanActivate = true;
                }
                else
                {
                    if (_burstCount < 3)
                    {
                        rof *= .3f;
                        CanActivate = _idleTime > rof;
                    }
                }

                return;
            }

            // Other fire actions may fire once idle time passes the interval, which also clears
            // the burst count.
            CanActivate = _idleTime > rof;

            if (CanActivate)
            {
                _burstCount = 0;
            }
        }

        /// <summary>
        /// Shots fired in the current burst; Activate increments it and CheckActivationResetTime
        /// clears it.
        /// </summary>
        private int _burstCount;

        public override bool Activate(GameTime gameTime, InputState input, Microsoft.Xna.Framework.PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            PressState right = input.GetRightTriggerState(playerIndex);
            PressState left = input.GetLeftTriggerState(playerIndex);

            // Input during a weapon switch or reload stops firing but is still reported as
            // handled.
            if (PullingDown || PullingUp || PullComplete || Reloading)
            {
                StopFiring();
                return true;
            }

            switch (WeaponFireAction)
            {
                // The primary (right trigger) wins over the secondary when both are down, and
                // nothing fires until the reset time allows it.
                case WeaponFireActionType.Choice:
                case WeaponFireActionType.Dichotomy:
                    {
                        if (CanActivate)
                        {
                            if ((ActivationMask & (int)InputActivation.PRIMARY_FIRE) != 0)
                            {
                                if (right == PressState.Pressed || right == PressState.Held)
                                {
                                    Fire(true, right, world);
                                    return true;
                                }
                            }

                            if ((ActivationMask & (int)InputActivation.SECONDARY_FIRE) != 0)
                            {
                                if (left == PressState.Pressed || left == PressState.Held)
                                {
                                    Fire(false, left, world);
                                    return true;
                                }
                            }

                            StopFiring();
                        }
                    }
                    break;
                case WeaponFireActionType.Charge:
                    {
                        // A fresh press fires even before the reset time has passed, while a held
                        // trigger needs CanActivate.
                        if (CanActivate || right == PressState.Pressed)
                        {
                            if ((ActivationMask & (int)InputActivation.PRIMARY_FIRE) != 0)
                            {
                                if (right == PressState.Pressed || right == PressState.Held)
                                {
                                    Fire(true, right, world);
                                    return true;
                                }
                            }
                        }

                        if (CanActivate || left == PressState.Pressed)
                        {
                            if ((ActivationMask & (int)InputActivation.SECONDARY_FIRE) != 0)
                            {
                                if (left == PressState.Pressed || left == PressState.Held)
                                {
                                    Fire(false, left, world);
                                    return true;
                                }
                            }
                        }

                        StopFiring();
                    }
                    break;
                case WeaponFireActionType.Burst:
                    {
                        // Fresh presses always fire and count toward the burst; a held trigger
                        // fires only the remaining shots of a three-round burst, and only when
                        // CanActivate allows.
                        if (right == PressState.Pressed)
                        {
                            if ((ActivationMask & (int)InputActivation.PRIMARY_FIRE) != 0)
                            {
                                Fire(true, right, world);
                                _burstCount++;
                                return true;
                            }
                        }
                        else if (left == PressState.Pressed)
                        {
                            if ((ActivationMask & (int)InputActivation.SECONDARY_FIRE) != 0)
                            {
                                Fire(false, left, world);
                                _burstCount++;
                                return true;
                            }

                        }
                        else if (_burstCount < 3)
                        {
                            if (right == PressState.Held && CanActivate)
                            {
                                if ((ActivationMask & (int)InputActivation.PRIMARY_FIRE) != 0)
                                {
                                    Fire(true, right, world);
                                    _burstCount++;
                                    return true;
                                }
                            }
                            else if (left == PressState.Held && CanActivate &&
                                     (ActivationMask & (int)InputActivation.SECONDARY_FIRE) != 0)
                            {
                                Fire(false, left, world);
                                _burstCount++;
                                return true;
                            }
                        }
                        break;
                    }
            }

            // False when no shot was fired and the weapon was not in a blocked state.
            return false;
        }

        protected override void Fire(bool primary, PressState pressState, PrilerelGameWorld gameWorld)
        {
            // While not ready, no round is spent, no sound plays and idle time is not reset.
            if (!IsReady)
                return;

            bool haveClip = Clip.ClipAmmo > 0;

            if (haveClip)
            {
                base.Fire(primary, pressState, gameWorld);

                Clip.ExpendRound();
                // The shot starts at the owner's camera position along the look vector, uses the
                // tool tip for effects, and passes network id 0.
                ImpFire(Clip.Bullet, this, Owner, ToolTip, Owner.Camera.position, Owner.LookVector, 0, gameWorld);
            }
            else if (PrimaryFailSound != null)
            {
                // When the clip is empty and a fail sound is set, the weapon reloads if reserve
                // rounds exist and plays the sound otherwise; with no fail sound, an empty trigger
                // pull only resets idle time.
                if (!CheckReload())
                {
                    AudioManager.PlaySound(PrimaryFailSound);
                }
                else
                {
                    Reload();
                }
            }

            ResetIdleTime();

            // A finished recoil restarts at 0. Past the midpoint it steps back a quarter but not
            // below the midpoint, and before the midpoint it steps forward a quarter but not past
            // it. With RecoilTimeS 0.2, 0.15 becomes 0.1 and 0.02 becomes 0.07, so rapid fire
            // holds the gun near peak recoil.
            if (haveClip)
            {
                if (_recoilTimeS > RecoilTimeS)
                {
                    _recoilTimeS = 0;
                }
                else if (_recoilTimeS > RecoilTimeS * 0.5f)
                {
                    _recoilTimeS = Math.Max(0.5f * RecoilTimeS, _recoilTimeS - RecoilTimeS * .25f);
                }
                else
                {
                    _recoilTimeS = Math.Min(0.5f * RecoilTimeS, _recoilTimeS + RecoilTimeS * .25f);
                }
            }
        }

        private bool CheckReload()
        {
            if(IsReady && Clip.RoundsInReserve > 0)
            {
                return true;
            }

            return false;
        }

        public bool IsReady
        {
            get { return !Reloading && !PullingDown && !PullingUp && _ammoSelectorReloadTrigger <= 0; }
        }

        public override bool ActivateSecondary(bool left)
        {
            // Only the non-left input changes the firing mode, and that change always succeeds.
            return !left && ChangeFiringMode();
        }

        protected bool ChangeFiringMode()
        {
            return true;
        }

        public virtual void ImpFire(Bullet bullet, RangeWeapon weapon, WorldAvatar shooter, Vector3 toolTip, Vector3 eyePosition, Vector3 direction, int bulletNetworkId, PrilerelGameWorld gameWorld)
        {
            // Effects are drawn in view space only when the shooter is this machine's own gamer
            // and not a mob.
            bool inViewSpace = shooter.UniqueId == PrilerelNetworkHandler.NetworkHandler.ThisGamer.UniqueID && !shooter.IsMob;

            // No muzzle flash is drawn while scoped in.
            if (Zoom <= 1)
                MuzzleFlash(toolTip, direction, inViewSpace, bullet);

            BulletSystem.ImpFire(bullet, weapon, shooter, toolTip, eyePosition, direction, bulletNetworkId, gameWorld);

            if (PrimaryFireSound != null)
            {
                // A looped cue is created and started only when none exists, then kept in
                // _fireSoundCue so later shots do not restart it. It is placed at the shooter and
                // heard through the local gamer's listener.
                if (FireSoundIsLooped)
                {
                    if (_fireSoundCue == null)
                    {
                        WorldAvatar thisGamer = PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag as WorldAvatar;

                        _fireSoundCue = AudioManager.GetSoundCue(PrimaryFireSound);

                        if (_fireSoundCue != null)
                        {
                            shooter.AudioEmmitter.Position = shooter.Position;
                            _fireSoundCue.Apply3D(thisGamer.AudioListener, shooter.AudioEmmitter);
                            _fireSoundCue.Play();
                        }
                    }
                }
                else
                {
                    // Non-looped sounds play once per shot at the shooter.
                    AudioManager.PlaySound(PrimaryFireSound, shooter, true);
                }
            }

            // The one-shot fire animation runs only outside continuous fire and when the model has
            // a transition helper.
            if (shooter != null && shooter.PlayerModel != null && shooter.PlayerModel.AnimationTransitionHelper != null && !ContinuousFiring)
            {
                shooter.PlayerModel.FireOnce(EquipmentCode);
            }
        }


        public virtual void MuzzleFlash(Vector3 tooltip, Vector3 pointing, bool inViewSpace, Bullet bullet)
        {
            // Moves the tip into camera space relative to the camera position so that view-space
            // particles follow the view.
            if (inViewSpace)
            {
                tooltip = Vector3.Transform(tooltip - Owner.Camera.position, Owner.Camera.viewMatrix);
                pointing = Vector3.Transform(pointing, Owner.Camera.viewMatrix);
            }

            // A zero size turns off the flash or puff; EMP bullets use a directional flash with
            // the direction scaled by 20.
            if (bullet.MuzzleFlashSize != 0)
            {
                if (bullet.PrimaryDamageType == BulletSetup.Damage_Type.EMP)
                {
                    ParticleSystemTask.Construct_MuzzleFlashEMP(tooltip, pointing * 20, bullet.MuzzleFlashColor, bullet.MuzzleFlashSize, inViewSpace);
                }
                else
                {
                    ParticleSystemTask.Construct_MuzzleFlash(tooltip, bullet.MuzzleFlashColor, bullet.MuzzleFlashSize, inViewSpace);
                }
            }

            if (bullet.MuzzlePuffSize != 0)
            {
                ParticleSystemTask.Construct_MuzzlePuff(tooltip, pointing, bullet.MuzzlePuffSize, inViewSpace);
            }
        }

        public Vector3 WeaponJitter(Vector3 aim, bool multiPellet)
        {
            // Aim is returned exactly when there is no base error, or when accuracy is exactly 1
            // for a single-pellet shot.
            if (BaseAimErrorRAD == 0)
                return aim;

            if (AccuracyAdjustment == 1.0 && !multiPellet)
                return aim;

            double xPercent = GlobalRandom.NextDouble();

            Vector3 up;
            // Chooses a reference axis that aim is not close to, so the cross product yields a
            // usable perpendicular.
            if (aim.Y < .5f && aim.Y > -.5f)
                up = Vector3.Normalize(Vector3.Cross(Vector3.Up, aim));
            else if (aim.X < .5f && aim.X > -.5f)
                up = Vector3.Normalize(Vector3.Cross(Vector3.Left, aim));
            else
                up = Vector3.Normalize(Vector3.Cross(Vector3.Forward, aim));

            // Spread grows only once AccuracyAdjustment exceeds 1.5: 1.3 gives a factor of 1, and
            // 2.0 gives 2.
            var scaleFactor = (float)Math.Max(1.0, (AccuracyAdjustment - 1.0f) * 2.0);

            // For a unit aim, a perpendicular of length tan(θ) tilts the result θ off aim, with θ
            // random between 0 and BaseAimErrorRAD × scale.
            up *= (float)Math.Tan(xPercent * (double)BaseAimErrorRAD * scaleFactor);

            // A random roll about aim spreads the tilt in any direction around the cone; the
            // result is not renormalized.
            Matrix rotation = Matrix.CreateFromAxisAngle(aim, (float)(GlobalRandom.NextDouble() * 3.14159265359 * 2));
            Vector3 spread = Vector3.Transform(up + aim, rotation);

            return spread;
        }

        public override void Draw(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Camera drawCamera)
        {
            // The weapon model is hidden while zoomed.
            if (Zoom > 1)
                return;

            base.Draw(world, player, gameTime, drawCamera);
        }

        public override void Net_Update(GameTime gameTime, PrilerelGameWorld gameWorld)
        {
            SetNetworkToolTip(Owner);

            // While continuous firing, fires from the owner's camera at the reset rate without
            // spending clip rounds; otherwise idle time is reset on every update.
            if (ContinuousFiring)
            {
                CheckActivationResetTime(gameTime);

                if (CanActivate)
                {
                    ImpFire(Clip.Bullet, this, Owner, ToolTip, Owner.Camera.position, Owner.LookVector, 0, gameWorld);
                    ResetIdleTime();
                }
            }
            else
            {
                ResetIdleTime();
            }
        }
    }
}
