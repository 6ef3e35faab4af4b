using System;
using System.Collections.Generic;
using System.Linq;
using Prilerel.ClassSystem.SkillSystem;

namespace XenoSquad.ClassSystem.SkillSystem
{
    /// <summary>
    /// The set of skill bonuses.
    /// </summary>
    public static class XSStaticBoostTable
    {
        #region Non-Gear Boosts
        /// <summary>
        /// Skill constructor arguments are not named here; the first value is shared by several
        /// entries (5, 6, 8, 21), so it reads as a skill kind while the second is an amount.
        /// </summary>
        static private Skill damBone = new Skill(31, 0, 0);

        /// <summary>
        /// Second argument 10 lines up with the "10% Chance Ressurect" summary on DieHard.
        /// </summary>
        static private Skill revive = new Skill(16, 10, 0); // Chance to Revive

        /// <summary>
        /// Die Hard, comes back 
        /// </summary>
        static public readonly XSBoost DieHard = new XSBoost(3, BoostType.Stackable, "Die Hard", new List<Skill>() { revive }, 1, 20, "10% Chance Ressurect", "Internal life system overrides grant ExoDrone the chance to get back up after a death event." );

        /// <summary>
        /// Faster heal xp
        /// </summary>
        static private Skill fastRegen = new Skill(17, 1, 0); // Faster heal like Zombie bonejough

        /// <summary>
        /// The xp allow us to heal faster
        /// </summary>
        static public readonly XSBoost NanogenGlands = new XSBoost(4, BoostType.Regen, "NanoGen Glands", new List<Skill>() { fastRegen }, 1, 0, "Faster Regen", "Implanted nanobot glands speed the regeneration process by at least a second."); // Faster heal like Zombie bonejough

        /// <summary>
        /// We can't be stunned or slowed by the screen effects of fall AND crit
        /// </summary>
        static private Skill noShock = new Skill(18, 13, 0); // No Slow (?)

        /// <summary>
        /// Summaries and descriptions are display text only; the numbers that take effect come from
        /// the Skill objects, and they do not always agree (see AmbientArray).
        /// </summary>
        static public readonly XSBoost Unfazed = new XSBoost(5, BoostType.NoShock, "Unfazed", new List<Skill>() { noShock }, 1, 0, "Nothing slows you down.", "Nothing slows you down. No screen distortion on fall, critical hit or explosion."); // No Slow (?)
        
        static private Skill killBone = new Skill(19, 20, 0); // Kill XP

        static public readonly XSBoost Berserker = new XSBoost(6, BoostType.KillBonus, "Berserker", new List<Skill>() { killBone }, 1, 4, "Damage Bonus Chance", "A 20% damage bonus for 3 seconds after a kill."); // Kill XP

        /// <summary>
        /// Amount 25 matches the "25% damage bonus" in the BloodRage description.
        /// </summary>
        static private Skill woundBone = new Skill(20, 25, 0); // Wound XP

        static public readonly XSBoost BloodRage = new XSBoost(8, BoostType.WoundBonus, "Blood Rage", new List<Skill>() { woundBone }, 1, 6, "Damage Bonus Chance", "25% damage bonus for 5 seconds after self is damaged below 20%"); // Wound XP

        /// <summary>
        /// Same first value (21) as noFall below; this one carries 2 where MonofiberSkeleton
        /// carries 4.
        /// </summary>
        static private Skill lessFall = new Skill(21, 2, 0); // Bee-Yourself (Fall)

        static public readonly XSBoost SkeletalMonoweave = new XSBoost(9, BoostType.FallDamage, "Skeletal Monoweave", new List<Skill>() { lessFall }, 1, 8, "50% Less Fall", "50% Less fall damage."); // Bee-Yourself (Fall)

        /// <summary>
        /// thick skin
        /// </summary>
        static private Skill healthBone = new Skill(22, 25, 0); // Thick Skin (Damage/Health)

        /// <summary>
        /// The NanoLayer summary says 25% max health, matching the amount 25 in healthBone.
        /// </summary>
        static public readonly XSBoost NanoLayer = new XSBoost(10, BoostType.Health, "NanoLayer ThickSkin", new List<Skill>() { healthBone }, 1, 10, "25% Max Health", "Advancements in nanoweave technology allow augmented ExoDrones to have a greater resistance to damage."); // Thick Skin (Damage/Health)

