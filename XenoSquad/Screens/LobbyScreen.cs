/*
 * Lobby screen built on the class editor: it lists connected gamers with their chosen class and
 * lets the local player pick a profile. On the host it runs a 30 second countdown once at least
 * two players are listed. UpdateMenu rebuilds the list whenever the base sets _updatePlayers and
 * then rechecks the countdown. The host decrements the timer in Update and broadcasts each new
 * whole second, while other players only receive those values through
 * SynchCountDown(NetworkMessage). When the count reaches zero, StartGame runs on a later frame and
 * the host launches the match.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.World;
using Color = Microsoft.Xna.Framework.Color;
using XenoSquad.ClassSystem;
using XenoSquad.Network.NetMessages;


namespace XenoSquad.Screens
{
    public class LobbyScreen : EditClassScreen
    {
        private MenuEntryList _playerList;
        private bool _startCountDown;
        private bool _startGame;
        /// <summary>
        /// Profile index chosen in HandleClick, written back to PlayerProfile.SelectedProfile when
        /// the game starts.
        /// </summary>
        private int _lastSelectedProfile;

        private PlayerProfileButton _selectedProfile = null;

        public LobbyScreen(XSProfileData profile)
            : base(profile, "Lobby")
        {
            DisableStats = true;

            // Puts the base countdown fields into their 30 second idle state before any content
            // loads.
            ResetCountdown();
        }

        private void ResetCountdown()
        {
            _startCountDown = false;
            _countDownSeconds = 30f;
            _displayTimeSeconds = 30;
            // A null display string means no countdown is shown.
            _displayTime = null;
        }

        protected override void AddLayoutButtons(ContentManager content)
        {
            AddDisplayButton(XboxButtonType.XboxButtonA, "select");
            AddDisplayButton(XboxButtonType.XboxButtonB, "exit");
            AddDisplayButton(XboxButtonType.XboxButtonX, "invite");
            AddDisplayButton(XboxButtonType.XboxButtonY, "edit");
        }

        protected override void LoadContent(ContentManager content)
        {
            // The player list fills the inner bounds to the right of a scaled 392 unit offset; at
            // Scale 1 it starts 392 pixels in.
            int offset = (int)(392 * Scale);

            _playerList = new MenuEntryList(Font)
            {
                Bounds = new Rectangle(
                                InnerBounds.X + offset,
                                InnerBounds.Y,
                                InnerBounds.Width - offset,
                                InnerBounds.Height)
            };

            AddList(_playerList);

            base.LoadContent(content);

            SetupMenu();

            // set the selected profile
            ProfileList.MenuIndex = PlayerProfile.SelectedProfile;
            // Replays a click on the stored profile so that it is toggled on and sent to the other
            // players.
            HandleClick(ProfileList.CurrentEntry as Button);

            ScreenManager.DrawCursor = true;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The base class's profile panel is hidden every frame in the lobby.
            ProfileDisplay.Visible = false;

            if (_startCountDown)
            {
                // Only the host ever sets _startCountDown, so only the host counts down here.
                _countDownSeconds -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                //check if countdown needs to change
                int seconds = (int)Math.Ceiling(_countDownSeconds);
                // Ceiling keeps the display on 30 until the remaining time drops to 29 or below:
                // 29.4 shows 30 and 28.99 shows 29, and each change is broadcast.
                if (seconds != _displayTimeSeconds)
                {
                    _displayTimeSeconds = seconds;

                    if (_displayTimeSeconds > 0)
                    {
                        SynchCountDown();
                    }
                    else
                    {
                        // Reaching 0 or less hides the display and defers StartGame to a later
                        // Update through _startGame.
                        _displayTime = null;
                        _startCountDown = false;

                        // Start the game
                        _startGame = true;
                    }
                }
            }
            else if (_startGame)
            {
                StartGame();
            }
        }

        protected override void UpdateMenu(GameTime gameTime)
        {
            if (_updatePlayers)
            {
                UpdatePlayers();

                _updatePlayers = false;

                CheckCountDown();
            }

            base.UpdateMenu(gameTime);
        }

        void UpdatePlayers()
        {
            // clear the previous entries
            _playerList.Clear();

            List<PrilerelNetworkGamer> gamers = _networkHandler.GetAllGamers();

            for (int i = 0; i < gamers.Count; i++)
            {
                ClassData data;
                // Gamers whose UniqueID has no class entry are listed with null class data.
                bool exists = _classInfo.TryGetValue(gamers[i].UniqueID, out data);

                _playerList.Add(new PlayerEntry(Font, gamers[i], _playerList.Bounds.Width, exists ? data : (ClassData?)null));
            }

            _playerList.RefreshList();
            // -1 leaves no player entry selected.
            _playerList.MenuIndex = -1;
        }

        void CheckCountDown()
        {
            // Clients never run the countdown; they only display what the host sends.
            if (!_networkHandler.IsHost)
            {
                return;
            }

            // Dropping below two players stops the timer and rewinds it to 30. Reaching two starts
            // it once and broadcasts the starting value.
            const int GAme_MIN_PLAYERS = 2;
            if (_playerList.Count() >= GAme_MIN_PLAYERS)
            {
                if (!_startCountDown)
                {
                    SynchCountDown();

                    _startCountDown = true;
                }
            }
            else
            {
                ResetCountdown();
            }
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            MessageBox box = MessageBox.CreateConfirm("Are you sure you want to quit?", -1);

            box.XPosition = 670;
            // Defaulting to No means a plain confirm does not quit.
            box.DefaultSelection = "No";
            box.Selected += ConfirmQuit;

            AddScreen(box, false);
        }

        void ConfirmQuit(object sender, PlayerIndexEventArgs e)
        {
            MbMessage message = sender as MbMessage;

            if (message == null)
                return;

            // Yes resets the whole game; any other answer just closes the box.
            if (message.IsYes)
            {
                GameManager.ResetGame();
            }
            else
            {
                message.Close();
            }
        }

        public void StartGame()
        {
            // Restores the profile chosen in the lobby before the match launches.
            PlayerProfile.SelectedProfile = _lastSelectedProfile;

            // Get the host to launch the gamer, this will trigger the MatchStarted event
            if (_networkHandler.IsHost)
            {
                _networkHandler.LaunchGame(GamerPresenceMode.AtMenu);
            }

            // Cleared so Update does not call StartGame again.
            _startGame = false;
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);

            // map name
            if (GameSettings.CurrentMap != null)
            {
                SpriteBatch.DrawShadowString(GameFonts.LargeFont, GameSettings.CurrentMap.Name, (new Vector2(225, InnerBounds.Y - 62) * Scale), Color.White * TransitionAlpha);
            }
        }

        protected override void OnXPressed(PlayerIndex playerIndex)
        {
            // The invite counter is increased only when the invite menu actually opened.
            if (_networkHandler.ShowInviteMenu(playerIndex))
            {
                PlayerProfile.AddInvite(1);
            }
        }

        public override void HandleClick(Button button)
        {
            // Clicking the already selected profile does nothing.
            if (_selectedProfile == button)
            {
                return;
            }

            PlayerProfileButton profile = button as PlayerProfileButton;

            if (profile != null)
            {
                ProfileDisplay.Visible = false;

                XSPlayerCharacter data = profile.PlayerData;

                // A profile without valid data cannot be chosen, and the previous selection stays.
                if (!data.IsValid)
                {
                    PlayDisabledSound();
                    return;
                }

                if (_selectedProfile != null)
                {
                     _selectedProfile.IsToggled = false;
                }

                _selectedProfile = profile;
                _selectedProfile.IsToggled = true;

                // The menu index is stored both as the active profile and for StartGame to
                // restore.
                _lastSelectedProfile = PlayerProfile.SelectedProfile = ProfileList.MenuIndex;

                SendProfileMessage();
            }
            else
            {
                base.HandleClick(button);
            }
         }

        public override void HandleEditClick(Button button)
        {
            // Edits are refused once the displayed countdown is at 5 seconds or less. Before any
            // countdown starts the value is 30, so edits pass.
            if(_displayTimeSeconds <= 5) {
                return;
            }

            base.HandleClick(button);
        }

        private XSPlayerCharacter SelectedProfile
        {
            get { return PlayerProfile.GetProfile(PlayerProfile.SelectedProfile); }
        }

        /// <summary>
        /// Receive side of the countdown: shows the host's whole-second value.
        /// </summary>
        protected override void SynchCountDown(NetworkMessage message)
        {
            SynchCountDownMessage syncMessage = SynchCountDownMessage.UnPackMessage(message);

            _displayTimeSeconds = syncMessage.CountDownSeconds;
            _displayTime = _displayTimeSeconds.ToString();
        }

        void SynchCountDown()
        {
            _networkHandler.SendMessageR(SynchCountDownMessage.PackMessage(_displayTimeSeconds));
        }
    }

    /// <summary>
    /// Menu button for one player profile. It shows the profile's name, or CREATE when the name is
    /// empty, with the class icon drawn before the text.
    /// </summary>
    public class PlayerProfileButton : Button
    {
        private const string Create = "CREATE";

        public bool CreateProfile
        {
            get;
            private set;
        }

        public XSPlayerCharacter PlayerData
        {
            get;
            private set;
        }

        public PlayerProfileButton(XSPlayerCharacter playerData)
            : base(GameFonts.MediumFont, null, StaticResources.EditProfile.Up, StaticResources.EditProfile.Down, StaticResources.EditProfile.Selected, StaticResources.EditProfile.Locked)
        {
            PlayerData = playerData;

            UpdateButton();
        }

        private void UpdateButton()
        {
            Text = PlayerData.Name;
        }

        protected override void RefreshEntry()
        {
            UpdateButton();
        }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                // Null or empty text marks the button as a create-profile slot.
                CreateProfile = String.IsNullOrEmpty(value);

                if (CreateProfile)
                {
                    base.Text = Create;
                }
                else
                {
                    base.Text = value;
                }

            }
        }

        public override void Draw(MenuScreen screen, GameTime gameTime)
        {
            SpriteBatch spriteBatch = screen.SpriteBatch;

            Texture2D image = HasFocus ? GetSelected() : GetImage();
            Color color = GetColor() * screen.TransitionAlpha;

            _buttonBounds.X = (int)Position.X;
            _buttonBounds.Y = (int)Position.Y;

            spriteBatch.Draw(image, _buttonBounds, null, color);

            // Text sits 34 units right of the button and 2 up, and an icon shifts it 22 further
            // right.
            Vector2 offset = new Vector2(34, -2);

            Texture2D classIcon = GetClassIcon();

            // calculate the class position

            if (classIcon != null)
            {
                // The 22 by 22 icon is placed 30 right and 1 down from the button's corner.
                Rectangle renderBounds = new Rectangle(_buttonBounds.X + 30, _buttonBounds.Y + 1, 22, 22);

                spriteBatch.Draw(classIcon, renderBounds, null, Scale, color);

                // move text to the right to draw
                offset += new Vector2(22, 0);
            }

            // Disabled buttons draw LOCKED instead of the profile name.
            spriteBatch.DrawString(Font, IsEnabled ? Text : "LOCKED", Position + offset, Scale, color);
        }

        Texture2D GetClassIcon()
        {
            Texture2D icon = null;

            if (PlayerData != null && PlayerData.IsValid)
            {
                // The indexer needs Class to be one of the PlayerTypes keys 1, 2, 4, 8 or 16.
                icon = GameSettings.PlayerTypes[PlayerData.Class].Icon;
            }

            return icon;
        }

        protected override Color GetColor()
        {
            // Focus always colours the button yellow, overriding the base colour.
            if (HasFocus)
            {
                return Color.Yellow;
            }
            else
            {
                return base.GetColor();
            }
        }
    }
}
