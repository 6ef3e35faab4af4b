/*
 * Six coral colours, from BLUE at 0 through PURPLE at 5.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public enum CoralColor
    {
        BLUE,
        RED,
        GREEN,
        ORANGE,
        PINK,
        PURPLE
    }
}