        /// <summary>
        /// Pistol skill
        /// </summary>
        static private Skill pistol = new Skill(1, 5, 0); // Pistol

        /// <summary>
        /// Each of the eight weapon skills carries 5, so WeaponsExpert adds the same amount to
        /// every gun.
        /// </summary>
        static private Skill rifle = new Skill(2, 5, 0); // Rifle

        static private Skill machinegun = new Skill(3, 5, 0); // Machinegun
        
        static private Skill shotgun = new Skill(4, 5, 0); // Shotgun

        /// <summary>
        /// The long distance weapon
        /// </summary>
        static private Skill sniper5 = new Skill(5, 5, 0); // Sniper

        /// <summary>
        /// Flamethrower
        /// </summary>
        static private Skill flame = new Skill(6, 5, 0); // Flamer

        /// <summary>
        /// Rocket
        /// </summary>
        static private Skill rocket = new Skill(7, 5, 0); // Rocket

        /// <summary>
        /// Grenade launcher
        /// </summary>
        static private Skill grenLaunch = new Skill(8, 5, 0); // Grenade Launcher

        /// <summary>
        /// Good at all guns
        /// </summary>
        static public readonly XSBoost WeaponsExpert = new XSBoost(11, BoostType.WeaponSkill, "Weapons Expert", new List<Skill>() { pistol, rifle, machinegun, shotgun, sniper5, flame, rocket, grenLaunch  }, 1, 0, "Weapons Training", "Advanced training gives this ExoDrone a slight advantage in combat."); // All Guns

        /// <summary>
        /// Amount 2 matches the "2 extra slots" text on Architect.
        /// </summary>
        static private Skill extraSlot = new Skill(25, 2, 0);

        /// <summary>
        /// 2 more pick slots
        /// </summary>
        static public readonly XSBoost Architect = new XSBoost(14, BoostType.ExtraSlot, "Architect", new List<Skill>() { extraSlot }, 2, 0, "Extra PICK Slots", "Grants ExoDrone extended capacity for energy/matter data storage: 2 extra slots."); // Extra Inventory Space

        static private Skill batteryDam = new Skill(26, 10, 0); // Damage to Battery

        /// <summary>
        /// Amount 10 in batteryDam matches "10% of damage" in the description.
        /// </summary>
        static public readonly XSBoost KineticCrosswire = new XSBoost(15, BoostType.BatteryDamage, "Kinetic Crosswire", new List<Skill>() { batteryDam }, 2, 20, "Damage to Battery", "Kinetic transduction technology allows charging of batteries through damage events: 10% of damage."); // Damage to Battery

        static private Skill lessExplode = new Skill(28, 50, 0); // Less explode

        static public readonly XSBoost HeavyStabilizers = new XSBoost(16, BoostType.ExplosionResist, "Heavy Stabilizers", new List<Skill>() { lessExplode }, 2, 4, "-50% Explosion Dmg", "50% Less damage from Explosives."); // Less explode

        /// <summary>
        /// Faster recharge
        /// </summary>
        static private Skill batteryInc = new Skill(29, 20, 0);

        /// <summary>
        /// The skill carries 20 and the summary says 20%, while the description says 10%; players
        /// see both strings.
        /// </summary>
        static public readonly XSBoost AmbientArray = new XSBoost(17, BoostType.Battery, "Ambient Array", new List<Skill>() { batteryInc }, 2, 0, "20% Faster Recharge", "10% faster recharge rates for the ExoDrone battery."); // Faster Recharge

        /// <summary>
        /// Higher skill for sniper and submchine
        /// </summary>
        static private Skill sniper10 = new Skill(5, 20, 0); // Sniper + 20
        /// <summary>
        /// The SharpShooter description promises 10 points to submachine guns, so this amount must
        /// stay at 10 to match.
        /// </summary>
        static private Skill rifleSharp = new Skill(41, 10, 0);

        /// <summary>
        /// sniper skill boost and submachinegun skill boost
        /// </summary>
        static public readonly XSBoost SharpShooter = new XSBoost(19, BoostType.Sharpshooter, "Sharpshooter", new List<Skill>() { sniper10, rifleSharp }, 4, 0, "Rifle Skill", "A 20 point boost to Sniper Rifle Skill and a 10 point boost to Submachine guns."); // Sniper + 20

