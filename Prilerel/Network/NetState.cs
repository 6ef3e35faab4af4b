/*
 * Byte-sized network states. NONE is 0, so it is the default.
 */
namespace Prilerel.Network
{
    public enum NetState : byte
    {
        NONE,
        RUNNING,
        CLOSE,
        ERROR
    }
}
