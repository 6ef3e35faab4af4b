/*
 * Stores at most one item per voxel position in a two-level dictionary. The outer key is the
 * 64-bit vlock hash of the position, and the inner key is the 16-bit key for the position within
 * that vlock, both from VLockChangeLog. Insert, find and remove all derive both keys the same way,
 * so an item is found only by the position it had when inserted.
 */
namespace Prilerel.World {
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Prilerel.Items;
    using Prilerel.Primitive;

    public class ItemGrid {
        
        protected Dictionary<Int64, Dictionary<UInt16, BaseItem>> _itemGrid = new Dictionary<Int64, Dictionary<UInt16, BaseItem>>();

        /// <summary>
        /// An item at the same position replaces the one already stored there. A vlock's inner
        /// dictionary is created on first use.
        /// </summary>
        public virtual void InsertItem(BaseItem item) {
            var hashId = VLockChangeLog.GenerateVLockHashKey(item.Position);
            var key = VLockChangeLog.GenVLockInternalKey(item.Position);
            Dictionary<ushort, BaseItem> locale;
            if(!_itemGrid.TryGetValue(hashId, out locale)) {
                locale = new Dictionary<ushort, BaseItem>();
                _itemGrid[hashId] = locale;
            }
            locale[key] = item;
        }

        public virtual BaseItem FindItem(Vector3i position) {
            var hashId = VLockChangeLog.GenerateVLockHashKey(position);
            Dictionary<ushort, BaseItem> locale;
            if(!_itemGrid.TryGetValue(hashId, out locale)) {
                return null;
            }
            BaseItem item;
            var key = VLockChangeLog.GenVLockInternalKey(position);
            locale.TryGetValue(key, out item);
            return item;
        }

        /// <summary>
        /// Keys come from the item's current Position, so the item must not have moved since it was
        /// inserted. The outer entry stays even when its inner dictionary becomes empty.
        /// </summary>
        public virtual Boolean RemoveItem(BaseItem item) {
            var hashId = VLockChangeLog.GenerateVLockHashKey(item.Position);
            Dictionary<ushort, BaseItem> locale;
            if(_itemGrid.TryGetValue(hashId, out locale)) {
                var key = VLockChangeLog.GenVLockInternalKey(item.Position);
                return locale.Remove(key);
            }
            return false;
        }

        public virtual List<BaseItem> GetAllItemsAsList() {
            var itemList = new List<BaseItem>();
            foreach(var locale in _itemGrid.Values) {
                foreach(var item in locale.Values) {
                    itemList.Add(item);
                }
            }
            return itemList;
        }
        
        public virtual List<BaseItem> GetAllItemsAsList(Type type) {
            var itemList = new List<BaseItem>();
            foreach(var locale in _itemGrid.Values) {
                foreach(var item in locale.Values) {
                    // Types must match exactly, so instances of subclasses of type are not
                    // included.
                    if(item.GetType() == type) {
                        itemList.Add(item);
                    }
                }
            }
            return itemList;
        }

        public virtual void Clear() {
            _itemGrid = new Dictionary<Int64, Dictionary<UInt16, BaseItem>>();
        }
    }
}
