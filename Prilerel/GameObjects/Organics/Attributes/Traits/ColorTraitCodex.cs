/*
 * Builds two tables that map each of six coral colours to a ColorTrait, which pairs a drawing
 * colour with a dominance number. The primary table gives dominance 0 to 5 in the order blue, red,
 * green, orange, pink, purple. The secondary table reverses that order, so each colour ranks
 * oppositely in the two tables. ColorTrait stores the colour and sets the Dominance it inherits
 * from Trait.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class ColorTraitCodex
    {
        public Dictionary<CoralColor, ColorTrait> CoralPrimaryLookup;

        public Dictionary<CoralColor, ColorTrait> CoralSecondaryLookup;

        public ColorTraitCodex()
        {
            CoralPrimaryLookup = new Dictionary<CoralColor, ColorTrait>
                            {
                                { CoralColor.BLUE, new ColorTrait( Color.Blue, 0 ) },
                                { CoralColor.RED, new ColorTrait( Color.Red, 1 ) },
                                { CoralColor.GREEN, new ColorTrait( Color.Green, 2 ) },
                                { CoralColor.ORANGE, new ColorTrait( Color.DarkOrange, 3 ) },
                                { CoralColor.PINK, new ColorTrait( Color.Pink, 4 ) },
                                { CoralColor.PURPLE, new ColorTrait( Color.Purple, 5 ) }
                            };

            // Same colours as the primary table with dominance reversed: blue is 5 here where it
            // is 0 there, and purple is 0 where it is 5.
            CoralSecondaryLookup = new Dictionary<CoralColor, ColorTrait>
                            {
                                { CoralColor.BLUE, new ColorTrait( Color.Blue, 5 ) },
                                { CoralColor.RED, new ColorTrait( Color.Red, 4 ) },
                                { CoralColor.GREEN, new ColorTrait( Color.Green, 3 ) },
                                { CoralColor.ORANGE, new ColorTrait( Color.DarkOrange, 2 ) },
                                { CoralColor.PINK, new ColorTrait( Color.Pink, 1 ) },
                                { CoralColor.PURPLE, new ColorTrait( Color.Purple, 0 ) }
                            };
        }
    }

    public class ColorTrait : Trait
    {
        /// <summary>
        /// The private setter fixes the colour once the trait is constructed.
        /// </summary>
        public Color Color { get; private set; }

        public ColorTrait( Color color, int dominance )
        {
            Color = color;

            Dominance = dominance;
        }
    }
}
