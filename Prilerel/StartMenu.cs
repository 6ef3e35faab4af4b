using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using MessageBox = Prilerel.Screens.Menu.MessageBox;

namespace Prilerel
{
    /// <summary>
    /// The title screen. It waits for a player to press start and makes that player the
    /// controlling player, signs the gamer in, opens the storage and then goes on to the main
    /// menu. Built after a storage failure, it first shows the memory unit failure message.
    /// </summary>
    public class StartMenu : GameScreen
    {
        private const string PressStart = "PRESS START";

        private readonly bool _ioFailure;
        private bool _started;
        private double _time;

        public StartMenu(bool ioFailure)
        {
            _ioFailure = ioFailure;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            Font = GameFonts.MediumFont;

            // Shown once the start menu is on the stack, so the message lies above it and has to
            // be closed before start can be pressed.
            if (_ioFailure)
                OnAddAction = () => Display(MessageBox.MemoryUnitFailure(-1), null);
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            if (_started)
                return;

            PlayerIndex playerIndex;
            if (input.IsNewButtonPress(Buttons.Start, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Enter, null, out playerIndex) ||
                input.IsNewKeyPress(Keys.Space, null, out playerIndex))
            {
                Begin(playerIndex);
            }
            else if (input.IsMouseButtonLeftClicked())
            {
                Begin(PlayerIndex.One);
            }
        }

        private void Begin(PlayerIndex playerIndex)
        {
            _started = true;

            // The player who pressed start controls the menus from here on.
            ControllingPlayer = playerIndex;
            GlobalHelpers.ControllingPlayer = playerIndex;

            // SignIn calls OpenStorage once the gamer is signed in (at once when already signed in).
            if (!PrilerelNetworkHandler.NetworkHandler.SignIn(ScreenManager, playerIndex, OpenStorage))
                _started = false;
        }

        private void OpenStorage()
        {
            // The progress screen takes the controlling player, and the main menu gets it from there.
            AddScreen(new ProgressScreen(new StorageMonitor(GameManager.Title), true), true);
        }

        protected override void Update(GameTime gameTime)
        {
            _time += gameTime.ElapsedGameTime.TotalSeconds;
        }

        public override void Draw(GameTime gameTime)
        {
            var copyright = PrilerelResources.TitleCopyright;
            // "PRESS START" pulses once a second.
            float pulse = 0.6f + 0.4f * (float)Math.Cos(_time * MathHelper.TwoPi);
            Vector2 textOffset = Font.MeasureString(PressStart) / 2f * Scale;

            SpriteBatch.Begin();
            SpriteBatch.Draw(copyright, new Vector2(PrilerelGame.TargetWidth / 2f, 550f) * Scale, null, Color.White * TransitionAlpha,
                0f, new Vector2(copyright.Width / 2, copyright.Height / 2), Scale, SpriteEffects.None, 0f);
            SpriteBatch.DrawShadowString(Font, PressStart, new Vector2(PrilerelGame.TargetWidth / 2f, 450f) * Scale - textOffset,
                Scale, LookAndFeel.Normal, TransitionAlpha * pulse);
            SpriteBatch.End();
        }

        /// <summary>
        /// Opens the storage device and container on its own thread; once done, it replaces every
        /// screen with the main menu.
        /// </summary>
        private class StorageMonitor : ProgressMonitor
        {
            private readonly string _title;

            public StorageMonitor(string title)
                : base(false)
            {
                _title = title;
                Name = "Storage Monitor";
                SetDisplay("Loading", false);
            }

            protected override void StartMonitor()
            {
                StorageContainerIO.InitializeDevice();
                // The selector answers through the guide: the device is there once the guide has
                // closed, unless the player cancelled it (the game then runs without saving).
                do
                {
                    Thread.Sleep(50);
                } while (!StorageContainerIO.DeviceExists && Guide.IsVisible);
                StorageContainerIO.InitializeStorageContainer(_title);
            }

            /// <summary>
            /// The main menu is built here, on the game's thread, after the storage is open.
            /// </summary>
            public override void OnComplete()
            {
                AddMainMenu();
                base.OnComplete();
            }
        }
    }
}
