/*
 * Holds the settings for one map: identity and seed, size and origin offsets, starting camera, two
 * cave layers, crater, roid and canyon values, bore holes, per-team spawn points, victory
 * conditions, particle emitters and mob definitions. Public get/set properties and a parameterless
 * constructor suit XmlSerializer, which skips ActiveVictoryIndex. Teams and GetRandomSpawn, both
 * reading SpawnPoints, hold the only logic.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Prilerel.Primitive;
using Prilerel.World;
using Prilerel.Helpers;
using Prilerel.Maps;
using PrilerelContentProcesser;

namespace Prilerel.Maps
{
    public class MapSetup
    {
        public int Id { get; set; }
        public bool SinglePlayer { get; set; }
        public string Objective { get; set; }
        public int BiomeType { get; set; }
        public string Name { get; set; }
        public int Seed { get; set; }
        public MapSize Size { get; set; }
        public bool ComputeOffsets { get; set; }
        public int OriginXOffset { get; set; }
        public int OriginZOffset { get; set; }
        public int OriginYOffset { get; set; }
        public bool ArenaWorld { get; set; }
        public int Version { get; set; }

        public Vector3 StartCameraPosition { get; set; }
        public Vector3 StartCameraLookingAt { get; set; }

        public bool CaveSetEnabled { get; set; }
        public float Cave_baseHeight { get; set; }
        public float Cave_maxHeight { get; set; }
        public int Cave_Seed { get; set; }
        public float Cave_Freq { get; set; }
        public int Cave_radius { get; set; }
        public float Cave_height { get; set; }
        public VoxelType Cave_light1 { get; set; }
        public VoxelType Cave_light2 { get; set; }
        public bool Cave_pinch { get; set; }

        public bool CaveSetDeepEnabled { get; set; }
        public float CaveDeep_baseHeight { get; set; }
        public float CaveDeep_maxHeight { get; set; }
        public int CaveDeep_Seed { get; set; }
        public float CaveDeep_Freq { get; set; }
        public int CaveDeep_radius { get; set; }
        public float CaveDeep_height { get; set; }
        public VoxelType CaveDeep_light1 { get; set; }
        public VoxelType CaveDeep_light2 { get; set; }
        public bool CaveDeep_pinch { get; set; }

        public float CraterFrequency { get; set; }
        public float CraterFloor { get; set; }
        public float CraterLip { get; set; }

        public int SmallRoidCount { get; set; }
        public int MediumRoidCount { get; set; }
        public int LargeRoidCount { get; set; }

        public int CanyonFloor { get; set; }
        public int CanyonTop { get; set; }

        public List<Vector3> BoreHoles { get; set; }
        /// <summary>
        /// One array per team; its index is the team number GetRandomSpawn takes, and Teams is its
        /// count.
        /// </summary>
        public List<Vector3[]> SpawnPoints { get; set; }
        public List<VictoryCondition> VictoryConditions { get; set; }
        [XmlIgnore]
        public int ActiveVictoryIndex { get; set; }

        /// <summary>
        /// The mixed-case names and M are aliases with the same values as the upper-case ones, so
        /// Medium, M and MEDIUM compare equal.
        /// </summary>
        public enum MapSize { SMALL, MEDIUM, LARGE, Small = SMALL, Medium = MEDIUM, Large = LARGE, M = MEDIUM }
        public List<ParticleEmitter> ParticleEmitters { get; set; }
        public MobMapDefinition MobDefinitions { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; the list properties stay null
        /// until set or loaded.
        /// </summary>
        public MapSetup()
        {

        }

        /// <summary>
        /// Reads SpawnPoints.Count, so SpawnPoints must be set first.
        /// </summary>
        public int Teams
        {
            get
            {
                return SpawnPoints.Count;
            }
        }

        /// <summary>
        /// Shared by every MapSetup; its seed is the current millisecond, one of only 1000 values.
        /// </summary>
        static Random _rand = new Random(DateTime.Now.Millisecond);
        public Vector3 GetRandomSpawn(int currentTeam)
        {
            // A team that is negative or at least Teams falls back to team 0: with 2 teams, team 5
            // draws from SpawnPoints[0]. An empty team array gives index 0 and the access fails.
            if (currentTeam < 0 || currentTeam >= Teams)
                currentTeam = 0;
            int index = _rand.Next(SpawnPoints[currentTeam].Length);
            return SpawnPoints[currentTeam][index];
        }
    }
}
