/*
 * Settings for how a match is won: a point threshold, a maximum time with a count-up flag, team 2
 * stats visibility, points per kill, control point setups, and points per voxel type held as
 * VoxelPoints pairs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using PrilerelContentProcesser;
using System.Xml.Serialization;
using Prilerel.MiniMapBase;

namespace Prilerel.Maps
{
    public class VoxelPoints
    {
        public PrilerelContentProcesser.VoxelType voxelType { get; set; }
        public int PointValue { get; set; }
    }

    public class VictoryCondition
    {
        public int MatchPointVictoryThreshold { get; set; }

        public float MatchMaxTime { get; set; }

        public bool IsTimeCountUpMatch { get; set; }

        public bool IsTeam2StatsVisible { get; set; }

        public int[] PointsPerKill { get; set; }

        public List<ControlPointSetup> ControlPoints { get; set; }

        public List<VoxelPoints> VoxelVictoryPoints { get; set; }
    }
}
