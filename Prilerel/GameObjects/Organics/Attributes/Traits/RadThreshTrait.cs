/*
 * Holds a High and Low integer pair, settable only inside this class, and does not derive from
 * Trait.
 */
namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class RadThreshTrait
    {
        public RadThreshTrait()
        { 
        }

        public int High { get; private set; }
        public int Low { get; private set; } 
    }
}
