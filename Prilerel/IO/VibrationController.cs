/*
 * Plays queued rumble steps on one gamepad, each step a motor strength paired with a duration in
 * seconds. Enqueue adds steps, Update must run every frame to count down the front step and send
 * its strength to both motors (or zero once the queue is empty), and StopAll or Dispose turn the
 * motors off.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Prilerel.IO
{
    public class VibrationController
    {
        private PlayerIndex playerIndex;
        /// <summary>
        /// Parallel to targetLength: index i in both lists is one step, so every add and remove
        /// changes both lists.
        /// </summary>
        private List<float> targetAmount = new List<float>();
        private List<float> targetLength = new List<float>();

        public VibrationController(PlayerIndex pi)
        {
            playerIndex = pi;
        }

        public void Update(GameTime gameTime)
        {
            if (targetLength.Count > 0)
            {
                float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Only the front step counts down, and its negative leftover time is dropped: with
                // 0.1 s left and a 0.25 s frame, the step is removed and the next one plays at
                // full length.
                targetLength[0] -= seconds;
                if (targetLength[0] < 0)
                {
                    targetLength.RemoveAt(0);
                    targetAmount.RemoveAt(0);
                }
            }

            if (targetLength.Count > 0)
                GamePad.SetVibration(playerIndex, targetAmount[0], targetAmount[0]);
            else
                GamePad.SetVibration(playerIndex, 0, 0);
        }

        public void Dispose()
        {
            GamePad.SetVibration(playerIndex, 0, 0);
        }

        /// <summary>
        /// Queues another vibration.
        /// </summary>
        public void Enqueue(List<float> amounts, List<float> lengths)
        {
            // Amounts and lengths pair by position, so both lists need equal counts.
            targetAmount.AddRange(amounts);
            targetLength.AddRange(lengths);
        }
        /// <summary>
        /// Queues another vibration.
        /// </summary>
        public void Enqueue(float amount, float length)
        {
            targetAmount.Add(amount);
            targetLength.Add(length);
        }
        /// <summary>
        /// Stops the current vibration.
        /// </summary>
        public void StopAll()
        {
            targetAmount.Clear();
            targetLength.Clear();
            GamePad.SetVibration(playerIndex, 0, 0);
        }

        /// <summary>
        /// Clears all controllers.
        /// </summary>
        public static void ClearAllVibration()
        {
            // Covers PlayerIndex One through Four.
            for (int i = 0; i < 4; i++)
            {
                GamePad.SetVibration((PlayerIndex)i, 0, 0);
            }
        }
    }
}
