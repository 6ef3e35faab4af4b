/*
 * Six directions stored in a byte, from FORWARD at 0 through DOWN at 5.
 */
namespace Prilerel.Helpers
{
    public enum DirectionCode : byte
    {
        FORWARD,
        BACKWARD,
        LEFT,
        RIGHT,
        UP,
        DOWN
    }
}
