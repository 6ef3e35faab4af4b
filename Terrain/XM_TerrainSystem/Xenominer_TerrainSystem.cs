/*
 * Common base for the game's terrain systems. Static LoadContent builds the voxel codex and reads
 * the texture sheet definition, then hands the codex and a face mapper to
 * VET_TerrainSystem.LoadContent. InitializeSystem creates the subclass chosen by the static
 * _TerrainVersion and calls its Initialize. At run time CreateWorldItem writes item voxels into
 * vlocks and registers lights and items with WorldManager.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Prilerel.IO;
using Prilerel.Items;
using Prilerel.Maps;
using Prilerel.Primitive;
using Prilerel.TerrainSystem;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.World;
using XenoSquad;

namespace Terrain.XM_TerrainSystem
{
    public class Xenominer_TerrainSystem : VET_TerrainSystem
	{
		/// <summary>
		/// May be left null; CreateWorldItem then still sets the voxel but returns null.
		/// </summary>
		public PrilerelGameWorld WorldManager { get; set; }
		// SETTINGS
        public static TerrainVersion _TerrainVersion = TerrainVersion.ARENA_1;
        public enum TerrainVersion
        {
            BIOME_1,
            ARENA_1,
        }

        public Xenominer_TerrainSystem()
        { }

		// STATIC METHODS
		public static void LoadContent(Microsoft.Xna.Framework.Game xnaGame, ContentManager content, GraphicsDevice graphics)
		{
			// Load VoxelData
			Xenominer_VoxelTypeCodex codex = new Xenominer_VoxelTypeCodex();
            codex.Initialize(content);

            // Load TextureSheet
            string textureSheetDefPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, content.RootDirectory, "WorldTextures", "TS_ColNormSpec_Un_62.xml");
            // The path joins the app base directory, the content root and the WorldTextures
            // folder; this one definition feeds both the face mapper and the voxel effect.
            VETTextureSheetDef textureDef = (VETTextureSheetDef)Serialize.DeserializeXMLFile(textureSheetDefPath, typeof(VETTextureSheetDef));
            BlockFaceMapper bfm = BlockFaceMapper.AllocateBlockFaceMapper(textureDef);

			// Set shader / set textures
			EffectVoxMap.SetVoxEffect(xnaGame, textureDef);

			// Init 3D system
            VET_TerrainSystem.LoadContent(codex, bfm, graphics);
		}

        public static Xenominer_TerrainSystem InitializeSystem(MapSetup mapSetup)
        {
            Xenominer_TerrainSystem terrainSystem = null;

            // Subclass constructors overwrite _TerrainVersion, so the value read here is the one
            // left by the last subclass constructed, or ARENA_1 if none has been.
            switch (_TerrainVersion)
            {
                case TerrainVersion.BIOME_1:
                    terrainSystem = new XenominerBiome_TerrainSystem();
                    break;
                case TerrainVersion.ARENA_1:
                    terrainSystem = new XenominerArena_TerrainSystem();
                    break;
            }

            terrainSystem.Initialize(mapSetup);

            return terrainSystem;
        }

        public override void VLockGenerated(VLockData vlock)
        { }

    public virtual void Initialize(MapSetup mapSetup)
        {

        }

        /// <summary>
        /// Forwards item positions to WorldManager.SyncLights only when the list is non-empty.
        /// </summary>
        public override void SyncItems(VLockData vlock, List<Vector3i> mobSpawnPoints, List<Vector3i> itemVects)
        {
            if (itemVects.Count > 0)
            {
                WorldManager.SyncLights(vlock, itemVects);
            }
        }

        /// <summary>
        /// Returns null when the name is not a VoxelTypeItem, when inLog is set, when WorldManager
        /// is null or when TerrainGenItem rejects the item. In every case except the first, the
        /// voxel has already been written.
        /// </summary>
        public virtual IVoxelItem CreateWorldItem(string itemName, Vector3 position, Vector3 faceNormal, VLockData vlock, bool inLog)
        {
            VoxelTypeItem vItem = Prilerel.Items.ItemFactory.GetItem(itemName) as VoxelTypeItem;

            if (vItem == null)
            {
                return null;
            }

            // The int casts truncate toward zero, so a coordinate of 3.9 maps to voxel 3.
            XenoStructure.SetVoxel(vlock, (int)(position.X), (int)(position.Y), (int)(position.Z), (byte)vItem.VoxType);

            if (!inLog)
            {
                vItem.FaceNormal = faceNormal;
                vItem.RenderPosition = position;

                if (WorldManager != null)
                {
                    // Light voxel types also get a VoxLight on the vlock, placed at the item's
                    // render position.
                    if (_voxelCodex.IsLight[(byte)vItem.VoxType])
                    {
                        VoxLight lightItem = new VoxLight();
                        lightItem.Position = new Vector3i(vItem.RenderPosition);
                        lightItem.VoxType = (byte)vItem.VoxType;
                        lightItem.Color = (vItem as ILightItem).Color;

                        vlock.SetLightSource(lightItem);
                    }

                    if (!WorldManager.TerrainGenItem(vItem))
                    {
                        return null;
                    }

                    return vItem;
                }
            }

            return null;
        }
    }
}
