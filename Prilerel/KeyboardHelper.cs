/*
 * Drives the Guide's asynchronous on-screen keyboard one request at a time. The callback is kept
 * in static state, and the completion handler reads the typed text, passes it to that callback and
 * clears the pending result so that a new request can start.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Prilerel.Screens;

namespace Prilerel
{
    public class KeyboardHelper
    {
        static Action<string> _onTextEntered;
        static IAsyncResult _keyboardResult;

        /// <summary>
        /// This is the method to call when you want to get some keyboard input
        /// from the user.
        /// </summary>
        public static void GetKeyboardInput(ScreenManager screenManager, PlayerIndex playerIndex, string title, string description, string defaultText, Action<string> onTextEntered)
        {
            // A call made while a request is pending or the Guide is visible is ignored, and its
            // callback never runs.
            if (_keyboardResult == null && !Guide.IsVisible)
            {
                _onTextEntered = onTextEntered;
                _keyboardResult = Guide.BeginShowKeyboardInput(playerIndex, title, description, defaultText, GetTypedChars, null);
            }
        }
        static void GetTypedChars(IAsyncResult r)
        {
            if (_keyboardResult != null && _keyboardResult.IsCompleted)
            {
                string s = Guide.EndShowKeyboardInput(r);
                if (_onTextEntered != null) _onTextEntered(s);

                // Cleared only after the callback runs, so a request started inside the callback
                // is refused.
                _keyboardResult = null;
            }
        }
    }
}
