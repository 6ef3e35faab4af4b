using Microsoft.Xna.Framework;
using Prilerel.ClassSystem.SkillSystem;
using PrilerelContentProcesser;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.ClassSystem.SkillSystem
{
    /// <summary>
    /// Byte-backed and cast to byte when a boost is built, so there is room for at most 256 values.
    /// </summary>
    public enum BoostType : byte
    {
        /// <summary>
        /// Values are implicit after zero, so inserting or reordering members renumbers every later
        /// boost.
        /// </summary>
        CombatInstincts = 0,
        DieHard,
        NanogenGlands,
        AdrenalOverride,
        Unfazed, // Getting hit makes your weapon shake less for a short duration

        Berserker,
        Bloodrage,
        SkeletalMonoWeave,
        NanoLayer,
        WeaponsExpert, // Weapon fire rate increase

        /// <summary>
        /// Starts the group of starting-resource boosts.
        /// </summary>
        TacticalPreloadFerro, // Start with questionable values in your iron wheel. Starting Iron+
        TacticalPreloadTitano, // Even further!

        /// <summary>
        /// Starts the group of building and pick boosts.
        /// </summary>
        Architect, // Building does not make double build noise
        KineticCrosswire, // Pick is much easier to charge, and battery chargers are faster
        HeavyStabilizers, // Picking doesn't kick the camera as much, and the weapons are much more stable
        AmbientArray, // No alarms or detection for spawning blocks

        QixelCaching, // You are much stronger when melee with your pick
        AuxiliaryCore, // Pick range is increased
        ExtraClips, // Picking adds more ammo for your currently held weapon
        PrecisionDampeners, // Pick turns much smoother, mining is easier
        HeavyThrusters, // Speed is increased and momentum is kept after you release movement keys

        /// <summary>
        /// Starts the group of movement and stealth boosts.
        /// </summary>
        MindNoMind, // Reduces flight noise, immune to shock when flying
        Shadow, // Reduces footstep noise, no landing noise, immune to shock when falling (reduced fall damage?)
        TacticalIntel, // Shows the source of weapon fire
        TwitchAugments, // Movement and rotation is increased
        Deepsight, // Vehicle Stealthkit is not hindered by X-Ray activity

        /// <summary>
        /// Starts the group of weapon boosts.
        /// </summary>
        Sharpshooter, // Weapon is much more accurate, recoil is reduced
        BonusDamage, // Weapon does more damage
        ExoticExpert, // Exotics do more damage and have a chance to do more damage
        SpawnImmunity, // Immune to damage for a duration

        /// <summary>
        /// The names XSStaticBoostTable and the players give a boost's kind: each is the boost above
        /// that has it.
        /// </summary>
        Stackable = DieHard,
        Regen = NanogenGlands,
        NoShock = Unfazed,
        KillBonus = Berserker,
        Berserk = Berserker,
        WoundBonus = Bloodrage,
        Wild = Bloodrage,
        FallDamage = SkeletalMonoWeave,
        Health = NanoLayer,
        WeaponSkill = WeaponsExpert,
        ExtraSlot = Architect,
        BatteryDamage = KineticCrosswire,
        ExplosionResist = HeavyStabilizers,
        Battery = AmbientArray,
        Steady = PrecisionDampeners,
        Thrust = HeavyThrusters,
        Crit = MindNoMind,
        Stealth = Shadow,
        Radar = TacticalIntel,
        AttackSpeed = TwitchAugments,
        Zoom = Deepsight,
        ExoticWeapons = ExoticExpert,
        ExtraAmmo = ExtraClips,
        Immunity = SpawnImmunity,

        /// <summary>
        /// The names the players read a skill rank by (GetSkillRank((int)BoostType.X)): each is the
        /// XSStaticSkillTable code of the skill the boosts raise.
        /// </summary>
        Busted = XSStaticSkillTable.DamageResist,
        Soldier = XSStaticSkillTable.FastRegen,
        ParkInside = XSStaticSkillTable.NoShock,
        DeepWound = XSStaticSkillTable.DeepWoundBonus,
        Parachute = XSStaticSkillTable.LessFallDamage,
        Integrity = XSStaticSkillTable.HealthBonus,
        BoltDrain = XSStaticSkillTable.DamageToBattery,
        HeatWarp = XSStaticSkillTable.LessExplosionDamage,
        LectroShield = XSStaticSkillTable.BatteryChargeIncrease,
        BatteringRam = XSStaticSkillTable.DamageBonus,
        Scavenger = XSStaticSkillTable.ExtraStartingAmmo,
        PowerPacks = XSStaticSkillTable.ExtraBattery,
        MarksMan = XSStaticSkillTable.CritChanceBonus,
        Dampers = XSStaticSkillTable.ReduceWeaponSway,
        BoltonPack = XSStaticSkillTable.Jetpack
    }
}
