/*
 * Declares an empty class with no fields, methods or behaviour.
 */
namespace Prilerel.Items
{
    public class PowerGrid
    {
    }
}
