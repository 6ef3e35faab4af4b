/*
 * A capture point on the minimap whose shape and timing come from its setup and whose owner is the
 * inherited TeamID. SetTeams must be called first; until then TakeOver1Second returns false and
 * the colors stay neutral. Each TakeOver1Second call moves one second of hold time toward one
 * team, and CalculateControlPointColor turns those hold times into a base color and a color to
 * pulse toward.
 */
using System;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Prilerel.MiniMapBase
{
    public class ControlPoint : MapPoint
    {
        public static Vector4 ControlPointNeutralColor = Color.Yellow.ToVector4();
        /// <summary>
        /// Indexed by team ID, with entries only for teams 0 and 1.
        /// </summary>
        public static Vector4[] ControlPointTeamColors = new Vector4[]
        {
            new Vector4(.2f, .2f, 1, 1),
            new Vector4(1, .2f, .2f, 1)
        };
        /// <summary>
        /// The same two team colors as Color values rather than Vector4.
        /// </summary>
        public static Color[] ControlPointTeamColors_color = new Color[]
        {
            Color.FromNonPremultiplied(new Vector4(.2f, .2f, 1, 1)),
            Color.FromNonPremultiplied(new Vector4(1, .2f, .2f, 1)),
        };

        private ControlPointSetup Setup;

        public override Vector3 Position
        {
            get { return Setup.Position; }
        }
        public StringBuilder Name { get; private set; }

        public float[] PossessionPointsPerSecond
        {
            get { return Setup.PossessionPointsPerSecond; }
        }
        public float[] ConversionValue
        {
            get { return Setup.ConversionValue; }
        }
        public float SphereRadius
        {
            get { return Setup.SphereRadius; }
        }
        public float CylinderRadius
        {
            get { return Setup.CylinderRadius; }
        }
        public float TimeToConvert
        {
            get { return Setup.TimeToConvert; }
        }

        public override float Radius
        {
            get { return Math.Max(SphereRadius, CylinderRadius); }
        }

        /// <summary>
        /// The time each team has held this control point.
        /// </summary>
        private float[] _teamOwnTime;
        public void SetTeams(int teamCount)
        {
            // Starts every team's hold time at zero and replaces any earlier counts.
            _teamOwnTime = new float[teamCount];
        }

        public ControlPoint(ControlPointSetup setup, int uniqueID)
            : base(setup.Position, MapPointType.ControlPoint, uniqueID, -1)
        {
            Setup = setup;
            Name = new StringBuilder(setup.Name);
        }

        /// <summary>
        /// If true converted!
        /// </summary>
        public bool TakeOver1Second(int teamIndex)
        {
            if (_teamOwnTime == null)
                return false;

            // With TimeToConvert 5 and times {3, 0}, a call for team 1 gives {2, 1}. The other
            // teams lose one second but never go below zero, so an attacker first wears down the
            // holder's lead.
            for (int i = 0; i < _teamOwnTime.Length; i++)
            {
                if (i == teamIndex)
                    _teamOwnTime[i]++;
                else
                    _teamOwnTime[i] = Math.Max(0, _teamOwnTime[i] - 1);
            }

            // When the limit is reached, all counters are cleared and the capturer is pinned at
            // the full value. The method returns true only if the owner changes, so a holder who
            // reaches the limit again gets false. teamIndex must be inside the array.
            if (_teamOwnTime[teamIndex] >= TimeToConvert)
            {
                Array.Clear(_teamOwnTime, 0, _teamOwnTime.Length);
                _teamOwnTime[teamIndex] = TimeToConvert;
                bool converted = TeamID != teamIndex;
                TeamID = teamIndex;
                return converted;
            }
            return false;
        }

        public void CalculateControlPointColor(int playerTeamID, out Vector4 startColor, out Vector4 pulseToColor)
        {
            startColor = pulseToColor = ControlPointNeutralColor;
            if (_teamOwnTime == null)
                return;
            
            TopIndexOrder order = TopOrderArray.GetOrder(_teamOwnTime);
            int controller = order.First;
            int secondController = order.Second;
            float mostSecondController = secondController != -1 ? _teamOwnTime[secondController] : 0;
            // This is the leader's progress toward conversion: 3 of 5 seconds gives 0.6.
            float percent = controller != -1 ? _teamOwnTime[controller] / TimeToConvert : 0;

            if (TeamID >= 0 && TeamID < ControlPointTeamColors.Length)
                startColor = ControlPointTeamColors[TeamID];
            else
                startColor = ControlPointNeutralColor;

            // With no leader, percent is 0, so the pulse color equals the start color.
            // (playerTeamID + 1) % 2 picks the other of the two teams, so any leader not on the
            // player's team pulses toward the opposing color.
            if (controller == -1)// no one has conquered yet or the team is neutral
                pulseToColor = Vector4.Lerp(startColor, ControlPointNeutralColor, percent);
            else if (controller == playerTeamID) // players team is conquering/controling
                pulseToColor = Vector4.Lerp(startColor, ControlPointTeamColors[playerTeamID], percent);
            else // players team is not conquering/controling
                pulseToColor = Vector4.Lerp(startColor, ControlPointTeamColors[(playerTeamID + 1) % 2], percent);
        }
    }
}
