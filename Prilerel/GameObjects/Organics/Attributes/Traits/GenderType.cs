/*
 * Three gender values. MALE is 0, so it is the default rather than NONE.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public enum GenderType
    {
        MALE,
        FEMALE,
        NONE
    }
}
