/*
 * Describes a crafting recipe. RecipeProperty holds the recipe's name, level and battery cost, the
 * item it makes, and the items it requires; each item is a RecipeItemProperty with a name,
 * category and amount.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SpaceMiner
{
    public class RecipeItemProperty
    {
        public string ItemName { get; set; }
        public string Category { get; set; }
        public int Amount { get; set; }
    }

    public class RecipeProperty
    {
        public int Level { get; set; }
        public string RecipeName { get; set; }
        /// <summary>
        /// Cost in excavator batteries
        /// </summary>
        public int ProcessCost { get; set; }
        public RecipeItemProperty CraftItem { get; set; }
        public List<RecipeItemProperty> RequiredItems { get; set; }

    }

}
