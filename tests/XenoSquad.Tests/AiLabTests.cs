using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using AiLab.EntityObjects;
using AiLab.NeedMachines.Needs;
using AiLab.NeedMachines.Souls;
using AiLab.NeedMachines.States;
using AiLab.Networking.Mobs;
using AiLab.Pathfinding;
using AiLab.SpawnPoints;
using AiLab.StateMachines;
using AiLab.StateMachines.States.GoalStates;
using AiLab.WorldModel;
using MachineAIGame.WorldModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Maps;
using Prilerel.Messaging;
using Prilerel.Mobs;
using Prilerel.Network;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.TerrainSystem;
using Prilerel.World;
using Xunit;

namespace XenoSquad.Tests
{
    // AiLab reads the static World.WORLD, voxel codex and avatar list: these tests run one at a time.
    [CollectionDefinition("AiLab", DisableParallelization = true)]
    public class AiLabCollection { }

    [Collection("AiLab")]
    public class AiLabTests
    {
        /// <summary>
        /// These are voxel byte values. The codex built in MakeWorld marks only AIR as walkable, so
        /// any other byte blocks a path.
        /// </summary>
        const byte AIR = 0, ROCK = 1;

        // Voxel data for a test: ROCK outside the box, at y = 0 and in the given cells; AIR elsewhere.
        class GridData : VDataManager
        {
            /// <summary>
            /// Cells in this set are rock. MakeWorld fills it because the object is created without
            /// running a constructor or field initializers.
            /// </summary>
            public HashSet<(int, int, int)> Rock;
            public int Size;
            public override byte GetVoxel(int x, int y, int z)
            {
                // Everything outside the Size box, and at y = 0 or below, is rock. A Size of 7
                // therefore leaves air only at x and z 0..6 and y 1..6, apart from the listed
                // cells.
                if (x < 0 || z < 0 || y <= 0 || x >= Size || z >= Size || y >= Size) return ROCK;
                return Rock.Contains((x, y, z)) ? ROCK : AIR;
            }
        }

