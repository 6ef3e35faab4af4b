/*
 * A full-screen backdrop that fades in and out over half a second and draws the shared background
 * texture, with its alpha following the transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Prilerel.Screens
{
    public class BackgroundScreen : GameScreen
    {
        #region Constructor
        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }
        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            // The covered flag always reaches the base as false, so the backdrop updates as if no
            // other screen covered it.
            base.Update(gameTime, otherScreenHasFocus, false);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch.Begin();

            // draw background
            SpriteBatch.Draw(PrilerelResources.Background, Vector2.Zero, null, Color.White * TransitionAlpha,
                0, Vector2.Zero, Scale, SpriteEffects.None, 1);

            SpriteBatch.End();
        }
        #endregion
    }
}
