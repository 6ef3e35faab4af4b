/*
 * Eight aspect indexes, from GROWTH at 0 through GENDER at 7.
 */
namespace Prilerel.GameObjects.Organics.Attributes
{
    public enum AspectIdx
    {
        GROWTH,
        EAT,
        MOVE,
        SEXYTIME,
        PRIME,
        SECOND,
        RADTHRESH,        
        GENDER
    }
}
