using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Screens.Menu;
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

        /// <summary>Frames until done, for at most that many seconds; whether it is done.</summary>
        public static bool FramesUntil(Func<bool> done, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!done() && DateTime.UtcNow < end)
                Frame();
            return done();
        }

        /// <summary>The named field or property of o, hidden ones and those of its base types included.</summary>
        public static object Get(object o, string name)
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly;
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any);
                if (f != null) return f.GetValue(o);
                PropertyInfo p = t.GetProperty(name, Any);
                if (p != null) return p.GetValue(o);
            }
            throw new MissingMemberException(o.GetType().Name, name);
        }

        /// <summary>The notices shown, word-wrapped text back on one line.</summary>
        public static string[] Notices()
        {
            return Game.ScreenManager.GetScreens().OfType<MessageBox>()
                .Select(m => string.Join(" ", Get(m, "_message").ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries))).ToArray();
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
