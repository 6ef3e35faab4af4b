using System;

namespace XenoSquad.GameObjects.Items
{
    /// <summary>
    /// The bits of a weapon's ActivationMask (WeaponSetup): which fire inputs the weapon answers.
    /// </summary>
    [Flags]
    public enum InputActivation
    {
        PRIMARY_FIRE = 1,
        SECONDARY_FIRE = 2
    }
}
