/*
 * Carries a PlayerIndex as event data, set once through the constructor.
 */
using System;
using Microsoft.Xna.Framework;

namespace Prilerel.Screens.Menu
{
    public class PlayerIndexEventArgs : EventArgs
    {
        public PlayerIndex PlayerIndex { get; private set; }

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }
    }
}
