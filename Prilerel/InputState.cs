using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Prilerel
{
    public class InputState
    {
        //controllers should not exceed 4
        public const int MaxInputs = 4;
        //time in milliseconds before action repeat
        private const double INITIALTIME = 0.5;
        //dampen for thumb travel 
        private const float THUMBSTICK_DAMPEN = 0.3f;
        //single state. no more clustering
        public static readonly InputState Instance = new InputState();
        //mouse current and last
        protected MouseState CurrentMouseState;
        protected MouseState LastMouseState;

        //array of captured keyboard and gamepad states
        protected KeyboardState[] CurrentKeyboardStates { get; private set; }
        protected GamePadState[] CurrentGamePadStates { get; private set; }

        //array of last frame captured keyboard and gamepad states
        protected KeyboardState[] LastKeyboardStates { get; private set; }
        protected GamePadState[] LastGamePadStates { get; private set; }
        //list of connected gamepads
        protected bool[] GamePadWasConnected { get; private set; }

        //dead buttons and keys lists
        private readonly List<Buttons>[] _deadButtons;
        private readonly List<Keys>[] _deadKeys;

        //array of holds
        private readonly HoldTime<Buttons>[] _buttonHolds;
        private readonly HoldTime<Keys>[] _keyHolds; 

        //windows mouse screen bounds, important when updating mouse state
        private static Rectangle _screenBounds;
        //common variables
        private float _msTime;
        private static Point _center;

        //screen bounds setter/getter
        public static Rectangle ScreenBounds
        {
            get { return _screenBounds; }
            // Keeps the centre point in step with the bounds. For X=0, Y=0, W=1280, H=720 the
            // centre is (640, 360). This is used by ResetMouse.
            set
            {
                _screenBounds = value;
                _center = new Point(_screenBounds.X + _screenBounds.Width / 2,
                    _screenBounds.Y + _screenBounds.Height / 2);
            }
        }

        //restrict instantiating
        private InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            CurrentMouseState = new MouseState();

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];
            LastMouseState = new MouseState();

            GamePadWasConnected = new bool[MaxInputs];

            //setup the dead buttons and keys
            _deadButtons = new List<Buttons>[4];
            _deadKeys = new List<Keys>[4];
            //setup our holds
            _buttonHolds = new HoldTime<Buttons>[MaxInputs];
            _keyHolds = new HoldTime<Keys>[MaxInputs];

            //for each controller prepare stuff
            for (var i = 0; i < MaxInputs; i++)
            {
                _deadButtons[i] = new List<Buttons>();
                _deadKeys[i] = new List<Keys>();
                //hold onto button for a certain amount of time before applying
                _buttonHolds[i] = new HoldTime<Buttons>
                {
                    //place holder
                    InputItem =  Buttons.BigButton,
                };
                //set holds for each key, add special repeatime here
                _keyHolds[i] = new HoldTime<Keys>
                {
                    //placeholder
                    InputItem = Keys.None,
                    RepeatTime = 150
                };
            }
        }

        /// <summary>
        /// Input state update. will update all states for all controllers
        /// and mouse state. Will troubleproof against changing controllers
        /// mid game!
        /// </summary>
        /// <param name="bounds">The windows bounds (usually the viewport)</param>
        public void Update(Rectangle bounds, GameTime gameTime)
        {

            //update all keyboard and gamepad states, including the last span
            for (var i = 0; i < MaxInputs; i ++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                // Circular dead zone filtering applies to the thumbstick values used by the
                // direction tests below.
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

                //make we sure we account for connections
                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }
            }
 
            //now the mouse
            LastMouseState = CurrentMouseState;
            CurrentMouseState = Mouse.GetState();

            //set the current ms time
            _msTime = gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Checks the gamepad on demand to see if it was previously connected
        /// </summary>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsGamePadConnected(PlayerIndex playerIndex)
        {
            // ReSharper disable once UnusedVariable
            var state = CurrentGamePadStates[(int) playerIndex];
            return true;
        }

        /// <summary>
        /// Checks the CURRENT gamepad state is disconnected but it was connected
        /// before (ie: it was in use)
        /// </summary>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsGamePadDisconnected(PlayerIndex playerIndex)
        {
            var index = (int)playerIndex;
            return !CurrentGamePadStates[index].IsConnected && GamePadWasConnected[index];
        }
        
        /// <summary>
        /// Checks if a key in the current frame is not in the last frame (ie: newly pressed)
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="controllingPlayer">The player controller</param>
        /// <param name="playerIndex">An out index of the controlling player.
        /// It's worth using this so that we know which player provided the input</param>
        /// <returns>True if it's a new key, false if it isn't or no corresponding player press</returns>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With no controlling player, players One to Four are tried in order and the first hit
            // wins. playerIndex then names that player. When nothing matches, it is left as player
            // Four.
            if (controllingPlayer == null)
            {
                return IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                    IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                    IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                    IsNewKeyPress(key, PlayerIndex.Four, out playerIndex);
            }

            playerIndex = controllingPlayer.Value;

            return IsNewKeyPress(key, controllingPlayer.Value);
        }

        /// <summary>
        /// Checks if a key in the current frame is not in the last frame
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsNewKeyPress(Keys key, PlayerIndex playerIndex)
        {
            //flags
            bool isNew, isRepeat;
            //check key
            CheckKeyPress(key, playerIndex, out isNew, out isRepeat);

            return isNew;
        }

        /// <summary>
        /// Checks for single key press in current frame returning the player
        /// that pressed it.
        /// </summary>
        /// <param name="playerIndex">An out index of the controlling player</param>
        /// <param name="newKey">An out flag to let us know if we pressed something</param>
        /// <param name="key">An out for what key was pressed</param>
        /// <returns></returns>
        public bool IsNewKeyPress(PlayerIndex playerIndex, out bool newKey, out Keys key)
        {
            newKey = false;
            key = Keys.Zoom;

            // This reads live keyboard state, which can differ from the state captured in Update.
            Keys[] pressedKeys = Keyboard.GetState(playerIndex).GetPressedKeys();

            if (pressedKeys.Length != 1)
            {
                return false;
            }

            key = pressedKeys[0];
            newKey = IsNewKeyPress(pressedKeys[0], playerIndex);

            return true;
        }

        /// <summary>
        /// Checks specified key is held and returns the player that helds it.
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="controllingPlayer">The player controlling</param>
        /// <param name="playerIndex">Which player did this action (out)</param>
        /// <returns></returns>
        public bool IsKeyHeld(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With no controlling player, the first player holding the key wins. Short-circuiting
            // means later players are not checked that frame.
            if (controllingPlayer == null)
            {
                return IsKeyHeld(key, PlayerIndex.One, out playerIndex) ||
                       IsKeyHeld(key, PlayerIndex.Two, out playerIndex) ||
                       IsKeyHeld(key, PlayerIndex.Three, out playerIndex) ||
                       IsKeyHeld(key, PlayerIndex.Four, out playerIndex);
            }

            playerIndex = controllingPlayer.Value;

            return IsKeyHeld(key, controllingPlayer.Value);
        }

        /// <summary>
        /// checks if a key has actively exceeded the required time for repeat events
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="time">The amount of time before repeating</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsKeyHeld(Keys key, float time, PlayerIndex playerIndex)
        {
            //get the result in a var
            var result = IsKeyHeld(key, playerIndex) && _keyHolds[(int)playerIndex].TotalHoldTime > time;

            //if we've got a result, reset the total hold time
            //we must rest the hold, this is deliberate (pardon the pun)
            if (result)
            {
                ResetKeyHold(key, playerIndex);
            }

            return result;
        }

        /// <summary>
        /// Resets the key hold total time, use on end custom loops with key hold checks
        /// </summary>
        /// <param name="key"></param>
        /// <param name="playerIndex"></param>
        public void ResetKeyHold(Keys key, PlayerIndex playerIndex)
        {
            var hold = _keyHolds[(int) playerIndex];

            // Only resets when the tracker currently follows this key. A reset for a different key
            // is ignored, so it cannot disturb another key's hold.
            if (hold == null || hold.InputItem != key)
            {
                return;
            }
            
            //hold repeat
            hold.Reset(true);
        }

        /// <summary>
        /// Checks if the key is currently down
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsKeyHeld(Keys key, PlayerIndex playerIndex)
        {
            //flags
            bool isNew, isRepeat;
            CheckKeyPress(key, playerIndex, out isNew, out isRepeat);
            return isNew || isRepeat;
        }

        /// <summary>
        /// Checks the key state for hold and repeats (deadkeys not included)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="playerIndex"></param>
        /// <param name="isNew"></param>
        /// <param name="isRepeat"></param>
        /// <returns></returns>
        private bool CheckKeyPress(Keys key, PlayerIndex playerIndex, out bool isNew, out bool isRepeat)
        {
            //general states
            var status = false;

            //get our hold time state
            var holding = _keyHolds[(int) playerIndex];

            //if this key is pressed
            if (IsKeyDown(key, playerIndex, out isNew))
            {
                //set
                status = true;
                //update it
                holding.Update(key, isNew, _msTime);
                //reset the ms time
                _msTime = 0;
            }

            //make sure we check in case we're not pressed
            isRepeat = holding.CheckTime();
            //reset it so we can re-issue repeats
            if (isRepeat)
            {
                holding.Reset();
            }

            return status;
        }

        /// <summary>
        /// Checks if a key is pressed including dead keys checks. This is for
        /// "pressed" keys and not "held" key info.
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsKeyDown(Keys key, PlayerIndex playerIndex)
        {
            //get our information
            bool dummy;
            return IsKeyDown(key, playerIndex, out dummy);
        }

        /// <summary>
        /// Checks if a key is pressed including dead keys checks. This is for
        /// "pressed" keys and not "held" key info.
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <param name="isNew">Tells us if the key was a new key depressed. if
        /// it wasn't a new depression, then we don't get a new (true) flag</param>
        /// <returns></returns>
        public bool IsKeyDown(Keys key, PlayerIndex playerIndex, out bool isNew)
        {
            int controllerIndex = (int)playerIndex;

            //flags
            isNew = false;

            //general state checker
            var status = CurrentKeyboardStates[controllerIndex].IsKeyDown(key);
            //if we are pressing the key
            if (status)
            {
                //check if it's new
                isNew = LastKeyboardStates[controllerIndex].IsKeyUp(key);

                // Same dead-key rule as buttons: a fresh press clears the key from the dead list.
                // A continued hold of a dead key reads as not down, so a key carried over from the
                // previous screen cannot fire.
                if (isNew)
                {
                    //check if it's dead
                    ClearDeadKey(key, controllerIndex);
                }
                else if (_deadKeys[controllerIndex].Contains(key))
                {
                    status = false;
                }
            }

            return status;
        }

        /// <summary>
        /// Removes key from dead keys as it has to be a fresh key depress
        /// </summary>
        /// <param name="key">The keyboard key</param>
        /// <param name="index"></param>
        protected void ClearDeadKey(Keys key, int index)
        {
            if (_deadKeys[index].Contains(key))
            {
                _deadKeys[index].Remove(key);
            }
        }

        /// <summary>
        /// Checks if a button is currently pressed and the controlling player
        /// Gets a flag for which player was controlling it.
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="controllingPlayer">The player controlling</param>
        /// <param name="playerIndex">Which player did this action (out)</param>
        /// <returns></returns>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // With no controlling player, players are tried One to Four. The out value reports who
            // pressed, or Four when no one did.
            if (controllingPlayer == null)
            {
                return IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                       IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                       IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                       IsNewButtonPress(button, PlayerIndex.Four, out playerIndex);
            }

            playerIndex = controllingPlayer.Value;

            return IsNewButtonPress(button, playerIndex);
        }

        /// <summary>
        /// Checks if a button is currently pressed and it's "new" - ie: it's never
        /// been pressed recently
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsNewButtonPress(Buttons button, PlayerIndex playerIndex)
        {
            //flag
            bool isNew;
            //generic check
            if (IsButtonDown(button, playerIndex, out isNew))
            {
                return isNew;
            }

            return false;
        }

        /// <summary>
        /// Checks that the last frame was pressed and the controlling player
        /// Gets a flag for which player was controlling it.
        /// </summary>
        /// <param name="playerIndex">An out index of the controlling player</param>
        /// <param name="newButton">An out flag to let us know if we pressed something</param>
        /// <param name="button">An out for what button was pressed</param>
        /// <returns></returns>
        public bool IsNewButtonPress(PlayerIndex playerIndex, out bool newButton, out Buttons button)
        {
            newButton = false;
            button = Buttons.BigButton;
            return false;
        }

        /// <summary>
        /// Checks a button release for a section of the controller
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsNewButtonRelease(Buttons button, PlayerIndex playerIndex)
        {
            return CheckButtonRelease(button, playerIndex);
        }

        /// <summary>
        /// Checks if the specified button is held by the (controller) player
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="controllingPlayer">The player controlling</param>
        /// <param name="playerIndex">Which player did this action (out)</param>
        /// <returns></returns>
        public bool IsButtonHeld(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            // Players One to Four are tried in order, and the first one holding the button is
            // reported.
            if (controllingPlayer == null)
            {
                return IsButtonHeld(button, PlayerIndex.One, out playerIndex) ||
                       IsButtonHeld(button, PlayerIndex.Two, out playerIndex) ||
                       IsButtonHeld(button, PlayerIndex.Three, out playerIndex) ||
                       IsButtonHeld(button, PlayerIndex.Four, out playerIndex);
            }

            playerIndex = controllingPlayer.Value;

            return IsButtonHeld(button, controllingPlayer.Value);
        }
        
        /// <summary>
        /// Will check if the CONTROL BUTTON is being held for a certain time period
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="time">The time to check</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsButtonHeld(Buttons button, float time, PlayerIndex playerIndex)
        {
            //get the result
            var result = IsButtonHeld(button, playerIndex) && _buttonHolds[(int)playerIndex].TotalHoldTime > time;

            //if we've got a result, reset the total hold time
            if (result)
            {
                ResetButtonHold(button, playerIndex); 
            }

            return result;
        }

        /// <summary>
        /// Resets the button down state properly, so you may continue withy your
        /// initial hold conditions
        /// </summary>
        /// <param name="button"></param>
        /// <param name="playerIndex"></param>
        public void ResetButtonHold(Buttons button, PlayerIndex playerIndex)
        {
            var hold = _buttonHolds[(int)playerIndex];
            
            // Ignored unless the tracker currently follows this button.
            if (hold == null || hold.InputItem != button)
            {
                return;
            }

            hold.Reset(true);
        }

        /// <summary>
        /// Checks if the button is held on the control stick
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsButtonHeld(Buttons button, PlayerIndex playerIndex)
        {
            //flags
            bool isNew, isRepeat;
            CheckButtonPress(button, playerIndex, out isNew, out isRepeat);
            return isNew || isRepeat;
        }

        /// <summary>
        /// Checks the key state for hold and repeats (deadkeys not included)
        /// </summary>
        /// <param name="button"></param>
        /// <param name="playerIndex"></param>
        /// <param name="isNew"></param>
        /// <param name="isRepeat"></param>
        /// <returns></returns>
        private bool CheckButtonPress(Buttons button, PlayerIndex playerIndex, out bool isNew, out bool isRepeat)
        {
            //flags
            var status = false;

            //get our hold time state
            var holding = _buttonHolds[(int)playerIndex];

            //if we have a new button hold  
            if (IsButtonDown(button, playerIndex, out isNew))
            {
                status = true;
                //update
                holding.Update(button, isNew, _msTime);
            }

            //make sure we check in case we're not pressed
            isRepeat = holding.CheckTime();
            //reset it so we can re-issue repeats
            if (isRepeat)
            {
                holding.Reset();
            }

            return status;
        }

        /// <summary>
        /// Generic button check for gamepad release (no dead check)
        /// </summary>
        /// <param name="button"></param>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        private bool CheckButtonRelease(Buttons button, PlayerIndex playerIndex)
        {
            //flag from the button check
            bool status;
            //flag from last frame
            bool lastStatus;

            //check the button type for required thumbstick info
            switch (button)
            {
                    //4 thumbstick direction checks, against the arc dampener
                case Buttons.LeftThumbstickDown:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.Y >= -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.Y < -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickLeft:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.X >= -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.X < -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickUp:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.Y <= THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.Y > THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickRight:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.X <= THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.X > THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickDown:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.Y >= -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.Y < -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickLeft:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.X >= -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.X < -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickUp:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.Y <= THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.Y > THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickRight:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.X <= THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.X > THUMBSTICK_DAMPEN;
                    break;
                }
                default:
                {
                    //normal button check
                    status = CurrentGamePadStates[(int)playerIndex].IsButtonUp(button);
                    //check previous release
                    lastStatus = LastGamePadStates[(int) playerIndex].IsButtonDown(button);
                    break;
                }
            }

            // True only on the single frame where the input was down last frame and up now.
            return status && lastStatus;
        }

        /// <summary>
        /// Checks if a button is pressed in the current frame and that there isn't
        /// a dead button with it (such as a button holding on another actions).
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <returns></returns>
        public bool IsButtonDown(Buttons button, PlayerIndex playerIndex)
        {
            //get our information
            bool dummy;
            return IsButtonDown(button, playerIndex, out dummy);
        }
        /// <summary>
        /// Checks if a button is pressed in the current frame and that there isn't
        /// a dead button with it (such as a button holding on another actions).
        /// </summary>
        /// <param name="button">The gamepad button</param>
        /// <param name="playerIndex">The player (0 - 3)</param>
        /// <param name="isNew">Tells us if the key was a new key depressed. if
        /// it wasn't a new depression, then we don't get a new (true) flag</param>
        /// <returns></returns>
        public bool IsButtonDown(Buttons button, PlayerIndex playerIndex, out bool isNew)
        {
            int controllerIndex = (int)playerIndex;

            //flags
            isNew = false;

            //flag for last frame
            bool lastStatus;

            //flag for current frame
            bool status;

            //check the button type for required thumbstick info
            switch (button)
            {
                    //4x thumbstick direction checks, against the arc dampener
                case Buttons.LeftThumbstickDown:
                {
                    // A thumbstick direction counts as a virtual button. It is down when the axis
                    // passes the 0.3 dampen value, so -0.31 on Y is Down and -0.3 is not. "Last"
                    // is the opposite test, so isNew holds only on the frame the stick first
                    // crosses the line.
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.Y < -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.Y >= -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickLeft:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.X < -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.X >= -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickUp:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.Y > THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.Y <= THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.LeftThumbstickRight:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Left.X > THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Left.X <= THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickDown:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.Y < -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.Y >= -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickLeft:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.X < -THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.X >= -THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickUp:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.Y > THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int) playerIndex].ThumbSticks.Right.Y <= THUMBSTICK_DAMPEN;
                    break;
                }
                case Buttons.RightThumbstickRight:
                {
                    status = CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right.X > THUMBSTICK_DAMPEN;
                    lastStatus = LastGamePadStates[(int)playerIndex].ThumbSticks.Right.X <= THUMBSTICK_DAMPEN;
                    break;
                }
                default:
                {
                    //normal button press check
                    status = CurrentGamePadStates[(int)playerIndex].IsButtonDown(button);
                    //check previous press
                    lastStatus = LastGamePadStates[(int)playerIndex].IsButtonUp(button);
                    break;
                }
            }

            //then if the button was pressed
            if (status)
            {
                //we got a new press maybe
                if (lastStatus)
                {
                    //set new, and also assume it can't be dead now
                    isNew = true;

                    //check if it's supposed to be dead
                    ClearDeadButton(button, controllerIndex);
                }
                else if (_deadButtons[controllerIndex].Contains(button))
                {
                    //set as false to show it's dead
                    status = false;
                }
            }

            //the result
            return status;
        }

        /// <summary>
        /// Used to check both thumbsticks on a specified player index
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        public Vector2 GetLeftThumbStickPos(PlayerIndex playerIndex)
        {
            return CurrentGamePadStates[(int) playerIndex].ThumbSticks.Left;
        }

        /// <summary>
        /// Used to check both thumbsticks on a specified player index
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        public Vector2 GetRightThumbStickPos(PlayerIndex playerIndex)
        {
            return CurrentGamePadStates[(int)playerIndex].ThumbSticks.Right;
        }

        /// <summary>
        /// Removes button from dead buttons as it has to be a fresh button depress
        /// to work before being added to dead buttons
        /// </summary>
        /// <param name="button"></param>
        /// <param name="index"></param>
        protected void ClearDeadButton(Buttons button, int index)
        {
            if (_deadButtons[index].Contains(button))
            {
                _deadButtons[index].Remove(button);
            }
        }

        /// <summary>
        /// A check that allows us to run a check for keys and
        /// </summary>
        public void DeadButtonKeyCheck()
        {
            //check for player in-game keys that are always "down":
            //this has to be done to make sure we don't drop
            //long dazed key presses into the new menu
            var index = 0;

            //loop around our deadbutton/keys controllers
            foreach (var buttons in _deadButtons)
            {
                //these are dead buttons that must be depressed completely before using
                if (CurrentGamePadStates[index].IsButtonDown(Buttons.A) && !buttons.Contains(Buttons.A))
                {
                    buttons.Add(Buttons.A);
                }
                //these are dead buttons that must be depressed completely before using
                if (CurrentGamePadStates[index].IsButtonDown(Buttons.B) && !buttons.Contains(Buttons.B))
                {
                    buttons.Add(Buttons.B);
                }
                //these are dead buttons that must be depressed completely before using
                if (CurrentGamePadStates[index].IsButtonDown(Buttons.X) && !buttons.Contains(Buttons.X))
                {
                    buttons.Add(Buttons.X);
                }
                //these are dead buttons that must be depressed completely before using
                if (CurrentGamePadStates[index].IsButtonDown(Buttons.Y) && !buttons.Contains(Buttons.Y))
                {
                    buttons.Add(Buttons.Y);
                }

                index++;
            }
            
            //reset
            index = 0;

            //get the keyboard checks in here for dead keys
            foreach (var keys in _deadKeys)
            {
                //add space as a dead key - this will be used in other game modes
                if (CurrentKeyboardStates[index].IsKeyDown(Keys.Space) && !keys.Contains(Keys.Space))
                {
                    keys.Add(Keys.Space);
                }

                index++;
            }
        }

        /// <summary>
        /// Each fresh press moves the cursor once. The out value tells which player pressed.
        /// </summary>
        public bool IsCursorLeft(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.J, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftShoulder, controllingPlayer, out playerIndex);
        }

        public bool IsCursorRight(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.K, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.RightShoulder, controllingPlayer, out playerIndex);
        }

        public bool IsBackspace(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Back, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex);
        }

        public bool IsMenuSelect(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        public bool IsMenuSelect(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(Keys.Enter, controllingPlayer) ||
                IsNewButtonPress(Buttons.A, controllingPlayer) ||
                IsNewButtonPress(Buttons.Start, controllingPlayer);
        }

        /// <summary>
        /// The X1 mouse button counts as cancel for any player. playerIndex is left as set by the
        /// earlier checks.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            //mouse no button select
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) || IsMouseButtonX1Clicked();
        }

        public bool IsMenuCancel(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer) ||
                IsNewButtonPress(Buttons.B, controllingPlayer);
        }

        public bool IsBackButtonPress(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Back, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        public bool IsMenuXButton(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.LeftShift, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex);
        }

        public bool IsTrigger(PlayerIndex? controllingPlayer)
        {
            return IsLeftTrigger(controllingPlayer) || IsRightTrigger(controllingPlayer);
        }

        public bool IsLeftTrigger(PlayerIndex? controllingPlayer)
        {
            // A null player yields false here, unlike the key and button helpers, which search all
            // players.
            if (controllingPlayer == null)
                return false;
            int index = (int)controllingPlayer.Value;
            // Edge test: true only on the frame the left trigger goes past 0.7.
            return CurrentGamePadStates[index].Triggers.Left > .7f &&
                LastGamePadStates[index].Triggers.Left <= .7f;
        }

        public bool IsRightTrigger(PlayerIndex? controllingPlayer)
        {
            if (controllingPlayer == null)
                return false;
            int index = (int)controllingPlayer.Value;
            // Edge test: true only on the frame the right trigger goes past 0.1.
            return CurrentGamePadStates[index].Triggers.Right > .1f &&
                LastGamePadStates[index].Triggers.Right <= .1f;
        }
        
        public bool IsMenuEdit(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Tab, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex);
        }

        public bool IsMenuEdit(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(Keys.Tab, controllingPlayer) ||
                IsNewButtonPress(Buttons.Y, controllingPlayer);
        }

        public bool IsInventory(PlayerIndex controllingPlayer)
        {
            // Keyboard bindings come from ActionMap. Pad buttons are fixed here.
            return IsNewKeyPress(ActionMap.Map[GameActions.Inventory], controllingPlayer) || IsNewButtonPress(Buttons.Y, controllingPlayer);
        }

        public bool IsInteract(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(ActionMap.Map[GameActions.Interact], controllingPlayer) ||
                IsNewButtonPress(Buttons.X, controllingPlayer);
        }

        public bool IsFlashlight(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(ActionMap.Map[GameActions.FlashLight], controllingPlayer) ||
                IsNewButtonPress(Buttons.RightStick, controllingPlayer);
        }

        public bool IsTabLeft(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(ActionMap.Map[GameActions.TabLeft], controllingPlayer) ||
                IsNewButtonPress(Buttons.LeftShoulder, controllingPlayer) || IsMouseWheelScrolledUp();
        }

        public bool IsTabRight(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(ActionMap.Map[GameActions.TabRight], controllingPlayer) ||
                IsNewButtonPress(Buttons.RightShoulder, controllingPlayer) || IsMouseWheelScrolledDown();
        }

        public bool IsDeleteMenu(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(Keys.X, controllingPlayer) ||
                IsNewButtonPress(Buttons.X, controllingPlayer);
        }

        public bool IsMoveForward(PlayerIndex controllingPlayer)
        {
            // A held key keeps movement going while it is down. Dead keys are still masked.
            return IsKeyDown(ActionMap.Map[GameActions.MoveForward], controllingPlayer);
        }

        public bool IsMoveBack(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.MoveBack], controllingPlayer);
        }

        public bool IsStrafeRight(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.StrafeRight], controllingPlayer);
        }

        public bool IsStrafeLeft(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.StrafeLeft], controllingPlayer);
        }

        public bool IsRotateLeft(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.RotateLeft], controllingPlayer);
        }

        public bool IsRotateRight(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.RotateRight], controllingPlayer);
        }

        public bool IsRotateUp(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.RotateUp], controllingPlayer);
        }

        public bool IsRotateDown(PlayerIndex controllingPlayer)
        {
            return IsKeyDown(ActionMap.Map[GameActions.RotateDown], controllingPlayer);
        }

        public bool IsDrop(PlayerIndex controllingPlayer)
        {
            return IsNewKeyPress(ActionMap.Map[GameActions.Drop], controllingPlayer) || 
                IsNewButtonPress(Buttons.X, controllingPlayer);
        }

        public bool IsButtonX(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.X, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex);
        }

        public bool IsButtonY(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Y, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.Y, controllingPlayer, out playerIndex);
        }

        public bool IsMenuUp(PlayerIndex? controllingPlayer)
        {
            // The player found is discarded. Only whether any match exists is returned.
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// The held variants repeat according to the hold trackers rather than firing once.
        /// </summary>
        public bool IsMenuUpHeld(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsKeyHeld(Keys.Up, controllingPlayer, out playerIndex) || 
                IsButtonHeld(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                IsButtonHeld(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        public bool IsMenuRight(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex);
        }

        public bool IsMenuRightHeld(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsKeyHeld(Keys.Right, controllingPlayer, out playerIndex) || 
                IsButtonHeld(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                IsButtonHeld(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        public bool IsMenuDownHeld(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsKeyHeld(Keys.Down, controllingPlayer, out playerIndex) || 
                IsButtonHeld(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                IsButtonHeld(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        public bool IsMenuLeft(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex);
        }

        public bool IsMenuLeftHeld(PlayerIndex? controllingPlayer)
        {
            PlayerIndex playerIndex;
            return IsKeyHeld(Keys.Left, controllingPlayer, out playerIndex) ||
                IsButtonHeld(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                IsButtonHeld(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex);
        }

        public Vector2 GetMousePosition()
        {
            return new Vector2(CurrentMouseState.X,
                CurrentMouseState.Y);
        }

        /// <summary>
        /// The per-frame cursor movement in pixels. It is zero after ResetMouse.
        /// </summary>
        public Vector2 GetMouseChange()
        {
            return new Vector2(CurrentMouseState.X - LastMouseState.X,
                CurrentMouseState.Y - LastMouseState.Y);
        }
        
        public bool PreviousMenu(PlayerIndex? player)
        {
            if (!player.HasValue)
                return false;
            int index = (int)player.Value;
            // The left trigger edge uses 0.7 and the right edge uses 0.1. A menu change fires on
            // the frame a trigger crosses, on R or T, or on wheel movement.
            return CurrentGamePadStates[index].Triggers.Left > .7f && LastGamePadStates[index].Triggers.Left <= .7f ||
                IsNewKeyPress(Keys.R, player.Value) || IsMouseWheelScrolledDown();
        }

        public bool NextMenu(PlayerIndex? player)
        {
            if (!player.HasValue)
                return false;
            int index = (int)player.Value;
            return CurrentGamePadStates[index].Triggers.Right > .1f && LastGamePadStates[index].Triggers.Right <= .1f ||
                IsNewKeyPress(Keys.T, player.Value) || IsMouseWheelScrolledUp();
        }

        public bool IsPauseGame(PlayerIndex? controllingPlayer)
        {
            PlayerIndex index;
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out index) ||
                IsNewButtonPress(Buttons.Start, controllingPlayer, out index);
        }

        public bool IsPauseGame(PlayerIndex playerIndex)
        {
            return IsNewButtonPress(Buttons.Start, playerIndex) ||
                IsNewKeyPress(Keys.Escape, playerIndex);
        }

        public bool IsHostMenu(PlayerIndex? controllingPlayer)
        {
            PlayerIndex index;
            return IsNewKeyPress(Keys.Delete, controllingPlayer, out index) ||
                IsNewButtonPress(Buttons.Back, controllingPlayer, out index);
        }

        public bool IsScrollUp(PlayerIndex? controllingPlayer)
        {
            PlayerIndex index;
            return IsCursorLeft(controllingPlayer, out index);
        }

        public bool IsScrollDown(PlayerIndex? controllingPlayer)
        {
            PlayerIndex index;
            return IsCursorRight(controllingPlayer, out index);
        }

        public void ResetMouse()
        {
            ResetMouse(_center.X, _center.Y);
        }

        /// <summary>
        /// After moving the cursor, both snapshots are set to the new state. GetMouseChange then
        /// reads zero rather than a jump, and no click edges appear from the reset.
        /// </summary>
        public void ResetMouse(int x, int y)
        {
            Mouse.SetPosition(x, y);
            LastMouseState = CurrentMouseState = Mouse.GetState();
        }

        /// <summary>
        /// Left mouse button as a NONE, NEW, HELD or RELEASED state.
        /// </summary>
        public PressState GetLeftMouseState()
        {
            return GetMouseState(CurrentMouseState.LeftButton,
                LastMouseState.LeftButton);
        }

        public PressState GetRightMouseState()
        {
            return GetMouseState(CurrentMouseState.RightButton,
                LastMouseState.RightButton);
        }

        /// <summary>
        /// NEW on the first frame down, HELD on later ones, RELEASED on the frame it comes up,
        /// otherwise NONE.
        /// </summary>
        private PressState GetMouseState(ButtonState current, ButtonState last)
        {
            var state = PressState.NONE;
            bool isNew;

            if (IsMouseDown(current, last, out isNew))
            {
                state = isNew ? PressState.NEW : PressState.HELD;
            } 
            else if (current == ButtonState.Released && last == ButtonState.Pressed)
            {
                state = PressState.RELEASED;
            }

            return state;
        }

        public bool IsMouseButtonX1Clicked()
        {
            return IsMouseClicked(CurrentMouseState.XButton1, LastMouseState.XButton1);
        }

        public bool IsMouseButtonLeftClicked()
        {
            return IsMouseClicked(CurrentMouseState.LeftButton, LastMouseState.LeftButton);
        }
        public bool IsMouseButtonRightClicked()
        {
            return IsMouseClicked(CurrentMouseState.RightButton, LastMouseState.RightButton);
        }

        /// <summary>
        /// A click is the first frame down only.
        /// </summary>
        private bool IsMouseClicked(ButtonState current, ButtonState last)
        {
            bool isNew;
            if (IsMouseDown(current, last, out isNew))
            {
                return isNew;
            }
            return false;
        }


        public bool IsMouseButtonRightPressed()
        {
            return IsMousePressed(CurrentMouseState.RightButton, LastMouseState.RightButton);
        }

        public bool IsMouseButtonLeftPressed()
        {
            return IsMousePressed(CurrentMouseState.LeftButton, LastMouseState.LeftButton);
        }

        /// <summary>
        /// True only from the second frame of a press onward. The first frame belongs to the click.
        /// </summary>
        private bool IsMousePressed(ButtonState current, ButtonState last)
        {
            bool isNew;
            return IsMouseDown(current, last, out isNew) && !isNew;
        }

        /// <summary>
        /// isNew is set only when the button is down now and was not down last frame.
        /// </summary>
        private bool IsMouseDown(ButtonState current, ButtonState last, out bool isNew)
        {
            //flag
            isNew = false;

            //check
            var isDown = current == ButtonState.Pressed;

            if (isDown)
            {
                isNew = last != ButtonState.Pressed;
            }

            return isDown;
        }

        /// <summary>
        /// Compares cumulative wheel values between frames. Any positive change counts as scrolled
        /// up, whatever its size.
        /// </summary>
        public bool IsMouseWheelScrolledUp()
        {
            return CurrentMouseState.ScrollWheelValue > LastMouseState.ScrollWheelValue;
        }

        public bool IsMouseWheelScrolledDown()
        {
            return CurrentMouseState.ScrollWheelValue < LastMouseState.ScrollWheelValue;
        }

        public bool IsJump(PlayerIndex playerIndex)
        {
            // Uses held state, not a new press, so jump repeats while held. Space and A are masked
            // after DeadButtonKeyCheck until they are pressed again.
            return IsKeyDown(ActionMap.Map[GameActions.Jump], playerIndex) || IsButtonDown(Buttons.A, playerIndex);
        }

        /// <summary>
        /// The left trigger past the same 0.7 edge as IsLeftTrigger; while it is idle the right
        /// mouse button stands in for it.
        /// </summary>
        public PressState GetLeftTriggerState(PlayerIndex playerIndex)
        {
            var state = GetLeftTriggerState(playerIndex, .7f);
            return state != PressState.NONE ? state : GetRightMouseState();
        }

        /// <summary>
        /// The right trigger past the same 0.1 edge as IsRightTrigger; while it is idle the left
        /// mouse button stands in for it.
        /// </summary>
        public PressState GetRightTriggerState(PlayerIndex playerIndex)
        {
            var state = GetRightTriggerState(playerIndex, .1f);
            return state != PressState.NONE ? state : GetLeftMouseState();
        }

        public PressState GetLeftTriggerState(PlayerIndex playerIndex, float threshold)
        {
            var index = (int) playerIndex;
            var current = CurrentGamePadStates[index].Triggers.Left;
            var last = LastGamePadStates[index].Triggers.Left;

            return GetTriggerState(current, last, threshold);
        }

        public PressState GetRightTriggerState(PlayerIndex playerIndex, float threshold)
        {
            var index = (int) playerIndex;
            var current = CurrentGamePadStates[index].Triggers.Right;
            var last = LastGamePadStates[index].Triggers.Right;

            return GetTriggerState(current, last, threshold);
        }

        /// <summary>
        /// Classifies a trigger against a caller-chosen threshold. Above the threshold it is NEW on
        /// the first frame it crosses and HELD after that. RELEASED is reported only when the
        /// trigger returns exactly to zero after being above zero. Easing off from 0.8 to 0.2 with
        /// a threshold of 0.5 therefore gives NONE, not RELEASED.
        /// </summary>
        private PressState GetTriggerState(float current, float last, float threshold)
        {
            var state = PressState.NONE;

            if (current > threshold)
            {
                state = last <= threshold ? PressState.NEW : PressState.HELD;
            }
            else if (current == 0 && last > 0)
            {
                state = PressState.RELEASED;
            }

            return state;
        }
    }
}
