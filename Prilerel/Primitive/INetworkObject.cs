/*
 * Contract for an object that carries a settable integer NetworkId.
 */
namespace Prilerel.Primitive
{
    public interface INetworkObject
    {
        int NetworkId { get; set; }
    }
}
