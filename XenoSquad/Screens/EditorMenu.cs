/*
 * In-game editor menu that offers options, a level save in creative mode, and quit. LoadContent
 * adds the buttons by label, and HandleClick switches on the clicked button's text. Each label
 * constant must therefore match its case exactly, or the click does nothing.
 */
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel.World;
using Prilerel.Network;

namespace XenoSquad.Screens
{
    public class EditorMenu<TW, TP> : ButtonDialog
        where TW : PrilerelGameWorld
        where TP : PrilerelPlayer
    {
        #region Constants
        private const string Options = "Options";
        private const string SaveLevel = "Save Level";
        private const string Quit = "Quit";
        #endregion

        private GameplayScreen<TW, TP> _gameScreen;

        public EditorMenu(GameplayScreen<TW,TP> gameScreen)
            : base("EDITOR")
        {
            _gameScreen = gameScreen;
            YPosition = TitleYPos;
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.A, "select");
            AddDisplayButton(XboxButtonType.B, "exit");
        }

        protected override void LoadContent(ContentManager content)
        {
            AddButton(Options);
            // The save button exists only in creative mode, so the SaveLevel case can only be
            // reached there.
            if (GlobalHelpers.IsCreativeMode)
                AddButton(SaveLevel);
            AddButton(Quit);
        }

        public override void HandleClick(Button button)
        {
            switch (button.Text)
            {
                case Options:
                    // Options opens as a child dialog over this menu, using the same gameplay
                    // screen.
                    AddDialog(new UserOptions<TW, TP>(_gameScreen));
                    break;
                case SaveLevel:
                    // Saving writes the current world and then closes this menu.
                    var world = _gameScreen.World as PrilerelGameWorld;
                    world.SaveWorld();
                    this.ExitScreen();
                    break;
                case Quit:
                    // Quit resets the whole game rather than just closing the menu.
                    GameManager.ResetGame();
                    break;
            }
        }
    }
}
