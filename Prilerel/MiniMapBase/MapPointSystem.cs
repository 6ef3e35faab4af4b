/*
 * Creates spawn and control map points from a map setup, gives each one a number from a single
 * counter, and adds it to the shared MapPointList. One instance sits in the static MapPointManager
 * field. Flush swaps in a fresh instance, which restarts numbering at 0, and clears the point list
 * and its snapshot. ModifyMapPoint applies a network message to an existing point found by its ID.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel.Maps;
using Prilerel.Network.NetworkMessages;
using Prilerel.GameObjects;

namespace Prilerel.MiniMapBase
{
    /// <summary>
    /// Oversees all MapPoints accross the game
    /// </summary>
    public class MapPointSystem
    {

        public static void Flush()
        {
            MapPointManager = new MapPointSystem();
            MapPointListSnapShot.Flush_SnapShot();
            MapPointList.Flush();
        }

        // a static MapPointSystem is publicly accessable from anywhere
        public static MapPointSystem MapPointManager = new MapPointSystem();

        protected int _mpUniqueID;

        public MapPointSystem()
        {
            _mpUniqueID = 0;
        }

        public void ModifyMapPoint(MapPointModifyMessage msg)
        {

            // An unknown ID leaves every point unchanged, but the sound below still plays when
            // PlaySound is 1.
            MapPoint modifyPoint = MapPointList.MapPoints.FindMapPoint(msg.UniqueID);
            if (modifyPoint != null)
            {
                modifyPoint.Position = msg.Position;
                modifyPoint.TeamID = msg.TeamID;
            }

            if (msg.PlaySound == 1)
                Audio.AudioManager.PlaySound("MatchEnd");
        }

        public void RegisterSpawnPoints(MapSetup setup)
        {
            // The index into SpawnPoints serves as the team ID, so the first list belongs to team
            // 0.
            for (int teamID = 0; teamID < setup.SpawnPoints.Count; teamID++)
            {
                foreach (Vector3 loc in setup.SpawnPoints[teamID])
                {
                    AllocateSpawnPoint(loc, teamID);
                }
            }
        }

        public void AllocateSpawnPoint(Vector3 spawnPointLocation, int teamID)
        {
            // Spawn and control points share this counter, so their IDs stay distinct across both
            // kinds until the next Flush.
            int idSpawnPoint = _mpUniqueID++;
            SpawnPoint sp = new SpawnPoint(spawnPointLocation, idSpawnPoint, teamID);
            MapPointList.MapPoints.AddMapPoint(sp);
        }
        

        public void RegisterControlPoints(MapSetup setup, int victoryIndex )
        {
            // An empty VictoryConditions list returns early; otherwise victoryIndex must be a
            // valid index into it.
            if (setup.VictoryConditions.Count == 0)
                return;

            for (int i = 0; i < setup.VictoryConditions[victoryIndex].ControlPoints.Count; i++)
            {
                AllocateControlPoint(setup.VictoryConditions[victoryIndex].ControlPoints[i]);
            }
        }
        public void AllocateControlPoint(ControlPointSetup controlPointSetup)
        {
            int idControlPoints = _mpUniqueID++;
            ControlPoint cp = new ControlPoint(controlPointSetup, idControlPoints);
            MapPointList.MapPoints.AddMapPoint(cp);
        }
        
        
        
    }
}
