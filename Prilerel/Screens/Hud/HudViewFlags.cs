/*
 * HUD view modes, valued 1 and 2 so each holds its own bit.
 */
namespace Prilerel.Screens.Hud
{
    public enum HudViewFlags
    {
        GENERAL = 1,
        ZOOMED = 2
    }
}
