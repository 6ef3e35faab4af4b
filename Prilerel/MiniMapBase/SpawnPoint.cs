/*
 * A map point whose type is always SpawnPoint, so callers supply only position, identifier and
 * team.
 */
namespace Prilerel.MiniMapBase
{
    public class SpawnPoint : MapPoint
    {
        public SpawnPoint(Microsoft.Xna.Framework.Vector3 position, int uniqueID, int teamID)
            : base(position, MapPointType.SpawnPoint, uniqueID, teamID)
        {
        }
    }
}
