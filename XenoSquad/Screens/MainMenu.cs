/*
 * Runs the main menu: six buttons whose clicks open screens or dialogs, plus a promo-code display.
 * On load it fetches the stored profile for the current gamertag, and if it is not valid the next
 * Update opens a profile creation screen that cannot be exited. Join Battle branches on the number
 * of valid profiles: none opens profile editing, several open a selection dialog that then opens
 * game selection, and exactly one goes straight to game selection. Developer gamertags get an
 * extra button hint and a select-button shortcut to a sessions dialog. Quit, the Cancel button and
 * the cancel input all go through a yes/no confirmation before the game exits.
 */
using System.Net.Sockets;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Audio;
using Prilerel.Hash;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using MessageBox = Prilerel.Screens.Menu.MessageBox;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Player;
using XenoSquad.GameWorld;
using XenoSquad.Screens;
using XenoSquad.Screens.Backgrounds;
using XenoSquad.Screens.Profile_LoadOut;
using static XenoSquad.GameSettings;
using XenoSquad.GameObjects;
using Prilerel.ClassSystem;

namespace XenoSquad.Screens
{
    public class MainMenu : ButtonDialog
    {
        /// <summary>
        /// These strings are both the button labels and the case labels in HandleClick, so changing
        /// one changes both what is shown and what matches.
        /// </summary>
        private const string EditProfile = "Manage ExoDrones";
        private const string JoinGame = "Join Battle";
        private const string UserOptions = "User Options";
        private const string Invite = "Invite (for Unlocks!)";
        private const string News = "NEWS and PROMO";
        private const string Quit = "Quit";

        private XSProfileData _defaultProfile;

        private Prilerel.Hash.PromoCode _promo;
        private readonly bool _isDeveloper = false;

        private bool playMusic = true;

        public MainMenu()
            : base("MAIN MENU")
        {
            YPosition = TitleYPos;
            XPosition = TitleXPos;

            var gamer = PrilerelNetworkHandler.NetworkHandler.ThisGamer;
            // With no signed-in gamer the developer features stay off.
            _isDeveloper = gamer != null ? gamer.Gamertag.IsDeveloper() : false;
        }

        protected override void LoadContent(ContentManager content)
        {
            base.AddButton(JoinGame);
            base.AddButton(EditProfile);
            base.AddButton(Invite);
            base.AddButton(UserOptions);
            base.AddButton(News);
            base.AddButton(Quit);

            // Must run before the first Update, which acts on the profile this stores.
            LoadPlayerProfile();

            _promo = new PromoCode(Font, Prilerel.Network.NetworkManager.GamerTag){
                Position = new Vector2(100, 540),
                ForeColor = StaticResources.ForeColor
            };

            // Selection is matched by button text, so this must equal one of the labels added
            // above.
            base.DefaultSelection = JoinGame;

            AudioManager.SetMusicState(AudioManager.MusicState.Menu);
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            XboxButton.DisplayButtons = true;

            base.AddDisplayButton(XboxButtonType.X, "select");
            base.AddDisplayButton(XboxButtonType.A, "exit");

            // The session hint is shown only to developers, matching the select-button check in
            // HandleInput.
            if (_isDeveloper)
                base.AddDisplayButton(XboxButtonType.B, "session");
        }

