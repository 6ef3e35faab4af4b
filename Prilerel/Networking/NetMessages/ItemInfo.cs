/*
 * Value type pairing an item id with a damage amount.
 */
namespace Prilerel.Networking.NetMessages
{
    public struct ItemInfo
    {
        public short ItemId;
        public float Damage;
    }
}
