/*
 * Six object kinds, from MAP at 0 through ACTOR at 5.
 */
namespace Prilerel.Primitive
{
    public enum GameObjectType
    {
        MAP,
        REGION,
        CONSTRUCT,
        VLOCK,
        DYNAMIC_CONSTRUCT,
        ACTOR
    }
}
