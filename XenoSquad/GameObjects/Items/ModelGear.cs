/*
 * Abstract gear base that adds class and equipment identity fields and a list of display stats.
 * Its constructor passes only name and type to Gear, which sets radiation resistance to zero.
 * Subclasses set EquipmentType and fill Stats after this constructor runs.
 */
using System.Collections.Generic;
using Terrain.XM_TerrainSystem;
using Prilerel;
using Prilerel.GameObjects;
using static Prilerel.GameObjects.ItemSetup;
using Prilerel.Items;

namespace XenoSquad.GameObjects.Items
{
	public abstract class ModelGear : Gear, IClassItem
	{
		public long EquipmentCode { get; private set; }
		public int ClassCode { get; private set; }
		public int XPLevel { get; private set; }
		public EquipmentType EquipmentType { get; protected set; }

		

		/// <summary>
		/// Holds the stats of this specified equipment.
		/// </summary>
		/// <value>The Stats for the specified equipment.</value>
		public List<GearStats> Stats { get; private set; }



		public virtual bool MainItem { get; set; }



		public ModelGear(string name, GearType type, long equipmentCode, int classCode, int xpLevel) : base(name, type)
		{
			EquipmentCode = equipmentCode;
			ClassCode = classCode;
			XPLevel = xpLevel;

			// Starts empty with capacity for five entries.
			Stats = new List<GearStats>(5);
		}
	}
}
