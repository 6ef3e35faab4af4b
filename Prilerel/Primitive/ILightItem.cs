/*
 * Contract exposing a colour as a Vector3b.
 */
namespace Prilerel.Primitive
{
    public interface ILightItem
    {
        Vector3b Color { get; }
    }
}
