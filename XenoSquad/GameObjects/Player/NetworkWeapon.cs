/*
 * Weapon subclass whose base is built from a fresh default WeaponSetup.
 */
using XenoSquad.GameObjects.Items;

namespace XenoSquad.GameObjects.Player
{
  public class NetworkWeapon
    : Weapon
  {
    public NetworkWeapon()
      : base(new Prilerel.GameObjects.WeaponSetup())
    {
    }
  }
}
