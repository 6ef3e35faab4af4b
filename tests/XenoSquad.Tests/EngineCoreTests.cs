/*
 * Unit tests that check the voxel engine's core rules by driving static and instance APIs
 * directly, with no game running. Several tests read or change shared static state: the change
 * log, the voxel lock table, the pending edit commands and the terrain system's codex. The
 * EngineCoreStatics collection keeps them in one xUnit collection, whose tests do not run in
 * parallel. Tests that take a voxel lock unlock it before they end, so the next test finds the
 * lock table as it started.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.Hash;
using Prilerel.IO;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;
using Prilerel.World;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>
    /// Rules the voxel engine core rests on: column keys and voxel indexing, the change log's
    /// round trip, the task queue's order, the edit commands' voxel locks, light colour packing,
    /// culling, noise and hashing.
    /// </summary>
    [Collection("EngineCoreStatics")]
    public class EngineCoreTests
    {
        /// <summary>
        /// Builds a codex whose 256-entry arrays are all default, then marks type 58 as a light
        /// with colour 0xF840 and type 50 as a mob spawn; the change-log and codex tests rely on
        /// these three settings.
        /// </summary>
        static VoxelTypeCodex Codex()
        {
            var codex = new VoxelTypeCodex
            {
                DisplayName = new string[256], Density = new int[256], Translucent = new bool[256],
                RadiationTranslucent = new bool[256], IsLight = new bool[256], IsModel = new bool[256],
                Walkable = new bool[256], LightColor = new ushort[256], RadioActivity = new byte[256],
                CanDoorFrameSuck = new bool[256], IsMobSpawn = new bool[256],
            };
            codex.IsLight[58] = true;
            codex.LightColor[58] = 0xF840;
            codex.IsMobSpawn[50] = true;
            return codex;
        }

        [Fact]
        public void VLockKeys_PackAndUnpack()
        {
            // The key is z * 16000 + x: vlock (3, 2) gives 2 * 16000 + 3 = 32003. Unpacking
            // multiplies each part by the 16-voxel column width, giving world (48, 0, 32).
            Assert.Equal(32003, VLockChangeLog.GenerateVLockHashKey(3, 2));
            Assert.Equal(new Vector3(48, 0, 32), VLockChangeLog.UnpackVLockKeyToWorldPosition(32003));
            Assert.Equal(new Vector3i(48, 0, 32), VLockChangeLog.UnpackVLockKeyToWorldPosition_v3i(32003));
            // world x 50, z 37 lies in vlock (3, 2); a negative world x floors to vlock -1
            Assert.Equal(32003, VLockChangeLog.GenerateVLockHashKey(new Vector3i(50, 9, 37)));
            // World x -1 falls in vlock -1 and z 37 in vlock 2, so the key is 2 * 16000 - 1 =
            // 31999.
            Assert.Equal(2 * 16000 - 1, VLockChangeLog.GenerateVLockHashKey(new Vector3i(-1, 0, 37)));
            // 4 bits x, 4 bits z, 8 bits y; x and z wrap at 16
            Assert.Equal(0x59C8, VLockChangeLog.GenVLockInternalKey(5, 200, 9));
            // 21 & 15 = 5 and 25 & 15 = 9, so these world coordinates give the same key as local
            // (5, 200, 9): 5 << 12 | 9 << 8 | 200 = 0x59C8.
            Assert.Equal(0x59C8, VLockChangeLog.GenVLockInternalKey(new Vector3i(21, 200, 25)));
            // the world column key of VLockUtils is the change log's
            Assert.Equal(VLockChangeLog.GenerateVLockHashKey(3, 2), 2 * VLockUtils.MAX_HASH_KEY + 3);
            // 50 >> 4 = 3, so VLOCK_DIMENSIONS_POW must be 4 and world x 50 lies in vlock 3.
            Assert.Equal(3, 50 >> VLockUtils.VLOCK_DIMENSIONS_POW);
            // 50 & 15 = 2, the local offset inside that vlock.
            Assert.Equal(2, 50 & VLockUtils.VLOCK_DIM_MINUS_ONE);
        }

        [Fact]
        public void VLockData_IndexesXThenZThenY_AndMasksWorldCoordinates()
        {
            var vlock = new VLockData();
            vlock.Init(1, 2, false);
            Assert.Equal(0xFE, vlock.GetVoxel(3, 10, 5)); // no data yet
            vlock.HasData = true;

            vlock.SetVoxel(3, 10, 5, 7);
            // x varies fastest, then z, then y: 3 + 5 * 16 + 10 * 256 = 2643.
            Assert.Equal(7, vlock.VoxelData[3 + 5 * 16 + 10 * 256]);
            // world coordinates of the same cell (vlock 1, 2) read the same voxel
            Assert.Equal(7, vlock.GetVoxel(new Vector3i(16 + 3, 10, 32 + 5)));
            // y wraps at 128
            Assert.Equal(7, vlock.GetVoxel(3, 138, 5));
            // a voxel's index as VDataChildManager computes it
            int index = (10 << VLockUtils.VLOCK_STRIDE_POW) + (5 << VLockUtils.VLOCK_DIMENSIONS_POW) + 3;
            // (10 << 8) + (5 << 4) + 3 is also 2643, which ties VLOCK_STRIDE_POW to 8.
            Assert.Equal(7, vlock.VoxelData[index]);

            var light = new VoxLight { Position = new Vector3i(3, 37, 5), VoxType = 58 };
            // The position is local to the column, so the stored source moves to world (16 + 3,
            // 37, 32 + 5) = (19, 37, 37), and the voxel there is set to the light's type.
            vlock.SetLightSource_PreWorldCoord(light);
            Assert.Single(vlock.GetLightSources(37));            // chunk 37 >> 4 = 2
            // Height 32 is also in chunk 2 (32 >> 4), so it returns the same list.
            Assert.Equal(new Vector3i(19, 37, 37), vlock.GetLightSources(32)[0].Position);
            Assert.Equal(58, vlock.GetVoxel(19, 37, 37));
        }

        [Fact]
        public void ChangeLog_SerializesAndReplaysEdits()
        {
            // ApplyLog looks up this static codex to tell lights and mob spawns from plain voxels,
            // so it must be set before logging.
            VET_TerrainSystem._voxelCodex = Codex();
            VLockChangeLog.LogChange(20, 5, 35, 7);
            VLockChangeLog.LogChange(20, 5, 35, 9);   // a later edit at the same place wins
            VLockChangeLog.LogChange(21, 6, 35, 58);  // a light
            VLockChangeLog.LogChange(22, 7, 35, 50);  // a mob spawn
            // vlock (3, 4) gets more edits than one entry's ushort byte length holds (16383)
            for (int y = 0; y < 65; y++)
                for (int i = 0; i < 256; i++)
                    VLockChangeLog.LogChange(48 + (i & 15), y, 64 + (i >> 4), 9);
            // 4 + 65 * 256 = 16644 edits are logged in all, 16640 of them in vlock (3, 4).
            DynamicCustomBinaryBuffer buffer = VLockChangeLog.SerializeLog();
            buffer.Position = 0;
            VLockChangeLog.DeserializeLog(buffer, false);

            var vlock = new VLockData();
            vlock.Init(1, 2, false);
            var spawns = new List<Vector3i>();
            var items = new List<Vector3i>();
            // World (20, 5, 35) lies in vlock (20 >> 4, 35 >> 4) = (1, 2) at local (4, 5, 3), so
            // this column receives the first three places.
            VLockChangeLog.ApplyLog(vlock, spawns, items);

            Assert.Equal(9, vlock.GetVoxel_Forced(4, 5, 3));
            Assert.Equal(58, vlock.GetVoxel_Forced(5, 6, 3));
            Assert.Equal(new Vector3i(21, 6, 35), Assert.Single(vlock.GetLightSources(6)).Position);
            // 0xF840 from the codex splits into nibbles 15, 8 and 4.
            Assert.Equal(new Vector3b(15, 8, 4), vlock.GetLightSources(6)[0].Color);
            Assert.Equal(new Vector3i(22, 7, 35), Assert.Single(spawns));
            Assert.Empty(items);

            // applied again on a column that already holds the edits, the entries drop out
            VLockChangeLog.ApplyLog(vlock, spawns, items);
            var other = new VLockData();
            other.Init(1, 2, false);
            VLockChangeLog.ApplyLog(other, new List<Vector3i>(), items);
            // A fresh column of the same vlock stays empty, which shows the second apply removed
            // the entries from the log.
            Assert.Equal(0, other.GetVoxel_Forced(4, 5, 3));

            var edited = new VLockData();
            edited.Init(3, 4, false);
            VLockChangeLog.ApplyLog(edited, spawns, items);
            Assert.Equal(9, edited.GetVoxel_Forced(0, 0, 0));
            // Local (15, 64, 15) is world (63, 64, 79), the last edit the loop logged, so edits
            // beyond the 16383 limit survive the round trip.
            Assert.Equal(9, edited.GetVoxel_Forced(15, 64, 15));
        }

        [Fact]
        public void TaskQueue_IsFirstInFirstOut_AndRecyclesColumns()
        {
            var queue = new VLockTaskQueue();
            VLockData a = new VLockData(), b = new VLockData(), c = new VLockData();
            queue.QueueTask(a);
            queue.QueueTask(b);
            queue.QueueTask(c);
            Assert.Equal(3, queue.Length);
            Assert.Same(a, queue.DeQueueTask());
            Assert.Same(b, queue.DeQueueTask());
            Assert.Equal(1, queue.Length);
            c.HasData = true;
            // Flush empties the queue and clears the HasData flag of each column still in it.
            queue.Flush();
            Assert.Null(queue.DeQueueTask());
            Assert.False(c.HasData);
            // With nothing queued, this still returns a column instead of null.
            Assert.NotNull(queue.DeQueueOrAllocate());

            // flushed columns are cleared and come back through the empty pool
            var flush = new VLockTaskQueue();
            a.Init(4, 4, false);
            a.HasData = true;
            a.SetVoxel(1, 1, 1, 5);
            flush.QueueTask(a);
            queue.SwapAndFlush(flush);
            // SwapAndFlush leaves the other queue empty; its columns come back cleared through
            // this queue's pool.
            Assert.Equal(0, flush.Length);
            VLockData reused = queue.DeQueueOrAllocate();
            Assert.Same(a, reused);
            Assert.False(reused.HasData);
            // The voxel set at 335 is gone, so pooled columns are cleared, not just marked empty.
            Assert.Equal(0, reused.GetVoxel_Forced(1, 1, 1));
        }

        [Fact]
        public void SetVoxelCommand_ReleasesTheVoxelLock_AfterApplyOrAck()
        {
            var local = new Vector3i(100, 20, 100);
            long localKey = VoxelLock.GetLockKey(local);
            // The test takes the lock itself, as an edit does before its command is made;
            // LockVoxel returns false while the key is held.
            Assert.True(VoxelLock.LockVoxel(localKey, 0));
            SetVoxelCommand cmd = SetVoxelCommand.AllocateCommand(local, 7, null, false);
            Assert.Equal(7, cmd.VType);
            cmd.FinalizeCommand();
            Assert.False(VoxelLock.LockVoxel(localKey, 0)); // still locked until the main thread finalizes
            SetVoxelCommand.FinalizeCommands();
            Assert.True(VoxelLock.LockVoxel(localKey, 0));
            // Unlocking leaves the static lock table as it was, for later tests.
            VoxelLock.UnLockVoxel(localKey);

            // a client edit waits for the host's answer
            var remote = new Vector3i(101, 20, 100);
            long remoteKey = VoxelLock.GetLockKey(remote);
            // The result is ignored: only the lock's state after the client edit matters.
            VoxelLock.LockVoxel(remoteKey, 0);
            SetVoxelCommand.AllocateCommand(remote, 0, null, true).FinalizeCommand();
            SetVoxelCommand.FinalizeCommands();
            // For a remote edit, FinalizeCommands keeps the lock; only ClearACK at that position
            // releases it.
            Assert.False(VoxelLock.LockVoxel(remoteKey, 0));
            SetVoxelCommand.ClearACK(remote);
            Assert.True(VoxelLock.LockVoxel(remoteKey, 0));
            VoxelLock.UnLockVoxel(remoteKey);
        }

        [Fact]
        public void LightColour_PacksAsRgbx()
        {
            var c = new Vector3b(0xF840);
            // 0xF840 splits by nibble from the top: F = 15 red, 8 green, 4 blue; the low nibble is
            // 0.
            Assert.Equal(new Vector3b(15, 8, 4), c);
            Assert.Equal(0xF840, c.PackAsColor_RGBX());
            Assert.Equal(0, new Vector3b(0x000F).PackAsColor_RGBX()); // the sun nibble is not colour
        }

        [Fact]
        public void VoxelPositions_TruncateLikeVoxelAt()
        {
            // Each part is cut toward zero: 3.9 becomes 3 and 5.5 becomes 5.
            Assert.Equal(new Vector3i(3, 4, 5), new Vector3i(new Vector3(3.9f, 4.2f, 5.5f)));
            Assert.Equal(new Vector3i(2, 0, 1), new Vector3i(new Vector3d(2.99, 0.5, 1.0)));
            // (1 + 4 + 9) = 14, with no square root taken.
            Assert.Equal(14, Vector3i.DistanceSquared(new Vector3i(1, 2, 3), new Vector3i(2, 4, 6)));
            // The centre of a cell is its corner plus 0.5 on each axis.
            Assert.Equal(new Vector3(1.5f, 2.5f, 3.5f), new Vector3i(1, 2, 3).Center());
        }

        [Fact]
        public void Frustrum_CullsBoxesOutsideTheView()
        {
            // The camera sits at the origin looking down -Z with a 90-degree field of view, near
            // plane 0.1 and far plane 100.
            Matrix viewProj = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up)
                * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1f, 0.1f, 100f);
            var frustrum = new Frustrum();
            frustrum.Update(ref viewProj);
            Assert.Equal(Frustrum.CullResult.Inside, frustrum.CullTest(new BoundingBox(new Vector3(-1, -1, -11), new Vector3(1, 1, -9))));
            // This box lies behind the camera, on +Z.
            Assert.Equal(Frustrum.CullResult.TotallyOutside, frustrum.CullTest(new BoundingBox(new Vector3(-1, -1, 9), new Vector3(1, 1, 11))));
            // A sphere of radius 1 at the eye crosses the near plane.
            Assert.Equal(Frustrum.CullResult.Intersecting, frustrum.CullTest(new Vector3(0, 0, 0), 1f));
            // Behind the camera, the sphere test is expected to give Outside, where the box test
            // at 397 gives TotallyOutside.
            Assert.Equal(Frustrum.CullResult.Outside, frustrum.CullTest(new Vector3(0, 0, 50), 1f));
        }

        [Fact]
        public void TerrainNoise_IsTheSameForTheSameSeed()
        {
            float a = CellNoise.CellNoise2DFuncCaveFast2(12.3f, 45.6f, 777);
            Assert.Equal(a, CellNoise.CellNoise2DFuncCaveFast2(12.3f, 45.6f, 777));
            bool differs = false;
            // Seeds 1 to 19 are tried until one gives a different value; the test needs only one.
            for (int seed = 1; seed < 20 && !differs; seed++)
                differs = CellNoise.CellNoise2DFuncCaveFast2(12.3f, 45.6f, seed) != a;
            Assert.True(differs);
        }

        [Fact]
        public void FnvHash_MatchesTheFnv1aVectors()
        {
            // An empty input mixes in no byte, so its hash is the starting value itself.
            Assert.Equal(System.Numerics.BigInteger.Parse("14695981039346656037"), FnvHash.GetHash("", 64));
            Assert.Equal(System.Numerics.BigInteger.Parse("12638187200555641996"), FnvHash.GetHash("a", 64)); // 0xaf63dc4c8601ec8c
            // Base-36 digits run 0 to 9, then a to z, so 35 prints as "z".
            Assert.Equal("z", new System.Numerics.BigInteger(35).ToString(36));
            // The sign is written before the digits: 36 is "10" in base 36.
            Assert.Equal("-10", new System.Numerics.BigInteger(-36).ToString(36));
            // Asking for a 32-bit hash throws ArgumentOutOfRangeException.
            Assert.Throws<System.ArgumentOutOfRangeException>(() => FnvHash.GetHash("a", 32));
        }

        [Fact]
        public void PromoCode_RefusesCodesTooShortToCheck()
        {
            Assert.Null(CodeGenerator.CheckCode("Player", null));
            // A null code and a code this short are both answered with null.
            Assert.Null(CodeGenerator.CheckCode("Player", "abc-def"));
        }

        [Fact]
        public void HitLocations_KeepTheBodyPartsBeforeTheDamageZones()
        {
            // 17 body parts (armour slots, network damage bytes) come before the zone values
            Assert.Equal(17, (int)BoneIntersectSphere.HitLocation.DamageColdZone1);
            Assert.True((int)BoneIntersectSphere.HitLocation.Explosion <= 17);
            Assert.True(BoneIntersectSphere.HitLocation.RightToe < BoneIntersectSphere.HitLocation.DamageColdZone1);
            Assert.NotEqual(BoneIntersectSphere.HitLocation.Miss, BoneIntersectSphere.HitLocation.Head);
        }

        [Fact]
        public void Bones_ComposeKeyframePosesDownTheHierarchy()
        {
            var root = new Bone("root", 0, Matrix.CreateTranslation(0, 2, 0), null);
            var arm = new Bone("arm", 1, Matrix.CreateTranslation(1, 0, 0), root);
            // The arm's place is its local offset (1, 0, 0) added to the root's (0, 2, 0).
            AssertNear(new Vector3(1, 2, 0), arm.AbsoluteTransform.Translation);

            // a keyframe turns the root a quarter about Y at its bind place; the arm follows
            root.SetCompleteTransform(Matrix.CreateRotationY(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 2, 0));
            // The root must be computed before the arm, since the arm's absolute transform
            // composes with its parent's.
            root.ComputeAbsoluteTransform();
            arm.ComputeAbsoluteTransform();
            // Turning a quarter about Y carries the arm's offset (1, 0, 0) to (0, 0, -1); adding
            // the root's (0, 2, 0) gives (0, 2, -1).
            AssertNear(new Vector3(0, 2, -1), arm.AbsoluteTransform.Translation);
            // skinning moves a vertex bound at the arm's bind place with the arm
            AssertNear(new Vector3(0, 2, -1), Vector3.Transform(new Vector3(1, 2, 0), arm.SkinTransform * arm.AbsoluteTransform));

            // ResetPose returns the root to its bind transform; both bones are recomputed in the
            // same parent-first order.
            root.ResetPose();
            root.ComputeAbsoluteTransform();
            arm.ComputeAbsoluteTransform();
            AssertNear(new Vector3(1, 2, 0), arm.AbsoluteTransform.Translation);
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // The tolerance covers float rounding in the sine and cosine of a quarter turn.
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void Codex_NamesTypesTheContentLeftUnnamed()
        {
            VoxelTypeCodex codex = Codex();
            codex.DisplayName[58] = "Xeno light";
            // Initialize fills each still-empty name from the VoxelType member with that number
            // and keeps any name already set.
            codex.Initialize();
            Assert.Equal("Xeno light", codex.DisplayName[58]);
            Assert.Equal(((PrilerelContentProcesser.VoxelType)2).ToString(), codex.DisplayName[2]); // GRANITE
            Assert.Null(codex.DisplayName[130]); // no VoxelType member has 130
        }
    }
}
