using System;
using Microsoft.Xna.Framework;

namespace SpaceMiner
{
    public class ItemProperty
    {
        /// <summary>
        /// Same shape as Prilerel.ItemProperty, kept in the SpaceMiner namespace.
        /// </summary>
        public PrilerelContentProcesser.VoxelType Type { get; set; }
        public String Description { get; set; }
        public Rectangle Bounds { get; set; }
        public Vector2 Offset { get; set; }
    }
}
