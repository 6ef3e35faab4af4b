// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.Guide, NotificationPosition and
// GamerPrivilegeException (the Xbox guide). IsTrialMode answers true (unpaid); only a test's own
// call sets it false. The keyboard input collects what is typed into the game window (starting
// empty, Backspace deletes) until Enter; Escape gives null. Sign-in, marketplace and invite calls
// show nothing here.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static KeyboardInputResult _keyboardInput;

        public static bool IsTrialMode { get; set; } = true;

        /// <summary>True while a keyboard input is being typed.</summary>
        public static bool IsVisible { get { return _keyboardInput != null; } }

        public static NotificationPosition NotificationPosition { get; set; }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (_keyboardInput != null)
                throw new InvalidOperationException("A keyboard input is already shown.");
            _keyboardInput = new KeyboardInputResult(callback, state);
            GamerServicesComponent.Game.Window.TextInput += OnTextInput;
            return _keyboardInput;
        }

        /// <summary>The typed text, or null when Escape ended the input.</summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            KeyboardInputResult input = (KeyboardInputResult)result;
            input.AsyncWaitHandle.WaitOne();
            return input.Text;
        }

        static void OnTextInput(object sender, TextInputEventArgs e)
        {
            KeyboardInputResult input = _keyboardInput;
            if (input.EndKey.HasValue)
                return;
            if (e.Key == Keys.Enter || e.Key == Keys.Escape)
            {
                // The key that ends the input is the guide's: the input ends when it is released,
                // so the game never reads it as a key press of its own.
                input.EndKey = e.Key;
                GamerServicesComponent.Game.Window.KeyUp += OnKeyUp;
            }
            else if (e.Key == Keys.Back)
            {
                if (input.Typed.Length > 0) input.Typed.Length--;
            }
            else if (!char.IsControl(e.Character))
            {
                input.Typed.Append(e.Character);
            }
        }

        static void OnKeyUp(object sender, InputKeyEventArgs e)
        {
            KeyboardInputResult input = _keyboardInput;
            if (input == null || e.Key != input.EndKey)
                return;
            GamerServicesComponent.Game.Window.TextInput -= OnTextInput;
            GamerServicesComponent.Game.Window.KeyUp -= OnKeyUp;
            _keyboardInput = null;
            input.Complete(e.Key == Keys.Enter);
        }

        // The gamer is always signed in: there is no sign-in pane to show.
        public static void ShowSignIn(int paneCount, bool onlineOnly) { }

        // No marketplace here: the call shows nothing and buys nothing.
        public static void ShowMarketplace(PlayerIndex player) { }

        // No invites here: the call shows nothing and sends nothing.
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients) { }

        class KeyboardInputResult : IAsyncResult
        {
            readonly AsyncCallback _callback;
            readonly ManualResetEvent _done = new ManualResetEvent(false);

            public KeyboardInputResult(AsyncCallback callback, object state)
            {
                _callback = callback;
                AsyncState = state;
            }

            public StringBuilder Typed = new StringBuilder();
            public Keys? EndKey;
            public string Text { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Complete(bool accepted)
            {
                Text = accepted ? Typed.ToString() : null;
                IsCompleted = true;
                _done.Set();
                if (_callback != null) _callback(this);
            }
        }
    }

    public enum NotificationPosition
    {
        CenterRight
    }

    public class GamerPrivilegeException : Exception
    {
    }
}
