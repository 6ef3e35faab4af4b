/*
 * Spawn point variant that allocates the mob itself instead of routing a request through the
 * network. It places the mob in the chosen cell, tags it with this point's ID, and counts it
 * against the point's active limit.
 */
using MachineAIGame.WorldModel;
using Prilerel.GameObjects;
using Prilerel.Maps;
using Prilerel.Mobs;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Prilerel.World;
using Prilerel.Messaging;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Network;


namespace AiLab.SpawnPoints
{
    public class MobSpawnPointArena : MobSpawnPoint
    {
        #region Initialization

        public MobSpawnPointArena(MobDefinitionTemplate mobDefinitionTemplate) :
            base(mobDefinitionTemplate)
        {
        }
        #endregion

        #region Functionality
        public override Mob Spawn(Vector3i spawnPosition, IMobAllocator iMobAllocator)
        {
            Mob newMob = iMobAllocator.AllocateMob(MobDefinitionTemplate);
            // Adding 0.5 on each axis centres the mob in the voxel, and Vector3.Up raises it one
            // unit; cell (4,10,7) becomes (4.5,11.5,7.5).
            newMob.Position = spawnPosition.asVector3() + Vector3.One * 0.5f + Vector3.Up;
            // ArenaLifeManager.AdjustSpawnCount uses this ID to find the point and release the
            // slot when the mob is removed.
            newMob.SpawnPointId = this.SpawnPointId;
            ActiveSpawnCount = ActiveSpawnCount + 1;
            return newMob;
        }
        #endregion
    }
}
