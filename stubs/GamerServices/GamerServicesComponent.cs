// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerServicesComponent: the game
// component that starts gamer services. Here it keeps the game, whose window the Guide's keyboard
// input reads.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        internal static Game Game;

        public GamerServicesComponent(Game game) : base(game)
        {
            Game = game;
        }
    }
}
