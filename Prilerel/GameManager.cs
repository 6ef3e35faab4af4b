/*
 * Holds the one running PrilerelGame in a static slot and exposes its screen manager, title,
 * aspect ratio and network support, each with a default while no game is set. Run creates the
 * game, stores it in Game, runs it and clears the slot afterwards. Exit and ResetGame act only
 * when a game exists.
 */
using System;
using Prilerel.Screens;

namespace Prilerel
{
    public static class GameManager
    {
        public static PrilerelGame Game
        {
            get;
            internal set;
        }

        public static ScreenManager ScreenManager
        {
            get { return Game == null ? null : Game.ScreenManager; }
        }

        public static string Title
        {
            get { return Game == null ? string.Empty : Game.Title; }
        }

        public static float AspectRatio
        {
            // With no game there is no viewport to ask, so a fixed ratio is returned instead.
            get { return Game == null ? 1.6666666f
                : Game.GraphicsDevice.Viewport.AspectRatio; }
        }

        public static bool IsNetworkSupported
        {
            get { return Game != null && Game.IsNetworkSupported; }
        }

        /// <summary>
        /// Quits and exits the current game.
        /// </summary>
        public static void Exit()
        {
            if (Game != null)
            {
                Game.Quit();
                Game.Exit();
            }
        }

        /// <summary>
        /// Reset the current game.
        /// </summary>
        public static void ResetGame()
        {
            if (Game != null)
            {
                Game.ResetGame();
            }
        }

        public static bool IsRunning()
        {
            // This reads Game without a null check, so it must only be called while a game is set.
            return Game.GameController.State == GameControlState.Running;
        }

        /// <summary>
        /// Runs the game using a T instance for the underlying process.
        /// </summary>
        /// <typeparam name="T">The underlying game class.</typeparam>
        public static void Run<T>()
            where T : PrilerelGame, new()
        {
            bool isSafeReset = true;
            // isSafeReset starts true and is not changed inside the loop, so the body runs once.
            do
            {
                try
                {
                    using (var game = new T())
                    {
                        Game = game;
                        game.Run();
                    }
                }
                catch (Exception ex)
                {
                    // The finally block has not run yet at this point, so Title still reads the
                    // failing game's title.
                    using (var reporter = new ErrorReporter(Title, ex))
                        reporter.Run();
                }
                finally
                {
                    Game = null;
                }
            } while (!isSafeReset);
            Logger.DebugLog("Game Ended");
        }
    }
}
