/*
 * Arena terrain variant. Initialize records the map setup, seeds a rock distribution map from the
 * map's seed and binds two ArenaTerrainGenerator instances to this system. After that, each time a
 * vlock finishes generating, every listed structure that tests inside it builds itself into that
 * vlock.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Terrain.XM_TerrainSystem;
using Terrain.XM_TerrainSystem.Biome_01;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using XenoSquad.XM_TerrainSystem.Arena_01;

namespace Terrain.XM_TerrainSystem
{
    public class XenominerArena_TerrainSystem : Xenominer_TerrainSystem
    {
        public MapSetup MapSetup { get; private set; }

        public RockMap RockDistributionMap { get; private set; }

        protected List<XenoStructure> _worldStructs = new List<XenoStructure>();

        public XenominerArena_TerrainSystem()
            : base()
        {
            // _TerrainVersion is static on the base class, so constructing this type changes the
            // value that every later InitializeSystem call switches on.
            _TerrainVersion = TerrainVersion.ARENA_1;
        }

        public override void Initialize(MapSetup mapSetup)
        {
            MapSetup = mapSetup;

            RockDistributionMap = new RockMap();
            RockDistributionMap.Init(mapSetup.Seed);

            _terrainGeneratorA = new ArenaTerrainGenerator(this);
            _terrainGeneratorB = new ArenaTerrainGenerator(this);
        }

        public override void VLockGenerated(VLockData vlock)
        {
            foreach (XenoStructure worldStruct in _worldStructs)
            {
                if (worldStruct.TestLocationInVlock(vlock))
                {
                    worldStruct.BuildStructure(vlock, this);
                }
            }
        }
    }
}
