/*
 * Contract for an element that can take input focus and handle menu input.
 */
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public interface IInputFocus
    {
        bool HasInputFocus { get; }
        bool SetFocus(bool focus);
        bool HandleInput(MenuScreen menuScreen, GameTime gameTime, InputState input);
    }
}
