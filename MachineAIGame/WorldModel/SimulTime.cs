/*
 * Simulated clock that turns real elapsed milliseconds into game hours, with the day and year
 * derived from the hour count. Update adds elapsed time and advances one hour once the total
 * exceeds the milliseconds-per-hour rate. changeTimeRate shifts that rate by the TimeRate value,
 * clamped between MIN_TIME and MAX_TIME, or restores the default.
 */
using System;
using Microsoft.Xna.Framework;

namespace MachineAIGame.WorldModel
{
    public class SimulTime
    {
        public static int DEFAULT_TIME = 2000;
        public static int MIN_TIME = 100;
        public static int MAX_TIME = 10000;

        protected int _hours;
        protected double _deltaMS;
        protected int _timeMSperHour = DEFAULT_TIME;

        public int Hour
        {
            get
            {
                // Hour of the day, 0 to 23.
                return _hours % 24;
            }
        }

        public int Day
        {
            get
            {
                // Days count from 1; hour 30 is day 2.
                return _hours / 24 + 1;
            }
        }

        public int Year
        {
            get
            {
                // Uses 365-day years; hour 8760 starts year 2.
                return _hours / (24 * 365) + 1;
            }
        }

        public int TimeMSperHour
        {
            get { return _timeMSperHour; }
        }

        public SimulTime()
        {
        }

        public void Update(GameTime gameTime)
        {
            _deltaMS += gameTime.ElapsedGameTime.TotalMilliseconds;

            // Advances at most one hour per call and drops any excess; at 2000 ms per hour, an
            // accumulated 2050 ms adds one hour and discards the extra 50.
            if (_deltaMS > _timeMSperHour)
            {
                _hours = _hours + 1;
                _deltaMS = 0.0;
            }
        }

        public void changeTimeRate(TimeRate timeRate)
        {
            if (timeRate == TimeRate.DEFAULT)
            {
                _timeMSperHour = DEFAULT_TIME;
                return;
            }

            // The enum's numeric value is added in milliseconds; a rate of 150 shifted by -100
            // would give 50, and the clamp raises that to 100.
            _timeMSperHour = _timeMSperHour + (int)timeRate;
            _timeMSperHour = Math.Max(MIN_TIME, _timeMSperHour);
            _timeMSperHour = Math.Min(_timeMSperHour, MAX_TIME);
        }
    }
}
