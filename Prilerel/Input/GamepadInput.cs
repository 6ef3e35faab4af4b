#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Prilerel.Input
{
    /// <summary>
    /// Helper for reading input from the gamepad. This class tracks both
    /// the current and previous state of the gamepad, allowing the
    /// game to respond to button presses and releases.
    /// It also provides properties for checking the direction the
    /// analog sticks are being held.
    /// </summary>
    public class GamepadInput : IInputState
    {
        #region Fields

        // variables for repeat time and initial repeat time.
        private const double REPEATTIME = 0.1;
        private const double INITIALTIME = 0.5;
        /// <summary>
        /// A stick axis counts as a held direction only past ±0.3. For example, Left.Y = -0.5 reads
        /// as LeftThumbstickDown, while -0.2 reads as nothing.
        /// </summary>
        private const float THUMBSTICK_DAMPEN = 0.3f;

        /// <summary>
        /// These arrays are indexed by (int)PlayerIndex, so MaxInputs must be at least 4 for the
        /// any-player check to stay in range.
        /// </summary>
        private readonly GamePadState[] _currentGamePadStates;
        private readonly GamePadState[] _lastGamePadStates;
        private readonly bool[] _gamePadWasConnected;

        private List<Buttons>[] _deadButtons;

        #endregion

        #region Static Properties

        public static GamepadInput Instance { get; private set; }

        public static void Initialize(Rectangle bounds)
        {
            // Later calls are no-ops, so the first instance (always 4 pads) is kept.
            if (Instance != null) return;
            Instance = new GamepadInput(4);
        }

        #endregion
        public int MaxInputs { get; private set; }

        /// <summary>
        /// Constructs a new gamepad helper object.
        /// </summary>
        public GamepadInput(int maxInputs)
        {
            MaxInputs = maxInputs;

            _currentGamePadStates = new GamePadState[MaxInputs];
            _lastGamePadStates = new GamePadState[MaxInputs];
            _gamePadWasConnected = new bool[MaxInputs];
            _deadButtons = new List<Buttons>[MaxInputs];
            for (int i = 0; i < MaxInputs; i++) _deadButtons[i] = new List<Buttons>(4);
        }



        public virtual void Update()
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                // The current state is copied before reading a new one, so the last state holds
                // the previous frame. Reversing these lines would make every press look old.
                _lastGamePadStates[i] = _currentGamePadStates[i];
                // With a circular dead zone, small stick drift reads as zero on both axes
                // together.
                _currentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

                // Keep track of whether a gamepad has ever been connected, so we can detect if it is unplugged.
                if (_currentGamePadStates[i].IsConnected)
                    _gamePadWasConnected[i] = true;
            }
        }




        /// <summary>
        /// Checks whether a key was newly pressed by the given player.
        /// The gamepad has no keys, so this never reports a press.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        public bool IsNewKeyPress(Keys key, PlayerIndex playerIndex)
        {
            PlayerIndex user;
            return IsNewKeyPress(key, playerIndex, out user);
        }

        /// <summary>
        /// The gamepad has no keys; playerIndex is set only to satisfy the out parameter.
        /// </summary>
        public virtual bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            playerIndex = PlayerIndex.One;
            return false;
        }

        // Checks for a gamepad input action
        public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            PlayerIndex user;
            return IsNewButtonPress(button, playerIndex, out user);
        }
        /// <summary>
        /// An array for the buttons we check for dead buttons.
        /// </summary>
        private static Buttons[] _deadCheckButtons = new[]{ 
			Buttons.A, Buttons.B, Buttons.X, Buttons.Y   
		};

        // Check for new button press.
        public virtual bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // A given player checks only that pad. A null player checks all four pads.
            if (controllingPlayer != null)
            {
                playerIndex = (PlayerIndex)controllingPlayer;
                bool down = false;
                bool prev = false;
                int cIndex = (int)playerIndex;
                if (button == Buttons.LeftThumbstickDown)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Left.Y < -THUMBSTICK_DAMPEN;
                    // Here prev is true when the stick was not past the threshold last frame.
                    // Together with down, this fires only on the frame the stick crosses the
                    // threshold, not while it is held.
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Left.Y < -THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.LeftThumbstickLeft)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Left.X < -THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Left.X < -THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.LeftThumbstickUp)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Left.Y > THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Left.Y > THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.LeftThumbstickRight)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Left.X > THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Left.X > THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.RightThumbstickDown)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Right.Y < -THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Right.Y < -THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.RightThumbstickLeft)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Right.X < -THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Right.X < -THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.RightThumbstickUp)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Right.Y > THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Right.Y > THUMBSTICK_DAMPEN) == false;
                }
                else if (button == Buttons.RightThumbstickRight)
                {
                    down = _currentGamePadStates[cIndex].ThumbSticks.Right.X > THUMBSTICK_DAMPEN;
                    prev = (_lastGamePadStates[cIndex].ThumbSticks.Right.X > THUMBSTICK_DAMPEN) == false;
                }
                else
                {
                    down = _currentGamePadStates[cIndex].IsButtonDown(button);
                    prev = (_lastGamePadStates[cIndex].IsButtonUp(button));
                }
                // A new press removes the button from that pad's dead list.
                bool value = down && prev;
                if (value) ClearDeadButton(button, cIndex);
                return value;
            }
            else
            {
                // Pads are checked from One to Four and the first press wins. If none is pressed,
                // playerIndex is left as Four by the last call.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }
        // Clear button if it exists in list of dead buttons.
        private void ClearDeadButton(Buttons button, int index)
        {
            if (_deadButtons[index].Contains(button))
                _deadButtons[index].Remove(button);
        }
        // Add to the list of dead buttons if any of the A, B, X, or Y buttons on the controller are being pressed.
        public virtual void DeadInputCheck()
        {
            for (int index = 0; index < MaxInputs; index++)
            {
                List<Buttons> theseDeadButtons = _deadButtons[index];
                foreach (Buttons button in _deadCheckButtons)
                {
                    if (_currentGamePadStates[index].IsButtonDown(button) && (!theseDeadButtons.Contains(button)))
                        theseDeadButtons.Add(button);
                }
                
            }
        }

        /// <summary>
        /// The gamepad has no mouse, so every mouse query below returns a neutral value.
        /// </summary>
        public virtual bool SupportsMouse
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsMousePressed(MouseButton button)
        {
            return false;
        }

        /// <summary>
        /// Indicated if a specified mouse button was released by the
        /// user in the last mouse refresh interval.
        /// </summary>
        public virtual bool IsMouseReleased(MouseButton buttonn)
        {
            return false;
        }

        /// <summary>
        /// Indicates if a specified mouse button is down at some
        /// time during mouse refresh interval.
        /// </summary>
        public virtual bool IsMouseDown(MouseButton button)
        {
            return false;
        }

        public virtual int GetMouseScroll()
        {
            return 0;
        }

        public virtual Vector2 GetMousePosition()
        {
            return Vector2.Zero;
        }

    }
}
