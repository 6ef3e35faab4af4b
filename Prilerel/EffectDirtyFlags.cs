/*
 * Bit flags, each a distinct power of two, so values combine with |. All is -1, which sets every
 * bit.
 */
using System;

namespace Prilerel
{
    [Flags]
    public enum EffectDirtyFlags
    {
        WorldViewProj = 1,
        World = 2,
        EyePosition = 4,
        Sun = 8,
        HeadLight = 16,
        All = -1
    }
}
