/*
 * Simulates and draws one projectile whose tuning all comes from a BulletSetup template, while the
 * instance itself holds only flight state such as position, velocity, thrust and remaining life. A
 * caller binds a template through the constructor or CloneInto, starts flight with
 * InitSelfPropelled or InitPICK, then calls Update every frame. Update integrates motion and
 * spawns trail particles, or, once EmittingSmoke is set, stays put and emits smoke and chemical
 * clouds. ExplodeParticles and SmokeParticles spawn impact effects at a given point, and Render
 * draws a beam, a rocket or a spinning grenade chosen by template flags.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XenoSquad.GameObjects.Items;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using static Prilerel.Network.PrilerelNetworkHandler;
using Prilerel.ParticleSystems;
using Prilerel.Primitive;
using static Prilerel.World.EffectVoxMap;

namespace Prilerel.Bullets
{
    public class Bullet : Items.BaseItem
    {
        /// <summary>
        /// Seconds of life left; Update subtracts each frame's dt, and every step-based emitter
        /// below compares its value before and after that subtraction.
        /// </summary>
        public float LifeSec;
        /// <summary>
        /// Current thrust magnitude along AccelerationDir; starts at InitialAcceleration and decays
        /// toward zero in Update.
        /// </summary>
        public float Acceleration;
        /// <summary>
        /// Position before the latest Update step; Render takes CurrentPosition minus this as the
        /// facing direction of rocket and grenade models.
        /// </summary>
        public Vector3 LastPosition;
        public Vector3 CurrentPosition;
        public Vector3 AccelerationDir;
        /// <summary>
        /// Seconds since the last Init call; drives the grenade spin and the beam animation in
        /// Render.
        /// </summary>
        public float RunningTime;
        public bool NetworkFired;

        public int FiringWeaponId;

        /// <summary>
        /// Cleared by Flush and CloneInto; while null, EmitSmokeAndChemical skips the chemical
        /// cloud and its sound.
        /// </summary>
        public WorldAvatar Shooter;

        /// <summary>
        /// When true, Update stops moving the bullet and only calls EmitSmokeAndChemical, and
        /// Render no longer draws the grenade model.
        /// </summary>
        public bool EmittingSmoke;

		public BulletSetup Template { get; private set; }

		/// <summary>
		/// These read-through properties return the current template's values, so rebinding through
		/// CloneInto changes every one of them at once.
		/// </summary>
		public int Pellets { get { return Template.Pellets; } }
        public bool IsSelfPropelled { get { return Template.IsSelfPropelled; } }
        public bool IsAffectedByGravity { get { return Template.IsAffectedByGravity; } }
        public bool IsPICKRender { get { return Template.IsPICKRender; } }
        public bool IsRocketRender { get { return Template.IsRocketRender; } }
        public bool IsGrenadeRender { get { return Template.IsGrenadeRender; } }

        public bool IsClientSideEffectForced { get { return Template.IsClientSideEffectForced; } }

        public float ModelScale { get { return Template.ModelScale; } }
        public BulletSetup.Damage_Type PrimaryDamageType { get { return Template.PrimaryDamageType; } }
        public float PrimaryDamage { get { return Template.PrimaryDamage; } }
        public float ExplosionFallOff_Radius { get { return Template.ExplosionFallOff_Radius; } }

        public BulletSetup.Damage_Type SecondaryDamageType { get { return Template.SecondaryDamageType; } }
        public float SecondaryDamage { get { return Template.SecondaryDamage; } }

		public Color MuzzleFlashColor { get { return Template.MuzzleFlashColor; } }
        public float MuzzleFlashSize { get { return Template.MuzzleFlashSize; } }

        public float MuzzlePuffSize { get { return Template.MuzzlePuffSize; } }

        public Color SparkOnHitColor { get { return Template.SparkOnHitColor; } }
        public Color SparkOnHitCoreColor { get { return Template.SparkOnHitCoreColor; } }
        public float SparkOnHitSize { get { return Template.SparkOnHitSize; } }

        public Color PuffColor { get { return Template.PuffColor; } }
        public float PuffSize { get { return Template.PuffSize; } }

        public float LifeTime { get { return Template.LifeTime; } }
        public float InitialSpeed { get { return Template.InitialSpeed; } }
        public float InitialAcceleration { get { return Template.InitialAcceleration; } }
        public float AccelerationDegrade { get { return Template.AccelerationDegrade; } }

        public float FireConeSize { get { return Template.FireConeSize; } }

        public Color FireConeColor { get { return Template.FireConeColor; } }

        public float FireCoronaSize { get { return Template.FireCoronaSize; } }

        public Color FireCoronaColor { get { return Template.FireCoronaColor; } }

        public float FlameFollowSize { get { return Template.FlameFollowSize; } }

        public Color FlameFollowColor { get { return Template.FlameFollowColor; } }

        public float ExhaustSize { get { return Template.ExhaustSize; } }

        public Color ExhaustSmokeColor { get { return Template.ExhaustSmokeColor; } }

        public float SparkTrailSize { get { return Template.SparkTrailSize; } }
        public Color SparkTrailColor { get { return Template.SparkTrailColor; } }

        public float ExplosionCoreSize { get { return Template.ExplosionCoreSize; } }
        public Color ExplosionCoreColor { get { return Template.ExplosionCoreColor; } }
        public int ExplosionCoreCount { get { return Template.ExplosionCoreCount; } }
        public float ExplosionCoreTime { get { return Template.ExplosionCoreTime; } }

        public float ExplosionFlameSize { get { return Template.ExplosionFlameSize; } }
        public Color ExplosionFlameColorStart { get { return Template.ExplosionFlameColorStart; } }
        public int ExplosionFlameCount { get { return Template.ExplosionFlameCount; } }
        public float ExplosionFlameDuration { get { return Template.ExplosionFlameDuration; } }
        public float ExplosionFlameSpin { get { return Template.ExplosionFlameSpin; } }

        public float ExplosionSmokeSize { get { return Template.ExplosionSmokeSize; } }
        public Color ExplosionSmokeDenseColor { get { return Template.ExplosionSmokeDenseColor; } }
        public Color ExplosionSmokeAccentColor { get { return Template.ExplosionSmokeAccentColor; } }
        public int ExplosionSmokeCount { get { return Template.ExplosionSmokeCount; } }

        public int ChildExplodeLets { get { return Template.ChildExplodeLets; } }

        public float SmokeDuration { get { return Template.SmokeDuration; } }

        public int SelectorIcon { get { return Template.SelectorIcon; } }

        public int UsageDivisor { get { return Template.UsageDivisor; } }

        public string ExplodeSound { get { return Template.ExplodeSound; } }

        /// <summary>
        /// End point of a beam, set only by InitPICK and read only by the beam branch of Render.
        /// </summary>
        private Vector3 TargetPoint { get; set; }

        public Vector4 BeamCore { get { return Template.BeamCore; } }
        public Vector4 BeamPulse { get { return Template.BeamPulse; } }
        public Vector4 BeamInnerPulse { get { return Template.BeamInnerPulse; } }


        // reuse these accents
        private Color DarkSmokeAccent = new Color(64, 64, 64, 255);
        /// <summary>
        /// Mixed into the exhaust trail in Update, the dark one every 4th emission step and the
        /// light one every 8th.
        /// </summary>
        private Color LightSmokeAccent = new Color(164, 164, 164, 255); 

        public Bullet(BulletSetup template)
        {
            // Template is assigned here and again inside CloneInto, which also resets the network,
            // smoke and shooter state.
            this.Template = template;
            CloneInto(this.Template);
        }

        /// <summary>
        /// Drops only the shooter reference; position, velocity and timers keep their values until
        /// the next Init call.
        /// </summary>
        public void Flush()
        {
            this.Shooter = null;
        }

        /// <summary>
        /// Rebinds identity and flags to a template but leaves position, velocity and lifetime
        /// untouched, so an Init method has to follow before Update.
        /// </summary>
        public void CloneInto(BulletSetup template)
        {
            this.ItemId = template.ID;
            this.Name = template.Name;
            this.Template = template;

            this.NetworkFired = false;

            this.EmittingSmoke = false;

            this.Shooter = null;
        }

        #region Bullet Cache
        /// <summary>
        /// Builds a fresh bullet on the same template; no flight state is copied across.
        /// </summary>
        protected override Items.BaseItem Clone()
        {
            var result = new Bullet(this.Template);
            return result;
        }
        #endregion

        /// <summary>
        /// firingWeapon must not be null, since its ItemId is read. The bullet starts one unit
        /// ahead along normDirection: fire position (0,0,0), direction (1,0,0) and InitialSpeed 50
        /// give CurrentPosition (1,0,0), LastPosition (0,0,0) and Velocity (50,0,0).
        /// </summary>
        public void InitSelfPropelled(Vector3 firePosition, Vector3 normDirection, bool networkFired, Weapon firingWeapon, WorldAvatar shooter, int bulletNetworkId)
        {
            this.CurrentPosition = firePosition + normDirection;
            this.LastPosition = firePosition;
            this.Velocity = normDirection * InitialSpeed;
            this.AccelerationDir = normDirection;

            this.Acceleration = this.InitialAcceleration;

            this.RunningTime = 0f;

            this.NetworkFired = networkFired;

            this.FiringWeaponId = firingWeapon.ItemId;
            this.Shooter = shooter;
            this.NetworkId = bulletNetworkId;

            EmittingSmoke = false;

            this.LifeSec = this.LifeTime;
        }
        /// <summary>
        /// Sets up a stationary beam from source to target that lives 0.125 seconds; Shooter,
        /// NetworkFired and FiringWeaponId keep whatever values they already had.
        /// </summary>
        public void InitPICK(Vector3 target, Vector3 source)
        {
            TargetPoint = target;
            this.CurrentPosition = source;
            this.LastPosition = source;
            this.AccelerationDir = Vector3.Zero;
            this.Velocity = Vector3.Zero;
            this.RunningTime = 0f;

            this.LifeSec = 0.125f;
        }

        public void Update(float dtS)
        {
            this.LifeSec -= dtS;
            this.RunningTime += dtS;
            // Captured before any movement, so after this frame LastPosition to CurrentPosition
            // spans exactly this frame's displacement.
            this.LastPosition = this.CurrentPosition;

            if (EmittingSmoke)
            {
                EmitSmokeAndChemical(dtS);
                return;
            }

            // GRAVITY
            var gravity = this.AccelerationDir * this.Acceleration;
            if (this.IsAffectedByGravity)
            {
                gravity += Vector3.Down * 10f;
            }

            // Constant-acceleration step that uses the velocity from before this frame, so the
            // position has to move before Velocity changes. With v (50,0,0), gravity only
            // (0,-10,0) and dt 0.1, the bullet moves (5,-0.05,0) and v becomes (50,-1,0).
            this.CurrentPosition += (0.5f * gravity * dtS + Velocity) * dtS;
            this.Velocity += gravity * dtS;

            // Points along travel; the exhaust smoke is pushed the opposite way.
            var movementNormal = Vector3.Normalize(Velocity);

            // This value decays from the previous value every frame by AccelerationDegrade per
            // second, and never drops below zero.
            this.Acceleration = Math.Max(0f, this.Acceleration - this.AccelerationDegrade * dtS);

            // The vertical part is removed only after motion has used it, so trail particles get a
            // flattened acceleration while the bullet itself still falls.
            if (this.IsAffectedByGravity)
            {
                gravity.Y = 0f;
            }

            // Emitted every frame, unlike the step-based trails below.
            if (this.FireConeSize != 0f)
                ParticleSystemTask.Construct_ConeTale(this.CurrentPosition, this.Velocity, gravity, this.FireConeColor, this.FireConeSize, 64); // a quarter second, as the jetpack's cone

            if (this.FireCoronaSize != 0f)
            {
                const float stepsPerSec = 10f;
                // lastStep is the step index before this frame's decrement of LifeSec, so a corona
                // appears only when LifeSec crosses a tenth-of-a-second boundary, about 10 per
                // second at any frame rate. LifeSec 2.03 falling to 1.99 gives steps 20 and 19, so
                // one corona is added.
                int lastStep = (int)((this.LifeSec + dtS) * stepsPerSec);
                int curStep = (int)(this.LifeSec * stepsPerSec);
                if (lastStep != curStep) // skip a step, add a coronna
                    ParticleSystemTask.Construct_CoronaTale(this.CurrentPosition, this.Velocity, gravity, this.FireCoronaColor, this.FireCoronaSize);
            }

            if (this.ExhaustSize != 0f)
            {
                const float stepsPerSec = 80f;
                int lastStep = (int)((this.LifeSec + dtS) * stepsPerSec);
                int curStep = (int)(this.LifeSec * stepsPerSec);
                // Number of 1/80-second boundaries crossed this frame, passed on as a count so
                // slow frames emit proportionally more smoke; a 1/30-second frame crosses 2 or 3.
                int diff = lastStep - curStep;
                if (diff != 0)
                {
                    ParticleSystemTask.Construct_SmokeTail(this.CurrentPosition, -movementNormal, ExhaustSmokeColor, this.ExhaustSize, diff);

                    // Only the step landed on is tested, so accent puffs come on roughly every 4th
                    // (dark) and 8th (light) step.
                    if ((curStep & 3) == 0)
                        ParticleSystemTask.Construct_SmokeTail(this.CurrentPosition, -movementNormal, DarkSmokeAccent, this.ExhaustSize, diff);

                    if ((curStep & 7) == 0)
                        ParticleSystemTask.Construct_SmokeTail(this.CurrentPosition, -movementNormal, LightSmokeAccent, this.ExhaustSize, diff);
                }
            }

            if (this.SparkTrailSize != 0f)
            {
                const float stepsPerSec = 20f;
                int lastStep = (int)((this.LifeSec + dtS) * stepsPerSec);
                int curStep = (int)(this.LifeSec * stepsPerSec);
                if (lastStep != curStep) // skip a step, add a coronna
                    ParticleSystemTask.Construct_SparkTail(this.CurrentPosition, this.Velocity * 0.5f, gravity, this.SparkTrailColor, this.SparkTrailSize);
            }

            if (this.FlameFollowSize != 0f)
            {
                const float stepsPerSec = 30f;
                int lastStep = (int)((this.LifeSec + dtS) * stepsPerSec);
                int curStep = (int)(this.LifeSec * stepsPerSec);
                int diff = lastStep - curStep;
                // Like the exhaust, the flame count scales with how many 1/30-second steps this
                // frame crossed.
                if (diff != 0)
                    ParticleSystemTask.Construct_FlameTail(this.CurrentPosition, this.Velocity, FlameFollowColor, this.FlameFollowSize, diff);
            }
        }

				/// <summary>
				/// Runs in place of movement once EmittingSmoke is set: a dense puff about 20 times
				/// per second, and, while PrimaryDamage is nonzero and a shooter is known, a
				/// chemical cloud tick each time LifeSec crosses a whole second.
				/// </summary>
				private void EmitSmokeAndChemical(float dt)
				{
					if (this.ExplosionSmokeSize != 0f)
					{
						const float stepsPerSec = 20f;
						int lastStep = (int)((this.LifeSec + dt) * stepsPerSec);
						int curStep = (int)(this.LifeSec * stepsPerSec);
						if (lastStep != curStep) // skip a step, add a coronna
							ParticleSystemTask.Construct_SmokeGrenade(this.CurrentPosition, this.ExplosionSmokeDenseColor, this.ExplosionSmokeSize, 1);

						// A one-second interval, so dividing by it counts whole seconds; LifeSec
						// falling from 3.01 to 2.99 gives 3 and 2 and triggers one tick.
						const float ccInterval = 1f / 1f;
						lastStep = (int)((LifeSec + dt) / ccInterval);
						curStep = (int)(LifeSec / ccInterval);
						if (this.PrimaryDamage != 0 && lastStep != curStep && Shooter != null)
						{
							// Weapons should be controlled by one client, 
							// so the calculation for the cloud (slow) should only
							// happen at one client. If someone needs this changing
							// then radio mapping could be used here.
							if (Shooter.UniqueId == NetworkHandler.ThisGamer.UniqueID)
							{
								BulletSystem.ChemicalCloud(CurrentPosition, this);
							}

							// Plays on every client, outside the shooter check, so all players
							// hear the tick even though only one computes the cloud.
							AudioManager.PlaySoundOnceAtPosition("ChemCloud", CurrentPosition);
						}

					}
				}

				/// <summary>
				/// Layers an impact effect at position: sound, dense or incendiary smoke, core,
				/// accent smoke, flames, EMP sparks, then child blasts. Each layer is skipped when
				/// its size is zero, and the sound name "NONE" disables the sound.
				/// </summary>
				public void ExplodeParticles(Vector3 position)
        {
            if (this.ExplodeSound != "NONE")
                AudioManager.PlaySoundOnceAtPosition(this.ExplodeSound, position);

            if(this.ExplosionSmokeSize != 0f)
            {
                // Incendiary rounds get incendiary smoke here and no accent smoke further down.
                if(this.PrimaryDamageType == BulletSetup.Damage_Type.Incendiary)
                    ParticleSystemTask.Construct_ExplosionSmokeIncendiary(position, this.ExplosionSmokeDenseColor, this.ExplosionSmokeSize, this.ExplosionSmokeCount);
                else
                    ParticleSystemTask.Construct_ExplosionSmokeDense(position, this.ExplosionSmokeDenseColor, this.ExplosionSmokeSize, this.ExplosionSmokeCount);
            }

            if (this.ExplosionCoreSize != 0f)
                ParticleSystemTask.Construct_ExplosionCore(position, this.ExplosionCoreColor, this.ExplosionCoreColor, this.ExplosionCoreSize, this.ExplosionCoreCount, this.ExplosionCoreTime);

            if(this.ExplosionSmokeSize != 0f)
            {
                if(!(this.PrimaryDamageType == BulletSetup.Damage_Type.Incendiary))
                    ParticleSystemTask.Construct_ExplosionSmokeAccent(position, this.ExplosionSmokeAccentColor, this.ExplosionSmokeSize, this.ExplosionSmokeCount);
            }

            if (this.ExplosionFlameSize != 0f)
                ParticleSystemTask.Construct_ExplosionFlames(position, this.ExplosionFlameColorStart, this.ExplosionFlameSize, this.ExplosionFlameCount, this.ExplosionFlameDuration, this.ExplosionFlameSpin);

            if(this.PrimaryDamageType == BulletSetup.Damage_Type.EMP)
            {
                ParticleSystemTask.Construct_EMPHit(position, this.SparkOnHitCoreColor, this.SparkOnHitSize * 0.5f, 3);
                ParticleSystemTask.Construct_PlasmaBoltHit(position, this.SparkOnHitCoreColor, this.SparkOnHitSize * 2f);
                var spark = SparkOnHitColor;
                ParticleSystemTask.Construct_EMPHit(position, spark, this.SparkOnHitSize * 2f, 1);
                // Each EMP ring is drawn fainter than the last by halving alpha, so 255 becomes
                // 127 and then 63.
                spark.A = (byte)(spark.A>>1);
                ParticleSystemTask.Construct_EMPHit(position, spark, this.SparkOnHitSize * 1.5f, 1);
                 spark.A = (byte)(spark.A>>1);
                ParticleSystemTask.Construct_EMPHit(position, spark, this.SparkOnHitSize, 1);
            }

            if(this.ChildExplodeLets > 0)
            {
                // Child blasts start half the flame size behind the impact, against the velocity.
                // Each pass adds a jitter of up to properSize per axis, since 1 minus NextDouble
                // lies in (0,1], then halves the offset, so later blasts gather toward the impact.
                // Smoke goes to the offset point while flames stay at position, and halved counts
                // use integer division (5 becomes 2, 1 becomes 0).
                float properSize = this.ExplosionFlameSize * 0.25f;
                Vector3 ppos = Vector3.Normalize(this.Velocity) * (this.ExplosionFlameSize * -0.5f);
                for(int i = 0; i < this.ChildExplodeLets; i++)
                {
                    Vector3 thisPos = position + ppos;
                    ppos.X += (float)(1.0 - ParticleSystem.gs_random.NextDouble()) * properSize;
                    ppos.Y += (float)(1.0 - ParticleSystem.gs_random.NextDouble()) * properSize;
                    ppos.Z += (float)(1.0 - ParticleSystem.gs_random.NextDouble()) * properSize;

                    ppos *= 0.5f;
                    if (this.ExplosionSmokeSize != 0f)
                        ParticleSystemTask.Construct_ExplosionSmokeDense(thisPos, this.ExplosionSmokeDenseColor, this.ExplosionSmokeSize * 0.5f, this.ExplosionSmokeCount / 2);
                    if (this.ExplosionFlameSize != 0f)
                        ParticleSystemTask.Construct_ExplosionFlames(position, this.ExplosionFlameColorStart, this.ExplosionFlameSize * 0.5f, this.ExplosionFlameCount / 2, this.ExplosionFlameDuration, this.ExplosionFlameSpin);
                    if (this.ExplosionSmokeSize != 0f)
                        ParticleSystemTask.Construct_ExplosionSmokeAccent(thisPos, this.ExplosionSmokeAccentColor, this.ExplosionSmokeSize * 0.33f, this.ExplosionSmokeCount / 2);
                    }
            }
        }

        /// <summary>
        /// Unlike ExplodeParticles, this spawns grenade smoke without checking that
        /// ExplosionSmokeSize is nonzero.
        /// </summary>
        public void SmokeParticles(Vector3 position)
        {
            ParticleSystemTask.Construct_SmokeGrenade(position, this.ExplosionSmokeDenseColor, this.ExplosionSmokeSize, this.ExplosionSmokeCount);

        }
        
        /// <summary>
        /// The beam branch takes precedence over rocket, and rocket over grenade; a bullet with
        /// none of these flags draws nothing.
        /// </summary>
        public void Render(Camera camera)
        {
            if (this.IsPICKRender)
            {
                var forward = TargetPoint - CurrentPosition;
                // Clamping to 0.1 keeps the division below finite when source and target coincide.
                float forwardLength = Math.Max(0.1f, forward.Length());
                forward = forward / forwardLength;
                Matrix worldMatrix = Cylinder.PointCylinder(TargetPoint, CurrentPosition, 0.05f);
                EffectsHelper.RenderWeaponCylinder(camera, forward, worldMatrix, CurrentPosition, BeamCore, BeamPulse, BeamInnerPulse, -RunningTime, forwardLength * 0.25f);

            }
            else if (this.IsRocketRender)
            {
                var forward = Vector3.Normalize(this.CurrentPosition - this.LastPosition);

                var model = BaseModel.GetModel("Rocket Ammo"); 
                // Translation is relative to camera.position, and the model is shifted 0.6 units
                // forward along travel.
                var worldMatrix = Matrix.CreateScale(model.ScaleNorm * 0.6f * this.ModelScale) * 
                                        ExtraVectorMath.GetRotationMatrix(Vector3.Up, forward) *
                                        Matrix.CreateTranslation(this.CurrentPosition - camera.position + forward * 0.6f); 

                model.Render(camera.viewMatrix, camera.projectionMatrix, worldMatrix);

            }
            else if (this.IsGrenadeRender && !EmittingSmoke)
            {
                var forward = Vector3.Normalize(this.CurrentPosition - this.LastPosition);

                var model = BaseModel.GetModel("Grenade Ammo");
                // 2π times RunningTime is one full turn per second around the model's own Z axis,
                // applied before it is aligned to the direction of travel.
                var rotation = (float)(Math.PI * this.RunningTime * 2.0);
                var worldMatrix = Matrix.CreateScale(model.ScaleNorm * 0.25f * this.ModelScale) *
                                        Matrix.CreateRotationZ(rotation) *
                                        ExtraVectorMath.GetRotationMatrix(Vector3.Up, forward) *
                                        Matrix.CreateTranslation(this.CurrentPosition - camera.position);

                model.Render(camera.viewMatrix, camera.projectionMatrix, worldMatrix);

            }
        }



    }
}
