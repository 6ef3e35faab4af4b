/*
 * Holds one line of text and a flag that marks it as a header.
 */
using Microsoft.Xna.Framework;

namespace Prilerel
{
    public struct InfoHeader
    {
        public string Text { get; set; }
        public bool IsHeader { get; set; }

    }
}
