/*
 * Byte-sized observer modes. None is the default and is distinct from Off and PermanentOff.
 */
namespace Prilerel.Network
{
    public enum ObserverMode : byte
    {
        None,
        On,
        Off,
        PermanentOff
    }
}
