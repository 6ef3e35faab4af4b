/*
 * Game-specific menu manager: each request for the main menu first loads options and game settings
 * and sets up network invites. The pause menu comes unchanged from the base class.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Screens;
using Prilerel.IO;
using Prilerel.Screens.Menu;
using Prilerel.Screens.Hud;
using Prilerel.Network;

namespace XenoSquad.Screens
{
	public class MenuManager : Prilerel.Screens.MenuManager
	{
		public override MenuScreen GetMainMenu()
		{
			OptionsIO.InitializeOptions<OptionsIO>();
			GameSettings.InitializeGameSettings();
			PrilerelNetworkHandler.NetworkHandler.SetupInvites();

			return new MainMenu();
		}
		public override MenuScreen GetPauseMenu()
		{
			return base.GetPauseMenu();
		}
	}
}
