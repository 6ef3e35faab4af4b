/*
 * Holds a texture and a position, drawn through DrawImage at the current global game scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens
{
    public class Image
    {
        public Texture2D Texture { get; set; }
        public Vector2 Position { get; set; }
        public float Scale { get { return GlobalHelpers.GameScale; } }
    }
}
