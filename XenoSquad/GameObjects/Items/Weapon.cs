/*
 * Base weapon item that wraps a WeaponSetup, copies its placement vectors into ToolBase and
 * exposes its other values as read-only properties. Update advances an idle timer that gates
 * firing through CanActivate. Activate maps the triggers onto Fire according to ActivationMask,
 * and Fire starts or stops the owner's firing animation through StartFiring and StopFiring, which
 * also ends any fire sound cue. Drawing swaps in the texture for the holder's team, and Targeted
 * records the voxel within reach of the owner's camera ray.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.Items;
using Prilerel.Networking;
using Prilerel.Primitive;
using Prilerel.World;
using PrilerelContentProcesser;
using XenoSquad.GameObjects.Player;
using XenoSquad.ClassSystem.SkillSystem;

namespace XenoSquad.GameObjects.Items
{
    public class Weapon : ToolBase
    {
        private WeaponSetup _weaponSetup;
        protected Cue _fireSoundCue;
        /// <summary>
        /// Seconds accumulated since the last ResetIdleTime, compared against the activation reset
        /// time.
        /// </summary>
        protected float _idleTime;

        public override Vector3 NetworkTipOffset
        {
            get { return _weaponSetup.NetworkTipOffset; }
            set { _weaponSetup.NetworkTipOffset = value; }
        }

        public WeaponType WeaponType { get { return _weaponSetup.WeaponType; } }
        public float WeaponDamage { get { return _weaponSetup.WeaponDamage; } }
        public float WeaponRange { get { return _weaponSetup.WeaponRange; } }

        public Vector3 VRotation { get { return _weaponSetup.VRotation; } }
        public string ModelName { get { return _weaponSetup.ModelName; } }
        public string TextureName { get { return _weaponSetup.TextureName; } }
        public Microsoft.Xna.Framework.Graphics.Texture2D Texture { get;  protected set; }
        public string PrimaryFireSound { get { return _weaponSetup.PrimaryFireSound; } }
        public string SecondaryFireSound { get { return _weaponSetup.SecondaryFireSound; } }
        public bool FireSoundIsLooped { get { return _weaponSetup.FireSoundIsLooped; } }
        public byte SkillCode { get { return _weaponSetup.SkillCode; } }
        public float ActivationResetTimeS { get { return _weaponSetup.ActivationResetTimeS; } }
        public override bool MainItem { get { return _weaponSetup.MainItem; } }
        public CrossHairType CrossHairType { get { return _weaponSetup.CrossHairType; } }
        public int ClipIcon { get { return _weaponSetup.ClipIcon; } }
        public int ActivationMask { get { return _weaponSetup.ActivationMask; } }

        public virtual int GetBulletId()
        {
            // Returns 0 unless overridden.
            return 0;
        }

        public byte WeaponSkill
        {
            get { return _weaponSetup.SkillCode; }
        }



        public Weapon(WeaponSetup setup)
            : base(setup.Name, GearType.Weapon, setup.EquipmentCode, setup.ClassCode, setup.XpLevel)
        {
            _weaponSetup = setup;

            Description = setup.Description;
            ItemId = (byte)setup.ID;
            EquipmentType = setup.EquipType;

            ToolScale = setup.ToolScale;
            ToolOffset = setup.ToolOffset;
            TipOffset = setup.TipOffset;
            ToolRotation = setup.VRotation;
            NetworkTipOffset = setup.NetworkTipOffset;

            // A zero vector cannot be normalized, so zero falls back to Vector3.Forward. Any other
            // value is reduced to a unit direction.
            if (setup.PullOffScreenTargetPoint != Vector3.Zero)
            {
                PullOffScreenTargetPoint = Vector3.Normalize(setup.PullOffScreenTargetPoint);
            }
            else
            {
                PullOffScreenTargetPoint = Vector3.Forward;
            }

            if (setup.ReloadPoint != Vector3.Zero)
            {
                ReloadPoint = Vector3.Normalize(setup.ReloadPoint);
            }
            else
            {
                ReloadPoint = Vector3.Forward;
            }

            // Starts ready to fire. With a reset time of 0 or less, CheckActivationResetTime never
            // changes this.
            CanActivate = true;

            // Stats are stored scaled: damage 100 gives 0.5, and range 110 gives 0.5.
            Stats.Add(new GearStats {Name = XmlDamage, Value = WeaponDamage/200f});
            Stats.Add(new GearStats {Name = "Range", Value = WeaponRange/220f});
        }

        protected override BaseItem Clone()
        {
            return new Weapon(_weaponSetup);
        }

        public virtual bool IsSame(Weapon weapon)
        {
            // Compares by ItemId only, so two instances built from the same setup count as the
            // same. Null is never the same.
            return weapon != null && weapon.ItemId == ItemId;
        }


        public override void Initialize()
        {
            // Without a model name, the weapon gets no model and Texture stays unset; only a log
            // line is written.
            if (String.IsNullOrEmpty(ModelName))
            {
                Logger.Log(string.Format("Weapon {0} is not yet properly configured", Name));
                return;
            }

            var model = Prilerel.Primitive.BaseModel.GetModel(ModelName);
            // Starts with team 0's texture. Draw later sets the model texture for the holder's
            // team.
            var texture = GameModels.MarineTeamTextures[0];

            SetModel(model, ToolScale, ToolOffset, TipOffset, VRotation);
            Texture = texture;
        }

        public virtual void Setup()
        {

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            CheckActivationResetTime(gameTime);
        }

        protected bool CanActivate { get; set; }

        protected virtual void CheckActivationResetTime(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Owners that are not network players get the FireRateIncrease rank as a percentage
            // cut, so a 0.5 s reset at rank 20 becomes 0.5 - 0.5*0.2 = 0.4 s. Network-player
            // owners and ownerless weapons use the setup value.
            float resetTime = (Owner != null && !(Owner is XenoSquadNetworkPlayer)) ?
                ActivationResetTimeS - (ActivationResetTimeS*((Owner as PrilerelPlayer).GetSkillRank((int)XSStaticSkillTable.FireRateIncrease)*.01f)) :
                ActivationResetTimeS;

            // With a reset time of 0 or less, the timer and CanActivate are left untouched.
            // Otherwise CanActivate turns true once idle time exceeds the reset time and stays
            // true until ResetIdleTime zeroes it, which this class never calls itself.
            if (resetTime > 0)
            {
                _idleTime += elapsed;
                CanActivate = _idleTime > resetTime;
            }
        }

        protected void ResetIdleTime()
        {
            _idleTime = 0f;
        }


        public override bool Activate(GameTime gameTime, InputState input, PlayerIndex playerIndex, PrilerelGameWorld world)
        {
            // leftStart holds the right trigger and rightStart the left, so primary fire follows
            // the right trigger and secondary the left, each pressed past 0.1.
            var leftStart = input.GetRightTriggerState(playerIndex, 0.1f);
            var rightStart = input.GetLeftTriggerState(playerIndex, 0.1f);

            // While pulling the weapon or reloading, firing is stopped and true is returned, so
            // the input counts as handled.
            if (PullingDown ||
                    PullingUp ||
                    PullComplete ||
                    Reloading)
            {
                StopFiring();
                return true;
            }
            else if (CanActivate)
            {
                // ActivationMask bit 1 enables primary and bit 2 enables secondary. Primary is
                // checked first, so holding both triggers fires primary only.
                if ((ActivationMask & 1) != 0)
                {
                    if (leftStart == PressState.Start || leftStart == PressState.Hold)
                    {                        
                        Fire(true, leftStart, world);
                        return true;
                    }
                }
                if ((ActivationMask & 2) != 0)
                {
                    if (rightStart == PressState.Start || rightStart == PressState.Hold)
                    {
                        Fire(false, rightStart, world);
                        return true;
                    }
                }

                // Activatable but no enabled trigger held: stop any firing and return false. When
                // not activatable, false is returned without stopping.
                StopFiring();
            }

            return false;
        }

        public override bool ActivateSecondary(bool left)
        {
            return false;
        }

        public override void StartFiring()
        {
            base.StartFiring();

            if (Owner != null && Owner.PlayerModel != null)
            {
                Owner.PlayerModel.StartFiring(EquipmentCode);
            }
        }

        public override void StopFiring()
        {
            base.StopFiring();

            if (Owner != null && Owner.PlayerModel != null)
            {
                Owner.PlayerModel.StopFiring();
            }

            // The cue is stopped immediately, disposed and cleared, so repeated StopFiring calls
            // skip it.
            if (_fireSoundCue != null)
            {
                _fireSoundCue.Stop(AudioStopOptions.Immediate);
                _fireSoundCue.Dispose();
                _fireSoundCue = null;
            }
        }


        protected virtual void Fire(bool primary, PressState pressState, PrilerelGameWorld world)
        {
            if (pressState == PressState.Hold || pressState == PressState.Start)
            {
                // Only setups with a reset time under 0.2 s start firing here, using the setup
                // value rather than the skill-reduced one. Any slower weapon, or a released
                // trigger, stops firing instead.
                if (ActivationResetTimeS < .2f)
                {
                    StartFiring();
                    return;
                }
            }
            StopFiring();
        }

        /// <summary>
        /// This overload draws nothing.
        /// </summary>
        public override void Draw(Camera camera, GameTime gameTime, float sunLight, Vector3 sunDir, Vector4 ambientColor)
        {

        }

        public override void Draw(PrilerelGameWorld world, PrilerelPlayer player, GameTime gameTime, Camera drawCamera)
        {
            // TeamId selects the team texture, while team 0 or no player uses entry 0.
            // MarineTeamTextures needs an entry for every team id that reaches here.
            if (player != null && player.TeamId > 0)
            {
                //use weapon for team
                _model.m_texture = GameModels.MarineTeamTextures[(int)player.TeamId];
            }
            else
            {
                _model.m_texture = GameModels.MarineTeamTextures[0];
            }

            base.Draw(world, player, gameTime, drawCamera);
        }

        public override void Targeted(float delta)
        {
            if (Owner != null)
            {
                Vector3i? placementVoxel;
                Vector3i? voxelHit;
                float distance;

                // Casts a 3-unit ray from the owner's camera. On a hit, the placement voxel and
                // the world voxel type at that position are stored; otherwise the voxel is cleared
                // to null and the type reset to Air.
                if (RayTarget.FindTarget(3f, out placementVoxel, out voxelHit, out distance, 
                    Owner.Camera.LookVector, Owner.Camera.position))
                {
                    CurrentTargetVoxel = placementVoxel;
                    CurrentVoxType = (VoxelType)Prilerel.World.World.WORLD.VoxelAt(CurrentTargetVoxel.Value);
                }
                else
                {
                    CurrentTargetVoxel = null;
                    CurrentVoxType = VoxelType.Air;
                }
            }
        }

        public override Color GetReticleColor()
        {
            return GlobalHelpers.HudRedColor;
        }
    }
}
