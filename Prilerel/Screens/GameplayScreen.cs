/*
 * Base screen for play that ties one world and one player together: it forwards per-frame update,
 * input and drawing to them, keeps audio aimed at the player, and quits the world on dispose.
 * SetWorld and SetPlayer have to run before the screen is added and loaded, since adding triggers
 * World.OnStart and loading, updating and drawing reach World and Player directly. Derived screens
 * choose music from the world's gameplay time, passed to UpdateMusic each update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel.Audio;
using Prilerel.GameObjects;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Networking.NetMessages;
using Prilerel.World;
using XenoSquad.Screens;

namespace Prilerel.Screens
{
    public abstract class GameplayScreen<TW, TP> : GameScreen where TW : PrilerelGameWorld where TP : PrilerelPlayer
    {
        private const double UpdateSeconds = 15;

        private FrameRateCounter _frameRate;
        private RenderTarget2D _screenTarget;

        protected bool IsNetworkGame
        {
            get { return PrilerelNetworkHandler.NetworkHandler.IsNetworkGame; }
        }

        public TW World { get; private set; }

        public TP Player { get; private set; }

        protected GraphicsDevice Graphics
        {
            get { return ScreenManager.Game.GraphicsDevice; }
        }

        protected GameplayScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            // Adding the screen runs Start, which needs World already set.
            OnAddAction = Start;
        }

        public void SetWorld(TW gameWorld)
        {
            World = gameWorld;
        }

        public void SetPlayer(TP player)
        {
            Player = player;
            AudioManager.SetOwner(player);
        }

        public virtual void SetOptions(OptionsIO options)
        {
            Player.InvertY = options.InvertY;
            // Maps the options value to a multiplier: 0 gives 0.5 and 75 gives 1.5; brightness 50
            // becomes 0.5.
            Player.Sensitivity = options.Sensitivity / 75.0f + 0.5f;
            World.Brightness = options.Brightness / 100.0f;
        }

        private void Start()
        {
            World.OnStart();
        }

        public override void LoadContent()
        {
            // The frame counter is shown only while a debugger is attached; Delete toggles it in
            // HandleInput.
            _frameRate = new FrameRateCounter(ScreenManager.Game, GameFonts.SmallFont)
            {
                Position = new Vector2(780, 120),
                Color = Color.White,
                Enabled = System.Diagnostics.Debugger.IsAttached
            };

            GraphicsDevice graphics = ScreenManager.GraphicsDevice;
            // Fixed 1280 by 720 target with a depth and stencil buffer, disposed in Dispose.
            _screenTarget = new RenderTarget2D(graphics, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
        }

        public virtual void LoadComplete()
        {
            AudioManager.SetMusicState(AudioManager.MusicState.Begin);
            Player.Camera.Initialize(GameManager.Game.GraphicsDevice.Viewport.AspectRatio, false);
            // The camera's aspect ratio comes from the current viewport before the world resets
            // the player's spawn.
            World.ResetSpawn(Player);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The real covered state is kept for HandleInput, but base.Update is always told the
            // screen is uncovered; the cursor is drawn only while another screen covers this one.
            IsCovered = coveredByOtherScreen;

            base.Update(gameTime, otherScreenHasFocus, false);

            ScreenManager.DrawCursor = coveredByOtherScreen;

            World.Update(Player, gameTime, false);
            AudioManager.Update(gameTime);
            UpdateMusic(World.GameplayTime);

            _frameRate.Update(gameTime);
        }

        private void UpdateNetwork(GameTime gameTime)
        {
            bool isNetworkSupported = GameManager.IsNetworkSupported;
        }

        public override void HandleInput(GameTime gameTime, InputState input)
        {
            if (IsCovered)
            {
                // A covered screen takes no input and also skips the mouse reset below.
                return;
            }

            PlayerIndex ctrlPlayer = ControllingPlayer.Value;

            // Pause or a lost gamepad opens the pause menu, taking priority over the frame counter
            // toggle and player input for that frame.
            if (input.IsPauseGame(ctrlPlayer) || input.IsGamePadDisconnected(ctrlPlayer))
            {
                AddScreen(new PauseMenu<TW, TP>(this), false);
            }
            else if (input.IsNewKeyPress(Keys.Delete, ctrlPlayer))
            {
                _frameRate.Toggle();
            }
            else if (Player != null)
            {
                Player.HandleInput(gameTime, input, ctrlPlayer, World);
            }

            input.ResetMouse();
        }


        public override void Draw(GameTime gameTime, Camera drawCamera)
        {
            ClearGraphics();
            Graphics.DepthStencilState = DepthStencilState.Default;

            World.Draw(gameTime, Player, drawCamera);
            // The held tool is drawn with the player's own camera, and not at all for an arena
            // camera.
            if (!drawCamera.IsArenaCamera)
            {
                Player.DrawPlayerTool(Player.Camera, World, gameTime);
            }

            // If the game is transitioning on or off, fade it out to black.
            if (TransitionPosition > 0)
            {
                ScreenManager.FadeBackBufferToBlack(TransitionPosition);
            }
        }

        protected void ClearGraphics()
        {
            // Clears colour to black and depth to 1; the stencil value 0 has no effect because the
            // stencil flag is not set.
            Graphics.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
        }

        protected override void Dispose(bool disposeResources)
        {
            AudioManager.SetOwner(null);
            World.Quit();
            if (_screenTarget != null)
            {
                _screenTarget.Dispose();
                _screenTarget = null;
            }
        }

        protected abstract void UpdateMusic(DateTime gameplayTime);
    }
}
