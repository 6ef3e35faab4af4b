/*
 * Binds each player action to one keyboard key in a single static dictionary that all callers
 * read; none of the shown code maps a key back to its action.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Prilerel
{
    /// <summary>
    /// The keyboard key bound to each player action. Every GameActions value has a key, so a
    /// lookup by any action succeeds.
    /// </summary>
    public static class ActionMap
    {
        /// <summary>
        /// The field cannot be reassigned, but the Dictionary itself can still be changed at
        /// runtime. No key is bound twice, so any pressed key means at most one action. Movement
        /// uses WASD, turning uses the arrow keys, gravity uses numpad 8/2/4/6 as
        /// up/down/left/right, and the helmet uses F1–F4.
        /// </summary>
        public static readonly Dictionary<GameActions, Keys> Map = new Dictionary<GameActions, Keys>
        {
            { GameActions.Inventory, Keys.I },
            { GameActions.Interact, Keys.F },
            { GameActions.FlashLight, Keys.L },
            { GameActions.TabLeft, Keys.Q },
            { GameActions.TabRight, Keys.E },
            { GameActions.MoveForward, Keys.W },
            { GameActions.MoveBack, Keys.S },
            { GameActions.StrafeLeft, Keys.A },
            { GameActions.StrafeRight, Keys.D },
            { GameActions.RotateLeft, Keys.Left },
            { GameActions.RotateRight, Keys.Right },
            { GameActions.RotateUp, Keys.Up },
            { GameActions.RotateDown, Keys.Down },
            { GameActions.Jetpack, Keys.LeftShift },
            { GameActions.GravityUp, Keys.NumPad8 },
            { GameActions.GravityDown, Keys.NumPad2 },
            { GameActions.GravityLeft, Keys.NumPad4 },
            { GameActions.GravityRight, Keys.NumPad6 },
            { GameActions.Binoculars, Keys.Z },
            { GameActions.Drop, Keys.C },
            { GameActions.Jump, Keys.Space },
            { GameActions.HelmetUp, Keys.F1 },
            { GameActions.HelmetDown, Keys.F2 },
            { GameActions.HelmetLeft, Keys.F3 },
            { GameActions.HelmetRight, Keys.F4 },
        };
    }
}
