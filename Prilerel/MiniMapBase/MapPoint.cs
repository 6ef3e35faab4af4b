/*
 * Describes a marked location on the mini map: a 3D position, a kind, a team and an identifier
 * that can only be set through the constructor.
 */
using System;
namespace Prilerel.MiniMapBase
{
    //Marks position of important points
    public class MapPoint
    {
        public enum MapPointType
        {
            SpawnPoint,
            ControlPoint,
            PLAYER,
            /// <summary>
            /// CONTROLPOINT is an alias with the same underlying value as ControlPoint, so
            /// comparisons treat the two names as one.
            /// </summary>
            CONTROLPOINT = ControlPoint
        };

        virtual public Microsoft.Xna.Framework.Vector3 Position { get; set; }
        /// <summary>
        /// The constructor does not set Radius, so it stays 0 until assigned.
        /// </summary>
        virtual public float Radius { get; set; } 
        virtual public MapPointType Type { get; set; }
        public int UniqueID { get; private set; }
        public int TeamID { get; set; }

        public MapPoint(Microsoft.Xna.Framework.Vector3 position, MapPointType type, int uniqueID, int teamID)
        {
            Position = position;
            Type = type;
            UniqueID = uniqueID;
            TeamID = teamID;
        }
    }
}
