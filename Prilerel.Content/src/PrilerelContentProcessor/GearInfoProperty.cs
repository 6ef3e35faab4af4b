/*
 * Holds one gear entry: its rectangle, a GearType that resolves to SpaceMiner.GameObjects through
 * the using, and whole-number Up, Down, Left and Right values.
 */
using System;
using SpaceMiner.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using SpaceMiner;

namespace PrilerelContentProcessor
{
    public class GearInfoProperty
    {
        public Rectangle Bounds { get; set; }
        public GearType Type { get; set; }
        public int Up { get; set; }
        public int Down { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
    }
}