        private void LoadPlayerProfile()
        {
            var data = GameSettingsSingleton.LoadProfile(Prilerel.Network.NetworkManager.GamerTag);

            // No Valid Profiles exist
            if (!data.IsValid)
            {
                _defaultProfile = data;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (_defaultProfile != null)
            {
                // Default to selecting the first profile.
                _defaultProfile.SelectedProfile = 0;
                // We need to create a profile for the player.
                var creationScreen = new CreateProfileScreen(_defaultProfile)
                {
                    DisableExit = true,
                    ShowClose = false
                };
                // Cleared before the dialog is added so the creation screen opens only once.
                _defaultProfile = null;
                base.AddDialog(creationScreen);
            }

            base.Update(gameTime);
        }

        public override void HandleClick(Button button)
        {
            switch (button.Text)
            {
                case EditProfile:
                    {
                        var profile = GameSettingsSingleton.GetGamerProfile();
                        var editProfile = new EditClassScreen(profile);
                        base.AddScreen(editProfile, false);
                        break;
                    }

                case JoinGame:
                    var playerProfile = GameSettingsSingleton.GetGamerProfile();
                    // Zero or fewer valid profiles sends the player to make one before joining.
                    if (playerProfile.ValidProfiles <= 0)
                    {
                        var editProfile = new EditClassScreen(playerProfile);
                        base.AddScreen(editProfile, false);
                    }
                    else if (playerProfile.ValidProfiles > 1)
                    {
                        var profileSelection = new ProfileSelectionScreen(playerProfile);
                        // After a profile is picked, ShowGameSelection opens the game selection
                        // dialog.
                        profileSelection.OnProfileSelect += ShowGameSelection;
                        base.AddDialog(profileSelection, -16, 0);
                    }
                    else
                        base.AddDialog(new GameSelectionScreen());
                    break;

                case UserOptions:
                    base.AddDialog(new UserOptions<XenoSquadWorld, XenoSquadPlayer>());
                    break;

                case Invite:
                    // In trial mode only a message is shown, and the break skips the invite menu.
                    if (Prilerel.GlobalHelpers.IsXboxTrial)
                    {
                        var noInvites = MessageBox.CreateOk(string.Empty,
                            "Game Invitations during Trial Mode prohibited by service.",
                            YPosition);

                        base.AddDialog(noInvites);
                        break;
                    }

                    // An invite is counted only when a controlling player exists and
                    // ShowInviteMenu returns true.
                    if (GlobalHelpers.ControllingPlayer.HasValue &&
                        PrilerelNetworkHandler.NetworkHandler.ShowInviteMenu(GlobalHelpers.ControllingPlayer.Value))
                    {
                        var gp = GameSettingsSingleton.GetGamerProfile();
                        gp.AddInvite(1);
                    }
                    break;

                case News:
                    // Codes entered in the news dialog come back through SaveCode.
                    var newsDlg = new NewsDialog(true)
                    {
                        OnSaveAction = SaveCode
                    };

                    base.AddDialog(newsDlg, -35, -20);
                    break;

                case Quit:
                // The Cancel button text is routed to the same quit confirmation as Quit.
                case "Cancel":
                    DisplayQuit();
                    break;
            }
        }

        private void SaveCode(string code)
        {
            // A null code keeps this message and changes no options.
            var msg = "Invalid code";
            if (code != null)
            {
                msg = string.Format("{0} code unlocked", code);
                var options = OptionsIO.Options;
                // AdjustCodeFlag returns the updated flag value. It is saved only if it differs,
                // so a code already applied causes no write but still shows the unlocked message.
                var adjust = CodeGenerator.AdjustCodeFlag(code, options.Code);

                if (adjust != options.Code)
                {
                    options.Code = adjust;
                    options.Save();
                }
            }
            base.AddDialog(MessageBox.CreateOk(msg));
        }

        private void DisplayQuit()
        {
            var quit = MessageBox.Quit(YPosition);
            quit.Selected += ConfirmQuit;
            base.AddDialog(quit);
        }

        private void ConfirmQuit(object sender, PlayerIndexEventArgs e)
        {
            // Senders that are not MbMessage dialogs are ignored.
            var dlg = sender as MbMessage;

            if (dlg == null)
                return;

            // Yes exits the game; any other answer just closes the dialog.
            if (dlg.IsYes)
                GameManager.Exit();
            else
                dlg.Close();
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            // Drawn after the base screen so the promo text sits on top of it.
            _promo.Draw(this, gameTime);
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            DisplayQuit();
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            base.HandleInput(gameTime, input);

            if (_isDeveloper)
            {
                var player = ControllingPlayer.Value;

                // Developer shortcut: the select button opens the sessions dialog.
                if (PlayerInputHandler.IsSelectButton(input, player))
                {
                    base.AddDialog(new ShowSessionsDialog());
                }
            }
        }

        private bool CheckStorage()
        {
            return (StorageContainerIO.DeviceExists && StorageContainerIO.ContainerExists);
        }

        /// <summary>
        /// Handler for OnProfileSelect, subscribed in the Join Battle branch.
        /// </summary>
        private void ShowGameSelection()
        {
            base.AddDialog(new GameSelectionScreen());
        }
    }
}