        /// <summary>
        /// Installs a world of the given size as World.WORLD and a codex as
        /// VET_TerrainSystem._voxelCodex, replacing whatever an earlier test left there.
        /// </summary>
        static World MakeWorld(int size, IEnumerable<(int, int, int)> rock)
        {
            // GetUninitializedObject skips constructors and field initializers, so Size and Rock
            // must be set by hand before any GetVoxel call.
            GridData data = (GridData)RuntimeHelpers.GetUninitializedObject(typeof(GridData));
            data.Size = size;
            data.Rock = new HashSet<(int, int, int)>(rock);
            World world = (World)RuntimeHelpers.GetUninitializedObject(typeof(World));
            // m_dataManager is private and is found by name. If it were renamed, GetField would
            // return null and the SetValue call would throw a NullReferenceException.
            typeof(World).GetField("m_dataManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(world, data);
            World.WORLD = world;
            VoxelTypeCodex codex = (VoxelTypeCodex)RuntimeHelpers.GetUninitializedObject(typeof(VoxelTypeCodex));
            // The table has 256 entries, one per voxel byte, and only the AIR entry is set to
            // true.
            bool[] walkable = new bool[256];
            walkable[AIR] = true;
            typeof(VoxelTypeCodex).GetField("Walkable").SetValue(codex, walkable);
            VET_TerrainSystem._voxelCodex = codex;
            return world;
        }

        /// <summary>
        /// Reads nodes from the path's current position until PastEnd, so afterwards the path is
        /// left past its end.
        /// </summary>
        static List<Vector3i> Nodes(Path path)
        {
            List<Vector3i> nodes = new List<Vector3i>();
            for (; !path.PastEnd(); path.Next()) nodes.Add(path.Position());
            return nodes;
        }

        class Player : WorldAvatar
        {
            /// <summary>
            /// A bot gets the Bot gamer, whose IsBot reports true; the idle goal test relies on
            /// this to have the bot ignored.
            /// </summary>
            public Player(int id, Vector3 pos, bool bot) { UniqueId = id; Position = pos; Gamer = bot ? new Bot() : new PrilerelNetworkGamer("p", "p" + id, id, false, true, false); }
            class Bot : PrilerelNetworkGamer { public override bool IsBot { get { return true; } } }
            public override Vector3 Velocity { get { return Vector3.Zero; } }
            public override string StringTag { get { return "p"; } }
            public override int UniqueId { get; set; }
            public override byte TeamId { get; set; }
            public override BoundingBox AvatarBounds(bool tight) { return new BoundingBox(Position, Position); }
            public override void DoDamage(float a) { }
            public override bool Heal(float a) { return true; }
            public override void Die() { }
            public override bool Intersect(Ray r, float l, ref Vector3 p, ref Vector3 n, bool e, ref BoneIntersectSphere.HitLocation h) { return false; }
            public override void Write(DynamicCustomBinaryBuffer b) { }
            public override void Read(DynamicCustomBinaryBuffer b) { }
            public override void Update(GameTime t) { }
            public override void StopAnimationsAndSounds() { }
        }

        /// <summary>
        /// Wraps exactly the given avatars in a snapshot of that length. This is the form that
        /// Hunter.See injects.
        /// </summary>
        static WorldAvatarListSnapShot Snap(params WorldAvatar[] avatars)
        {
            WorldAvatarListSnapShot snap = new WorldAvatarListSnapShot(0);
            snap.SetList(avatars.Length, avatars);
            return snap;
        }

        class Hunter : EntityBase
        {
            public Hunter(Vector3 pos) : base(pos) { }
            /// <summary>
            /// The tests pin this range: a human 10 away is hunted, one 30 away is ignored, and a
            /// target moved to 40 is given up.
            /// </summary>
            public override int GetHostileRange() { return 625; }
            /// <summary>
            /// Sets the protected snapshot directly, so a test chooses exactly which avatars the
            /// goal states see.
            /// </summary>
            public void See(WorldAvatarListSnapShot snap) { _worldAvatarSnap = snap; }
        }

        [Fact]
        public void MinHeap_ExtractsCheapestFirst_AndGrowsPastCapacity()
        {
            // A capacity of 2 with seven adds forces the heap past its starting capacity.
            MinHeap heap = new MinHeap(2);
            // The cost 3 appears twice, so both tied entries must come out.
            float[] costs = { 7, 3, 9, 1, 5, 3, 8 };
            for (int i = 0; i < costs.Length; i++)
                heap.Add(new BreadCrumb(new Vector3i(i, 0, 0)) { cost = costs[i] });

            Assert.Equal(costs.Length, heap.Count);
            // Find looks entries up by position: x = 6 was the last one added, and x = 7 was never
            // added.
            Assert.NotNull(heap.Find(new Vector3i(6, 0, 0)));
            Assert.Null(heap.Find(new Vector3i(7, 0, 0)));
            List<float> order = new List<float>();
            while (heap.Count > 0) order.Add(heap.ExtractFirst().cost);
            // The expected extraction order is 1, 3, 3, 5, 7, 8, 9.
            Assert.Equal(costs.OrderBy(c => c), order);
            // An empty heap throws instead of returning null.
            Assert.Throws<InvalidOperationException>(() => heap.ExtractFirst());
        }

        [Fact]
        public void Path_GoesRoundAWall_AndIsNullWhenWalledIn()
        {
            // A wall three high at x = 3 from z = 0 to 5; the way round is at z = 6.
            var wall = from z in Enumerable.Range(0, 6) from y in Enumerable.Range(1, 3) select (3, y, z);
            // Size 7 puts the box edge just past z = 6, so the gap round the wall is one cell
            // wide, with the outer rock beyond it.
            World world = MakeWorld(7, wall);
            Path path = PathFinder.FindPath(world, new Vector3i(1, 1, 1), new Vector3i(5, 1, 1));

            Assert.NotNull(path);
            List<Vector3i> nodes = Nodes(path);
            Assert.Equal(new Vector3i(1, 1, 1), nodes.First());
            Assert.Equal(new Vector3i(5, 1, 1), nodes.Last());
            // Any node with x = 3 and z below 6 would stand inside the wall.
            Assert.All(nodes, n => Assert.False(n.X == 3 && n.Z < 6, "node in the wall: " + n.X + "," + n.Y + "," + n.Z));
            Assert.Contains(nodes, n => n.Z == 6);

            // Rock on all four sides and above: every way out crosses rock.
            world = MakeWorld(7, new[] { (0, 1, 1), (2, 1, 1), (1, 1, 0), (1, 1, 2), (1, 2, 1) });
            // The goal (5, 1, 5) is open air, so a null result means no route exists, not that the
            // target is bad.
            Assert.Null(PathFinder.FindPath(world, new Vector3i(1, 1, 1), new Vector3i(5, 1, 5)));
        }

        [Fact]
        public void Need_DecaysWithSimulTime_WholeUnitsOnly()
        {
            Soul soul = new Soul();
            Need need = soul.SurvivalNeeds[(int)NeedTypes.HUNGER];
            Assert.InRange(need.Value, Need.DEFAULT_MIN, Need.NEED_MAX);
            // The starting value is kept so that later checks measure the drop rather than a fixed
            // value.
            int start = need.Value;

            SimulTime clock = new SimulTime();
            // Each frame carries 500 ms of elapsed time.
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
            for (int i = 0; i < 40; i++)
            {
                clock.Update(frame);
                soul.Update(frame, clock);
            }
            // 40 x 500 ms at 2000 ms an hour: a quarter unit a frame, 10 in all; the clock drops
            // what runs past each hour, so it counts an hour per 5 frames.
            Assert.Equal(start - 10, need.Value);
            // 40 frames at 5 frames an hour gives 8 hours, so this assertion expects the clock to
            // start at hour 0.
            Assert.Equal(8, clock.Hour);

            // INC_HIGH shortens an hour to 1500 ms.
            clock.changeTimeRate(TimeRate.INC_HIGH);
            Assert.Equal(1500, clock.TimeMSperHour);
            // Only the soul is updated here, with the clock at 1500 ms an hour. 31 × 500 = 15500
            // ms, which is 10 1/3 hours, and only the 10 whole units come off the need.
            for (int i = 0; i < 31; i++) soul.Update(frame, clock);
            Assert.Equal(start - 20, need.Value);
        }

        [Fact]
        public void IdleGoal_HuntsNearHumanOnly_AndKillGoalGivesUpOutOfRange()
        {
            // A life system is installed in the static for this test and cleared in finally, so
            // none leaks into later tests.
            LifeManager.LifeSystem = new LifeManager(false, 1, Vector3.Zero, new List<EntityBase>());
            try
            {
                Hunter hunter = new Hunter(Vector3.Zero);
                // A new entity starts with the idle goal and the wander action.
                Assert.Equal(GoalStateType.IDLE, hunter._stateMachine.GoalState);
                Assert.Equal(ActionStateType.WANDER, hunter._stateMachine.CurrentActionState);

                // A bot next to it and a human beyond 25 blocks are both ignored.
                hunter.See(Snap(new Player(2, new Vector3(2, 0, 0), true), new Player(3, new Vector3(30, 0, 0), false)));
                // Neither avatar qualifies: the bot is excluded by IsBot even though it is 2 away,
                // and the human by distance.
                IdleGoalState.Update(hunter);
                Assert.Equal(GoalStateType.IDLE, hunter._stateMachine.GoalState);

                Player human = new Player(4, new Vector3(0, 0, 10), false);
                hunter.See(Snap(human));
                // A human 10 away switches the goal to killing it and the action to moving and
                // attacking.
                IdleGoalState.Update(hunter);
                Assert.Equal(GoalStateType.KILLENEMY, hunter._stateMachine.GoalState);
                Assert.Equal(ActionStateType.MOVEANDATTACK, hunter._stateMachine.CurrentActionState);
                Assert.Same(human, hunter._stateMachine.KillTarget.worldAvatar);

                // Moving the target to 40 puts it beyond the range, so the kill goal drops back to
                // idle and wander.
                human.Position = new Vector3(0, 0, 40);
                KillEnemyGoalState.Update(hunter);
                Assert.Equal(GoalStateType.IDLE, hunter._stateMachine.GoalState);
                Assert.Equal(ActionStateType.WANDER, hunter._stateMachine.CurrentActionState);
            }
            finally
            {
                LifeManager.LifeSystem = null;
            }
        }

        class TestMob : Mob
        {
            Vector3 _pos;
            public TestMob(MobDefinitionTemplate t, int id) : base(t, id) { }
            /// <summary>
            /// Position is stored in this field, so the test can read back what Spawn set.
            /// </summary>
            public override Vector3 Position { get { return _pos; } set { _pos = value; } }
            /// <summary>
            /// Activates on the first call only: it returns true for that change and false on every
            /// later call.
            /// </summary>
            public override bool UpdateActivationState(WorldAvatarListSnapShot avatars)
            {
                if (IsActive) return false;
                IsActive = true;
                return true;
            }
        }

        class Allocator : IMobAllocator
        {
            public List<Mob> Made = new List<Mob>();
            public Mob AllocateMob(MobDefinitionTemplate template)
            {
                // Ids start at 1000 and rise by one per mob, so every mob made here has a distinct
                // id.
                Mob m = new TestMob(template, 1000 + Made.Count);
                Made.Add(m);
                return m;
            }
        }

        /// <summary>
        /// Only the cap and the spawn chance vary. The point sits at (3, 0, 3) with id 7, a
        /// 20-block radius and a 1 s frequency.
        /// </summary>
        static MobDefinitionTemplate SpawnTemplate(int cap, float chance)
        {
            return new MobDefinitionTemplate
            {
                IsSpawned = true,
                SpawnTemplate = new MobSpawnTemplate
                {
                    iPosition = new Vector3i(3, 0, 3), IsActive = true, MaxActiveSpawns = cap,
                    SpawnChance = chance, SpawnFrequencyS = 1, SpawnRadius = 20, SpawnPointId = 7
                }
            };
        }

        [Fact]
        public void SpawnPoint_FindsStandingCell_AndStopsAtItsCap()
        {
            // Rock at (3, 1, 3) fills the cell directly above the spawn point.
            MakeWorld(7, new[] { (3, 1, 3) });
            Allocator alloc = new Allocator();
            MobSpawnPointArena point = new MobSpawnPointArena(SpawnTemplate(3, 100));
            Vector3i cell = new Vector3i();
            int spawned = 0;
            // The loop runs until the point refuses; with a chance of 100, the cap is what stops
            // it.
            while (point.TryToSpawn(ref cell))
            {
                // The first air-over-rock cell of the search order.
                Assert.Equal(new Vector3i(2, 1, 2), cell);
                Mob mob = point.Spawn(cell, alloc);
                // Cell (2, 1, 2) becomes (2.5, 2.5, 2.5): +0.5 on x and z, and +1.5 on y.
                Assert.Equal(new Vector3(2.5f, 2.5f, 2.5f), mob.Position);
                Assert.Equal(7, mob.SpawnPointId);
                spawned++;
            }
            // A cap of 3 gives three spawns, each counted as active.
            Assert.Equal(3, spawned);
            Assert.Equal(3, point.ActiveSpawnCount);

            point = new MobSpawnPointArena(SpawnTemplate(3, 0));
            // With a chance of 0 the point refuses, even though nothing has been spawned yet.
            Assert.False(point.TryToSpawn(ref cell));
        }

        [Fact]
        public void ArenaLifeManager_SpawnsForANearPlayer_UpToTwentyActive()
        {
            // An empty 7-cell world contains only the floor and the outer rock.
            MakeWorld(7, new (int, int, int)[0]);
            Player human = new Player(5, new Vector3(3, 1, 3), false);
            // The human goes into the shared avatar list, which is why finally removes it and
            // every mob made.
            WorldAvatarListSingleton.Instance.AddWorldAvatar(human);
            Allocator alloc = new Allocator();
            try
            {
                // The template allows 50 per point at a chance of 100, so the limit of 20 asserted
                // below comes from the manager, not the template.
                MobMapDefinition map = new MobMapDefinition { MobList = new List<MobDefinitionTemplate> { SpawnTemplate(50, 100) } };
                ArenaLifeManager life = new ArenaLifeManager(false, map, alloc);
                // The worker's passes, run on this thread.
                typeof(ManagerBase).GetField("m_arEvent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(life, new AutoResetEvent(false));
                MethodInfo doWork = typeof(ArenaLifeManager).GetMethod("DoWork", BindingFlags.NonPublic | BindingFlags.Instance);
                // One Update with 2 s elapsed, twice the template's 1 s spawn frequency, runs
                // before the passes.
                life.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(2)));
                // 30 passes outnumber the 20 mobs expected, so the final count shows the manager's
                // limit rather than the number of passes.
                for (int i = 0; i < 30; i++) doWork.Invoke(life, null);
                Assert.Equal(20, alloc.Made.Count);
            }
            finally
            {
                WorldAvatarListSingleton.Instance.RemoveWorldAvatar(human);
                foreach (Mob m in alloc.Made) WorldAvatarListSingleton.Instance.RemoveWorldAvatar(m);
            }
        }

