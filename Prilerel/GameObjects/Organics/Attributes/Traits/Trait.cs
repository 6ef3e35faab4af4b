/*
 * Base trait holding a Dominance value that only this class and its subclasses can set.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class Trait
    {
        public Trait()
        {
        }

        public int Dominance { get; protected set; }
    }
}
