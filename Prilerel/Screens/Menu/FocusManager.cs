using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    /// <summary>
    /// Remembers the menu entry that was last selected. An entry that takes input focus
    /// (IInputFocus) gets the input of its menu first while it holds the focus.
    /// </summary>
    public static class FocusManager
    {
        public static object CurrentFocus { get; private set; }

        /// <summary>
        /// Moves the focus to the entry (null clears it); the entry that had it is told it lost it.
        /// </summary>
        public static void SetFocus(MenuEntry entry)
        {
            if (ReferenceEquals(CurrentFocus, entry))
                return;

            var old = CurrentFocus as IInputFocus;
            if (old != null)
                old.SetFocus(false);

            CurrentFocus = entry;

            var focus = entry as IInputFocus;
            if (focus != null)
                focus.SetFocus(true);
        }

        /// <summary>
        /// True when the focused entry holds input focus and used the input.
        /// </summary>
        public static bool HandleInput(MenuScreen menuScreen, GameTime gameTime, InputState input)
        {
            var focus = CurrentFocus as IInputFocus;
            return focus != null && focus.HasInputFocus && focus.HandleInput(menuScreen, gameTime, input);
        }
    }
}
