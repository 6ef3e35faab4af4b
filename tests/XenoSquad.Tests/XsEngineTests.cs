/*
 * Tests engine parts in-process, with no game window: simplex noise, Arena_Pillars terrain,
 * AmmoClip counts, WorldItems drop and pickup, and fire messages written and read back through a
 * network session. Two statics are shared with other tests. ItemFactory.Factory is swapped for a
 * test factory and restored in a finally. PrilerelNetworkHandler.NetworkHandler is created only
 * when no test has set one, and the item test bails out when that handler is in a network game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Prilerel;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.Network.NetworkMessages;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.World;
using PrilerelContentProcesser;
using Terrain.XM_TerrainSystem.Arena_01;
using Xunit;

namespace XenoSquad.Tests
{
    public class XsEngineTests
    {
        // --- terrain -------------------------------------------------------------------------

        [Fact]
        public void SimplexNoise_IsRepeatableInRangeAndVaries()
        {
            float a = PerlinSimplexNoise.noise(12.3f, 45.6f);
            // Equal inputs must give equal outputs: the noise keeps no state between calls.
            Assert.Equal(a, PerlinSimplexNoise.noise(12.3f, 45.6f));
            Assert.Equal(PerlinSimplexNoise.noise(1.5f, -2.5f, 3.25f), PerlinSimplexNoise.noise(1.5f, -2.5f, 3.25f));

            // One set for each of the 2-, 3- and 4-argument noise calls. Rounding to two decimals
            // makes the count of distinct values measure spread, not float jitter.
            var seen = new[] { new HashSet<float>(), new HashSet<float>(), new HashSet<float>() };
            for (int i = 0; i < 400; i++)
            {
                // Over 400 steps x runs from -70 to about 77.6 and y from 5 to about 96.8. The
                // extra arguments are i * 0.11 (0 to 43.89) and -x.
                float x = i * 0.37f - 70f, y = i * 0.23f + 5f;
                float[] n = { PerlinSimplexNoise.noise(x, y), PerlinSimplexNoise.noise(x, y, i * 0.11f),
                              PerlinSimplexNoise.noise(x, y, i * 0.11f, -x) };
                for (int d = 0; d < 3; d++)
                {
                    // InRange is inclusive, so 0 and 1 themselves pass.
                    Assert.InRange(n[d], 0f, 1f);
                    seen[d].Add((float)Math.Round(n[d], 2));
                }
            }
            // real noise spreads over the range in every dimension, not a few fixed values
            Assert.All(seen, s => Assert.True(s.Count > 30, "noise took only " + s.Count + " values"));
        }

        /// <summary>
        /// Generates one VLock at grid position (vlockX, vlockZ) of a large map with both cave sets
        /// off. Returns its voxel bytes and hands back its height map.
        /// </summary>
        static byte[] GeneratePillars(int seed, int vlockX, int vlockZ, out byte[] heights)
        {
            var setup = new MapSetup { Seed = seed, Size = MapSetup.MapSize.Large, CaveSetEnabled = false, CaveSetDeepEnabled = false };
            var biome = new Arena_Pillars(null, setup);
            var vlock = new VLockData();
            vlock.Init(vlockX, vlockZ, false);
            biome.GenerateBiomeTerrain(vlock, 0, 0, 0, 0, 0);
            heights = vlock.HeightMap;
            return vlock.VoxelData;
        }

        [Fact]
        public void Biome_SameSeedGivesSameVoxels_GroundBelowAirAbove()
        {
            byte[] h1, h2, h3;
            byte[] first = GeneratePillars(4242, 12, 15, out h1);
            byte[] again = GeneratePillars(4242, 12, 15, out h2);
            Assert.Equal(first, again);
            Assert.Equal(h1, h2);

            // VoxelData is laid out in layers of 256 columns: the voxel at (column, y) is at
            // column + y * 256, for y from 0 to 127.
            for (int column = 0; column < 256; column++)
            {
                int top = h1[column];
                // A top of at most 126 leaves y 127 for at least one air voxel. A top of at least
                // 1 keeps the surface above the bottom layer.
                Assert.InRange(top, 1, 126);
                Assert.Equal(9, first[column]);                          // bedrock at y 0
                Assert.NotEqual(0, first[column + 256]);                // rock above it
                for (int y = top + 1; y < 128; y++)                     // air above the surface
                    Assert.Equal((byte)VoxelType.Air, first[column + y * 256]);
            }

            // another place in the world has another surface
            byte[] elsewhere = GeneratePillars(4242, 40, 3, out h3);
            Assert.NotEqual(h1, h3);
        }

        // --- ammo ------------------------------------------------------------------------------

        class TestFactory : ItemFactoryImpl
        {
            /// <summary>
            /// An empty Initialize loads nothing, so only the items the test adds exist.
            /// </summary>
            public override void Initialize() { }
            public void Add(int id, BaseItem item) { AddItem(id, item); }
        }

        static void UseFactory(ItemFactoryImpl factory)
        {
            // Set by reflection. Callers must put the previous factory back, as the ammo test does
            // in its finally, or later tests see the test items.
            typeof(ItemFactory).GetProperty("Factory").SetValue(null, factory);
        }

        [Fact]
        public void AmmoClip_LoadsFromReserveAndSpendsRounds()
        {
            var factory = new TestFactory();
            factory.Add(9001, new Bullet(new BulletSetup { ID = 9001, Name = "Slug", UsageDivisor = 1 }));
            factory.Add(9002, new Bullet(new BulletSetup { ID = 9002, Name = "Cell", UsageDivisor = 2 }));
            ItemFactoryImpl gameFactory = ItemFactory.Factory;
            try
            {
                UseFactory(factory);

                // Starts with a reserve of 12, a maximum reserve of 30, and a clip full at 10.
                var clip = new AmmoClip(30, 12, 10, new[] { 9001, 9002 });
                Assert.Equal(10, clip.ClipAmmo);
                Assert.Equal(12, clip.RoundsInReserve);

                clip.ExpendRound();
                clip.ExpendRound();
                clip.ExpendRound();
                Assert.Equal(7, clip.ClipAmmo);

                // 7 + 3 from the reserve = 10, leaving 12 - 3 = 9 in reserve.
                clip.Reload(false);                       // tops up from the reserve
                Assert.Equal(10, clip.ClipAmmo);
                Assert.Equal(9, clip.RoundsInReserve);

                for (int i = 0; i < 10; i++) clip.ExpendRound();
                Assert.Equal(0, clip.ClipAmmo);
                // After the clip is spent, the first reload moves all 9 reserve rounds (clip 9,
                // reserve 0). The second finds nothing, and 9 more shots empty the clip.
                clip.Reload(false);
                clip.Reload(false);
                for (int i = 0; i < 9; i++) clip.ExpendRound();
                clip.Reload(false);                       // nothing left to load
                Assert.Equal(0, clip.ClipAmmo);
                Assert.Equal(0, clip.RoundsInReserve);

                // Five clips of 10 would make 50; the reserve stops at the maximum of 30.
                clip.AddExtraClips(5);                    // never above the maximum reserve
                Assert.Equal(30, clip.RoundsInReserve);

                // a pickup fills the reserve from the other clip's reserve, then from its clip; the rest stays there
                var full = new AmmoClip(30, 20, 10, new[] { 9001 });
                var pickup = new AmmoClip(30, 4, 8, new[] { 9001 });
                // The reserve of 20 needs 10. It takes 4 from the pickup's reserve, then 6 of its
                // 8 clip rounds, leaving 2.
                full.Add(pickup);
                Assert.Equal(30, full.RoundsInReserve);
                Assert.Equal(0, pickup.RoundsInReserve);
                Assert.Equal(2, pickup.ClipAmmo);

                // a bullet that uses two units per round halves the counts
                Assert.True(clip.SetBullet(9002));
                // With UsageDivisor 2 the clip size of 10 becomes 5, and each ExpendRound takes
                // one from that count.
                Assert.Equal(5, clip.ClipSize);
                Assert.Equal(5, clip.ClipAmmo);
                clip.ExpendRound();
                Assert.Equal(4, clip.ClipAmmo);
                // 1234 is not in the test factory, so the switch is refused.
                Assert.False(clip.SetBullet(1234));
            }
            finally { UseFactory(gameFactory); }
        }

        // --- items -----------------------------------------------------------------------------

        class TestWorld : PrilerelGameWorld
        {
            /// <summary>
            /// Just enough of a world for WorldItems: no terrain, no world update.
            /// </summary>
            protected override Prilerel.TerrainSystem.VET_TerrainSystem GetTerrainSystem(MapSetup setup) { return null; }
            protected override WorldItems CreateItemManager() { return new WorldItems(this); }
            protected override void UpdateWorld(PrilerelPlayer player, GameTime gameTime) { }
        }

        [Fact]
        public void Item_DroppedThenPickedUp()
        {
            // Kept in the static afterwards, so later tests find this handler.
            if (PrilerelNetworkHandler.NetworkHandler == null)
                PrilerelNetworkHandler.NetworkHandler = new NetworkHandler_XNA(5, NetworkSessionType.PlayerMatch);
            if (PrilerelNetworkHandler.NetworkHandler.IsNetworkGame)
                return; // another test holds a session; dropping then goes through the host

            var items = new WorldItems(new TestWorld());
            // A fixed clock makes the expiry exact: now plus ExpirationMinutes.
            var now = new DateTime(2000, 1, 1, 12, 0, 0);
            var crate = new GeneralItem("Crate");
            items.Drop(crate, new Vector3(10, 40, 10), Vector3.Up, now);
            // Drop gives the item a network id before the first Update.
            Assert.NotEqual(0, crate.NetworkId);

            // One Update makes the drop count: afterwards it is found at its position.
            items.Update(new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1.0 / 60)), now);
            Assert.Equal(1, items.DroppedItemCount);
            Assert.Same(crate, items.FirstItemAt(crate.fPosition));
            Assert.Equal(now.AddMinutes(crate.ExpirationMinutes), crate.Expiration);

            // a full inventory leaves the item on the ground
            items.PickupItem(crate, null, item => false);
            Assert.Equal(1, items.DroppedItemCount);

            var taken = new List<BaseItem>();
            items.PickupItem(crate, null, item => { taken.Add(item); return true; });
            Assert.Equal(new[] { crate }, taken);
            Assert.Equal(0, items.DroppedItemCount);
            Assert.Null(items.FirstItemAt(crate.fPosition));
        }

        // --- network ---------------------------------------------------------------------------

        static NetworkMessage SendAndRead(NetworkMessage message)
        {
            // An XNA PlayerMatch session with one local gamer and room for two.
            NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2);
            try
            {
                LocalNetworkGamer gamer = session.LocalGamers[0];
                var writer = new PacketWriter();
                message.WriteData(writer);
                // The same local gamer receives what it sent, so one call reads back what
                // WriteData wrote.
                gamer.SendData(writer, SendDataOptions.ReliableInOrder);
                var reader = new PacketReader();
                NetworkGamer sender;
                gamer.ReceiveData(reader, out sender);
                return NetworkMessage.ReadMessage(reader, null);
            }
            finally
            {
                // Disposed even when the read throws, so each call starts from a new session.
                session.Dispose();
            }
        }

        [Fact]
        public void FireMessages_WrittenAndReadBack()
        {
            // Fractional coordinates show the vectors keep their exact float values on the way
            // through.
            NetworkMessage read = SendAndRead(FireBulletMessage.PackMessage(17, 9001, new Vector3(100.5f, 40, -8),
                new Vector3(100, 41.5f, -8), Vector3.Forward, 0x1000023));
            Assert.Equal(NetCode.FIRE_ONCE, read.Code);
            FireBulletMessage fire = FireBulletMessage.UnPackMessage(read);
            Assert.Equal(17, fire.weaponID);
            Assert.Equal(9001, fire.bulletID);
            Assert.Equal(new Vector3(100.5f, 40, -8), fire.FirePosition);
            Assert.Equal(new Vector3(100, 41.5f, -8), fire.EyePosition);
            Assert.Equal(Vector3.Forward, fire.Direction);
            Assert.Equal(0x1000023, fire.BulletNetworkID);

            // Player 5 hit in the head for 37.5 damage by bullet 9001 from weapon 17.
            read = SendAndRead(Message_FireHit_Player.PackMessage(5, 37.5f, 9001, 17, BoneIntersectSphere.HitLocation.Head));
            Assert.Equal(NetCode.FIRE_HIT_PLAYER, read.Code);
            Message_FireHit_Player hit = Message_FireHit_Player.UnPackMessage(read);
            Assert.Equal(5, hit.HitPlayerID);
            Assert.Equal(37.5f, hit.Damage);
            Assert.Equal(9001, hit.BulletID);
            Assert.Equal(17, hit.WeaponID);
            Assert.Equal(BoneIntersectSphere.HitLocation.Head, hit.HitLocation);
        }

        // --- voxel type names ------------------------------------------------------------------

        [Fact]
        public void VoxelTypeNames_ReadByTheGame_KeepTheirMeaning()
        {
            Assert.Equal(VoxelType.NONE, VoxelType.Air);
            Assert.Equal(VoxelType.NONE, VoxelType.Invalid);        // no sand cap in the badlands
            Assert.Equal(VoxelType.ERROR, VoxelType.Overflow);      // what an unloaded voxel reads
            Assert.NotEqual(VoxelType.NULL, VoxelType.AIR);
            Assert.NotEqual(VoxelType.WATER, VoxelType.AIR);
            // every old name still maps to the member of that name
            foreach (VoxelType_OLD old in Enum.GetValues(typeof(VoxelType_OLD)))
                Assert.Equal((VoxelType)Enum.Parse(typeof(VoxelType), old.ToString()), VoxelTypeRemap.gs_remap[(byte)old]);
        }
    }
}
