/*
 * Awards experience to one player, with the amount chosen by the kind of action. The short
 * overload forwards a density of 0. If no player is found for the id, nothing is granted. Only
 * BUILD and DIG use the density when ExperienceHelper works out the amount, and any XPType not in
 * the switch grants nothing.
 */
using Prilerel.GameObjects;
using XenoSquad.GameObjects.Player;
using Prilerel.Helpers;

namespace Prilerel.GameObjects
{
    public class XPManager
    {
        public static void GrantExperience(int playerId, XPType xpType)
        {
            GrantExperience(playerId, xpType, 0);
        }

        public static void GrantExperience(int playerId, XPType xpType, int density)
        {
            var player = XenoSquadPlayerSystem.GetPlayer(playerId);
            // An unknown player id ends the call silently rather than throwing.
            if (player == null)
            {
                return;
            }


            switch (xpType)
            {
                case XPType.KILL:
                    player.GrantXP(xpType, ExperienceHelper.KillXP());
                    break;

                case XPType.BUILD:
                    player.GrantXP(xpType, ExperienceHelper.BuildXP(density));
                    break;
                case XPType.DIG:
                    player.GrantXP(xpType, ExperienceHelper.DigXP(density));
                    break;
                case XPType.CONTROLPOINT:
                    player.GrantXP(xpType, ExperienceHelper.ControlPointXP());
                    break;
                default:
                    break;
            }
        }
    }
}
