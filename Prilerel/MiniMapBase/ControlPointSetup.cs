using Microsoft.Xna.Framework;

namespace Prilerel.MiniMapBase
{
    /// <summary>
    /// A control point as a map's victory condition defines it. The per-team arrays are indexed
    /// by team id.
    /// </summary>
    public class ControlPointSetup
    {
        public string Name { get; set; }

        public Vector3 Position { get; set; }

        /// <summary>
        /// Capture reach around the position, as a sphere and as an upright cylinder.
        /// </summary>
        public float SphereRadius { get; set; }

        public float CylinderRadius { get; set; }

        /// <summary>
        /// Seconds a team must hold the point alone to take it over.
        /// </summary>
        public float TimeToConvert { get; set; }

        /// <summary>
        /// Points a team scores once for taking the point over.
        /// </summary>
        public float[] ConversionValue { get; set; }

        /// <summary>
        /// Points a team scores per second while it owns the point.
        /// </summary>
        public float[] PossessionPointsPerSecond { get; set; }
    }
}
