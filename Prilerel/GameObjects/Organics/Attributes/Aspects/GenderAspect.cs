/*
 * An Aspect whose constructors take only gender traits or gender aspects, so breeding passes on
 * one random gender trait from each parent.
 */
using Prilerel.GameObjects.Organics.Attributes.Traits;

namespace Prilerel.GameObjects.Organics.Attributes.Aspects
{
    public class GenderAspect : Aspect
    {
        public GenderAspect(GenderTrait parentA, GenderTrait parentB)
            : base(parentA, parentB)
        {
        }

        public GenderAspect(GenderAspect parentA, GenderAspect parentB)
            : base(parentA, parentB)
        {
        }
    }
}
