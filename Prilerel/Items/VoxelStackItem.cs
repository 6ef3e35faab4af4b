/*
 * A stackable voxel item. Every constructor except the parameterless one sets HotbarItem. When
 * only a type is given, the name is read from the terrain voxel codex. Ore types have their own
 * expiry time, and the information text adds the codex density.
 */
using System.Collections.Generic;
using PrilerelContentProcesser;
using Prilerel.GameObjects;
using Prilerel.TerrainSystem;

namespace Prilerel.Items
{
    public sealed class VoxelStackItem : VoxelTypeItem
    {
        public VoxelStackItem(VoxelItemSetup template) : this(template.Name, template.VoxelType)
        {
        }

        public VoxelStackItem(VoxelType type) : this(type, 1)
        {
        }

        public VoxelStackItem(VoxelType type, int amount)
            : this(VET_TerrainSystem._voxelCodex.DisplayName[(int)type], type)
        {
            Amount = amount;
        }

        public VoxelStackItem(string name, VoxelType type)
            : base(name, type)
        {
            HotbarItem = true;
        }

        public VoxelStackItem()
        {
        }

        public override void Initialize()
        {
            CanStack = true;
        }

        /// <summary>
        /// Ore1 to Ore4 expire after 360 minutes. Every other type falls back to the base class
        /// value.
        /// </summary>
        readonly Dictionary<int, int> _expirationTime = new Dictionary<int, int>
        {
            { (int)VoxelType.Ore1, 360 },
            { (int)VoxelType.Ore2, 360 },
            { (int)VoxelType.Ore3, 360 },
            { (int)VoxelType.Ore4, 360 }
        };
        public override int ExpirationMinutes
        {
            get
            {
                int time;
                if (!_expirationTime.TryGetValue((byte)VoxType, out time))
                    time = base.ExpirationMinutes;
                return time;
            }
        }

        protected override BaseItem Clone()
        {
            // The clone keeps only the voxel type. Its amount resets to 1 and its name is read
            // again from the codex, so a changed name or amount is not carried over.
            return new VoxelStackItem(VoxType);
        }

        public override string ToString()
        {
            return string.Format("{0} : {1} of {2}", Name, Amount, MaxAmount);
        }

        public override string GetInformation(bool withName)
        {
            // Without the name the whole result is empty, density included.
            if (withName == false)
                return string.Empty;

            return string.Format("{0}Density: {1}", base.GetInformation(true), VET_TerrainSystem._voxelCodex.Density[(byte)VoxType]);
        }
    }
}
