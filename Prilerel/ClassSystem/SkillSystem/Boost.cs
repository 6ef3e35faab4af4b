/*
 * Holds a timed modifier, with display text and the skills it affects. Update starts the clock on
 * its first call after construction or Initialize, then sets Expired once more than DurationMS
 * milliseconds of game time have passed. Initialize rearms it for reuse.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.ClassSystem.SkillSystem
{
    public class Boost
    {
        public byte BoostType { get; protected set; }
        public string DisplayName { get; protected set; }
        public string ShortDesc { get; protected set; }
        public string LongDesc { get; protected set; }
        public List<Skill> SkillAffects { get; protected set; }
        public double StartMS { get; protected set; }
        public int ClassCode { get; private set; }
        public bool Expired { get; private set; }

        public int DurationMS { get; set; }
        public bool IsGearBoost { get; set; }

        public Boost(byte boostType, string displayName, List<Skill> skillAffects, int classCode, string shortDesc, string longDesc)
        {
            BoostType = boostType;
            DisplayName = displayName;
            SkillAffects = skillAffects;
            ClassCode = classCode;
            DurationMS = int.MaxValue;
            StartMS = 0;
            ShortDesc = shortDesc;
            LongDesc = longDesc;
        }

        public void Initialize()
        {
            StartMS = 0;
            Expired = false;
        }

        public void Update(GameTime gameTime)
        {
            // Zero means the clock has not started, so a first Update at exactly 0 ms leaves the
            // boost unstarted until a later frame.
            if (StartMS == 0)
            {
                StartMS = gameTime.TotalGameTime.TotalMilliseconds;
            }
            // The test is strictly greater: with StartMS 1000 and DurationMS 5000, Expired is
            // false at 6000 and true at 6001. The default of int.MaxValue keeps a boost unexpired
            // for about 24.8 days of game time.
            Expired = gameTime.TotalGameTime.TotalMilliseconds - StartMS > DurationMS;
        }
    }
}
