using Microsoft.Xna.Framework;

namespace Prilerel.Items
{
    /// <summary>
    /// This mirrors SpaceMiner.GameObjects.GearType by order, so add or move members in both.
    /// </summary>
    public enum GearType
    {
        None,
        Head,
        Body,
        Feet,
        Storage,
        Tank,
        Belt,
        Tool,
        Item,
        Battery,
        // Names the XenoSquad items use: armour is worn on the body, a weapon is the held tool.
        ARMOR = Body,
        Weapon = Tool,
    }
}
