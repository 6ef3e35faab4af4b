/*
 * Melee weapon setup adds nothing to WeaponSetup; it only names the subtype.
 */
namespace Prilerel.GameObjects
{
    public class MeleeWeaponSetup : WeaponSetup
    {

    }
}
