using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Items
{
    using System.IO.Compression;
    using IO;

    /// <summary>
    /// Static front for the registered ItemFactoryImpl plus the per-item display properties loaded
    /// from content. LoadContent must run first, or Factory stays null.
    /// </summary>
    public static class ItemFactory
    {
        #region Fields

        private static Dictionary<string, ItemProperty> _itemProperties = new Dictionary<string, ItemProperty>();
        /// <summary>
        /// Sprite-sheet rectangle used for any item name that has no entry in the property table.
        /// </summary>
        private static readonly Rectangle DefaultBounds = new Rectangle(0, 36, 54, 36);

        #endregion

        #region Properties

        public static Texture2D ItemSheet { get; private set; }

        /// <summary>
        /// Gets the factory.
        /// </summary>
        /// <value>
        /// The factory.
        /// </value>
        public static ItemFactoryImpl Factory { get; private set; }

        #endregion

        /// <summary>
        /// Loads the content.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <param name="contentManager">The content manager.</param>
        public static void LoadContent(ItemFactoryImpl factory, ContentManager contentManager)
        {
            Factory = factory;

            _itemProperties = contentManager.Load<Dictionary<string, ItemProperty>>("Items");
            ItemSheet = contentManager.Load<Texture2D>("ItemSheet");
        }

        /// <summary>
        /// Initialize the factory
        /// </summary>
        public static void InitializeResources()
        {
            Factory.Initialize();
        }


        /// <summary>
        /// Creates the specified element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static BaseItem Create(XElement element)
        {
            return Factory.Create(element);
        }


        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="itemId">The item id.</param>
        /// <returns></returns>
        public static BaseItem GetItem(int itemId)
        {
            return Factory.GetItem(itemId);
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static BaseItem GetItem(PrilerelContentProcesser.VoxelType type)
        {
            return Factory.GetItem(type);
        }


        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="itemName">Name of the item.</param>
        /// <returns></returns>
        public static BaseItem GetItem(string itemName)
        {
            // The name is ignored; every call returns item id 1.
            return Factory.GetItem(1); // default item ALWAYS ether 1
        }


        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static string GetDescription(string item)
        {
            ItemProperty itemProp;
            // An unknown item name gives an empty string, not an exception.
            if (!_itemProperties.TryGetValue(item, out itemProp))
            {
                return string.Empty;
            }

            return itemProp.Description;
        }


        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static Rectangle GetBounds(string item)
        {
            ItemProperty itemProp;
            if (!_itemProperties.TryGetValue(item, out itemProp))
            {
                return DefaultBounds;
            }

            return itemProp.Bounds;
        }


        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public static Vector2 GetOffset(string item)
        {
            ItemProperty itemProp;
            if (!_itemProperties.TryGetValue(item, out itemProp))
            {
                // An unknown item name gives no offset.
                return Vector2.Zero;
            }

            return itemProp.Offset;
        }


        /// <summary>
        /// Unpacks the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="swapBytes">if set to <c>true</c> [swap bytes].</param>
        /// <returns></returns>
        public static BaseItem Unpack(DynamicCustomBinaryBuffer buffer, bool swapBytes)
        {
            return Factory.Unpack(buffer, swapBytes);
        }


        /// <summary>
        /// Packs the items.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="items">The items.</param>
        public static void PackItems(DynamicCustomBinaryBuffer buffer, BaseItem[] items, int startIndex)
        {
            Factory.PackItems(buffer, items, startIndex);
        }


        /// <summary>
        /// Unpacks the items.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="items">The items.</param>
        /// <param name="swapBytes">if set to <c>true</c> [swap bytes].</param>
        public static void UnpackItems(DynamicCustomBinaryBuffer buffer, BaseItem[] items, int startIndex, bool swapBytes)
        {
            Factory.UnpackItems(buffer, items, startIndex, swapBytes);
        }
    }
}
