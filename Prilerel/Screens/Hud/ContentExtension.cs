/*
 * Loads a Texture2D from the HUD content folder, so "Ammo" resolves to the asset path HUD\Ammo.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Prilerel.Screens.Hud
{
    public static class ContentExtension
    {
        public static Texture2D Load(this ContentManager manager, string content)
        {
            return manager.Load<Texture2D>(string.Format(@"HUD\{0}", content));
        }
    }
}
