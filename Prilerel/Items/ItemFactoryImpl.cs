/*
 * Keeps a registry of prototype items keyed by integer id and hands out copies of them. A subclass
 * fills the registry from Initialize through AddItem, which also maps each item's voxel type to
 * its id. GetItem, Create and Unpack clone a prototype by id; Create then loads its state from XML
 * and Unpack from a binary buffer. PackItems and UnpackItems walk an item array from a start
 * index, one record per slot.
 */
namespace Prilerel.Items {
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using Prilerel.IO;

    public abstract class ItemFactoryImpl {
        public readonly Dictionary<int, BaseItem> Items = new Dictionary<int, BaseItem>(200);
        private readonly Dictionary<int, int> _voxelLookup = new Dictionary<int, int>();

        public abstract void Initialize();

        /// <summary>
        /// Ids must be unique, and a duplicate throws before anything is changed. The voxel map is
        /// keyed by type alone, so a later item with the same VoxType replaces the earlier one
        /// there.
        /// </summary>
        protected void AddItem(int id, BaseItem item) {
            if(Items.ContainsKey(id)) {
                throw new Exception(String.Format("DUP ID: {0} / {1}", Items[id].Name, item.Name));
            }
            item.Initialize();
            item.ItemId = id;
            Items[id] = item;
            Items[item.ItemId] = item;
           _voxelLookup[(byte)item.VoxType] = id;
        }

        public virtual BaseItem Create(XElement element) {
            if(element == null) {
                return null;
            }
            // A missing Id attribute reads as 0, which gives null unless an item is registered
            // under id 0.
            var itemId = XmlUtils.GetIntAttribute(element, "Id", 0);
            var item = GetItem(itemId);
            if(item != null) {
                item.Deserialize(element);
            }
            return item;
        }

        public virtual BaseItem GetItem(int itemId) {
            if(!Items.ContainsKey(itemId)) {
                return null;
            }
            // Hands out a CloneItem result, not the registered prototype that GetItem_ReadOnly
            // returns.
            return Items[itemId].CloneItem();
        }

        public BaseItem GetItem(PrilerelContentProcesser.VoxelType type) {
            var retVal = 0;
            if(!_voxelLookup.TryGetValue((byte) type, out retVal)) {
                return null;
            }
            return GetItem(retVal);
        }

        public BaseItem GetItem_ReadOnly(int itemId) {
            BaseItem item = null;
            Items.TryGetValue(itemId, out item);
            return item;
        }
        
        public virtual BaseItem Unpack(DynamicCustomBinaryBuffer buffer, bool swapBytes) {
            var itemId = buffer.ReadInt32(swapBytes);
            var item = GetItem(itemId);
            if(item != null) {
                item.UnPack(buffer, swapBytes);
            }
            return item;
        }

        public virtual void PackItems(DynamicCustomBinaryBuffer buffer, BaseItem[] items, int startIndex) {
            for(var i = startIndex; i < items.Length; i++) {
                var item = items[i];
                if(item == null) {
                    // An empty slot is written as a 32-bit zero, matching the 32-bit id that
                    // Unpack reads.
                    buffer.Write((Int32) 0);
                    continue;
                }
                item.Pack(buffer);
            }
        }

        /// <summary>
        /// Every slot from startIndex on is overwritten. A zero id, which PackItems writes for an
        /// empty slot, comes back null as long as no item is registered under id 0.
        /// </summary>
        public void UnpackItems(DynamicCustomBinaryBuffer buffer, BaseItem[] items, int startIndex, bool swapBytes) {
            for(var i = startIndex; i < items.Length; i++) {
                items[i] = Unpack(buffer, swapBytes);
            }
        }
    }
}
