namespace XenoSquad.Screens.Hud
{
    /// <summary>
    /// The bits of a HUD item's DisplayFlag, matched against the HudScreen's view mask: the item
    /// is updated and drawn only in the views whose bit it holds.
    /// </summary>
    public static class HudDisplayFlag
    {
        /// <summary>The normal view (no zoom, or no ranged weapon held).</summary>
        public const int NORMAL = 1;
        /// <summary>The zoomed view of a ranged weapon.</summary>
        public const int SPECIAL = 2;
    }
}
