/*
 * Describes a bullet type as plain data: pellet count, motion, damage and the sizes and colours of
 * its muzzle, trail, hit and explosion effects, with the Damage_Type enum naming the kind of
 * damage dealt. No member computes anything; every property is an auto-property that reads back
 * what was set, and unset ones hold their type's default.
 */
namespace Prilerel.GameObjects
{
    public class BulletSetup : ItemSetup
    {
        /// <summary>
        /// The first eighteen names take the values 0 to 17 in order, so None is 0, Incendiary is 5
        /// and EMP is 8.
        /// </summary>
        public enum Damage_Type
        {
            None,
            Concussive,
            Piercing,
            Explosive,
            Smoke,
            Incendiary,
            Chemical,
            Plasma,
            EMP,
            PICK,
            Wrip,
            PhysicalExplosive,
            Disarming,
            Cold,
            Lightning,
            Stun,
            Vehicular,
            RADIATION,

            // Names the bullet system, the players and the armour read for the types above.
            NONE = None,
            /// <summary>
            /// Each alias has the same number as its target, so FIRE, Burning and Incindiary all
            /// equal Incendiary (5) and compare equal to it; two of them cannot both be case labels
            /// in one switch, and ToString on such a value may give any of its names.
            /// </summary>
            CONCUSSIVE = Concussive,
            PIERCING = Piercing,
            EXPLOSIVE = Explosive,
            EXPLOSION = Explosive,
            INCENDIARY = Incendiary,
            Incindiary = Incendiary,
            FIRE = Incendiary,
            Burning = Incendiary,
            CHEMICAL = Chemical,
            Gas = Chemical,
            PLASMA = Plasma,
            Laser = Plasma,
            Electric = EMP
        };

        public int Pellets { get; set; }

        public bool IsSelfPropelled { get; set; }

        public bool IsAffectedByGravity { get; set; }

        public bool IsPICKRender { get; set; }

        public bool IsRocketRender { get; set; }

        public bool IsGrenadeRender { get; set; }

        public bool IsClientSideEffectForced { get; set; }

        public float ModelScale { get; set; }

        public Microsoft.Xna.Framework.Color MuzzleFlashColor { get; set; }

        public float MuzzleFlashSize { get; set; }

        public float MuzzlePuffSize { get; set; }

        /// <summary>
        /// A PrimaryDamageType or SecondaryDamageType that was never set reads as None, because
        /// None is the enum's zero value.
        /// </summary>
        public Damage_Type PrimaryDamageType { get; set; }

        public float PrimaryDamage { get; set; }

        public float ExplosionFallOff_Radius { get; set; }

        public Damage_Type SecondaryDamageType { get; set; }

        public float SecondaryDamage { get; set; }

        public float SecondaryDamageModifier { get; set; }

        /// <summary>
        /// An unset Color property is default(Color), all four channels zero, which is transparent
        /// black.
        /// </summary>
        public Microsoft.Xna.Framework.Color SparkOnHitColor { get; set; }

        public Microsoft.Xna.Framework.Color SparkOnHitCoreColor { get; set; }

        public float SparkOnHitSize { get; set; }

        public Microsoft.Xna.Framework.Color PuffColor { get; set; }

        public float PuffSize { get; set; }

        public float LifeTime { get; set; }

        public float InitialSpeed { get; set; }

        public float InitialAcceleration { get; set; }

        public float AccelerationDegrade { get; set; }

        public float FireConeSize { get; set; }

        public Microsoft.Xna.Framework.Color FireConeColor { get; set; }

        public float FireCoronaSize { get; set; }

        public Microsoft.Xna.Framework.Color FireCoronaColor { get; set; }

        public float FlameFollowSize { get; set; }

        public Microsoft.Xna.Framework.Color FlameFollowColor { get; set; }

        public float ExhaustSize { get; set; }

        public Microsoft.Xna.Framework.Color ExhaustSmokeColor { get; set; }

        public float SparkTrailSize { get; set; }

        public Microsoft.Xna.Framework.Color SparkTrailColor { get; set; }

        public float ExplosionCoreSize { get; set; }

        public Microsoft.Xna.Framework.Color ExplosionCoreColor { get; set; }

        /// <summary>
        /// Count properties such as ExplosionCoreCount are ints and default to 0, as do the float
        /// sizes and times.
        /// </summary>
        public int ExplosionCoreCount { get; set; }

        public float ExplosionCoreTime { get; set; }

        public float ExplosionFlameSize { get; set; }

        public Microsoft.Xna.Framework.Color ExplosionFlameColorStart { get; set; }

        public int ExplosionFlameCount { get; set; }

        public float ExplosionFlameDuration { get; set; }

        public float ExplosionFlameSpin { get; set; }

        public float ExplosionSmokeSize { get; set; }

        public Microsoft.Xna.Framework.Color ExplosionSmokeDenseColor { get; set; }

        public Microsoft.Xna.Framework.Color ExplosionSmokeAccentColor { get; set; }

        public int ExplosionSmokeCount { get; set; }

        public int ChildExplodeLets { get; set; }

        /// <summary>
        /// The beam values are Vector4s and default to Vector4.Zero when unset.
        /// </summary>
        public Microsoft.Xna.Framework.Vector4 BeamCore { get; set; }

        public Microsoft.Xna.Framework.Vector4 BeamPulse { get; set; }

        public Microsoft.Xna.Framework.Vector4 BeamInnerPulse { get; set; }

        public float SmokeDuration { get; set; }

        public int SelectorIcon { get; set; }

        public int UsageDivisor { get; set; }

        /// <summary>
        /// ExplodeSound stays null until set.
        /// </summary>
        public string ExplodeSound { get; set;}
    }
}
