/*
 * Loads four font sizes once per instance, then points the menu, dialog title and message box
 * fonts at them.
 */
#region

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.Screens;
using Prilerel.Screens.Menu;

#endregion

namespace XenoSquad.Screens
{
    public class XenoSquadFonts : GameFonts
    {
        /// <summary>
        /// An instance field, so a new XenoSquadFonts object loads the fonts again.
        /// </summary>
        private bool _loaded;

        protected override void LoadFonts(ContentManager contentManager)
        {
            // Font assets are loaded only once
            if (_loaded)
                return;
            
            TinyFont = contentManager.Load<SpriteFont>("Fonts\\gamefont-tn");
            SmallFont = contentManager.Load<SpriteFont>("Fonts\\gamefont-sm");
            MediumFont = contentManager.Load<SpriteFont>("Fonts\\gamefont-md");
            LargeFont = contentManager.Load<SpriteFont>("Fonts\\gamefont-lg");

            // Menus use the small font, while dialog titles and message boxes share the medium
            // one.
            LookAndFeel.MenuFont = SmallFont;
            LookAndFeel.DialogTitleFont = MediumFont;
            LookAndFeel.MessageBoxFont = MediumFont;

            _loaded = true;
        }
    }
}