        /// <summary>
        /// fall damage
        /// </summary>
        static private Skill noFall = new Skill(21, 4, 0); // No Fall

        /// <summary>
        /// Shares BoostType.FallDamage with SkeletalMonoweave; both can sit in Perks at once
        /// because the tables are keyed by ItemId, not type.
        /// </summary>
        static public readonly XSBoost MonofiberSkeleton = new XSBoost(20, BoostType.FallDamage, "Monofiber Skeleton", new List<Skill>() { noFall }, 4, 0, "No Fall", "ExoDrones fitted with a Monofiber Skeleton take no fall damage."); // No Fall

        /// <summary>
        /// No Show
        /// </summary>
        static private Skill noShow = new Skill(35, 1, 0); // No Show
        
        /// <summary>
        /// TacticalIntel's description refers to Shadow by name, so renaming this boost leaves that
        /// text stale.
        /// </summary>
        static public readonly XSBoost Shadow = new XSBoost(21, BoostType.Stealth, "Shadow", new List<Skill>() { noShow }, 4, 20, "Anti-Radar", "A shadow drone does not show up on enemy displays, even when firing."); // No Show

        /// <summary>
        /// Crit chance
        /// </summary>
        static private Skill crit = new Skill(34, 1, 0); // Crit chance

        static public readonly XSBoost MindNoMind = new XSBoost(22, BoostType.Crit, "Mind No Mind", new List<Skill>() { crit }, 4, 4, "Bonus Crit Chance", "A 1% increase to Critical Chance."); // Crit chance

        /// <summary>
        /// Map
        /// </summary>
        static private Skill mapper = new Skill(36, 30, 0); // Pick vs Pick

        static public readonly XSBoost TacticalIntel = new XSBoost(23, BoostType.Radar, "Tactical Intel", new List<Skill>() { mapper }, 4, 18, "Show All", "Show all enemies on the minimap within 30m, unless they have Shadow."); // Pick vs Pick

        /// <summary>
        /// Faster Shot
        /// </summary>
        static private Skill twitch = new Skill(37, 30, 0); // Attack Speed

        static public readonly XSBoost TwitchAugments = new XSBoost(24, BoostType.AttackSpeed, "Twitch Augments", new List<Skill>() { twitch }, 5, 10, "5% Attack Speed", "Attack speed increased by 5%."); // Attack Speed

        /// <summary>
        /// Less Viewcone
        /// </summary>
        static private Skill steady = new Skill(38, 50, 0); // Less Cone

        static public readonly XSBoost PrecisionDampeners = new XSBoost(25, BoostType.Steady, "Precision Dampeners", new List<Skill>() { steady }, 4, 0, "Steady Aim", "50% less weapon and scope bounce."); // Less Cone

        /// <summary>
        /// More Zoom
        /// </summary>
        static private Skill zoom = new Skill(39, 3, 0); // Extra Zoom

        static public readonly XSBoost Deepsight = new XSBoost(26, BoostType.Zoom, "Deepsight Implants", new List<Skill>() { zoom }, 5, 12, "Extra Zoom", "Increased ability to zoom vision even with non-zoom weapons."); // Extra Zoom

        /// <summary>
        /// More Energy Slots
        /// </summary>
        static private Skill extraBattery = new Skill(33, 1, 0);

        /// <summary>
        /// 255 in this slot marks boosts that take no dedicated PICKs, per the inline note; the
        /// same value is used on Thruster and ExtraPrimaryAmmo.
        /// </summary>
        static public readonly XSBoost AuxiliaryCore = new XSBoost(27, BoostType.Battery, "Auxiliary Core", new List<Skill>() { extraBattery }, 255 /* Shouldn't take any dedicated PICKs */, 0, "Extra Energy", "Adds a second core's worth of energy to this ExoDrone's reserves."); // Extra Energy

        /// <summary>
        /// More Hop
        /// </summary>
        static private Skill jetpack = new Skill(40, 2, 0);
        
        static public readonly XSBoost Thruster = new XSBoost(28, BoostType.Thrust, "Heavy Thrusters", new List<Skill>() { jetpack }, 255 /* Shouldn't take any dedicated PICKs */, 10, "Heavy Thrusters", "Increase thrust of the jetpack for extended aerial maneuvers.");

