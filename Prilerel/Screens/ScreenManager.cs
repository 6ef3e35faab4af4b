/*
 * Owns the list of game screens. AddScreen and RemoveScreen only queue screens under a lock. Each
 * Update first applies those queues, then walks the screens from the last one in the list down.
 * Every screen learns whether another has focus or covers it, and input goes to the top active
 * non-HUD screen and any screens below that let the game keep running. Draw renders screens in
 * list order. When any visible screen asks for noise or a red tint, the frame is drawn into a
 * 1280x720 render target and composited through a post-process effect. Screens that handle network
 * messages are registered on add and unregistered on remove.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Prilerel.Audio;
using Prilerel.Network;

namespace Prilerel.Screens
{
    public class ScreenManager : DrawableGameComponent
    {
        /// <summary>
        /// The screen that last received input; used to detect when focus moves to a different
        /// screen.
        /// </summary>
        private GameScreen _lastActiveScreen;
        private bool _newActiveScreen;
        private bool _isInitialized;
        /// <summary>
        /// Ordered from bottom to top: index 0 is drawn first and updated last.
        /// </summary>
        private readonly List<GameScreen> _screens = new List<GameScreen>(20);
        /// <summary>
        /// Per-frame copy of _screens that the update walk consumes from the end.
        /// </summary>
        private readonly List<GameScreen> _screensToUpdate = new List<GameScreen>(20);
        /// <summary>
        /// Pending additions, filled by AddScreen under a lock and moved into _screens at the start
        /// of the next Update.
        /// </summary>
        private readonly List<GameScreen> _addScreens = new List<GameScreen>(20);
        /// <summary>
        /// Pending removals, applied after pending additions during the next Update.
        /// </summary>
        private readonly List<GameScreen> _removeScreens = new List<GameScreen>(20);
        private readonly InputState _input = InputState.Instance;
        /// <summary>
        /// Fixed 1280x720 with depth and stencil, matching the layout size screens draw in.
        /// </summary>
        private RenderTarget2D _renderTarget;

        public bool DrawCursor { get; set; }
        public SpriteBatch SpriteBatch { get; private set; }
        public bool TraceEnabled { get; set; }
        #region Constructor and Initialization

        public ScreenManager(Game game)
            : base(game)
        {
            DrawCursor = true;
            // Touch gestures are turned off globally.
            TouchPanel.EnabledGestures = GestureType.None;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Set after base.Initialize, which in XNA runs LoadContent. From here on, AddScreen
            // loads each screen itself.
            _isInitialized = true;
            // Off-screen target used only on frames that need the noise or red post-process.
            _renderTarget = new RenderTarget2D(GraphicsDevice, 1280, 720, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
        }

        protected override void LoadContent()
        {
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            // Loads only screens already in _screens; queued additions are not covered here.
            foreach(GameScreen screen in _screens)
                LoadScreen(screen);
        }

        /// <summary>
        /// A screen whose LoadContent throws is logged and unloaded, and false is returned, so
        /// AddScreen drops it.
        /// </summary>
        private bool LoadScreen(GameScreen screen)
        {
            bool loadSuccess = true;
            try
            {
                screen.LoadContent();
            }
            catch(Exception ex)
            {
                Logger.Log(ex);
                screen.UnloadContent();
                loadSuccess = false;
            }
            return loadSuccess;
        }

        protected override void UnloadContent()
        {
            foreach (GameScreen screen in _screens)
                screen.UnloadContent();
        }

        private void RemoveScreens()
        {
            // The count is read without the lock as a cheap early-out; a screen queued just after
            // this check is handled next frame.
            if(_removeScreens.Count != 0)
            {
                GameScreen[] screens;
                lock(_removeScreens)
                {
                    // Takes a snapshot and clears the queue under the lock, then does the slow
                    // removal work outside it.
                    screens = _removeScreens.ToArray();
                    _removeScreens.Clear();
                }

                foreach(GameScreen screen in screens)
                {
                    _screens.Remove(screen);
                    // Screens flagged IgnoreUnloadOnRemove leave the list but keep their content
                    // and are not disposed.
                    if(!screen.IgnoreUnloadOnRemove)
                    {
                        screen.Dispose();
                        screen.UnloadContent();
                    }
                }
            }
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime)
        {
            // Read the keyboard and gamepad.
            _input.Update(GraphicsDevice.Viewport.Bounds, gameTime);

            // Queues are applied before the walk, so a screen added during the last frame gets its
            // first update now.
            UpdateScreens();

            _screensToUpdate.Clear();
            foreach(GameScreen screen in _screens)
                _screensToUpdate.Add(screen);

            // When the window is inactive, or the guide shows (XNA makes the game inactive then), no
            // screen gets input at all.
            bool otherScreenHasFocus = !Game.IsActive || Guide.IsVisible;
            var coveredByOtherScreen = false;
            while(_screensToUpdate.Count > 0)
            {
                // Takes from the end, so the topmost screen updates first and lower screens see
                // the focus and cover flags it set.
                var screen = _screensToUpdate[_screensToUpdate.Count - 1];
                _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
                // HUD screens are updated but never take input or mark lower screens as covered.
                if(!screen.IsHUD)
                {
                    if(screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                    {
                        // If this is the first active screen we came across,
                        // give it a chance to handle input.
                        if(!otherScreenHasFocus)
                        {
                            // True only when focus moves to a screen different from the last one;
                            // the first ever focused screen gives false because _lastActiveScreen
                            // is null.
                            _newActiveScreen = _lastActiveScreen != null && !_lastActiveScreen.Equals(screen);
                            _lastActiveScreen = screen;
                            // If this screen is stopping game time, we need to set a flag indicating other screens will no
                            // longer have focus.
                            if(!screen.KeepRunningGame && !screen.IsHUD)
                                otherScreenHasFocus = true;
                            // DeadButtonKeyCheck runs only on the frame focus changes screens.
                            if(_newActiveScreen)
                                _input.DeadButtonKeyCheck();
                            screen.HandleInput(gameTime, _input);
                        }
                        // If this is an active non-popup, inform any subsequent
                        // screens that they are covered by it.
                        coveredByOtherScreen = true;
                    }
                }
            }

            if(TraceEnabled)
                TraceScreens();
        }

        private void UpdateScreens()
        {
            // Same snapshot-under-lock pattern as removal; OnAddAction runs after the screen has
            // joined _screens.
            if(_addScreens.Count != 0)
            {
                GameScreen[] screens;
                lock(_addScreens)
                {
                    screens = _addScreens.ToArray();
                    _addScreens.Clear();
                }

                foreach(GameScreen screen in screens)
                {
                    _screens.Add(screen);
                    if(screen.OnAddAction != null)
                        screen.OnAddAction();
                }
            }
            // Removals follow additions, so a screen added and removed within one frame is added
            // and then taken out again.
            RemoveScreens();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void TraceScreens()
        {
        }

        /// <summary>
        /// Records that the Static sound was started, so it is stopped once when the effect ends.
        /// </summary>
        private bool playingStatic;

        public override void Draw(GameTime gameTime)
        {
            var noise = 0f;
            var redFocus = 0f;
            foreach(var screen in _screens)
            {
                if(screen.ScreenState == ScreenState.Hidden)
                    continue;
                // Every visible screen finishes its off-screen passes before any screen draws to
                // the frame, so those passes cannot disturb the target that is bound below.
                screen.DrawToRenderTargets(gameTime);
                // The strongest request among visible screens wins for both effects.
                noise = Math.Max(noise, screen.NoiseAmount);
                redFocus = Math.Max(redFocus, screen.ScreenRedAmount);
            }

            if(noise != 0 || redFocus != 0)
            {
                GameManager.Game.GraphicsDevice.SetRenderTarget(_renderTarget);
                // While noise lasts, PlaySound("Static") is called on each drawn frame, but only
                // when sound is enabled.
                if(noise != 0 && AudioManager.SoundEnabled)
                {
                    AudioManager.PlaySound("Static");
                    playingStatic = true;
                }
            }
            else
            {
                if(playingStatic)
                    AudioManager.StopSound("Static");
                playingStatic = false;
            }

            foreach(GameScreen screen in _screens)
                if(screen.ScreenState != ScreenState.Hidden)
                    screen.Draw(gameTime);

            // Returns to the back buffer, clears it, and composites the captured frame in one
            // full-screen sprite.
            if(noise != 0 || redFocus != 0)
            {
                GameManager.Game.GraphicsDevice.SetRenderTarget(null);
                GameManager.Game.GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
                
                if(noise != 0)
                {
                    // Scales and caps the noise: NoiseAmount 0.3 gives 0.03, and anything at or
                    // above 0.4 gives 0.04.
                    noise = Math.Min(0.04f, noise * 0.1f);

                    PrilerelResources.PostProcessResource._postProcessEffect.CurrentTechnique = PrilerelResources.PostProcessResource._postProcessEffect.Techniques["PostProcessNoise"];
                    PrilerelResources.PostProcessResource._postProcessEffect.Parameters["fNoiseAmount"].SetValue(noise);
                    PrilerelResources.PostProcessResource._postProcessEffect.Parameters["fTimer"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
                    // The seed is fixed; variation over time comes from fTimer.
                    PrilerelResources.PostProcessResource._postProcessEffect.Parameters["iSeed"].SetValue(124);
                    GameManager.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, PrilerelResources.PostProcessResource._postProcessEffect);
                    GameManager.ScreenManager.SpriteBatch.Draw(_renderTarget, GameManager.Game.GraphicsDevice.PresentationParameters.Bounds, Color.White);
                }
                else if(redFocus != 0)
                {
                    redFocus = Math.Min(1, redFocus);
                    
                    PrilerelResources.PostProcessResource._postProcessEffect.CurrentTechnique = PrilerelResources.PostProcessResource._postProcessEffect.Techniques["PostProcessHit"];
                    GameManager.ScreenManager.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, PrilerelResources.PostProcessResource._postProcessEffect);
                    // Color times a float scales all four channels, so redFocus 0.5 gives
                    // half-strength red at half alpha.
                    GameManager.ScreenManager.SpriteBatch.Draw(_renderTarget, GameManager.Game.GraphicsDevice.PresentationParameters.Bounds, Color.Red*redFocus);
                }

                // Closes whichever Begin ran above; one of the two branches always ran because
                // noise or redFocus is non-zero here.
                GameManager.ScreenManager.SpriteBatch.End();
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Last non-null controlling player passed to AddScreen; before any it is PlayerIndex.One,
        /// the enum's zero value.
        /// </summary>
        public PlayerIndex LastPlayer { get; private set; }
        public void AddScreen(GameScreen screen)
        {
            AddScreen(screen, LastPlayer);
        }

        /// <summary>
        /// A null screen is ignored. A null controllingPlayer leaves LastPlayer as it was and gives
        /// the screen no controlling player.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            if(screen == null)
                return;
            if(controllingPlayer.HasValue)
                LastPlayer = controllingPlayer.Value;
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;

            // After initialization the screen loads here; if loading fails it is neither queued
            // nor registered for network messages.
            if(_isInitialized)
                if(!LoadScreen(screen))
                    return;

            lock(_addScreens)
                _addScreens.Add(screen);

            // Network registration is immediate, although the screen joins _screens only at the
            // next Update.
            if(screen is INetworkMessageHandler)
                NetworkGameState.GameState.AddMessageHandler(screen as INetworkMessageHandler);
        }

        /// <summary>
        /// The network handler is removed at once, but unloading and disposal wait for the next
        /// Update.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            lock(_removeScreens)
                _removeScreens.Add(screen);
            if(screen is INetworkMessageHandler)
                NetworkGameState.GameState.RemoveMessageHandler(screen as INetworkMessageHandler);
        }

        public bool HasScreens()
        {
            return _screens.Any();
        }

        /// <summary>
        /// With remove true, every screen is queued for removal and a full Update runs with a zero
        /// GameTime so they leave immediately. With remove false, each screen is asked to exit
        /// through its own transition.
        /// </summary>
        public void ClearScreens(bool remove)
        {
            foreach(var screen in _screens.ToArray())
            {
                if(remove)
                    RemoveScreen(screen);
                else
                    screen.ExitScreen();
            }
            if(remove)
                Update(new GameTime());
        }

        /// <summary>
        /// Returns a copy, so callers can iterate while screens are added or removed.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            return _screens.ToArray();
        }

        /// <summary>
        /// Fades whatever render target is currently bound toward black by the given alpha.
        /// </summary>
        public void FadeBackBufferToBlack(float alpha)
        {
            SpriteBatch.Begin();
            SpriteBatch.FadeBackground(GraphicsDevice.Viewport, Color.Black, alpha);
            SpriteBatch.End();
        }
        #endregion
    }
}
