/*
 * A GameController subclass whose session and game entry points only set State to
 * GameControlState.None and start no game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Prilerel.Audio;
using Prilerel.Maps;
using Prilerel.World;

namespace Prilerel
{
    public class ReporterController : GameController
    {
        /// <summary>
        /// Controls the occasional error reporter window.
        /// </summary>
        public ReporterController()
            : base("Error Reporter Controller")
        {
        }

        /// <summary>
        /// The base StartSession is not called, so setting State is the only work done at session
        /// start.
        /// </summary>
        public override void StartSession()
        {
            State = GameControlState.None;
        }

        protected override bool StartGame()
        {
            State = GameControlState.None;
            // Returning false reports that no game was started.
            return false;
        }
    }
}
