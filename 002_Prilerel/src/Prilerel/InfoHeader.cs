using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace Prilerel
{
    public struct InfoHeader
    {
        public string Text { get; set; }
        /// <summary>
        /// Tells a heading line apart from a body line of text.
        /// </summary>
        public bool IsHeader { get; set; }

    }
}
