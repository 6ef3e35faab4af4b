/*
 * Progress screen whose marker is three stacked ring textures: the inner ring stays still while
 * the two outer rings spin in opposite directions at different speeds. Once the monitored work is
 * complete outside creative mode, each update also flushes the VLockChangeLog before the base
 * screen logic runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.IO;
using Prilerel.Primitive;
using Prilerel.Screens;
using XenoSquad.Screens;

namespace XenoSquad.Screens
{
    public class LoadingScreen : ProgressScreen
    {
        private Texture2D _outerRing1;
        private Texture2D _outerRing2;
        private Texture2D _innerRing;
        private Vector2 _origin;
        private float _outer1Rot;
        private float _outer2Rot;


        #region Initialization

        public LoadingScreen(ProgressMonitor monitor, bool startMonitor)
            : base(monitor, startMonitor)
        {
            // Zero transition times make the screen appear and disappear immediately.
            TransitionOnTime = TransitionOffTime = TimeSpan.Zero;
        }


        public override void LoadContent()
        {
            _innerRing = Content.Load<Texture2D>(@"Loading\Inner_Rings");
            _outerRing1 = Content.Load<Texture2D>(@"Loading\Outter_Rings1");
            _outerRing2 = Content.Load<Texture2D>(@"Loading\Outter_Rings2");
            // The pivot is the inner ring's centre and is used for all three textures, so they all
            // rotate about the same point when drawn at Position.
            _origin = new Vector2(_innerRing.Width, _innerRing.Height) / 2f;
            base.LoadContent();
        }

        #endregion

        #region Update & Draw

        protected override void Update(GameTime gameTime)
        {
            if (Monitor.IsComplete && !GlobalHelpers.IsCreativeMode)
            {
                VLockChangeLog.FlushLog();
            }

            base.Update(gameTime);
        }

        protected override void DrawProgressMarker(SpriteBatch spriteBatch, GameTime gameTime, Rectangle bounds)
        {
            // Rotation accumulates scaled by elapsed seconds, so the speed does not depend on
            // frame rate: 2 radians per second here and minus 3 below. A 1/60 s frame adds about
            // 0.033 radians.
            _outer1Rot += (float)gameTime.ElapsedGameTime.TotalSeconds * 2f;
            _outer2Rot -= (float)gameTime.ElapsedGameTime.TotalSeconds * 3f;

            spriteBatch.Draw(_innerRing, Position, null, ProgressColor, 0f, _origin, Scale,
                SpriteEffects.None, 0);
            spriteBatch.Draw(_outerRing1, Position, null, ProgressColor, _outer1Rot, _origin, Scale,
                SpriteEffects.None, 0);
            spriteBatch.Draw(_outerRing2, Position, null, ProgressColor, _outer2Rot, _origin, Scale,
                SpriteEffects.None, 0);
        }

        #endregion
    }
}
