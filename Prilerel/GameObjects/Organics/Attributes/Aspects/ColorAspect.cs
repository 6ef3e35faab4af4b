/*
 * Colour aspect that passes its two parent colour traits straight to the Aspect base.
 */
using Prilerel.GameObjects.Organics.Attributes.Traits;

namespace Prilerel.GameObjects.Organics.Attributes.Aspects
{
    public class ColorAspect : Aspect
    {
        public ColorAspect(ColorTrait parentA, ColorTrait parentB)
            : base(parentA, parentB)
        {}
    }
}
