using System;
using Prilerel.GameObjects.Organics.Attributes.Traits;

namespace Prilerel.GameObjects.Organics.Attributes.Aspects
{
    /// <summary>
    /// A pair of traits, one from each parent. The one with the higher Dominance (the first on a
    /// tie) is expressed as the PhenoType. An aspect bred from two parent aspects takes one of
    /// the two traits of each parent, chosen at random.
    /// </summary>
    public class Aspect
    {
        private static readonly Random _random = new Random();

        public Trait TraitA { get; protected set; }
        public Trait TraitB { get; protected set; }

        public Trait PhenoType
        {
            get { return TraitA.Dominance >= TraitB.Dominance ? TraitA : TraitB; }
        }

        public Aspect(Trait parentA, Trait parentB)
        {
            TraitA = parentA;
            TraitB = parentB;
        }

        public Aspect(Aspect parentA, Aspect parentB)
            : this(parentA.Inherit(), parentB.Inherit())
        {
        }

        /// <summary>
        /// The trait this aspect hands on to a child.
        /// </summary>
        public Trait Inherit()
        {
            lock (_random)
            {
                return _random.Next(2) == 0 ? TraitA : TraitB;
            }
        }
    }
}
