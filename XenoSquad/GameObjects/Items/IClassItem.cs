/*
 * Read-only view of a class offering: name, description, class code, required level, item id, and
 * equipment code and type.
 */
using static Prilerel.GameObjects.ItemSetup;

namespace XenoSquad.GameObjects.Items
{
    public interface IClassItem
    {
        string Name { get; }
        string Description { get; }
        int ClassCode { get; }
        int XPLevel { get; }
        int ItemId { get; }
        long EquipmentCode { get; }
        EquipmentType EquipmentType { get; }
    }
}
