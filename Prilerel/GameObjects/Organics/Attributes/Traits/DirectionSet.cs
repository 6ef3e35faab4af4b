/*
 * Pairs a list of direction codes with the age at which they start; both are set once in the
 * constructor, and the list is kept by reference.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.Helpers;

namespace Prilerel.GameObjects.Organics.Attributes.Traits
{
    public class DirectionSet
    {
        public List<DirectionCode> Directions { get; protected set; }

        public int StartAge { get; protected set; }

        public DirectionSet( List<DirectionCode> directions, int startage )
        {
            Directions = directions;

            StartAge = startage;
        }
    }
}
