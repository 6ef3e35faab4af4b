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
    }
}
