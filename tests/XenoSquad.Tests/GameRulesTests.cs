/*
 * Checks game rules outside a running match: player levels from XP, skill ranks, perks and
 * temporary boosts, class unlocks, ArenaController team assignment and team scores, and the net
 * code registry. BoostManager instances get one Skill per table id. ArenaController and its
 * players are assembled by reflection: private fields are set directly, and objects are made with
 * GetUninitializedObject so no constructor runs. ArenaStatEvents, OptionsIO and NetCodeManager are
 * process-wide, so the tests here use distinct player ids and registrations that can be repeated.
 * The static constructor runs the game once before any test, so that the XP tables exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Prilerel;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Maps;
using Prilerel.Network;
using XenoSquad.ClassSystem.SkillSystem;
using Xunit;

namespace XenoSquad.Tests
{
    public class GameRulesTests
    {
        static GameRulesTests()
        {
            // The XP tables are built once per process, by the game's Initialize (a second call throws).
            TestGame.OnGame(() => { });
        }

        /// <summary>
        /// Skill i gets id i, so Rank and AddXP index the array directly by skill or boost id.
        /// </summary>
        static BoostManager NewBoostManager()
        {
            var skills = new Skill[XSStaticSkillTable.MAX];
            for (int i = 0; i < skills.Length; i++)
                skills[i] = new Skill(i);
            var manager = new BoostManager();
            manager.SetSkills(skills);
            return manager;
        }

        // ---- XP and levels ----

        [Fact]
        public void PlayerLevelStartsAtOneAndRisesAtEachThreshold()
        {
            // Level 1 covers 0 through 546 XP, and 547 XP is the first level-2 value.
            Assert.Equal(1, ExperienceHelper.GetPlayerLevel(0));
            Assert.Equal(1, ExperienceHelper.GetPlayerLevel(546));
            Assert.Equal(2, ExperienceHelper.GetPlayerLevel(547));
            int last = 1;
            // The level never falls, checked in 500 XP steps up to 200000 XP, and ends above level
            // 10.
            for (long xp = 0; xp < 200000; xp += 500)
            {
                int level = ExperienceHelper.GetPlayerLevel(xp);
                Assert.True(level >= last, "level fell at " + xp);
                last = level;
            }
            Assert.True(last > 10);
        }

        [Fact]
        public void SkillXpRaisesTheRankAtItsThresholds()
        {
            BoostManager manager = NewBoostManager();
            // Rank reads only what the last RecalcStats computed, so each AddXP is followed by a
            // recalculation. 30 XP is rank 0, 31 XP is rank 1 and 33 XP is rank 2.
            manager.AddXP(XSStaticSkillTable.Pistol, 30);
            manager.RecalcStats();
            Assert.Equal(0, manager.Rank(XSStaticSkillTable.Pistol));

            manager.AddXP(XSStaticSkillTable.Pistol, 1);
            manager.RecalcStats();
            Assert.Equal(1, manager.Rank(XSStaticSkillTable.Pistol));

            manager.AddXP(XSStaticSkillTable.Pistol, 2);
            manager.RecalcStats();
            Assert.Equal(2, manager.Rank(XSStaticSkillTable.Pistol));
            // XP added to one skill leaves the other skills at rank 0.
            Assert.Equal(0, manager.Rank(XSStaticSkillTable.Shotgun));
        }

        // ---- Boosts from XSStaticBoostTable ----

        [Fact]
        public void PerksRaiseTheSkillsThePlayerReadsByBoostName()
        {
            BoostManager manager = NewBoostManager();
            // PerkCount is set before the perks are added, so that all three are kept.
            manager.PerkCount = 3;
            manager.AddPerk(XSStaticBoostTable.NanoLayer);
            manager.AddPerk(XSStaticBoostTable.SkeletalMonoweave);
            manager.AddPerk(XSStaticBoostTable.KineticCrosswire);
            manager.RecalcStats();

            // Rank takes BoostType values cast to int, from the same id space as the
            // XSStaticSkillTable ids.
            Assert.Equal(25, manager.Rank((int)BoostType.Integrity));   // 25% max health
            Assert.Equal(2, manager.Rank((int)BoostType.Parachute));    // 2 x 25% less fall damage
            Assert.Equal(10, manager.Rank((int)BoostType.BoltDrain));   // damage to battery
            Assert.Equal(0, manager.Rank((int)BoostType.HeatWarp));
        }

        [Fact]
        public void PerksBeyondThePerkCountDropTheOldest()
        {
            BoostManager manager = NewBoostManager();
            // With room for two perks, adding a third drops NanoLayer, the first added. Integrity
            // falls to 0, while HeavyStabilizers and Deepsight stay.
            manager.PerkCount = 2;
            manager.AddPerk(XSStaticBoostTable.NanoLayer);
            manager.AddPerk(XSStaticBoostTable.HeavyStabilizers);
            manager.AddPerk(XSStaticBoostTable.Deepsight);
            manager.RecalcStats();

            Assert.Equal(0, manager.Rank((int)BoostType.Integrity));
            Assert.Equal(50, manager.Rank((int)BoostType.HeatWarp));
            Assert.Equal(3, manager.Rank(XSStaticSkillTable.ZoomVision));
        }

        [Fact]
        public void SpawnImmunityMakesThePlayerImmuneUntilItExpires()
        {
            BoostManager manager = NewBoostManager();
            manager.AddTempBoost(XSStaticBoostTable.SpawnImmunity);
            manager.RecalcStats();
            // XenoSquadPlayer.DoDamage skips all damage at Busted rank 100.
            Assert.Equal(100, manager.Rank((int)BoostType.Busted));

            // Both counters are zeroed before the updates. The updates then pass rising total
            // times of 1, 10 and 11 seconds with zero elapsed time, and by the 11 s update the
            // immunity is gone.
            manager.TempBoostUpdate = 0;
            manager.DefaultSkillsCheck = 0;
            manager.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(1), TimeSpan.Zero));
            manager.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(10), TimeSpan.Zero));
            manager.Update(new Microsoft.Xna.Framework.GameTime(TimeSpan.FromSeconds(11), TimeSpan.Zero));
            Assert.Equal(0, manager.Rank((int)BoostType.Busted));
        }

        [Fact]
        public void EverySkillReadByBoostNameIsRaisedByABoostOfTheTable()
        {
            // Every skill id that any boost of the table raises.
            var raised = new HashSet<int>(XSStaticBoostTable.Boosts.Values.SelectMany(b => b.SkillAffects).Select(s => s.SkillID));
            BoostType[] read =
            {
                BoostType.Busted, BoostType.Soldier, BoostType.DeepWound, BoostType.Parachute,
                BoostType.Integrity, BoostType.BoltDrain, BoostType.HeatWarp, BoostType.LectroShield,
                BoostType.Scavenger, BoostType.PowerPacks, BoostType.MarksMan, BoostType.Dampers, BoostType.BoltonPack
            };
            foreach (BoostType name in read)
                Assert.True(raised.Contains((int)name), "skill " + (int)name + " is raised by no boost");
            // Every aux boost must be marked as a gear boost.
            Assert.All(XSStaticBoostTable.AuxBoosts.Values, b => Assert.True(b.IsGearBoost));
        }

        // ---- Class unlocks ----

        [Fact]
        public void ClassesOpenByExperienceAndUnlocks()
        {
            // Each class is keyed by its own class value. The keys used below are 1, 2, 4, 8 and
            // 16.
            Assert.All(GameSettings.PlayerTypes, p => Assert.Equal(p.Key, p.Value.Class));
            // The experience needed to unlock each class, in the dictionary's order.
            Assert.Equal(new[] { 0, 0, 0, 200, 1000 }, GameSettings.PlayerTypes.Values.Select(p => p.ExperienceUnlock).ToArray());

            // Options are set by reflection when none are loaded. Bit 0 of Code is then required
            // to be clear.
            if (OptionsIO.Options == null)
                typeof(OptionsIO).GetProperty("Options").SetValue(null, new OptionsIO());
            Assert.Equal(0, OptionsIO.Options.Code & 1);

            Assert.True(UnlockManager.CheckClass(GameSettings.PlayerTypes[1]));   // Marine
            Assert.True(UnlockManager.CheckClass(GameSettings.PlayerTypes[2]));   // Engineer
            // Recon needs the Xenominer unlock, which these options do not hold.
            Assert.False(UnlockManager.CheckClass(GameSettings.PlayerTypes[4]));
            // Classes 8 and 16 are refused under these options too.
            Assert.False(UnlockManager.CheckClass(GameSettings.PlayerTypes[8]));
            Assert.False(UnlockManager.CheckClass(GameSettings.PlayerTypes[16]));
        }

        // ---- ArenaController: teams and scores ----

        static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Sets only the per-team lists and the three per-team score arrays. The network handler is
        /// an uninitialized NetworkHandler_XNA marked as host, and none of its constructors run.
        /// </summary>
        static ArenaController NewController(int teams)
        {
            var controller = new ArenaController();
            var lists = new List<PrilerelPlayer>[teams];
            for (int i = 0; i < teams; i++)
                lists[i] = new List<PrilerelPlayer>();
            typeof(ArenaController).GetField("_teams", Private).SetValue(controller, lists);
            typeof(ArenaController).GetField("_runningTotals", Private).SetValue(controller, new float[teams]);
            typeof(ArenaController).GetField("_controlPointScore", Private).SetValue(controller, new float[teams]);
            typeof(ArenaController).GetField("_teamScore", Private).SetValue(controller, new float[teams]);
            var host = (PrilerelNetworkHandler)RuntimeHelpers.GetUninitializedObject(typeof(NetworkHandler_XNA));
            typeof(PrilerelNetworkHandler).GetProperty("IsHost").SetValue(host, true);
            typeof(GameController).GetProperty("NetworkHandler").SetValue(controller, host);
            return controller;
        }

        static PrilerelPlayer NewPlayer(int uniqueId)
        {
            // No constructor runs; only Gamer is set, built from the given id and name.
            var player = (PrilerelPlayer)RuntimeHelpers.GetUninitializedObject(typeof(PrilerelPlayer));
            player.Gamer = new PrilerelNetworkGamer("p" + uniqueId, "p" + uniqueId, uniqueId, false, true, false);
            return player;
        }

        static List<PrilerelPlayer>[] Teams(ArenaController controller)
        {
            return (List<PrilerelPlayer>[])typeof(ArenaController).GetField("_teams", Private).GetValue(controller);
        }

        static void AssignTeam(ArenaController controller, PrilerelPlayer player)
        {
            // AssignTeam is private and is invoked by reflection.
            typeof(ArenaController).GetMethod("AssignTeam", Private).Invoke(controller, new object[] { player });
        }

        [Fact]
        public void AJoiningPlayerGoesToTheSmallestTeam()
        {
            ArenaController controller = NewController(2);
            // Teams are given only in a running match; APlayerJoiningOutsideAMatchGetsNoTeam shows
            // the Lobby case.
            controller.State = GameControlState.Running;

            PrilerelPlayer first = NewPlayer(9101), second = NewPlayer(9102), third = NewPlayer(9103);
            // Trace: first goes to team 0, since both teams are empty. Second goes to team 1, the
            // smaller. Third goes to team 0, since the teams are tied 1 to 1.
            AssignTeam(controller, first);
            AssignTeam(controller, second);
            AssignTeam(controller, third);

            Assert.Equal(0, first.TeamId);      // ties go to the lowest team
            Assert.Equal(1, second.TeamId);
            Assert.Equal(0, third.TeamId);
            Assert.Equal(2, Teams(controller)[0].Count);
            Assert.Single(Teams(controller)[1]);
        }

        [Fact]
        public void APlayerJoiningOutsideAMatchGetsNoTeam()
        {
            ArenaController controller = NewController(2);
            controller.State = GameControlState.Lobby;

            PrilerelPlayer player = NewPlayer(9104);
            AssignTeam(controller, player);

            // Outside a match the player keeps 255 and no team list changes.
            Assert.Equal(255, player.TeamId);
            Assert.All(Teams(controller), t => Assert.Empty(t));
        }

        [Fact]
        public void TeamScoreIsKillsTimesPointsPlusControlPoints()
        {
            ArenaController controller = NewController(2);
            // PointsPerKill is indexed by team: team 0 scores 10 per kill and team 1 scores 5. The
            // 1000-point threshold keeps this match running.
            typeof(ArenaController).GetProperty("VictoryConditions").SetValue(controller, new VictoryCondition
            {
                PointsPerKill = new[] { 10, 5 },
                MatchPointVictoryThreshold = 1000,
                VoxelVictoryPoints = new List<VoxelPoints>(),
            });
            typeof(ArenaController).GetProperty("MatchMaxTime").SetValue(controller, 600f);
            // The event store must be initialized before the events are counted.
            ArenaStatEvents.Initialize();

            PrilerelPlayer red = NewPlayer(9201), blue = NewPlayer(9202);
            Teams(controller)[0].Add(red);
            Teams(controller)[1].Add(blue);
            for (int i = 0; i < 3; i++)
                ArenaStatEvents.ArenaEvents.IncrementEvent(red.UniqueId, ExoDroneEventType.Kills);
            ArenaStatEvents.ArenaEvents.IncrementEvent(blue.UniqueId, ExoDroneEventType.Kills);
            // A Killed event takes nothing from the team's score.
            ArenaStatEvents.ArenaEvents.IncrementEvent(blue.UniqueId, ExoDroneEventType.Killed);
            ((float[])typeof(ArenaController).GetField("_controlPointScore", Private).GetValue(controller))[1] = 30f;

            // Trace: team 0 has 3 kills × 10 = 30. Team 1 has 1 kill × 5 + 30 control-point score
            // = 35. Team 1 leads, and 35 is below 1000.
            typeof(ArenaController).GetMethod("CheckGameOver", Private).Invoke(controller, null);

            Assert.Equal(new[] { 30f, 35f }, controller.TeamScore);
            Assert.Equal(1, typeof(ArenaController).GetField("_winIndex", Private).GetValue(controller));
            Assert.False(controller.MatchOver);
        }

        // ---- Net code registry ----

        class ClashingCodes
        {
            /// <summary>
            /// 200 is not registered yet. TAKEN_CODE reuses BEGIN_BATTLE's value under another
            /// name.
            /// </summary>
            public const byte FREE_CODE = 200;
            public const byte TAKEN_CODE = SquadNetCode.BEGIN_BATTLE;
        }

        class CodesAfterRefusal
        {
            public const byte FREE_AGAIN = 200;
        }

        class DoubledCodes
        {
            /// <summary>
            /// Two names with the same value inside one class.
            /// </summary>
            public const byte FIRST = 201;
            public const byte SECOND = 201;
        }

        [Fact]
        public void TheGameNetCodesRegisterWithoutClash()
        {
            // The registry is process-wide. Registering a class again, which any test may do,
            // changes nothing.
            NetCodeManager.RegisterNetCodes<NetCode>();
            NetCodeManager.RegisterNetCodes<SquadNetCode>();
            NetCodeManager.RegisterNetCodes<MobNetCode>();
            // Registering a class again changes nothing.
            NetCodeManager.RegisterNetCodes<SquadNetCode>();
        }

        [Fact]
        public void ACodeTakenByAnotherNameIsRefusedWithItsWholeClass()
        {
            // BEGIN_BATTLE must be registered before the clash is tried. Repeating this
            // registration after another test has done it is harmless.
            NetCodeManager.RegisterNetCodes<SquadNetCode>();
            var error = Assert.Throws<InvalidOperationException>(() => NetCodeManager.RegisterNetCodes<ClashingCodes>());
            Assert.Contains("BEGIN_BATTLE", error.Message);
            // FREE_CODE was not kept, so another name may take 200.
            NetCodeManager.RegisterNetCodes<CodesAfterRefusal>();
            // Two names sharing 201 within one class are refused as well.
            Assert.Throws<InvalidOperationException>(() => NetCodeManager.RegisterNetCodes<DoubledCodes>());
        }
    }
}
