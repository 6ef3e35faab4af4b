using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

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
