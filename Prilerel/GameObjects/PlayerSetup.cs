/*
 * Holds a player's starting stats (hit points, radiation values, hotbar and perk counts, spawn
 * point), with defaults set in the constructor, and exposes the skill list through the current
 * character settings.
 */
using Prilerel.ClassSystem;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.Primitive;

namespace Prilerel.GameObjects
{
    /// <summary>
    /// Define what a player is
    /// </summary>
    public class PlayerSetup
    {
        public const float DefaultHitPoints = 100;

        public float MaxHitPoints { get; set; }
        public float CurrentHitPoints { get; set; }
        public float RadLevel { get; set; }
        public float Radiation { get; set; }
        public float RadCleaning { get; set; }

        public int HotbarSlots { get; set; }
        public int PerkCount { get; set; }

        public Vector3i Spawn { get; set; }

        public virtual PlayerCharacter CurrentSettings { get; set; }

        public Skill[] Skills
        {
            get
            {
                // Returns null rather than throwing when no character settings are assigned, so
                // callers must handle a missing skill array.
                if (CurrentSettings == null) return null;
                else return this.CurrentSettings.CharacterSkills;
            }
        }

        public PlayerSetup()
        {
            MaxHitPoints = CurrentHitPoints = DefaultHitPoints;
            RadCleaning = 10;
            HotbarSlots = 8;
            PerkCount = 2;

            Spawn = new Vector3i(256, 120, 256);
        }
    }
}
