/*
 * Two session property keys: Privacy is 0 and Difficulty is 1.
 */
namespace Prilerel.Network
{
    public enum SessionProperties
    {
        Privacy,
        Difficulty
    }
}
