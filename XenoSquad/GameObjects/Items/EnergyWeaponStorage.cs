using Prilerel.GameObjects;
using PrilerelContentProcesser;
using Prilerel.Maps;
using XenoSquad.GameWorld;
using XenoSquad.ClassSystem.SkillSystem;

namespace XenoSquad.GameObjects.Items {
    public class EnergyWeaponStorage {
        /// <summary>
        /// Default count are few hardware slots.
        /// Each player can add few more slots by investing in
        /// an appropriate skill.
        /// </summary>
        public int DefaultCount { get; private set; }
        /// <summary>
        /// This has the items along with ammo
        /// </summary>
        public VoxelType[] Items { get; private set; }		
		/// <summary>
		/// This helps us track what is current loaded track.
		/// </summary>
		public int CurrentIndex { get; private set; }
		
        public EnergyWeaponStorage(EnergyWeaponSetup setup, XenoSquadPlayer owner) {
            // Skill 25 adds one slot per rank; with no owner only the setup's slots exist.
            Items = new VoxelType[owner != null ? setup.Slots + owner.GetSkillRank((int)XSStaticSkillTable.ExtraPickSlot) : setup.Slots];
			var consumables = new[]{setup.Voxel1, setup.Voxel2, setup.Voxel3};
			// Non-empty setup voxels fill the first slots in order, and their count becomes
			// DefaultCount, the fixed slots Add never touches.
			foreach (var v in consumables) {
				if (v != VoxelType.EMPTY)
					Items[DefaultCount++] = v;
			}
		}
		
		public void Add (VoxelType voxelType) {
			// Already there. No reason to add.
			for (int i = 0; i < Items.Length; i++) {
				if (Items[i] == voxelType)
					return;
			}
			
			// Never store victory points
			foreach (var v in XenoSquadWorld.XenoSquadGameWorld.Setup.VictoryConditions[XenoSquadWorld.XenoSquadGameWorld.Setup.ActiveVictoryIndex].VoxelVictoryPoints)
				if (v.voxelType == voxelType)
					return;
					
			// The items just pass down and is stored from each slot.
			for (int i = DefaultCount; i < Items.Length; i ++) {
				var temp = Items[i];
				Items[i] = voxelType;
				voxelType = temp;
			}
		}
		
		public void Move (bool next) {
			if (next) {
				CurrentIndex ++;
				// Wraps to the first slot on reaching the end or the first empty slot.
				if (CurrentIndex == Items.Length || Items[CurrentIndex] == VoxelType.EMPTY)
					CurrentIndex = 0;
			}
			else {
				CurrentIndex --;
				if (CurrentIndex < 0) {
					CurrentIndex = Items.Length-1;
					// Going back past slot 0 walks from the end to the last filled slot; this
					// relies on at least one non-empty slot.
					while (Items[CurrentIndex] == VoxelType.EMPTY)
						CurrentIndex --;
				}
			}
		}
		
		public VoxelType CurrentVoxel {
			get { return Items[CurrentIndex]; }
		}
    }
}
