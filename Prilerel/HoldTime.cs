/*
 * Tracks how long one input value has been held and says when it should fire, with a longer first
 * delay (InitialTime) before shorter repeats (RepeatTime). Each frame the caller passes the
 * current input and elapsed time to Update, then asks CheckTime. After it returns true, the caller
 * calls Reset to use up one interval.
 */
using System;

namespace Prilerel
{
    public class HoldTime<T> where T : struct, IComparable
    {
        private bool _first = true;
        public float TotalHoldTime { get; private set; }

        public T InputItem { get; set; }

        public float RepeatTime { get; set; }

        public float InitialTime { get; set; }

        private float _time { get; set; }

        public HoldTime()
        {
            RepeatTime = 100f;
            InitialTime = 300f;
        }

        public void Update(T inputItem, bool isNew, float time)
        {
            // A new press or a changed value restarts both timers and brings back the initial
            // delay.
            if (isNew || InputItem.CompareTo(inputItem) != 0)
            {
                InputItem = inputItem;
                TotalHoldTime = _time = 0;
                _first = true;
            }
            else
            {
                TotalHoldTime += time;
                _time += time;
            }

        }

        public bool CheckTime()
        {
            // With the defaults, the first check needs 300 accumulated and later checks need 100.
            var repeatTime = _first ? InitialTime : RepeatTime;
            return _time >= repeatTime;
        }

        public void Reset()
        {
            Reset(false);
        }

        public void Reset(bool resetTotal)
        {
            // With the defaults, 120 becomes 20 and stays on the initial delay. 80 goes below
            // zero, so it clamps to 0 and switches to repeat timing.
            _time -= RepeatTime;

            if (_time < 0)
            {
                _time = 0;
                _first = false;
            }

            if (resetTotal)
            {
                TotalHoldTime = 0;
            }
        }
    }
}
