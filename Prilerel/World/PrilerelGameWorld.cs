/*
 * Defines an abstract voxel game world. It owns one World, a WorldItems manager and the per-frame
 * update and draw order. Initialize must run first: it builds the World from the subclass's
 * terrain system and stores WorldName. Load, which reads WorldName, then creates the item manager,
 * and Start runs the world and the StartLife hook. Update and Draw both use the item manager, so
 * they need Load to have run. Update advances a scaled game clock that drives daylight, radiation
 * and sky drawing. Voxel edits and dropped-item actions, local or from the network, are forwarded
 * to the item manager along with the current GameplayTime.
 */
using System;
using System.Collections.Generic;
using AiLab.EntityObjects;
using AiLab.WorldModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceMiner;
using Prilerel.Bullets;
using Prilerel.GameObjects;
using Prilerel.Items;
using Prilerel.Maps;
using Prilerel.Network;
using Prilerel.Networking.NetMessages;
using Prilerel.ParticleSystems;
using Prilerel.Primitive;
using Prilerel.RenderProcessors;
using Prilerel.TerrainSystem;
using XenoSquad.GameObjects.Player;
using XenoSquad.GameWorld;
using PrilerelContentProcesser;


namespace Prilerel.World
{
    public abstract class PrilerelGameWorld
    {
        /// <summary>
        /// Game-clock seconds per real second. Update multiplies elapsed time by this, so one real
        /// minute is one in-game hour.
        /// </summary>
        public const float TIMEFACTOR = 60.0f;
        /// <summary>
        /// Hour boundaries used by DayLightLevel. Its ramps subtract the literal hours 6 and 17, so
        /// changing these alone moves where each ramp starts but not the ramp formula.
        /// </summary>
        public const float MORNINGTWILIGHTSTART = 6.0f;
        public const float DAWNSTART = 7.0f;
        public const float DUSKSTART = 17.0f;
        public const float DARKSTART = 18.0f;
        public const float MOONINTENSITY = 0.5f;
        /// <summary>
        /// Source of the per-call jitter added in GetRadiation.
        /// </summary>
        private Random _rand = new Random();
        private GraphicsDevice _graphicsDevice;
        private World _world;
        private WorldItems _worldItems;
        /// <summary>
        /// Filled by World.GetRenderList at the start of each Draw and handed back through
        /// PostRenderSwap at the end.
        /// </summary>
        public RenderList _renderList = new RenderList();
        public List<EntityBase> AIRenderList = new List<EntityBase>();
        /// <summary>
        /// Rebuilt from the camera's view times projection each Draw. It is then shared by the
        /// chunk passes and DrawWorld.
        /// </summary>
        protected Frustrum _drawFrustrum = new Frustrum();

        protected PrilerelGameWorld()
        {

        }

        /// <summary>
        /// Stores the setup, sets the default brightness of 0.35 and publishes the world name to
        /// GlobalHelpers. It then builds and loads the World and initializes glow-cube animation.
        /// The shown body returns true on every path.
        /// </summary>
        public virtual bool Initialize(GraphicsDevice graphics, MapSetup mapSetup, int victoryConditionsIndex, bool localGame)
        {
            _graphicsDevice = graphics;
            Setup = mapSetup;
            VictoryConditionsIndex = victoryConditionsIndex;

            IsLocal = localGame;
            Brightness = 0.35f;
            WorldName = mapSetup.Name;
            GlobalHelpers.worldName = WorldName;

            // Subclasses choose the terrain system, which the World is built on.
            var ts = GetTerrainSystem(mapSetup);
            _world = new World(_graphicsDevice, true, ts, mapSetup);
            _world.LoadContent();

            GlowCubeAnimate.Init(graphics);

            return true;
        }

        protected abstract TerrainSystem.VET_TerrainSystem GetTerrainSystem(MapSetup wordlSetup);

        /// <summary>
        /// StopLife runs before the World stops, so subclass teardown still sees a running world.
        /// </summary>
        public virtual void Quit()
        {
            StopLife();
            _world.Stop();
        }

