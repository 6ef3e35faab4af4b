/*
 * Specializes the shared game world for XenoSquad. It publishes itself through a static instance,
 * runs the arena life system only in single-player games, supplies the Xenominer terrain system
 * and a plain item manager, and routes world saving to XenoSquadMaps. Initialization and drawing
 * defer entirely to the base world, and the per-world update step does nothing.
 */
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Maps;
using Prilerel.Mobs;
using Prilerel.Network;
using Prilerel.TerrainSystem;
using Prilerel.World;
using AiLab.WorldModel;

namespace XenoSquad.GameWorld
{
    public class XenoSquadWorld : PrilerelGameWorld
    {
        public static XenoSquadWorld XenoSquadGameWorld;

        #region Initialization

        public XenoSquadWorld()
        {
            // Each construction overwrites the static reference, so it points at the most recently
            // created world.
            XenoSquadGameWorld = this;
        }

        public override bool Initialize(GraphicsDevice graphicsDevice, MapSetup mapInfo, int victoryConditionsIndex, 
            bool localGame)
        {
            return base.Initialize(graphicsDevice, mapInfo, victoryConditionsIndex, localGame);
        }

        protected override void StartLife()
        {
            // Multiplayer games start no life system, so the map's mob definitions go unused here
            // in that case.
            if (Setup.SinglePlayer)
            {
                ArenaLifeManager.StartLifeSystem(Setup.MobDefinitions, new GameObjects.Mobs.XenoSquadMobAllocator());
            }

        }

        protected override void StopLife()
        {
                // Stopping is unconditional, including in multiplayer, where StartLife started
                // nothing.
                ArenaLifeManager.StopLifeSystem();
        }

        #endregion

        #region Update & Draw

        protected override void UpdateWorld(PrilerelPlayer player, GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime, PrilerelPlayer player, Camera drawCamera)
        {            
            base.Draw(gameTime, player, drawCamera);
        }

        #endregion

        #region Helpers


        /// <summary>
        /// Gets the terrain system.
        /// </summary>
        /// <param name="mapSetup">The map setup.</param>
        /// <returns></returns>
        protected override VET_TerrainSystem GetTerrainSystem(MapSetup mapSetup)
        {
            return Terrain.XM_TerrainSystem.Xenominer_TerrainSystem.InitializeSystem(mapSetup);
        }


        #endregion

        #region Managers

        /// <summary>
        /// Creates the item manager.
        /// </summary>
        /// <returns></returns>
        protected override WorldItems CreateItemManager()
        {
            return new WorldItems(this);
        }

        #endregion

        public override void SaveWorld()
        {
            // XenoSquadMaps.Save writes only in creative mode and otherwise returns false, a
            // result this override discards.
            XenoSquadMaps.Save(Setup);
        }

        public override void OnStart()
        {

        }
    }
}
