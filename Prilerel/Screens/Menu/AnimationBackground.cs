/*
 * Cycles a background through a texture array: the timer built in the constructor calls NextFrame
 * once per Delay, which advances Backplate to the next texture, wrapping to the first or stopping
 * the timer at the end. Update must be called each frame to drive the timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Prilerel.Screens.Menu
{
    public class AnimationBackground : ScreenBackground
    {
        private readonly Texture2D[] _backgrounds;

        public bool Wrap { get; set; }

        public bool IsComplete { get { return _backgroundIndex == _backgrounds.Length; } }

        /// <summary>
        /// The array needs at least one texture, since the first one is the initial backplate.
        /// Delay spreads the total time over the frames: 2.0 over 4 textures gives 0.5 each.
        /// </summary>
        public AnimationBackground(Texture2D[] backgrounds, double time)
            : base(backgrounds[0])
        {
            _backgrounds = backgrounds;
            _timer = new Timer
            {
                Delay = time / _backgrounds.Length,
                OnTime = NextFrame
            };
        }

        public void Update(GameTime gameTime)
        {
            _timer.Update(gameTime);
        }

        private int _backgroundIndex = 0;
        private readonly Timer _timer;

        private void NextFrame()
        {
            // Without Wrap the index stays at Length, which makes IsComplete true, and the early
            // return keeps the last texture shown.
            if (++_backgroundIndex == _backgrounds.Length)
            {
                if (Wrap)
                    _backgroundIndex = 0;
                else
                {
                    _timer.Stop();
                    return;
                }   
            }
            Backplate = _backgrounds[_backgroundIndex];
        }

        public override BaseBackground Clone()
        {
            return new AnimationBackground(_backgrounds, _timer.Delay * _backgrounds.Length) { Wrap = Wrap };
        }
    }
}
