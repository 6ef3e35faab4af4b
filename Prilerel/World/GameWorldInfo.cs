/*
 * Plain data holder for a world's name, seed and time, each a public settable property.
 */
#region USING STATEMENTS
using System;
using System.Xml.Serialization;
#endregion

namespace Prilerel.World
{
    public class GameWorldInfo
    {
        public string Name { get; set; }
        public uint Seed { get; set; }
        public DateTime Time { get; set; }
    }
}
