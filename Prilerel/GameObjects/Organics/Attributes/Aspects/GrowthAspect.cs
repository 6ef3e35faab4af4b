/*
 * An aspect built from two parents, either two growth aspects or two growth patterns, both handed
 * to the Aspect base constructor.
 */
using Prilerel.GameObjects.Organics.Attributes.Traits;

namespace Prilerel.GameObjects.Organics.Attributes.Aspects{
    public class GrowthAspect : Aspect{
        public GrowthAspect(GrowthAspect parentA, GrowthAspect parentB)
            : base(parentA, parentB) {
        }
        public GrowthAspect(PatternGrowth parentA, PatternGrowth parentB)
            :base(parentA, parentB){
        }
    }
}
