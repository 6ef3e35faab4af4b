/*
 * Provides the base for screens run by a ScreenManager: it tracks a transition position, focus and
 * cover flags, and a content manager of its own. Each call to the public Update takes the focus
 * and cover flags, moves TransitionPosition toward 0 or 1 through UpdateTransition, sets
 * ScreenState from the result, and runs the protected Update hook only while the screen is fading
 * in or fully on. ExitScreen either removes the screen at once or sets IsExiting, after which
 * Update fades it out and removes it when the fade ends. The helpers that add, swap or remove
 * screens and show message boxes all go through ScreenManager, which must be set before they are
 * used.
 */
using System;
using Prilerel.Audio;
using Prilerel.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
    /// <summary>
    /// Base screen. Its transition runs from TransitionPosition 1, fully off, to 0, fully on.
    /// </summary>
    public abstract class GameScreen
    {
        private bool _otherScreenHasFocus;
        
        private ContentManager _contentManager;
        private GestureType _enabledGestures;

        protected GameScreen()
        {
            // With zero durations, UpdateTransition moves a full step per call, so a screen
            // keeping these defaults goes from 1 to 0 and becomes Active on its first update.
            TransitionOnTime = TimeSpan.Zero;
            TransitionOffTime = TimeSpan.Zero;
            // Starts fully off, so the first updates fade the screen in.
            TransitionPosition = 1;
            ScreenState = ScreenState.TransitionOn;
        }
        
        public static float Scale { get { return GlobalHelpers.GameScale; } }
        
        public float NoiseAmount { get; set; }
         
        public float ScreenRedAmount { get; set; }

        public Action OnAddAction { get; set; }

        public bool IsPopup { get; protected set; }

        public bool KeepRunningGame { get; protected set; }
        
        public bool IgnoreUnloadOnRemove { get; set; }

        public bool IsHUD { get; protected set; }

        public SpriteFont Font { get; protected set; }

        public TimeSpan TransitionOnTime { get; set; }

        public TimeSpan TransitionOffTime { get; set; }

        protected float TransitionPosition { get; set; }

        public float TransitionAlpha
        {
            // The alpha is the inverse of the position: a position of 0.25 gives 0.75, and a fully
            // off screen gives 0.
            get { return 1f - TransitionPosition; }
        }

        public ScreenState ScreenState { get; protected set; }

        public bool IsExiting { get; private set; }
        
        /// <summary>
        /// Only IsExiting is cleared; TransitionPosition and ScreenState keep the values they had.
        /// </summary>
        protected virtual void ResetScreen()
        {
            IsExiting = false;
        }
        
        public bool IsActive
        {
            get
            {
                // The focus flag is the one passed to the latest Update, so it is false before the
                // first call. A screen that is fading out or hidden is never active, even when it
                // has focus.
                return !_otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn ||
                        ScreenState == ScreenState.Active);
            }
        }
        
        public bool IsCovered { get; set; }

        protected bool IgnoreCover { get; set; }

        public bool IsTop {get { return !_otherScreenHasFocus; }}

        public bool IsLoaded { get; private set; }

        public ScreenManager ScreenManager { get; set; }

        /// <summary>
        /// This property and Viewport read through ScreenManager, so they need it set first.
        /// </summary>
        public SpriteBatch SpriteBatch { get { return ScreenManager.SpriteBatch; } }
        
        public Viewport Viewport { get { return ScreenManager.GraphicsDevice.Viewport; } }

        public ContentManager Content
        {
            // A content manager is created per screen on first use, so UnloadContent frees only
            // this screen's assets.
            get { return _contentManager ?? (_contentManager = new ContentManager(ScreenManager.Game.Services, "Content")); }
        }

        public PlayerIndex? ControllingPlayer { get; protected internal set; }

        public GestureType EnabledGestures
        {
            get { return _enabledGestures; }
            protected set
            {
                _enabledGestures = value;
                // The gesture change reaches the touch panel only while the screen is Active.
                if (ScreenState == ScreenState.Active)
                {
                    TouchPanel.EnabledGestures = value;
                }
            }
        }

        protected bool IsGuideVisible
        {
            get { 
                PrilerelNetworkHandler networkHandler = PrilerelNetworkHandler.NetworkHandler;
                // Returns false when no network handler exists.
                return networkHandler != null && networkHandler.IsGuideVisible; 
            }
        }
        
        public virtual void LoadContent()
        {
            // IsLoaded has a private setter, so overrides must call this base method for IsLoaded
            // to become true.
            IsLoaded = true;
        }

        public virtual void UnloadContent()
        {
            // The manager is created only when Content is first read, so a screen that never
            // loaded through it has nothing to unload here.
            if (_contentManager != null)
            {
                _contentManager.Unload();
            }
        }

        public virtual void HandleInput(GameTime gameTime, InputState input) { }

        /// <summary>
        /// Exiting takes priority over being covered. A screen is removed only once its off
        /// transition reaches 1.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // The focus flag is stored before the state changes, so IsActive and IsTop reflect
            // this call.
            _otherScreenHasFocus = otherScreenHasFocus;
            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;

                // UpdateTransition returns false once the end is reached.
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    // Removal happens only after TransitionPosition has been clamped at 1.
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen && !IgnoreCover)
            {
                // While covered, the screen fades toward 1 and becomes Hidden there. Screens with
                // IgnoreCover skip this branch and keep fading in.
                ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? 
                    ScreenState.TransitionOff : ScreenState.Hidden;
            }
            else
            {
                // With a TransitionOnTime of 500 ms and 16 ms frames, each step is 0.032, so going
                // from 1 to 0 takes 32 updates, and the state stays TransitionOn until the last of
                // them.
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) 
                    ? ScreenState.TransitionOn : ScreenState.Active;
            }
            
            // Covered or hidden screens skip their own update logic.
            if (ScreenState == ScreenState.Active || ScreenState == ScreenState.TransitionOn)
            {
                // This calls the protected one-argument overload, the per-frame hook that
                // subclasses override.
                Update(gameTime);
            }
        }

        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // A zero duration completes the transition in one step. Otherwise the step is the
            // fraction of the duration that elapsed: 16 ms out of 500 ms gives 0.032.
            var transitionDelta = time == TimeSpan.Zero
                                  ? 1
                                  : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            // A direction of -1 moves the screen toward fully on (0), and +1 moves it toward fully
            // off (1).
            TransitionPosition += transitionDelta * direction;

            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                // Clamping keeps an overshoot such as -0.02 out of TransitionAlpha.
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }
        
        
        public virtual void DrawToRenderTargets(GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime, Camera drawCamera) { }
        
        public virtual void Draw(GameTime gameTime) { }
        
        protected virtual void Update(GameTime gameTime) { }

        public virtual void ExitScreen()
        {
            // With no off transition, the screen is removed at once rather than marked exiting.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                // On its next call, Update starts the off transition and then removes the screen
                // when that transition ends.
                IsExiting = true;
            }
        }
        
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            // The flag makes sure Dispose(true) runs at most once per instance.
            if (!IsDisposed)
            {
                Dispose(true);
                IsDisposed = true;
            }
        }
        
        protected virtual void Dispose(bool disposeResources) {}
        
        public void AddScreen(GameScreen screen)
        {
            AddScreen(screen, false);
        }

        public void AddScreen(GameScreen screen, bool removeThis)
        {
            ScreenManager screenManager = ScreenManager;
            // Without a manager nothing happens, and this screen is not removed either.
            if (screenManager == null) { return; }
            if(screen != null)
                screenManager.AddScreen(screen, ControllingPlayer);
            if(removeThis)
                screenManager.RemoveScreen(this);
        }
        
        protected void SwitchScreen(GameScreen screen)
        {
            // A null screen leaves this screen and its transition times unchanged.
            if(screen == null)
                return;

            // Both times are set to zero so the swap happens in one frame, with no fade.
            TransitionOffTime = TimeSpan.Zero;
            screen.TransitionOnTime = TimeSpan.Zero;
            // The new screen is added before this one is removed, and it inherits
            // ControllingPlayer.
            ScreenManager.AddScreen(screen, ControllingPlayer);
            ScreenManager.RemoveScreen(this);
        }

        protected void DisplayOk(string message)
        {
            // Passes an empty title and -1 for yPosition, the same yPosition the two-argument
            // overload passes.
            DisplayOk(String.Empty, message, -1);
        }

        protected void DisplayOk(string title, string message)
        {
            DisplayOk(title, message, -1);
        }

        protected void DisplayOk(string title, string message, int yPosition)
        {
            // The message box is added to the manager as a screen of its own, above this one.
            Display(MessageBox.CreateOk(title, message, yPosition));
        }

        protected void Display(MessageBox messageBox)
        {
            // The message box is shown for this screen's ControllingPlayer, which may be null.
            Display(messageBox, ControllingPlayer);
        }

        protected void Display(MessageBox messageBox, PlayerIndex? playerIndex)
        {
            ScreenManager.AddScreen(messageBox, playerIndex);
        }
    }
}
