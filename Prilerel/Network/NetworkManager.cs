/*
 * Installs an XNA network handler with player-match sessions as the global PrilerelNetworkHandler.
 * It also adds a gamer services component to the current game and initializes that component at
 * once. GamerTag reads the local gamer's tag through that handler, returning NoGamerTag when no
 * local gamer is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Prilerel.IO;
using Prilerel.Network.NetworkMessages;
using Prilerel.Network.XNA;

namespace Prilerel.Network
{
    public static class NetworkManager
    {
        public static void Initialize()
        {
            CreateXBOXNetworkHandler( NetworkSessionType.PlayerMatch );
        }

        private static void CreateXBOXNetworkHandler( NetworkSessionType sessionType )
        {
            PrilerelNetworkHandler.NetworkHandler = new NetworkHandler_XNA(5, sessionType);

            PrilerelGame game = GameManager.Game;

            var gamerServicesComponent = new GamerServicesComponent(game);

            game.Components.Add(gamerServicesComponent);

            gamerServicesComponent.Initialize();
        }

        private static PrilerelNetworkHandler Network { get { return PrilerelNetworkHandler.NetworkHandler; } }

        public static string GamerTag
        {
            get
            {
                // Initialize must have run first, since Network is dereferenced without a null
                // check.
                return (Network.ThisGamer == null) ? "NoGamerTag" : Network.ThisGamer.Gamertag;
            }
        }
    }
}
