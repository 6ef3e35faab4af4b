using System;
using System.ComponentModel;
using SpaceMiner.GameObjects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
    //info we read in per item
    public class ItemProperty
    {
        /// <summary>
        /// VoxelType resolves through the PrilerelContentProcesser namespace named in front of it,
        /// not through the usings.
        /// </summary>
        public PrilerelContentProcesser.VoxelType Type { get; set; }
        public String Description { get; set; }
        public Rectangle Bounds { get; set; }
        public Vector2 Offset { get; set; }
    }
}
