/*
 * Serves as the base for a task that reports progress and, when done, replaces the screen stack.
 * Subclasses implement StartMonitor and set DisplayText, Percent and Screens as they go.
 * OnComplete clears all screens, pushes the collected Screens in order and empties the list. The
 * constructor registers the monitor as a network message handler at once, and OnComplete removes
 * it again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.Network;
using System.Threading;
using Prilerel.Screens.Menu;

namespace Prilerel.Screens
{
    public abstract class ProgressMonitor : INetworkMessageHandler
    {
        private readonly bool _isAsynchronous;
        protected ProgressMonitor(bool asynchronous)
        {
            Name = "Progress Monitor";
            _isAsynchronous = asynchronous;
            NetworkGameState.GameState.AddMessageHandler(this);
        }

        public virtual void OnComplete()
        {
            // Passing true to ClearScreens removes the current screens before the collected ones
            // are added.
            ScreenManager smgr = GameManager.ScreenManager;
            smgr.ClearScreens(true);

            foreach (GameScreen screen in this.Screens)
            {
                smgr.AddScreen(screen);
            }

            this.Screens.Clear();

            NetworkGameState.GameState.RemoveMessageHandler(this);
        }

        protected abstract void StartMonitor();

        private bool _started;

        public string DisplayText { get; protected set; }

        public bool HasPercent { get; protected set; }

        public int Percent { get; protected set; }
        public bool IsComplete { get; protected set; }

        public List<GameScreen> Screens = new List<GameScreen>();

        protected void SetDisplay(string display, bool hasPercent)
        {
            this.DisplayText = display;
            this.HasPercent = hasPercent;
        }

        protected MenuManager MenuManager
        {
            get { return LookAndFeel.MenuManager; }
        }

        /// <summary>
        /// Replaces any collected screens with just the main menu and marks the monitor complete.
        /// </summary>
        public void AddMainMenu()
        {
            this.Screens.Clear();
            this.Screens.Add(this.MenuManager.GetMainMenu());
            this.IsComplete = true;
        }

        public void Start()
        {
            // Start runs at most once, and later calls return at once.
            if (this._started)
            {
                return;
            }

            this._started = true;

            // An asynchronous monitor runs StartMonitor on the caller's thread, and IsComplete is
            // set there only through EndMonitor or AddMainMenu. Otherwise a new thread runs
            // BeginMonitor, which sets IsComplete when StartMonitor returns.
            if (this._isAsynchronous)
            {
                this.StartMonitor();
            }
            else
            {
                Thread monitorThread = new Thread(BeginMonitor);
                monitorThread.Start();
            }
        }

        private void BeginMonitor()
        {
            this.StartMonitor();
            this.IsComplete = true;
        }

        protected void EndMonitor()
        {
            this.IsComplete = true;
        }

        public string Name { get; protected set; }
        /// <summary>
        /// The base handles no messages and returns false for every one.
        /// </summary>
        public virtual bool HandleMessage(NetworkMessage message, GameTime gameTime)
        {
            return false;
        }
    }
}
