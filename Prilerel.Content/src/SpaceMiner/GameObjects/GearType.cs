using Microsoft.Xna.Framework;

namespace SpaceMiner.GameObjects
{
    /// <summary>
    /// Keep member order in step with Prilerel.Items.GearType, because values read as numbers follow
    /// order.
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
