/*
 * Byte-backed three-way result. TRUE is 0, so a zeroed value reads as TRUE.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Aspects
{
    public enum GrowthResult : byte
    {
        TRUE,
        FALSE,
        CACHE
    }
}
