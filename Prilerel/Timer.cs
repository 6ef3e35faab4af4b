using System;
using Microsoft.Xna.Framework;

namespace Prilerel
{
    /// <summary>
    /// Game-time timer that calls OnTime every Delay milliseconds until it is stopped.
    /// </summary>
    public class Timer
    {
        private double _elapsed;
        private bool _stopped;

        /// <summary>
        /// Milliseconds between two OnTime calls.
        /// </summary>
        public double Delay { get; set; }

        public Action OnTime { get; set; }

        public void Update(GameTime gameTime)
        {
            if (_stopped)
                return;

            _elapsed += gameTime.ElapsedGameTime.TotalMilliseconds;
            if (_elapsed < Delay)
                return;

            // The overrun carries into the next period, so the calls keep to the Delay rhythm.
            _elapsed -= Delay;
            if (OnTime != null)
                OnTime();
        }

        public void Stop()
        {
            _stopped = true;
            _elapsed = 0;
        }
    }
}
