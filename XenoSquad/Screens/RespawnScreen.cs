/*
 * Offers the ExoDrone picker when a player respawns. It passes the player's profile data to the
 * inherited selection screen and adds no behaviour of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;

namespace XenoSquad.Screens
{
    /// <summary>
    /// Profile selection reused after death, changing only the title and prompt.
    /// </summary>
    public class RespawnScreen : ProfileSelectionScreen
    {
        /// <summary>
        /// Unlike the main menu's one-argument picker, this passes the profile unchanged and
        /// supplies the respawn title and prompt.
        /// </summary>
        public RespawnScreen(XSProfileData playerProfile)
            : base(playerProfile, "Respawn", "You have died. Select an ExoDrone to continue.")
        {
        }
    }
}
