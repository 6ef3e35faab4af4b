/*
 * Tracks one need's level for a soul. The level starts at NEED_MAX (255) and drains over game
 * time. Update records the frame's elapsed milliseconds and then calls Decay. Decay turns that
 * time into a fraction of a simulated hour, scaled by DecayRate, and subtracts whole units once
 * the fraction builds past one.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

using MachineAIGame.WorldModel;
using AiLab.NeedMachines.Souls;

namespace AiLab.NeedMachines.Needs {
    /// <summary>
    /// a value of a needType
    /// </summary>
    public class Need {

        public static int SURVIVAL_OFFSET = 0;
        public static int BASIC_OFFSET = 5;

        public static byte NEED_MAX = 255;
        public static byte NEED_MIN = 1;
        public static byte DEFAULT_MIN = 200;

        protected Soul _owner;
        protected int _value;
        protected NeedTypes _type;
        protected float _percentNextDecay;
        protected float _decayRate = 1.0f;
        protected double _deltaMS;

        public int Value{ 
            get {
                return _value;
            }
            set
            {
                // Assigning to Value adds the given amount to the current level rather than
                // replacing it.
                _value += value;
            }
        }

        public NeedTypes NeedType{
            get {
                return _type;
            }
        }

        public float DecayRate{
            get {
                return _decayRate;
            }
        }

        public Need(Soul soul, NeedTypes type){
            this._owner = soul;
  
            this._type = type;

            Initialize();
        }

        public virtual void Update(GameTime gameTime, SimulTime polisTime) {
            _deltaMS = gameTime.ElapsedGameTime.TotalMilliseconds;

            Decay(gameTime, polisTime);
        }

        public virtual void Decay(GameTime gameTime, SimulTime polisTime){

            // Fractions carry over between frames. For example, with 16 ms frames, 1000 ms per
            // simulated hour and rate 1, each frame adds 0.016, and the level drops by 1 about
            // every 63 frames. The level is clamped at 0 and the remainder below 1 is kept.
            _percentNextDecay += (float)(_deltaMS / polisTime.TimeMSperHour * DecayRate);
            _value -= (int)_percentNextDecay;
            _value = Math.Max(0, _value);
            _percentNextDecay %= 1;
        }

        protected virtual void Initialize() {
            _value = NEED_MAX;
        }
    }
}
