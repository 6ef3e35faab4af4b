/*
 * Plain data classes for placing mobs on a map. A MobMapDefinition holds a list of
 * MobDefinitionTemplate entries, and each entry carries position, team, movement, attack, spawn
 * and patrol settings. Every property is a public get/set auto-property with no validation, so
 * whatever code fills them decides their values.
 */
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using Prilerel.Mobs;
using Prilerel.Primitive;
using Microsoft.Xna.Framework;

namespace Prilerel.Maps
{
    public class MobMapDefinition
    {
        /// <summary>
        /// The list has no initializer and starts as null, so callers must assign it before adding
        /// or enumerating entries.
        /// </summary>
        public List<MobDefinitionTemplate> MobList { get; set; }
    }

    public class MobDefinitionTemplate
    {
        //these are stored/compared against names in rawxml

        public string COMMENT { get; set; }
        public Vector3i StationPoint { get; set; }
        public int TeamId { get; set; }
        public float WalkSpeed { get; set; }
        public float RunSpeed { get; set; }
        public float AttackRange { get; set; }
        public float AttackSpeed { get; set; }
        public float SpawnRadius { get; set; }
        public float AttackSpeedDelayMin { get; set; }
        public float AttackSpeedDelayMax { get; set; }
        public bool IsMobile { get; set; }
        public bool IsPassive { get; set; }
        public bool IsSpawned { get; set; }
        public bool PositionAgroRouteInstead { get; set; }
        public bool RandomizeEndPoint { get; set; }
        /// <summary>
        /// These patrol points use float Vector3 positions, unlike the integer Vector3i station
        /// point, and the array is null until assigned.
        /// </summary>
        public Vector3[] PatrolPoints { get; set; }
        public bool IsOneTimeRoute { get; set; }
        public MobSpawnTemplate SpawnTemplate { get; set; }
    }
}
