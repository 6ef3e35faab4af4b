/*
 * Ammunition traits as bit flags, each a distinct power of two, so values combine; for example,
 * Piercing | Explosive = 0x0006.
 */
using System;

namespace XenoSquad.GameObjects.Items
{
    [Flags]
    public enum AmmoType
    {
        None        = 0x0000,
        Normal      = 0x0001,
        Piercing    = 0x0002,
        Explosive   = 0x0004,
        Smoke       = 0x0008,
        Incindiary  = 0x0010,
        Rocket      = 0x0020,
        Chemical    = 0x0040,
        Plasma      = 0x0080,
        EMP = 0x0100
    }
}