        /// <summary>
        /// Pushes the player's current view state into the World. Update calls this each unpaused
        /// frame.
        /// </summary>
        public void SetViewport(PrilerelPlayer player)
        {
            _world.Update(player.GatherViewState());
        }

        protected abstract WorldItems CreateItemManager();

        [System.Xml.Serialization.XmlIgnore]
        public string WorldName { get; private set; }

        public MapSetup Setup { get; private set; }
        
        [System.Xml.Serialization.XmlIgnore]
        public DateTime GameplayTime { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool IsLocal { get; private set; }

        [System.Xml.Serialization.XmlIgnore]
        public uint GameId { get; set; }
        
        public int VictoryConditionsIndex { get; private set; }

        // Render World
        [System.Xml.Serialization.XmlIgnore]
        public float Brightness { get; set; }
        
        public World World { get { return _world; } }

        public List<BaseItem> DroppedItems { get { return _worldItems.DroppedItems; } }

        /// <summary>
        /// Replaces any previous item manager. VLockChangeLog is loaded by WorldName, so Initialize
        /// must already have run. A null message leaves the new manager without unpacked items.
        /// </summary>
        public void Load(SyncWorldItemsMessage worldItems)
        {
            _worldItems = CreateItemManager();
            VLockChangeLog.Load(WorldName);

            if (worldItems != null)
            {
                _worldItems.UnPackItems(worldItems);
            }
        }

        /// <summary>
        /// Starts the World before the StartLife hook, so overrides can rely on a running world.
        /// </summary>
        public void Start()
        {
            _world.Start();

            StartLife();
        }

        /// <summary>
        /// Overridable hooks; the base versions do nothing.
        /// </summary>
        protected virtual void StartLife()
        {

        }

        protected virtual void StopLife()
        {

        }

        /// <summary>
        /// Truncates a 0 to 1 fraction to a whole percent, for example 0.427 becomes 42. It reports
        /// 100 once the initial load has finished.
        /// </summary>
        public int GetLoadPercentage()
        {
            var perc = _world.InitalLoadFinished ? 1 : _world.InitialLoadPercent;
            return (int)(perc * 100);
        }

        /// <summary>
        /// Set by Update to a fixed normalized direction each frame. It stays zero until the first
        /// Update.
        /// </summary>
        public Vector3 SunDir { get; private set; }

        /// <summary>
        /// Keeps the player's stored radiation, with jitter in [-0.5, 0.5), inside a band capped by
        /// depth and daylight. DayLightLevel ranges from 0.5 to 1, so the daylight factor runs from
        /// 0 to 1. For example, deepness 3 at noon gives a cap of 19.98 and a band of [9.98,
        /// 19.98]. At night the cap is 0, so the result is 0. The result is written back to the
        /// player, so it drifts across calls.
        /// </summary>
        public float GetRadiation(PrilerelPlayer player)
        {
            float rad = player.Radiation;
            rad += (float)(_rand.NextDouble() - 0.5);

            int deepness = _world.RadiationAt(player.Position);

            float maxRad = deepness * 6.66f * ((DayLightLevel() - 0.5f) / 0.5f);
            rad = MathHelper.Clamp(rad, Math.Max(0, maxRad - 10), maxRad);

            player.Radiation = rad;
            return rad;
        }
        
        /// <summary>
        /// Unpacks three 4-bit fields from bits 12-15, 8-11 and 4-7 into 0 to 1 channels with w set
        /// to 1. For example, 0xF805 gives (1, 0.533, 0, 1). A packed value of 0 returns all zeros,
        /// including w.
        /// </summary>
        public Vector4 LightLevel(Vector3 position)
        {
            int packed = _world.LightLevelAt(position);
            if (packed == 0)
                return Vector4.Zero;
            return new Vector4(((packed & 0xf000) >> 12) / 15f, ((packed & 0xf00) >> 8) / 15f, ((packed & 0xf0) >> 4) / 15f, 1);
        }

        /// <summary>
        /// Uses the low 4 bits, which LightLevel ignores, scaled by daylight. For example, a low
        /// field of 10 at noon gives 10/15 × 1 ≈ 0.667.
        /// </summary>
        public float SunLevel(Vector3 position)
        {
            int packed = _world.LightLevelAt(position);
            if (packed == 0)
                return 0;
            return (packed & 0xf) / 15f * DayLightLevel();
        }

        /// <summary>
        /// Piecewise curve over the game hour: 0.5 at night, a linear rise to 1 between 6 and 7, 1
        /// through the day, and a linear fall back to 0.5 between 17 and 18. For example, 6:30
        /// gives 0.75 and 17:15 gives 0.875.
        /// </summary>
        public float DayLightLevel()
        {
            var todSeconds = GameplayTime.TimeOfDay;
            var hour = todSeconds.TotalHours;

            if (hour < MORNINGTWILIGHTSTART)
                return 0.5f;

            if (hour < DAWNSTART)
            {
                var top = (hour - 6.0f);
                return (float)(top * 0.5) + 0.5f;
            }

            if (hour < DUSKSTART)
                return 1.0f;

            if (hour < DARKSTART)
            {
                var bottom = 1.0d - (hour - 17.0d);
                return (float)(bottom * 0.5) + 0.5f;
            }

            return 0.5f;
        }

        /// <summary>
        /// Returning early when paused freezes the game clock and every subsystem below, including
        /// particles.
        /// </summary>
        public void Update(PrilerelPlayer player, GameTime gameTime, bool paused)
        {
            if (paused)
                return;
           
            SetViewport(player);
            
            // At 60 frames per second each frame adds 1/60 × 60 = 1 game second.
            GameplayTime = GameplayTime.AddSeconds(gameTime.ElapsedGameTime.TotalSeconds * TIMEFACTOR);
            
            SunDir = Vector3.Normalize(new Vector3(1, 1, 0.5f));
            // Needs Load to have created the item manager first.
            _worldItems.Update(gameTime, GameplayTime);
            VoxelCube_Animate.Update(gameTime);

           
           
            // Update players
            XenoSquadPlayerSystem.Update(gameTime);
         
          

            // Update bullets
            BulletSystem.Update(gameTime, this);


            // The subclass world step runs after players and bullets have moved this frame.
            UpdateWorld(player, gameTime);


            // Cube Animation
           GlowCubeAnimate.Update(gameTime);

            // Bots are updated only in single-player mode, and Draw applies the same condition.
            if (GlobalHelpers.IsSinglePlayerMode) 
            {
                //Bot spawning
                ArenaLifeManager.LifeManager.Update(gameTime);
            }

            // Update Particle Systems
            ParticleSystemManager.Manager.PushTasks(0);
        }

        protected abstract void UpdateWorld(PrilerelPlayer player, GameTime gameTime);

        /// <summary>
        /// Draws in a fixed order: opaque voxel chunks, subclass content, sky, players, enemies,
        /// glass chunks, glow cubes, bullets and particles. Glass chunks come after the players and
        /// enemies so they draw over them. The render list is returned to the World last.
        /// </summary>
        public virtual void Draw(GameTime gameTime, PrilerelPlayer player, Camera drawCamera)
        {
            
            // Draw world
            var frustVP = drawCamera.viewMatrix * drawCamera.projectionMatrix;
            _drawFrustrum.Update(ref frustVP);
            // Must follow the frustum update, because both chunk passes below cull with this
            // frustum.
            _world.GetRenderList(ref _renderList);

            var dayLight = DayLightLevel();
            float lightRadius;
            // One light tint and radius from PrilerelPlayer are shared by both the opaque and
            // glass chunk passes.
            var cubeTint = PrilerelPlayer.GetLightColor(out lightRadius);
            EffectVoxMap.EffectsHelper.RenderVChunks(drawCamera, _renderList, player.Down, dayLight, Brightness, cubeTint, lightRadius, SunDir, _drawFrustrum);
            EffectVoxMap.EffectsHelper.RenderVoxelCubes(drawCamera.viewMatrix, drawCamera.projectionMatrix, drawCamera.position);

            
    
            DrawWorld(player, gameTime, _drawFrustrum, drawCamera);
            
            // Draw Space
            SkySphere.Draw(player.Camera, player.Position, dayLight, (float)GameplayTime.TimeOfDay.TotalHours);

    
           // The cast yields null when the concrete world is not a XenoSquadWorld.
           XenoSquadPlayerSystem.DrawPlayers(drawCamera, gameTime, dayLight, SunDir, this as XenoSquadWorld);

            // Draw enemies
            if (GlobalHelpers.IsSinglePlayerMode) 
            {
                ArenaLifeManager.LifeManager.Draw(drawCamera, gameTime);
            }
          

            // Draw glass chunks
            EffectVoxMap.EffectsHelper.RenderGlassVChunks(drawCamera, _renderList, player.Down, dayLight, Brightness, cubeTint, lightRadius, SunDir, _drawFrustrum);

            // Draw GlowCubes
            if (GlowCubeAnimate.RenderReady)
                EffectVoxMap.EffectsHelper.RenderGlowCubes(drawCamera);

            // Draw Laser Bolts
            BulletSystem.Render(drawCamera);

            // Draw Particle System
            var pssec = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Particles are positioned relative to the manager's origin. The view is built from
            // the eye position minus that origin, with the negated camera Down as the up vector.
            var pso = ParticleSystemManager.Manager.ParticleSystemOrigin;
            var psv = player.EyePosition - pso;
            var p_matView = Matrix.CreateLookAt(psv, psv + player.Camera.LookVector, Vector3.Negate(player.Camera.Down));
            ParticleSystemManager.Manager.Draw(pssec, p_matView, drawCamera.projectionMatrix, drawCamera.ZoomedAspectPS);

            // Hands the render list back to the World once every pass that reads it is done.
            _world.PostRenderSwap(ref _renderList);
        }

        /// <summary>
        /// The base draws dropped and placed world items. An override that skips base will not draw
        /// them.
        /// </summary>
        protected virtual void DrawWorld(PrilerelPlayer player, GameTime gameTime, Frustrum drawFrustrum, Camera drawCamera)
        {
            _worldItems.DrawWorldItems(this, player, gameTime, drawFrustrum, drawCamera);
        }

        /// <summary>
        /// Clears only the depth buffer, leaving the colour already drawn.
        /// </summary>
        public void Clear()
        {
            _graphicsDevice.Clear(ClearOptions.DepthBuffer, Color.Black, 1f, 0);
        }

        /// <summary>
        /// Reports voxel code 254 as an error voxel. A null world also counts as an error, so the
        /// spawn search rejects every spot.
        /// </summary>
        public bool IsErrorVoxel(Vector3 position)
        {
            if (_world == null)
                return true;
            return _world.VoxelAt(position) == 254;
        }

        /// <summary>
        /// Looks up the voxel's code in the codex Walkable table. Unlike IsErrorVoxel, it has no
        /// null-world check.
        /// </summary>
        public bool IsWalkable(Vector3 position)
        {
            return (VET_TerrainSystem._voxelCodex.Walkable[(int)_world.VoxelAt(position)]);
        }
        
        /// <summary>
        /// Refuses positions holding the player's own voxels or voxel code 129.
        /// </summary>
        public bool CanPlace(PrilerelPlayer player, Vector3i worldPosition)
        {
            return !player.IsPlayerVoxel(worldPosition) && !(_world.VoxelAt(worldPosition) == 129);
        }

        /// <summary>
        /// The drop calls stamp items with the current GameplayTime.
        /// </summary>
        public void DropList(List<BaseItem> items, Vector3 position, Vector3 launchVector)
        {
            _worldItems.DropList(items, position, launchVector, GameplayTime);
        }

        public void Drop(BaseItem item, Vector3 position, Vector3 launchVector)
        {
            _worldItems.Drop(item, position, launchVector, GameplayTime);
        }

        /// <summary>
        /// Each network handler forwards its message to the item manager. Some also pass the
        /// sender, the game time or the local player.
        /// </summary>
        public void DropItem_DROP_FromNetwork(DropItemMessage_Drop msg, PrilerelNetworkGamer from)
        {
            _worldItems.DropItem_DROP_FromNetwork(msg, from, GameplayTime);
        }

        public void DropItem_PICKUP_FromNetwork(DropItemMessage_PickUp msg, PrilerelNetworkGamer from)
        {
            _worldItems.DropItem_PICKUP_FromNetwork(msg, from);
        }

        public void DropItem_ACK_FromNetwork(DropItemMessage_ACK msg, PrilerelPlayer localPlayer)
        {
            _worldItems.DropItem_ACK_FromNetwork(msg, GameplayTime, localPlayer);
        }

        public void DropItem_DELETE_FromNetwork(DropItemMessage_Delete msg)
        {
            _worldItems.DropItem_DELETE_FromNetwork(msg);
        }

        public void DropItem_REWIND_FromNetwork(DropItemMessage_Rewind msg)
        {
            _worldItems.DropItem_REWIND_FromNetwork(msg);
        }

        public void DropItem_STRIPAMMO_FromNetwork(DropItemMessage_StripAmmo msg)
        {
            _worldItems.DropItem_STRIPAMMO_FromNetwork(msg);
        }

        public void DropItem_STRIPAMMO(BaseItem item)
        {
            _worldItems.DropItem_STRIPAMMO(item);
        }

        public VoxelType VoxelAt(Vector3i worldPosition)
        {
            return (VoxelType)_world.VoxelAt(worldPosition);
        }

        /// <summary>
        /// Voxel removal and placement, whether local, from the network, acknowledged or rewound,
        /// are all handled by the item manager.
        /// </summary>
        public bool RemoveVoxel(Vector3i worldPosition, PrilerelNetworkGamer gamer, PrilerelPlayer player)
        {
            return _worldItems.RemoveVoxel(worldPosition, gamer, player);
        }

        public void RemoveVoxelBatch(List<Vector3i> worldPositions, PrilerelNetworkGamer gamer, PrilerelPlayer player)
        {
            _worldItems.RemoveVoxelBatch(worldPositions, gamer, player);
        }

        public void RemoveVoxelBatch_FromNetwork(RemoveVoxelBatchMessage msg, PrilerelNetworkGamer gamer)
        {
            _worldItems.RemoveVoxelBatch_FromNetwork(msg, gamer);
        }

        public void RemoveVoxelBatchACK_FromNetwork(RemoveVoxelBatchMessage_ACK msg)
        {
            _worldItems.RemoveVoxelBatch_ACK(msg);
        }

        public bool RemoveVoxel_FromNetwork(RemoveVoxelMessage msg, PrilerelNetworkGamer gamer)
        {
            return _worldItems.RemoveVoxel_FromNetwork(msg, gamer);
        }

        public void RemoveVoxelACK(RemoveVoxelMessage_ACK msg, PrilerelPlayer player)
        {
            _worldItems.RemoveVoxel_ACK(msg, player);
        }

        public void RemoveVoxel_REWIND(RemoveVoxelMessage_REWIND msg)
        {
            _worldItems.RemoveVoxel_REWIND(msg);
        }

        public bool SetVoxel(VoxelTypeItem vItem, PrilerelNetworkGamer gamer, PrilerelPlayer player)
        {
            return _worldItems.SetVoxel(vItem, gamer, player);
        }

        public bool SetVoxel_FromNetwork(SetVoxelMessage msg, PrilerelNetworkGamer gamer)
        {
            return _worldItems.SetVoxel_FromNetwork(msg, gamer);
        }

        public void SetVoxel_ACK(SetVoxelMessage_ACK msg, PrilerelNetworkGamer gamer)
        {
            _worldItems.SetVoxel_ACK(msg, gamer);
        }

        public void SetVoxel_REWIND(SetVoxelMessage_REWIND msg, PrilerelNetworkGamer gamer, PrilerelPlayer player)
        {
            _worldItems.SetVoxel_REWIND(msg, gamer, player);
        }

        /// <summary>
        /// Moves the player to the first safe spot found near their spawn position, or leaves the
        /// spawn position unchanged if none is found.
        /// </summary>
        public void ResetSpawn(PrilerelPlayer player)
        {
            var spawn = FindSafeSpawn(player.SpawnPosition);
            player.Position = spawn;
        }

        /// <summary>
        /// Snaps to the block centre, then scans a 32 × 32 square toward +X and +Z. For each column
        /// it tests heights alternately above and below the spawn height, clamped to 1..124. For
        /// example, spawn (10.7, 60, 3.2) first tests (10.5, 60, 3.5). A hit is lifted by 0.5. Once
        /// the clamp is reached, the same height is retested.
        /// </summary>
        private Vector3 FindSafeSpawn(Vector3 position)
        {
            var x = (int)position.X + 0.5f;
            var z = (int)position.Z + 0.5f;
            for (var xx = 0; xx < 32; xx++)
            {
                for (var zz = 0; zz < 32; zz++)
                {
                    for (var yy = 0; yy < 128; yy++)
                    {
                        var nsPos = Math.Min(124, (int)position.Y + yy);

                        var safeVec = new Vector3(x + xx, nsPos, z + zz);
                        if (IsSafeSpawn(safeVec))
                        {
                            return safeVec + new Vector3(0, 0.5f, 0);
                        }

                        nsPos = Math.Max(1, (int)position.Y - yy);
                        safeVec = new Vector3(x + xx, nsPos, z + zz);
                        if (IsSafeSpawn(safeVec))
                        {
                            return safeVec + new Vector3(0, 0.5f, 0);
                        }
                    }
                }
            }
            return position; // Never found
        }

        /// <summary>
        /// The spot and the two voxels below it must not be error voxels and must all be walkable.
        /// The voxel three below must have a nonzero code.
        /// </summary>
        private bool IsSafeSpawn(Vector3 worldPosition)
        {
            if (IsErrorVoxel(worldPosition + new Vector3(0, -2, 0)) ||
                IsErrorVoxel(worldPosition) ||
                IsErrorVoxel(worldPosition + Vector3.Down))
                return false;

            return
                IsWalkable(worldPosition) &&
                IsWalkable(worldPosition + Vector3.Down) &&
                IsWalkable(worldPosition + new Vector3(0, -2, 0)) &&
                _world.VoxelAt(worldPosition + new Vector3(0, -3, 0)) != 0;
        }

        /// <summary>
        /// Returns null when no item is found or the item does not implement IInteractive.
        /// </summary>
        public IInteractive GetInteractive(Vector3i target)
        {
            return GetItemAt(target) as IInteractive;
        }

        /// <summary>
        /// Returns null when no item is found at the position or the item is not a VoxelTypeItem.
        /// </summary>
        public VoxelTypeItem GetItemAt(Vector3i worldPosition)
        {
            var result = _worldItems.ItemsInWorld.FindItem(worldPosition) as VoxelTypeItem;
            return result;
        }

        public BaseItem GetDroppedItemAt(Vector3 position)
        {
           return _worldItems.FirstItemAt(position);
        }

        public void PickupItem(BaseItem item, PrilerelPlayer player, Func<BaseItem, bool> pickupMethod)
        {
            _worldItems.PickupItem(item, player, pickupMethod);
        }

        public void SyncLights(VLockData vlock, List<Vector3i> itemVects)
        {

        }

        public bool TerrainGenItem(VoxelTypeItem item)
        {
            return false;
        }

        /// <summary>
        /// Overridable hooks; the base versions do nothing.
        /// </summary>
        public virtual void SaveWorld()
        {

        }

        public virtual void OnStart()
        {

        }
    }
}
