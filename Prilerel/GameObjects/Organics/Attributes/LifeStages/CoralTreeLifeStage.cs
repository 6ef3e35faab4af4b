/*
 * Defines a life stage that accepts only growth aspects whose phenotype is a PatternGrowth, and
 * seeds itself with one such aspect when constructed.
 */
using Prilerel.GameObjects.Organics.Attributes;
using Prilerel.GameObjects.Organics.Attributes.Traits;
using Prilerel.GameObjects.Organics.Attributes.Aspects;

namespace Prilerel.GameObjects.Organics.Attributes.LifeStages
{
    public class CoralTreeLifeStage : LifeStage
    {
        public CoralTreeLifeStage()
            : base()
        {
            addGrowthAspect(new GrowthAspect(new PatternGrowth(0,3),new PatternGrowth(0,3)));
            return;
        }

        public override bool addGrowthAspect(GrowthAspect aspect)
        {
            // The check also runs for the constructor's own call, because that call dispatches to
            // this override; anything else returns false without reaching the base class.
            if (!(aspect.PhenoType is PatternGrowth))
            {
                return false;
            }

            return base.addGrowthAspect(aspect);
        }
    }
}
