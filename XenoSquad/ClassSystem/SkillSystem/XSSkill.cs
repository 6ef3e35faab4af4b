/*
 * Gives a Skill subclass whose parameterless constructor makes a skill with id, rank and xp all
 * zero. GetSkillBaseArray returns 42 distinct zeroed instances.
 */
using Prilerel.ClassSystem;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.Items;
using XenoSquad.Screens;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using XenoSquad.GameObjects.Player;
using Prilerel.Network;

namespace XenoSquad.ClassSystem.SkillSystem
{
    public class XSSkill : Skill
    {
        public XSSkill()
            : this(0, 0, 0)
        {
        }

        public XSSkill(byte id, byte rank, byte xp)
            : base(id, rank, xp)
        {
        }

        public static Skill[] GetSkillBaseArray()
        {
            // 42 matches the SkillCount that XSPlayerCharacter sets.
            Skill[] basic = new Skill[42];

            // Add basic zero xp skills
            for (int i = 0; i < basic.Length; ++i)
            {
                basic[i] = new XSSkill();
            }

            return basic;
        }
    }

}
