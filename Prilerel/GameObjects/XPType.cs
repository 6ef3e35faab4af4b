/*
 * Kinds of experience award, stored in a single byte and numbered from zero.
 */
namespace Prilerel.GameObjects
{
    public enum XPType : byte
    {
        GENERIC = 0,
        KILL,
        SPREE_BONUS,
        DIG,
        BUILD,
        CONTROLPOINT,
        BONUS
    }
}
