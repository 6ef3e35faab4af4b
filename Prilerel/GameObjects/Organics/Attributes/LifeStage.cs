/*
 * Keeps at most one aspect per AspectIdx key in a dictionary; the add methods store an aspect
 * under its fixed key only while that key is free and report success as a bool, and findAspect
 * returns the stored aspect or null.
 */
using System.Collections.Generic;
using Prilerel.GameObjects.Organics.Attributes.Aspects;


namespace Prilerel.GameObjects.Organics.Attributes
{
    public class LifeStage
    {
        public Dictionary<AspectIdx, Aspect> Aspects { get; protected set; }


        public LifeStage()
        {
            Aspects = new Dictionary<AspectIdx, Aspect>();
        }
        public bool canAddAspect(AspectIdx type)
        {
            return !Aspects.ContainsKey(type);
        }
        public Aspect findAspect(AspectIdx type)
        {
            if (Aspects.ContainsKey(type))
            {
                return Aspects[type];
            }
            return null;
        }
        /// <summary>
        /// A second growth aspect is refused with false, and the first one stays.
        /// </summary>
        public virtual bool addGrowthAspect(GrowthAspect aspect)
        {
            if (canAddAspect(AspectIdx.GROWTH))
            {
                Aspects.Add(AspectIdx.GROWTH, aspect);
                return true;
            }
            return false;
        }
        public virtual bool addGenderAspect(GenderAspect aspect)
        {
            if (canAddAspect(AspectIdx.GENDER))
            {
                Aspects.Add(AspectIdx.GENDER, aspect);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a itself and does not read b.
        /// </summary>
        public static LifeStage combineLifeStages(LifeStage a, LifeStage b)
        {
            return a;
        }
    }
}
