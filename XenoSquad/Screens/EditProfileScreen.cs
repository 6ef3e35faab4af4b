/*
 * Base for profile-editing dialogs in a networked game. It sends the local player's selected
 * character as a class update when peers ask for it, and records class data received from others.
 * HandleMessage routes incoming network codes to these handlers and reports whether it consumed
 * each message. The screen also mirrors a host-driven countdown, cancelling itself once five
 * seconds or fewer remain. It draws the local character model between SpriteBatch passes and hides
 * itself entirely while Hide is set.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Prilerel.Primitive;
using Prilerel.Primitive.Animated;
using Prilerel.Network;
using XenoSquad.ClassSystem;
using XenoSquad.GameObjects.Models;
using XenoSquad.Screens.Backgrounds;
using XenoSquad.Network.NetMessages;

namespace XenoSquad.Screens
{
    public abstract class EditProfileScreen : ListDialog, INetworkMessageHandler
    {
        /// <summary>
        /// Holds class and experience per player, keyed by the sender's UniqueId; a later update
        /// for the same id overwrites the earlier one.
        /// </summary>
        protected Dictionary<int, ClassData> _classInfo = new Dictionary<int, ClassData>();
        protected readonly PrilerelNetworkHandler _networkHandler = PrilerelNetworkHandler.NetworkHandler;

        protected XSProfileData PlayerProfile { get; private set; }
        protected PlayerDisplay ProfileDisplay { get; private set; }
        protected bool _updatePlayers = true;
        protected bool Hide { get; set; }
        protected int Gap { get; private set; }
        protected int BoxWidth { get; set; }
        protected float _countDownSeconds;
        protected int _displayTimeSeconds;
        protected string _displayTime;

        /// <summary>
        /// Gap and BoxWidth are fixed at construction from Scale. For example, Scale 1.5 gives 15
        /// and 513.
        /// </summary>
        protected EditProfileScreen(XSProfileData profile, string title) : base(title)
        {
            PlayerProfile = profile;
            ProfileDisplay = new PlayerDisplay();
            Gap = (int)(10 * Scale);
            BoxWidth = (int)(342 * Scale);
        }

        public string Name { get { return "EditProfileScreen"; } }

        /// <summary>
        /// Sends the current _displayTimeSeconds to peers, packed as a SynchCountDownMessage.
        /// </summary>
        private void SynchCountDown()
        {
            _networkHandler.SendMessageR(SynchCountDownMessage.PackMessage(_displayTimeSeconds));
        }
        

        #region Network handling methods
        protected void SendProfileMessage()
        {
            SendProfileMessage(null);
        }

        protected void HandleClassUpdate(NetworkMessage message)
        {
            ClassUpdateMessage classUpdateMessage = ClassUpdateMessage.UnPackMessage(message);

            ClassData classData = new ClassData()
            {
                ClassType = classUpdateMessage.ClassType,
                Experience = classUpdateMessage.Experience
            };
            _classInfo[classUpdateMessage.UniqueId] = classData;
        }

        /// <summary>
        /// Copies the host's countdown into the display fields. At five seconds or fewer it cancels
        /// this dialog for the controlling player, or for player one when none is set.
        /// </summary>
        protected virtual void SynchCountDown(NetworkMessage message)
        {
            var msg = SynchCountDownMessage.UnPackMessage(message);
            _displayTimeSeconds = msg.CountDownSeconds;
            _displayTime = _displayTimeSeconds.ToString();

            if (msg.CountDownSeconds <= 5)
                OnCancel((ControllingPlayer ?? PlayerIndex.One));
        }


        /// <summary>
        /// Packs the selected character's experience and class. A null gamerTo, which is what the
        /// parameterless overload passes, leaves the recipient unset. Nothing is sent when the
        /// character is not valid.
        /// </summary>
        protected void SendProfileMessage(PrilerelNetworkGamer gamerTo)
        {
            XSPlayerCharacter character = PlayerProfile.GetProfile(PlayerProfile.SelectedProfile);
            if (character.IsValid)
            {
                NetworkMessage msg =
                    ClassUpdateMessage.PackMessage(character.Experience, character.Class);
                msg.Gamer_To = gamerTo;
                _networkHandler.SendMessageR(msg);
            }
        }

        /// <summary>
        /// Returns false only for codes it does not recognise. Rejoin, leave and class-data
        /// messages also raise _updatePlayers.
        /// </summary>
        public bool HandleMessage(NetworkMessage message, GameTime gameTime)
        {
            bool handled = true;
            switch (message.Code)
            {
                    //Makes more send the profile data update messages, this will happen when a client connects mid game.
                case NetMessages.MsgRequestProfile: 
                    SendProfileMessage();
                    break;
                    //Rejoining a game, they need to know about other players and all players need to know commander.
                case NetMessages.MsgJoinResum:
                    SendProfileMessage(message.Gamer_From);
                    _updatePlayers = true;
                    break;
                    //Left the game, someone else needs to leave to unlock a player.
                case NetMessages.MsgLeft:
                    _updatePlayers = true;
                    break;
                    //This is the commander waiting to start, display their class and level.
                case NetMessages.MsgResponseProfile:
                    SendProfileMessage();
                    break;
                case NetMessages.MsgClassData:
                    HandleClassUpdate(message);
                    _updatePlayers = true;
                    break;
                case XenoSquad.Network.NetMessages.NetMessages.MsgHostCountDown:
                    SynchCountDown(message);
                    break;
                default:
                    handled = false;
                    break;
            }
            return handled;
        }
        
        #endregion

        #region Default Class overrides


        protected override BaseBackground GetBackground()
        {
            return new ProfileBackground();
        }

        protected override void LoadContent(ContentManager content)
        {
            ProfileDisplay.Initialize(new PlayerModel_Marine((AnimatedModel)BaseModel.GetModel("XENO_MARINE")));
        }

        /// <summary>
        /// Passes false for coveredByOtherScreen, so the base keeps updating as if uncovered. The
        /// real state goes into IsCovered, which hides the close button and clears Hide once
        /// nothing covers the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);
            IsCovered = coveredByOtherScreen;
            if (CloseButton != null) CloseButton.Visible = !IsCovered;
            if (!IsCovered)
                Hide = false;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);      
            if (ProfileDisplay.Visible)
                ProfileDisplay.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            //If two players on one computer, the display close to each other creating a blend, hide when covered to prevent.
            if (!Hide)
                base.Draw(gameTime);
        }

        protected override void DrawScreen(GameTime gameTime)
        {
            base.DrawScreen(gameTime);
            if (ScreenState == ScreenState.Active && !IsCovered)
            {
                // The character model is rendered outside the sprite batch, so the batch is ended
                // first and restarted afterwards with default Begin settings for the countdown
                // text.
                SpriteBatch.End();
                ProfileDisplay.Render(gameTime);
                SpriteBatch.Begin();
            }

            if (!string.IsNullOrEmpty(_displayTime))
            {
                Color c = Color.White;
                // Below ten seconds the text pulses red. Its alpha swings between 0.4 and 1.0,
                // with one cycle about every 1.57 seconds (sine of time times 4).
                if (_displayTimeSeconds < 10)
                {
                    c = Color.Red * (float)((Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4) * .3) + .7);
                }
                // The position is given in unscaled units and multiplied by Scale, and the colour
                // fades with TransitionAlpha.
                SpriteBatch.DrawShadowString(Font, _displayTime, new Vector2(575, InnerBounds.Y - 52) * Scale,
                    c * TransitionAlpha);
            }
        }


        #endregion
    }
}
