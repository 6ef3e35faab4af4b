/*
 * Lists each single-player map as a button and opens a SinglePlayerScreen for the map chosen.
 */
using Prilerel;
using Prilerel.Maps;
using XenoSquad.Screens;
using Microsoft.Xna.Framework.Content;
using Prilerel.Screens.Menu;

namespace XenoSquad.Screens
{
    public class MapSelectionScreen : TextButtonDialog
    {
        public MapSelectionScreen()
            : base("Single player", "Choose a map")
        {
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.A, "select");
            AddDisplayButton(XboxButtonType.B, "exit");
        }

        protected override void LoadContent(ContentManager content)
        {
            var maps = XenoSquadMaps.GetSinglePlayerMaps();
            foreach (var map in maps)
            {
                var b =AddButton(map.Name);
                // The map is stored on the button so HandleClick can get it back. Clicking a
                // button without a MapSetup does nothing.
                b.Content = map;
            }
            
            base.LoadContent(content);
        }

        public override void HandleClick(Button button)
        {
            var map = button.Content as MapSetup;
            if (map != null)
            {
                AddDialog(new SinglePlayerScreen(map));
            }
        }



    }
}
