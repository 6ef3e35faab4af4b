/*
 * Turns a menu list into buttons with a short pressed delay. Selecting or editing a button marks
 * it pressed, blocks the list's input and starts a 100 millisecond timer. Update adds elapsed
 * milliseconds until the timer expires, then releases the current button, unblocks input and
 * passes a click or edit click to the menu screen. DefaultSelection picks the starting index by a
 * case-insensitive text match as buttons are added.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu {
    /// <summary>
    /// Menu list that is capable of managing list of buttons.
    /// </summary>
    public class ButtonEntryList : MenuEntryList {
        /// <summary>
        /// Must be set before the buttons are added. A null value never matches, and of several
        /// matching buttons the last one added wins.
        /// </summary>
        public string DefaultSelection { get; set; }
        private const float SelectTime = 100f;
        private float _selectTimer;
        private bool _timerExpired;
        private bool _timerStarted;
        private bool _isEditClicked;

        public ButtonEntryList(SpriteFont font) : base(font) { }

        public Button AddButton(string text) {
            return AddButton(new Button(Font, text));
        }

        /// <summary>
        /// Adding the same button twice subscribes its handlers twice.
        /// </summary>
        public Button AddButton(Button button) {
            button.OnSelected += HandleButton;
            button.OnEdited += HandleButtonEdit;
            MenuEntries.Add(button);
            if (button.Text.Equals(DefaultSelection, StringComparison.InvariantCultureIgnoreCase))
                MenuIndex = MenuEntries.Count - 1;
            return button;
        }

        /// <summary>
        /// Input is blocked before the sender is checked. A Button sender then shows as pressed
        /// while the timer runs.
        /// </summary>
        protected void HandleButton(object sender, PlayerIndexEventArgs e) {
            // ignore menu input until we timer expires
            IgnoreInput = true;
            var button = sender as Button;

            if (button == null) {
                return;
            }

            button.IsPressed = true;
            StartTimer();
        }

        /// <summary>
        /// The flag makes Update send this press to HandleEditClick instead of HandleClick.
        /// </summary>
        protected void HandleButtonEdit(object sender, PlayerIndexEventArgs e) {
            _isEditClicked = true;
            HandleButton(sender, e);
        }

        private void StartTimer() {
            _selectTimer = 0;
            _timerExpired = false;
            _timerStarted = true;
        }

        private void StopTimer() {
            _selectTimer = 0;
            _timerExpired = true;
            _timerStarted = false;
        }

        /// <summary>
        /// The click goes to CurrentEntry, not the original sender. For example, at about 16.7 ms
        /// per frame the 100 ms wait ends on the sixth frame.
        /// </summary>
        public override void Update(MenuScreen menuScreen, bool hasFocus, GameTime gameTime) {
            base.Update(menuScreen, hasFocus, gameTime);

            if (_timerStarted) {
                _selectTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_selectTimer >= SelectTime) {
                    StopTimer();
                }
            }

            if (!_timerExpired) {
                return;
            }

            // re-enable input
            var button = CurrentEntry as Button;
            // If the current entry is not a Button, the expired state is kept and the release is
            // tried again next frame.
            if (button == null) {
                return;
            }

            button.IsPressed = false;
            // Clearing the flag makes each press deliver exactly one click.
            _timerExpired = false;
            IgnoreInput = false;

            if (_isEditClicked) {
                menuScreen.HandleEditClick(button);
                _isEditClicked = false;
            }
            else {
                menuScreen.HandleClick(button);    
            }                        
        }
    }
}
