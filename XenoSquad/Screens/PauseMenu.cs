/*
 * Pause dialog over a gameplay screen, with buttons that open the controls, user options and ammo
 * description screens, respawn, quit and, in creative mode, save the level. HandleClick dispatches
 * on the clicked button's text, so each case label must equal the string passed to AddButton.
 * Respawn and quit first show a yes/no message box. Its Selected handler performs the action on
 * Yes and closes the box. The dialog's own exit follows a confirmed respawn or a level save.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.GameObjects;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Hud;
using Prilerel.Screens.Menu;
using MessageBox = Prilerel.Screens.Menu.MessageBox;
using Prilerel.World;

namespace XenoSquad.Screens
{


	public partial class PauseMenu<TW, TP>: ButtonDialog
		where TW : PrilerelGameWorld
		where TP : PrilerelPlayer
	{
		/// <summary>
		/// Captions double as the keys HandleClick switches on, so changing one changes both the
		/// label and the match.
		/// </summary>
		private const string Buy = "Buy Now";
		private const string Controller = "Controls";
		private const string Options = "User Options";
		private const string AmmoDescription = "Ammo Description";
		private const string Respawn = "Respawn";
		private const string Quit = "Quit";
		private const string SaveLevel = "Save Level";

		/// <summary>
		/// Gives the Options, Save Level and Respawn actions access to the screen's world and
		/// player.
		/// </summary>
		readonly GameplayScreen<TW, TP> _gameScreen;

		public PauseMenu(GameplayScreen<TW, TP> gameScreen): base("OPTIONS")
		{
			_gameScreen = gameScreen;
		}


		protected override void AddLayoutButtons(ContentManager content)
		{
			AddDisplayButton(XboxButtonType.A, "select");
			AddDisplayButton(XboxButtonType.B, "back");
		}

		protected override void LoadContent(ContentManager content)
		{
			const bool onFirstPage = false;
			if (onFirstPage)
			{
				AddButton(Buy);
			}

			AddButton(Controller);
			AddButton(Options);

			AddButton(AmmoDescription);

			AddButton(Respawn);

			// Added only in creative mode and before Quit, so Quit stays the last button.
			if (GlobalHelpers.IsCreativeMode)
			{
				AddButton(SaveLevel);
			}

			AddButton(Quit);

		}

		#region public methods

		public override void HandleClick(Button button)
		{
			const bool disableSelectionButtonAfterClick = false;


			// Without a controlling player, any click is ignored, since the marketplace call needs
			// that player's index.
			if (ControllingPlayer == null)
			{
				return;
			}
			var controllingPlayer = ControllingPlayer.Value;

			switch (button.Text)
			{
				case Buy:
					try
					{
						Guide.ShowMarketplace(controllingPlayer);

						if (!disableSelectionButtonAfterClick)
						{
							// After this caption change a later click on the button no longer
							// matches Buy, so it does nothing.
							button.Text = "Thank you!";
						}
					}
					catch (GamerPrivilegeException)
					{
						DisplayMarketplaceError(
							"A signed in gamer profile is required to perform this operation. A LIVE profile may also be required.");
					}
					catch (Exception)
					{
						// Any other failure shows the same profile message as the privilege error.
						DisplayMarketplaceError(
							"A signed in gamer profile is required to perform this operation. A LIVE profile may also be required.");
					}
					break;
				case Controller:
					AddScreen(new ControllerScreen(), false);
					break;
				case Options:
					AddScreen(new UserOptions<TW, TP>(_gameScreen), false);
					break;
				case AmmoDescription:
					AddScreen(new AmmoDescriptionScreen(), false);
					break;
				case Respawn:
					DisplayRespawnMSB();
					break;
				case Quit:
					DisplayQuit();
					break;
				case SaveLevel:
					{
						// The world is saved first, and then the pause menu closes back to the
						// game.
						var world = _gameScreen.World;
						world.SaveWorld();

						ExitScreen();
					}
					break;
			}
		}

		#endregion public methods

		#region Private Display Methods
		void DisplayRespawnMSB()
		{
			var ms = MessageBox.Create("RESPAWN", "Are you sure you want to do this?",
					MessageType.YesNoMessage, YPosition);
			ms.Selected += ConfirmRespawn;
			// With No preselected, confirming straight away leaves the player alive.
			ms.DefaultSelection = "No";
			Display(ms);
		}

		void DisplayMarketplaceError(string message)
			{
				// A null or empty message falls back to a generic connection error.
				if (string.IsNullOrEmpty(message))
				{
					message = "There was an error connecting to the market place.";
				}
				var ms = MessageBox.Create("ERROR", message,
					MessageType.Ok, YPosition);
				Display(ms);
			}

		void DisplayQuit()
		{
			var ms = MessageBox.Quit(YPosition);
			ms.Selected += ConfirmQuit;
			Display(ms);
		}

		void DisplayNoStorageError()
		{
			DisplayOk("Storage Error", "Memory Unit or Storage Device missing: Please reconnect.", YPosition);
		}

		#endregion Display Methods

		#region Private Confirm methods
		private void ConfirmQuit(object sender, PlayerIndexEventArgs e)
		{
			// Senders that are not MbMessage boxes are ignored.
			var ms = sender as MbMessage;
			if (ms == null) { return; }

			if (ms.IsYes)
			{
				// Yes resets the whole game; the box is closed on either answer.
				GameManager.ResetGame();
			}

			ms.Close();
		}
		/// <summary>
		/// On Yes the player takes the fatal fall (as below the map floor): it dies where it stands, the
		/// death is counted and sent as a forced respawn, and the respawn screen follows. The menu and
		/// the box close on Yes; on No only the box closes.
		/// </summary>
		private void ConfirmRespawn(object sender, PlayerIndexEventArgs e)
		{
			var ms = sender as MbMessage;
			if (ms == null) { return; }

			if (ms.IsYes)
			{
				_gameScreen.Player.TakeFallDamage(100f);
				ExitScreen();
			}

			ms.Close();
		}
		#endregion Calback methods

	}
}
