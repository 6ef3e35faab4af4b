using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using Prilerel.Helpers;
using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Maps;
using Prilerel.MiniMapBase;
using Prilerel.Mobs;
using Prilerel.Primitive.Animated;
using PrilerelContentProcesser;
using XenoSquad.ClassSystem.SkillSystem;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.GameObjects;
using XenoSquad.GameObjects.Items;
using XenoSquad.GameObjects.Mobs;
using XenoSquad.GameWorld;
using XenoSquad.Screens;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>A single-player match as the program joins it, on TestGame's game, frame by frame.</summary>
    [Collection("Game")]
    public class MatchTests
    {
        const string MapName = "CraterOutpost";
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly Type BulletSystem = typeof(XenoSquadPlayer).Assembly.GetType("Prilerel.Bullets.BulletSystem");

        static PrilerelGame Game { get { return TestGame.Game; } }
        static ArenaController Controller { get { return (ArenaController)Game.GameController; } }
        static XenoSquadPlayer Player { get { return (XenoSquadPlayer)PrilerelNetworkHandler.NetworkHandler.ThisGamer.Tag; } }
        static XenoSquadWorld World { get { return XenoSquadWorld.XenoSquadGameWorld; } }
        static T[] Screens<T>() { return Game.ScreenManager.GetScreens().OfType<T>().ToArray(); }
        static int Stat(ExoDroneEventType type) { return ArenaStatEvents.ArenaEvents.GatherStats(Player.UniqueId, type); }

        static void Frames(int count) { for (int i = 0; i < count; i++) TestGame.Frame(); }

        static bool FramesUntil(Func<bool> done, int seconds) { return TestGame.FramesUntil(done, seconds); }

        /// <summary>The controller's clock, as the game's update advances it.</summary>
        static void Seconds(double s) { Controller.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(s))); }

        /// <summary>Reset to the title (storage reopened as StartMenu does), then SinglePlayerScreen: its add
        /// calls SetMap, Start calls StartSinglePlayer; frames until the briefing shows.</summary>
        static void StartMatch()
        {
            Game.ResetGame();
            StorageContainerIO.InitializeDevice();
            StorageContainerIO.InitializeStorageContainer(GameManager.Title);
            MapSetup map = XenoSquadMaps.GetSinglePlayerMaps().First(m => m.Name == MapName);
            var screen = new SinglePlayerScreen(map);
            Game.ScreenManager.AddScreen(screen, PlayerIndex.One);
            Frames(2);
            Assert.Same(map, Controller.Map);
            screen.HandleClick(new Button(GameFonts.MediumFont, "Start"));
            Assert.True(FramesUntil(() => Controller.State == GameControlState.WaitForStart, 120), "loading never reached the briefing");
            Frames(2);
        }

        /// <summary>A running match with the player alive on the ground (the respawn's own ground search).</summary>
        static void Battle()
        {
            if (Controller.State != GameControlState.Running || Controller.MatchOver || World == null)
            {
                StartMatch();
                Seconds(10);
                Frames(2);
            }
            // A respawn screen left by an earlier death is closed as the player would close it, so the
            // controller stops waiting for the respawn (it takes no input meant for the battle then).
            foreach (RespawnScreen screen in Screens<RespawnScreen>())
                screen.ExitScreen();
            Assert.True(FramesUntil(() => Screens<RespawnScreen>().Length == 0, 5), "the respawn screen did not close");
            Player.Dead = false;
            Player.Reset();
            World.ResetSpawn(Player);
            Player.BoostManager.RemoveTempBoost(XSStaticBoostTable.SpawnImmunity);
            Player.BoostManager.RecalcStats();
            Frames(5);
        }

        static List<Mob> Mobs() { return (List<Mob>)typeof(AiLab.WorldModel.ArenaLifeManager).GetField("_allStaticMapMobs", Private).GetValue(AiLab.WorldModel.ArenaLifeManager.LifeManager); }

        // XenoSquadPlayerSystem.FireHitPlayer: a round's hit, as BulletSystem calls it.
        static void FireHit(WorldAvatar hit, WorldAvatar shooter, RangeWeapon weapon, BoneIntersectSphere.HitLocation where)
        {
            typeof(XenoSquadPlayer).Assembly.GetType("XenoSquad.GameObjects.Player.XenoSquadPlayerSystem")
                .GetMethod("FireHitPlayer").Invoke(null, new object[] { hit, shooter, weapon.Clip.Bullet, weapon, where });
        }

        // BulletSystem.Fire: a round's ray from the shooter straight at the target's position.
        static WorldAvatar Shot(WorldAvatar shooter, RangeWeapon weapon, WorldAvatar target)
        {
            object[] args = { weapon.Clip.Bullet, weapon, shooter, shooter.Position, shooter.Position,
                Vector3.Normalize(target.Position - shooter.Position), 80f, BoneIntersectSphere.HitLocation.Miss, 0, World };
            return (WorldAvatar)BulletSystem.GetMethod("Fire").Invoke(null, args);
        }

        // ---- Map selection -> loading -> briefing -> battle ----

        [Fact]
        public void SinglePlayerLoadsTheArenaBriefsSpawnsAndFights()
        {
            TestGame.OnGame(() =>
            {
                StartMatch();
                Assert.Single(Screens<XenoSquadScreen>());
                Assert.Single(Screens<PrimaryHudScreen>());
                Assert.Single(Screens<GameWaitStart>());
                Assert.Equal(100, World.GetLoadPercentage());

                // The crater was generated into the chunks: ground under the spawn, air above it.
                Vector3 spawn = Controller.Map.SpawnPoints[0][0];
                int[] column = Enumerable.Range(1, 126).Select(y => (int)World.VoxelAt(new Vector3i((int)spawn.X, y, (int)spawn.Z))).ToArray();
                Assert.NotEqual(0, column[0]);
                Assert.Equal(0, column[125]);
                Assert.DoesNotContain(254, column);

                // The map's three marines, made by XenoSquadMobAllocator on the life manager's thread.
                Assert.True(FramesUntil(() => Mobs().Count == 3, 20), "the map's marines were not made");
                Assert.All(Mobs(), m => Assert.IsType<MarineMob>(m));

                // After the 10 s briefing the player stands at its team's spawn.
                Seconds(10);
                Assert.Equal(GameControlState.Running, Controller.State);
                Frames(120);
                Assert.Empty(Screens<GameWaitStart>());
                Assert.False(Player.Dead, "the player died at its spawn point (Y " + Player.Position.Y + ")");
                Assert.Equal(Player.MaxHitPoints, Player.HitPoints);
                Assert.IsType<RangeWeapon>(Player.CurrentTool);
            });
        }

        // ---- Damage, death, kills and XP ----

        [Fact]
        public void RoundsDamageUntilDeath_AKillGivesXpAndTheMarineDropsItsWeapon()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                Assert.True(FramesUntil(() => Mobs().Count == 3, 20));
                var marine = (MarineMob)Mobs()[0];
                var gun = (RangeWeapon)Player.CurrentTool;

                // Rounds aimed at eye level, as TryToShoot aims, meet the body's hit spheres both ways (high in open air).
                Vector3 post = marine.Position, top = Player.Position + new Vector3(0, 20, 0);
                marine.Position = top + new Vector3(0, 0, 6);
                Player.Position = top;
                Assert.True(FramesUntil(() => marine.IsActive, 5), "the marine did not wake");
                marine.Position = top + new Vector3(0, 0, 6);
                Player.Position = top;
                Assert.Same(Player, Shot(marine, marine.Weapon, Player));
                Assert.Same(marine, Shot(Player, gun, marine));
                marine.Position = post;
                Battle();

                // A marine's round hurts the player; enough of them kill it, counted as Killed.
                int killed = Stat(ExoDroneEventType.Killed);
                float hp = Player.HitPoints;
                FireHit(Player, marine, marine.Weapon, BoneIntersectSphere.HitLocation.Chest);
                Assert.True(Player.HitPoints < hp);
                for (int i = 0; i < 200 && !Player.Dead; i++)
                    FireHit(Player, marine, marine.Weapon, BoneIntersectSphere.HitLocation.Head);
                Assert.True(Player.Dead);
                Assert.Equal(killed + 1, Stat(ExoDroneEventType.Killed));

                // The player's rounds kill the marine: one kill, KillXP to the ExoDrone, and its gun lies in the world.
                Battle();
                Player.Position = marine.Position + new Vector3(3, 0, 0);   // near enough to wake the marine
                long xp = Player.Profile.CurrentProfile().Experience;
                int kills = Stat(ExoDroneEventType.Kills), dropped = World.DroppedItems.Count;
                for (int i = 0; i < 200 && !marine.Dead; i++)
                    FireHit(marine, Player, gun, BoneIntersectSphere.HitLocation.Head);
                Assert.Equal(kills + 1, Stat(ExoDroneEventType.Kills));
                Assert.Equal(xp + ExperienceHelper.KillXP(), Player.Profile.CurrentProfile().Experience);
                Assert.True(FramesUntil(() => marine.Dead && World.DroppedItems.Count > dropped, 10), "the dead marine dropped no weapon");

                // Standing by the dropped rifle, the drone's own kind, takes its rounds into the drone's reserve.
                BaseItem rifle = World.DroppedItems[World.DroppedItems.Count - 1];
                Frames(60);
                Battle();
                Player.Position = rifle.fPosition + Vector3.Up;
                Player.BoostManager.AddTempBoost(XSStaticBoostTable.SpawnImmunity);   // the other marines wake here
                Player.BoostManager.RecalcStats();
                AmmoClip held = ((RangeWeapon)Player.CurrentTool).Clip;
                held.ExpendRound();
                held.Reload(false);
                int reserve = held.RoundsInReserve;
                Assert.True(FramesUntil(() => held.RoundsInReserve > reserve, 5), "the dropped rifle's rounds were not taken");
                FireHit(marine, Player, gun, BoneIntersectSphere.HitLocation.Head);
                Assert.Equal(kills + 1, Stat(ExoDroneEventType.Kills));
            });
        }

        // ---- Death -> RespawnScreen -> back at a spawn with immunity ----

        [Fact]
        public void DeathOpensTheRespawnScreenAndTheDroneReturnsImmune()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                int killed = Stat(ExoDroneEventType.Killed);
                Player.TakeFallDamage(100f);     // the pause menu's Respawn (ConfirmRespawn)
                Assert.True(Player.Dead);
                Assert.Equal(killed + 1, Stat(ExoDroneEventType.Killed));
                Assert.True(FramesUntil(() => Screens<RespawnScreen>().Length == 1, 5), "no respawn screen");

                Screens<RespawnScreen>()[0].ExitScreen();
                Assert.True(FramesUntil(() => !Player.Dead, 5), "the player did not come back");
                Assert.Equal(Player.MaxHitPoints, Player.HitPoints);
                Assert.True(FramesUntil(() => Player.BoostManager.Rank((int)BoostType.Busted) == 100, 5), "no spawn immunity");
                Player.DoDamage(50f);
                Assert.Equal(Player.MaxHitPoints, Player.HitPoints);
            });
        }

        // ---- Grenades: a thrown one flies (not a hitscan round), bursts on the ground and hurts a marine beside the thrower ----

        [Fact]
        public void AThrownGrenadeFliesAndItsBlastHurtsTheMarineBeside()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                Assert.True(FramesUntil(() => Mobs().Count > 0, 20));
                var marine = (MarineMob)Mobs().First(m => !m.Dead);
                Vector3 post = marine.Position;
                marine.Position = Player.Position + new Vector3(2, 0, 0);
                Assert.True(FramesUntil(() => marine.IsActive, 5), "the marine did not wake");
                float hp = marine.HitPoints;
                var grenade = (RangeWeapon)ItemFactory.GetItem(30001);
                Vector3 hand = Player.Position + Vector3.Up;
                var flying = (IList)BulletSystem.GetField("_just_fired_bullets", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                BulletSystem.GetMethod("ImpFire").Invoke(null, new object[] { grenade.Clip.Bullet, grenade, Player, hand, hand,
                    Vector3.Normalize(new Vector3(1, -1, 0)), 0, World });
                Assert.True(flying.Count > 0, "the grenade was not launched as a flying round");
                Assert.True(FramesUntil(() => marine.HitPoints < hp, 10), "no blast reached the marine");
                marine.Position = post;     // back to its post, away from the spawn the later tests use
            });
        }

        // ---- Mouse look: the cursor's move turns the drone, and gameplay puts it back at the window's centre ----

        [Fact]
        public void TheMouseTurnsTheDroneAndReturnsToTheWindowCentre()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                Point centre = Game.GraphicsDevice.Viewport.Bounds.Center;
                float yaw = Player.Camera.RightLeftRotation;
                Microsoft.Xna.Framework.Input.Mouse.SetPosition(centre.X + 100, centre.Y);
                Frames(2);
                Assert.NotEqual(yaw, Player.Camera.RightLeftRotation);
                Point at = Point.Zero;
                Assert.True(FramesUntil(() => { var m = Microsoft.Xna.Framework.Input.Mouse.GetState(); at = new Point(m.X, m.Y); return at == centre; }, 2),
                    "the cursor rests at " + at + ", not at the window's centre");
            });
        }

        // ---- Clip and reload ----

        [Fact]
        public void RoundsLeaveTheClipAndAReloadRefillsItFromTheReserve()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                var gun = (RangeWeapon)Player.CurrentTool;
                Assert.True(FramesUntil(() => gun.IsReady, 10), "the weapon never came up");
                AmmoClip clip = gun.Clip;
                int full = clip.ClipAmmo, reserve = clip.RoundsInReserve;
                Assert.Equal(clip.ClipSize, full);
                clip.ExpendRound();
                clip.ExpendRound();
                Assert.Equal(full - 2, clip.ClipAmmo);
                gun.Reload();
                Assert.Equal(full, clip.ClipAmmo);
                Assert.Equal(reserve - 2, clip.RoundsInReserve);
            });
        }

        // ---- Dig and build ----

        [Fact]
        public void DiggingAndBuildingChangeTheVoxelAndItsChangeLog()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                Vector3i ground = new Vector3i(Player.Position - new Vector3(0, 2, 0));
                while ((int)World.VoxelAt(ground) == 0) ground = new Vector3i(ground.X, ground.Y - 1, ground.Z);
                VoxelType was = World.VoxelAt(ground);

                // Edits wait for the world's whole initial load (the arena itself is ready before). The frames skip
                // their draw meanwhile: the workers' buffer uploads run on the game thread once a frame.
                Assert.True(FramesUntil(() => { Game.SuppressDraw(); return Prilerel.World.World.WORLD.InitalLoadFinished; }, 180), "the initial load never finished");
                Assert.True(World.RemoveVoxel(ground, Player.Gamer, Player));
                Assert.True(FramesUntil(() => (int)World.VoxelAt(ground) == 0, 5), "the voxel was not dug");
                Assert.Equal(0, VLockChangeLog.GatherTypeAt(ground.X, ground.Y, ground.Z));

                // A block (the first voxel type with an item) built into the air above it.
                var lookup = (IDictionary)typeof(ItemFactoryImpl).GetField("_voxelLookup", Private).GetValue(ItemFactory.Factory);
                var item = (VoxelTypeItem)ItemFactory.GetItem((VoxelType)lookup.Keys.Cast<int>().First(k => k != 0));
                Vector3i above = item.Position = new Vector3i(ground.X, ground.Y + 1, ground.Z);
                Assert.True(World.SetVoxel(item, Player.Gamer, Player));
                Assert.True(FramesUntil(() => World.VoxelAt(above) == item.VoxType, 5), "the voxel was not built");
                Assert.Equal((byte)item.VoxType, VLockChangeLog.GatherTypeAt(above.X, above.Y, above.Z));

                // A block in the top row (127) lights and redraws the sections below it, the highest there are.
                var top = (VoxelTypeItem)ItemFactory.GetItem(item.VoxType);
                Vector3i roof = top.Position = new Vector3i(ground.X, 127, ground.Z);
                Assert.True(World.SetVoxel(top, Player.Gamer, Player));
                Assert.True(FramesUntil(() => World.VoxelAt(roof) == top.VoxType, 5), "the top-row block was not built");

                // A gravity shift turns the drone's down sideways, toward a block in reach: one built in open air,
                // three cells along +X, so the turned body (its feet 1.5 cells toward the block) still fits.
                var wall = (VoxelTypeItem)ItemFactory.GetItem(item.VoxType);
                Vector3i high = wall.Position = new Vector3i(ground.X + 3, ground.Y + 8, ground.Z);
                Assert.True(World.SetVoxel(wall, Player.Gamer, Player));
                Assert.True(FramesUntil(() => World.VoxelAt(high) == wall.VoxType, 5), "the wall block was not built");
                foreach (GravityShift shift in new[] { GravityShift.RotateLeft, GravityShift.RotateRight, GravityShift.RotateUp, GravityShift.RotateDown })
                {
                    Player.Position = new Vector3(high.X - 2.5f, high.Y + 0.5f, high.Z + 0.5f);
                    Player.ApplyGravity(shift);
                    Frames(3);
                    if (Player.Down.Y == 0) break;
                }
                Assert.Equal(0, Player.Down.Y);
                Player.ApplyGravity(GravityShift.ResetGravity);
                Frames(3);

                // The energy weapon's build beam (a shooterless PICK round) lives out its time without colliding.
                var energy = (EnergyWeapon)ItemFactory.GetItem(2025);
                energy.Place_IMP(energy.Clip.Bullet, Player.Position, above.asVector3(), above.asVector3());
                Frames(20);
            });
        }

        // ---- Control points, the score limit and the match end ----

        [Fact]
        public void AHeldControlPointScoresAndTheScoreLimitEndsTheMatchBackToTheTitle()
        {
            TestGame.OnGame(() =>
            {
                Battle();
                MethodInfo update = typeof(ArenaController).GetMethod("UpdateControlPoints", Private);
                MethodInfo check = typeof(ArenaController).GetMethod("CheckGameOver", Private);
                var points = (List<ControlPoint>)typeof(ArenaController).GetField("_controlPoints", Private).GetValue(Controller);
                var point = new ControlPoint(new ControlPointSetup { Name = "Test", Position = Player.Position, SphereRadius = 10, TimeToConvert = 3,
                    ConversionValue = new[] { 3f, 3f }, PossessionPointsPerSecond = new[] { 1f, 1f } }, 9999);
                point.SetTeams(Controller.TeamCount);
                points.Add(point);
                check.Invoke(Controller, null);
                float before = Controller.TeamScore[Player.TeamId];
                long xp = Player.Profile.CurrentProfile().Experience;

                // Three seconds in the point take it (conversion value and XP), then it scores each second held.
                for (int i = 0; i < 3; i++)
                    update.Invoke(Controller, new object[] { 1f });
                Assert.Equal(Player.TeamId, point.TeamID);
                Assert.Equal(xp + ExperienceHelper.ControlPointXP(), Player.Profile.CurrentProfile().Experience);
                update.Invoke(Controller, new object[] { 2f });
                check.Invoke(Controller, null);
                Assert.Equal(before + 3f + 2f, Controller.TeamScore[Player.TeamId]);
                Assert.False(Controller.MatchOver);
                float held = Controller.TeamScore[Player.TeamId];

                // A battle begun an hour after the last check (a wait between matches) scores none of that hour.
                typeof(ArenaController).GetField("_lastGameOverCheck", Private).SetValue(Controller, DateTime.UtcNow.AddHours(-1));
                typeof(ArenaController).GetMethod("BeginBattle", Private).Invoke(Controller, new object[] { 0f });
                Frames(2);
                Assert.Equal(held, Controller.TeamScore[Player.TeamId]);

                double hours = Player.Profile.TotalGameHours;
                int needed = Controller.VictoryConditions.MatchPointVictoryThreshold;
                for (int i = 0; i < needed; i++)
                    ArenaStatEvents.ArenaEvents.IncrementEvent(Player.UniqueId, ExoDroneEventType.Kills);
                typeof(ArenaController).GetField("_lastGameOverCheck", Private).SetValue(Controller, DateTime.MinValue);
                Frames(2);
                Assert.True(Controller.MatchOver);
                Assert.True(Controller.TeamScore[Player.TeamId] >= needed + held);
                Assert.Equal(GameControlState.PostGame, Controller.State);
                Assert.Single(Screens<BattleStatsScreen>());
                Assert.True(Player.Profile.TotalGameHours > hours, "the play time was not added");

                // Single player: 10 s of results, then back to the title.
                Seconds(11);
                Frames(2);
                Assert.Single(Screens<StartMenu>());
                Assert.Equal(GameControlState.None, Controller.State);
            });
        }
    }
}
