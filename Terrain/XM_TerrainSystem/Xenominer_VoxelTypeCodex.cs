/*
 * Fills the codex's per-voxel-type lookup tables from the "VoxelTypes" content asset, then runs
 * the base Initialize. Each table has 256 slots indexed by voxel type, so reading a property is a
 * single array access.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework.Content;
using PrilerelContentProcesser;

namespace Terrain.XM_TerrainSystem
{
	public class Xenominer_VoxelTypeCodex : Prilerel.TerrainSystem.VoxelTypeCodex
	{
		public void Initialize(ContentManager contentManager)
		{
			DisplayName = new string[256];
			Density = new int[256];
			Translucent = new bool[256];
			RadiationTranslucent = new bool[256];
			IsLight = new bool[256];
			IsModel = new bool[256];
			Walkable = new bool[256];
			LightColor = new ushort[256];
			RadioActivity = new byte[256];
			CanDoorFrameSuck = new bool[256];
			IsMobSpawn = new bool[256];
			// Types absent from the loaded list keep default slots: a null name, zero density,
			// color and radioactivity, and false flags.
			List<VoxelTypeProperty> vtps = contentManager.Load<List<VoxelTypeProperty>>("VoxelTypes");

			foreach(VoxelTypeProperty vtp in vtps) {
				// The byte cast folds the type into 0 to 255; if two entries share a type, the
				// later entry overwrites the earlier one.
				byte index = (byte)vtp.Type;
				DisplayName[index] = vtp.DisplayName;
				Density[index] = vtp.Density;
				RadiationTranslucent[index] = vtp.IsRadiationTranslucent;
				Translucent[index] = vtp.IsTranslucent;
				IsLight[index] = vtp.IsLight;
				IsModel[index] = vtp.IsModel;
				Walkable[index] = vtp.IsWalkable;
				LightColor[index] = vtp.LightColor;
				RadioActivity[index] = vtp.RadioActivity;
				CanDoorFrameSuck[index] = vtp.CanDoorFrameSuck;
				IsMobSpawn[index] = vtp.IsMobSpawn;
			}

			// Runs only after every table has been filled.
			Initialize();
		}

	}
}
