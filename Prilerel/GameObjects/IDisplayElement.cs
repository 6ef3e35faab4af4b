/*
 * Contract for an element that updates against a camera and game time, then draws into a sprite
 * batch with a fade alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.GameObjects
{
    public interface IDisplayElement
    {
        void Update(Camera camera, GameTime gameTime);
        void Draw(SpriteBatch spriteBatch, float transistionAlpha);
    }
}
