/*
 * Trait subtype adding a Cost that only this class can set.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class GrowthTrait : Trait
    {
        public GrowthTrait()
        {
        }

        public int Cost { get; private set; }
    }
}
