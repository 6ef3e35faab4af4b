using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel
{
    //info we read in per item
    public class TutorialProperty
    {
        /// <summary>
        /// Both strings are read in as they stand for each tutorial entry.
        /// </summary>
        public String Title { get; set; }
        public String Text { get; set; }
    }
}