        /// <summary>
        /// These reuse the grenade launcher (8) and flamer (6) skill kinds from WeaponsExpert with
        /// amount 15, matching ExoticExpert's "15 point" text.
        /// </summary>
        static private Skill grenadeLaunch = new Skill(8, 15, 0);
        static private Skill flameThrow = new Skill(6, 15, 0);
        
        static public readonly XSBoost ExoticExpert = new XSBoost(29, BoostType.ExoticWeapons, "Exotic Wpn Expert", new List<Skill>() { grenadeLaunch, flameThrow }, 2, 8, "Exotic Weapons", "A 15 point skill boost to Grenade Launchers and Flamethrowers.");

        /// <summary>
        /// Extra Ammo
        /// </summary>
        static private Skill extraClips = new Skill(32, 2, 0); 

        /// <summary>
        /// Amount 2 matches "two extra clips" in the description.
        /// </summary>
        static public readonly XSBoost ExtraPrimaryAmmo = new XSBoost(30, BoostType.ExtraAmmo, "Extra Clips", new List<Skill>() { extraClips }, 255, 0, "Extra Ammo", "Start with two extra clips of primary weapon ammo.");

        static private Skill noDamage = new Skill(15, 100, 0);
        /// <summary>
        /// DurationMS is 8000, so immunity lasts 8 seconds, while both display strings say 5
        /// seconds.
        /// </summary>
        public static readonly XSBoost SpawnImmunity = new XSBoost(31, BoostType.Immunity, "Spawn Immunity", new List<Skill>() { noDamage }, 255, 0, "5 Seconds", "Immune 5 Seconds") { DurationMS = 8000 };
        #endregion

        /// <summary>
        /// Boosts holds every entry; Perks and AuxBoosts are subsets. All three are filled only by
        /// the static constructor.
        /// </summary>
        public static readonly Dictionary<int, XSBoost> Boosts = new Dictionary<int, XSBoost>();
        public static readonly Dictionary<int, XSBoost> Perks = new Dictionary<int, XSBoost>();
        public static readonly Dictionary<int, XSBoost> AuxBoosts = new Dictionary<int, XSBoost>();
        /// <summary>
        /// Writes by indexer, so a repeated ItemId replaces the earlier entry instead of throwing;
        /// every ItemId must be unique or a boost silently vanishes from lookups.
        /// </summary>
        private static void AddBoost(XSBoost boost, Dictionary<int,XSBoost> boostTable)
        {
            boostTable[boost.ItemId] = boost; Boosts[boost.ItemId] = boost;
        }

        /// <summary>
        /// Order of the field initialisers matters: each Skill is declared before the XSBoost that
        /// lists it, so the lists hold initialised objects when this constructor runs.
        /// </summary>
        static XSStaticBoostTable()
        {
            // Perks go into the perk table
            AddBoost(SharpShooter, Perks);
            AddBoost(DieHard, Perks);
            AddBoost(NanogenGlands, Perks);
            AddBoost(Unfazed, Perks);

            AddBoost(Berserker, Perks);
            AddBoost(BloodRage, Perks);

            AddBoost(SkeletalMonoweave, Perks);
            AddBoost(MonofiberSkeleton, Perks);
            
            AddBoost(NanoLayer, Perks);

            AddBoost(WeaponsExpert, Perks);

            AddBoost(Architect, Perks);

            AddBoost(KineticCrosswire, Perks);

            AddBoost(HeavyStabilizers, Perks);
            AddBoost(AmbientArray, Perks);

            AddBoost(MindNoMind, Perks);

            AddBoost(Shadow, Perks);

            AddBoost(TacticalIntel, Perks);

            AddBoost(TwitchAugments, Perks);

            AddBoost(PrecisionDampeners, Perks);

            AddBoost(Deepsight, Perks);

            AddBoost(AuxiliaryCore, AuxBoosts);

            AddBoost(Thruster, AuxBoosts);

            AddBoost(ExtraPrimaryAmmo, AuxBoosts);

            AddBoost(ExoticExpert, Perks);

            // Passing Boosts as the target table stores SpawnImmunity twice into the same
            // dictionary, so it ends up only in Boosts and in neither subset.
            AddBoost(SpawnImmunity, Boosts);

            // Runs after all adds so every aux entry (AuxiliaryCore, Thruster, ExtraPrimaryAmmo)
            // is flagged; anything added to AuxBoosts later would not be.
            foreach (var b in AuxBoosts.Values)
            {
                b.IsGearBoost = true;
            }
        }
    }
}
