using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.IO;
using Prilerel.Network;
using XenoSquad.ClassSystem;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>Tests that drive the process's one game run in this collection, one at a time.</summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection { }

    /// <summary>
    /// The process's one game (a window under xvfb), made on first use on its own thread, which
    /// then runs every game call (its GL context), signed in with storage under XENOSQUAD_DATA (a
    /// temp folder) and an ExoDrone, as after the main menu. The static constructor only starts
    /// the thread: waiting there for the thread would deadlock on the type's initialization.
    /// </summary>
    internal static class TestGame
    {
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static TestGame()
        {
            new Thread(() => { foreach (Action a in Work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
        }

        public static XenoSquadGame Game { get; private set; }
        static Prilerel.TerrainSystem.VoxelTypeCodex GameCodex;

        // MonoGame's queue of GL work that other threads (the map loading) hand to the game's thread;
        // its own loop runs it after every Tick.
        static readonly MethodInfo RunQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        /// <summary>One frame of the game's loop: Tick, then the GL work queued by other threads.</summary>
        public static void Frame()
        {
            Game.Tick();
            RunQueued.Invoke(null, null);
        }

        public static void OnGame(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try
                    {
                        if (Game == null) { Start(); GameCodex = Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex; }
                        // Tests of the AI and the engine core put a codex of their own in the static.
                        Prilerel.TerrainSystem.VET_TerrainSystem._voxelCodex = GameCodex;
                        action();
                    }
                    catch (Exception e) { error = e; }
                    done.Set();
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("on the game thread", error);
        }

        static void Start()
        {
            Environment.SetEnvironmentVariable("XENOSQUAD_DATA", Path.Combine(Path.GetTempPath(), "xs-game-" + Environment.ProcessId));
            // MonoGame takes its UI thread from the first thread that touched it (an earlier test's game
            // in a full run): this thread makes and drives this game.
            typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading").GetField("_mainThreadId", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, Thread.CurrentThread.ManagedThreadId);
            Game = new XenoSquadGame();
            typeof(GameManager).GetProperty("Game").SetValue(null, Game);
            Game.RunOneFrame();
            PrilerelNetworkHandler.NetworkHandler.SignIn(Game.ScreenManager, PlayerIndex.One, () => { });
            GlobalHelpers.ControllingPlayer = PlayerIndex.One;
            StorageContainerIO.InitializeDevice();
            StorageContainerIO.InitializeStorageContainer(GameManager.Title);
            OptionsIO.InitializeOptions<OptionsIO>();
            GameSettings.InitializeGameSettings();
            XSProfileData profile = GameSettings.GameSettingsSingleton.LoadProfile(NetworkManager.GamerTag);
            profile.SelectedProfile = 0;
            profile.CurrentProfile().Initialize(new XSCharacterSetup("Tester", 1));
            profile.UpdateValidCount();
            profile.CurrentProfile().Save();
        }
    }
}
