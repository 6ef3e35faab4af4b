using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.GameObjects;
using static Prilerel.GameObjects.ItemSetup;
using Prilerel.Screens;
using VItemFactory = Prilerel.Items.ItemFactory;
using XenoSquad.GameObjects.Items;

namespace XenoSquad.Screens
{
    /// <summary>
    /// Header, slot type and currently equipped gear for one equipment slot in the selection
    /// screen.
    /// </summary>
    public class EquipmentInfo
    {
        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>
        /// The header.
        /// </value>
        public string Header { get; private set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public EquipmentType Type { get; private set; }

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public ModelGear Current { get; private set; }

        public EquipmentInfo(string header, EquipmentType type, int currentGear)
        {
            Header = header;
            Type = type;

            // Current stays null when the factory is not a XenoSquadItemFactory, the id is
            // unknown, or the item is not ModelGear.
            var factory = (VItemFactory.Factory as XenoSquadItemFactory);
            if (factory != null && factory.Items.ContainsKey(currentGear))
            {
                Current = factory.Items[currentGear] as ModelGear;
            }
        }
    }
}
