/*
 * Menu dialog offering single player and multiplayer. Single player opens map selection;
 * multiplayer opens the joining screen, unless the network handler reports trial mode, in which
 * case an OK message box explains the restriction.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Input;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using MessageBox = Prilerel.Screens.Menu.MessageBox;
using Prilerel.World;
using XenoSquad.GameWorld;

#endregion Using Statements

namespace XenoSquad.Screens
{
	public class GameSelectionScreen : TextButtonDialog
	{
		private const string SinglePlayer = "Single Player";
		private const string Multiplayer = "Multiplayer";

		public GameSelectionScreen()
			: base(string.Empty, "Select game type")
		{
		}

		protected override void AddLayoutButtons(ContentManager content)
		{
			XboxButton.DisplayButtons = true;
			AddDisplayButton(XboxButtonType.DpadRight, "select");
			AddDisplayButton(XboxButtonType.ButtonB, "back");
		}

		protected override void LoadContent(ContentManager content)
		{
			this.AddButton(SinglePlayer);
			this.AddButton(Multiplayer);
			base.LoadContent(content);
		}

		public override void HandleClick(Button button)
		{
			// The switch matches on the button caption, so the label constants act as both display
			// text and action key, and renaming one changes both.
			switch (button.Text)
			{
				case SinglePlayer:
					this.AddDialog(new MapSelectionScreen());
					break;
				case Multiplayer:
					if (PrilerelNetworkHandler.NetworkHandler.IsTrialMode)
					{
						MessageBox m = MessageBox.CreateOk(string.Empty, "Multiplayer during Trial Mode prohibited by service.", this.YPosition);
						this.AddDialog(m);
					}
					else
					{
						this.AddScreen(new JoiningScreen(), true);
					}
					break;
			}
		}
	}
}
