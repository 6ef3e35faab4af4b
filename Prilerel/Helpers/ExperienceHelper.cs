/*
 * Builds two cumulative XP threshold tables, one for player levels 0 to 100 and one for skill
 * ranks, and turns an XP total into a level by scanning them. It also returns flat XP awards for
 * kills, control points, sprees, building and digging. Initialize must run once before any lookup,
 * because the tables start empty. A second call would throw, since Dictionary.Add rejects
 * duplicate keys.
 */
#region USING STATEMENTS

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel.Network;

#endregion

namespace Prilerel.Helpers
{
    public class ExperienceHelper
    {
        private const int MAX_LEVEL = 100;
        private const float BaseModifier = 325;
        private const float ExpDivisor = 8;
        private const int ExpBase = 2;
        private const float Multiplier = 0.28f;

        private const float SKILL_MOD = 0.0005f;

        private const int KILLXP = 30;
        private const int KILLXP_SP = 5;
        private const int CONTROLXP = 100;
        private const int CONTROLXP_SP = 10;
        private const int SPREEBONUS = 10;

        private const float DIG_BUILD_MOD = 0.25f;

        private const float TOTAL_MODIFIER = 3f;

        /// <summary>
        /// Total XP needed to reach each level. Levels 0 and 1 both hold 0, so a player with 0 XP
        /// already counts as level 1.
        /// </summary>
        private static Dictionary<int, long> LevelXpTable = new Dictionary<int, long>();
        /// <summary>
        /// Rank i needs the rank i-1 total plus i, with an extra 30 at rank 1, giving 0, 31, 33, 36
        /// and so on.
        /// </summary>
        private static Dictionary<int, long> SkillXpTable = new Dictionary<int, long>();

        public static void Initialize()
        {
            GenerateXpTable();
        }

        private static void GenerateXpTable()
        {
            long neededLevelXP = 0;
            for (int i = 0; i < MAX_LEVEL + 1; i++)
            {
                long CostForLevel = i == 0 ? 0 :  CalcCostForLevel(i);
                neededLevelXP += CostForLevel;

                int BONUS_KILL = i == 1 ? KILLXP : 0;
                long neededSkillXP = BONUS_KILL + i + (i == 0 ? 0 : SkillXpTable[i - 1]);

                // Level 1 is forced to 0 rather than 273, but the running sum keeps the 273, so
                // level 2 sits at 273 + 274 = 547.
                LevelXpTable.Add(i, i == 1 ? 0 : neededLevelXP);
                SkillXpTable.Add(i, neededSkillXP);
            }
        }

        private static long CalcCostForLevel(int level)
        {
            // Example: level 1 costs (long)(3 * 0.28 * (1 + 325 * 2^0)) = 273, while level 8
            // doubles the 325 term to give (long)(0.84 * 658) = 552. The exponent uses integer
            // division, so the jump comes every 8 levels.
            return (long)(TOTAL_MODIFIER * (Multiplier * (level + BaseModifier * Math.Pow(ExpBase, (int)(level / ExpDivisor)))));
        }

        public static int GetPlayerLevel(long currentXP)
        {
            return GetLevel(currentXP, LevelXpTable);
        }

        public static int GetSkillRank(long skillXP)
        {
            return GetLevel(skillXP, SkillXpTable);
        }

        private static int GetLevel(long currentXP, Dictionary<int, long> table)
        {
            int level = 0;

            for (int i = 0; i < table.Values.Count; i++)
            {
                // Keeps the highest index whose threshold is at or below the XP and stops at the
                // first larger one, so XP beyond the top entry yields 100.
                if (currentXP < table[i])
                    break;
                level = i;
            }

            return level;
        }

        public static float GetCostNextLevel(long currentXP)
        {
            return GetCostNextLevel(GetLevel(currentXP, LevelXpTable));
        }

        public static long GetCostNextLevel(int level)
        {
            // Throws KeyNotFoundException at level 100, because the table has no entry 101.
            return LevelXpTable[level + 1] - LevelXpTable[level];
        }

        public static float GetSkillLevel(long currentXP)
        {
            // Returns the XP gap from the current skill rank to the next, not the rank itself.
            return GetCostNextSkill(GetLevel(currentXP, SkillXpTable));
        }

        public static long GetCostNextSkill(int skillRank)
        {
            return SkillXpTable[skillRank + 1] - SkillXpTable[skillRank];
        }

        public static int KillXP()
        {
            return GlobalHelpers.IsSinglePlayerMode ? KILLXP_SP : KILLXP;
        }

        public static int ControlPointXP()
        {
            return GlobalHelpers.IsSinglePlayerMode ? CONTROLXP_SP : CONTROLXP;
        }

        public static int SpreeXP(int count)
        {
            return count * SPREEBONUS;
        }

        public static int BuildXP(int density)
        {
            // A quarter of the density, truncated but never below 1: density 10 gives 2, and
            // density 3 gives 1.
            return Math.Max(1, (int)(density * DIG_BUILD_MOD));
        }

        public static int DigXP(int density)
        {
            return Math.Max(1, (int)(density * DIG_BUILD_MOD));
        }
    }
}
