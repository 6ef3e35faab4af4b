/*
 * Builds a button menu whose selection is delayed. A button added without its own handler is drawn
 * pressed and input is blocked. After 100 ms of game time, Update releases the current entry and
 * passes it to HandleClick. A button whose Text matches DefaultSelection, ignoring case, sets the
 * index the menu starts on.
 */
using System;
using Prilerel.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Menu
{
    public abstract class ButtonMenu : MenuScreen
    {
        /// <summary>
        /// Milliseconds a pressed button stays down, compared with the ElapsedGameTime summed in
        /// Update.
        /// </summary>
        private const float SelectTime = 100f;
        private float _selectTimer;
        private bool _timerExpired;
        private bool _timerStarted;

        public string DefaultSelection { get; set; }

        protected Button AddButton(string name)
        {
            return AddButton(new Button(Font, name));
        }
        
        protected Button AddButton(Button button)
        {
            return AddButton(button, null);
        }
        public int DefaultIndex { get; set; }
        
        /// <summary>
        /// A supplied handler replaces the pressed-state delay entirely; only a null handler sends
        /// selection through HandleButton and the timer.
        /// </summary>
        protected Button AddButton(Button button, Action<Button> buttonHandler)
        {
            if (buttonHandler != null)
                button.OnSelected += (s, e) => buttonHandler(s as Button);
            else
                button.OnSelected += HandleButton;
            if(button.Text.Equals(DefaultSelection, StringComparison.InvariantCultureIgnoreCase))
            {
                // The count before the Add is the index the button is about to take; for example,
                // the third button added records 2.
                DefaultIndex = MenuEntries.Count;
            }
            MenuEntries.Add(button);
            return button;
        }

        protected override void SetDefaultIndex()
        {
            MenuIndex = DefaultIndex;
        }
        
        /// <summary>
        /// Only wires the delayed handler and sets Position; the button is not put into MenuEntries
        /// here.
        /// </summary>
        public void AddButton(Button button, float x, float y)
        {
            button.OnSelected += HandleButton;
            button.Position = new Vector2(x, y);
        }
        
        protected void HandleButton(object sender, PlayerIndexEventArgs e)
        {
            IgnoreInput = true;
            var button = sender as Button;
            if (button == null) return;

            button.IsPressed = true;
            StartTimer();
        }

        private void StartTimer()
        {
            _selectTimer = 0;
            _timerExpired = false;
            _timerStarted = true;
        }

        private void StopTimer()
        {
            _selectTimer = 0;
            _timerExpired = true;
            _timerStarted = false;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_timerStarted)
            {
                _selectTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (_selectTimer >= SelectTime)
                    StopTimer();
            }
            // StopTimer sets this flag and the code below clears it, so HandleClick runs once per
            // expired timer.
            if (!_timerExpired) return;

            var button = CurrentEntry as Button;
            if (button == null) return;

            button.IsPressed = false;
            _timerExpired = false;
            IgnoreInput = false;
            
            HandleClick(button);
        }
    }
}