        [Fact]
        public void MobSpawnMsg_SurvivesThePacket_UnderItsOwnCode()
        {
            // The fractional and negative coordinates check that the position round-trips exactly.
            Hunter mob = new Hunter(new Vector3(12.5f, 40.25f, -3f));
            mob.AssignClientController(77);
            // The session is in-process and queues a broadcast to every gamer, the sender
            // included, so the one local gamer receives its own packet.
            NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2);
            try
            {
                LocalNetworkGamer gamer = session.LocalGamers[0];
                PacketWriter writer = new PacketWriter();
                // Two messages share one writer and one packet, so ReadMessage must take them off
                // the reader in the order they were written.
                MobSpawnMsg.PackMessage(mob).WriteData(writer);
                MobSpawnRequestMsg.PackMessage(2, new Vector3i(-9, 300, 4), 77).WriteData(writer);
                gamer.SendData(writer, SendDataOptions.ReliableInOrder);
                PacketReader reader = new PacketReader();
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);

                NetworkMessage msg = NetworkMessage.ReadMessage(reader, null);
                Assert.Equal(MobNetCode.MOBSPAWN, msg.Code);
                MobSpawnMsg back = MobSpawnMsg.UnPack(msg);
                Assert.Equal(mob._entityID, back.mobID);
                Assert.Equal(77, back.ownerID);
                Assert.Equal(mob.Position, back.position);

                msg = NetworkMessage.ReadMessage(reader, null);
                Assert.Equal(MobNetCode.MOBSPAWNREQ, msg.Code);
                MobSpawnRequestMsg req = MobSpawnRequestMsg.UnPack(msg);
                // Y travels as one byte: 300 arrives as 44.
                Assert.Equal(new Vector3(-9, 44, 4), req.Position);
                Assert.Equal(2, req.EntityType);
                Assert.Equal(77, req.ClientUniqueId);
            }
            finally
            {
                session.Dispose();
            }
        }

        [Fact]
        public void MobNetCodes_RegisterBesideTheGameCodes()
        {
            // RegisterNetCodes throws when a code is already taken.
            Assert.Null(Record.Exception(() =>
            {
                // Game codes are registered first, then squad and mob codes. A null exception
                // means all three sets were registered in this order without a clash.
                NetCodeManager.RegisterNetCodes<NetCode>();
                NetCodeManager.RegisterNetCodes<SquadNetCode>();
                NetCodeManager.RegisterNetCodes<MobNetCode>();
            }));
        }
    }
}
