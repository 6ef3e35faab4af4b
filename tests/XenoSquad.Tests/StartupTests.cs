using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.Screens;
using Xunit;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace XenoSquad.Tests
{
    /// <summary>
    /// The start as a player makes it: the game's own program (Program.Main, GameManager.Run, a
    /// window under xvfb) in a process of its own, since a game's end quits SDL for the whole
    /// process and clears GameManager.Game. The test assembly rides along as a .NET startup hook
    /// (StartupDriver): a thread that puts key events into SDL's queue, the way the real keyboard
    /// reaches the game, and prints what the screens show.
    /// </summary>
    public class StartupTests
    {
        /// <summary>Runs the program from folder with the driver in the given mode; the steps it printed.</summary>
        static List<string> RunGame(string folder, string mode, out int exitCode)
        {
            string data = Path.Combine(Path.GetTempPath(), "xs-startup-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", "XenoSquad.dll")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["XENOSQUAD_DATA"] = data;
            start.Environment["DOTNET_STARTUP_HOOKS"] = typeof(StartupTests).Assembly.Location;
            start.Environment["XENOSQUAD_STARTUP_DRIVER"] = mode;
            var seen = new List<string>();
            exitCode = -1;
            using (Process game = Process.Start(start))
            {
                game.OutputDataReceived += (s, e) =>
                {
                    if (e.Data != null && e.Data.StartsWith(StartupDriver.Mark))
                        lock (seen) seen.Add(e.Data.Substring(StartupDriver.Mark.Length));
                };
                game.BeginOutputReadLine();
                game.BeginErrorReadLine();
                if (game.WaitForExit(58000))
                    exitCode = game.ExitCode;
                else
                    game.Kill(true);
                game.WaitForExit();
            }
            if (Directory.Exists(data))
                Directory.Delete(data, true);
            return seen;
        }

        [Fact]
        public void PressingStartLeadsToTheMainMenuAndItsQuitEndsTheGame()
        {
            int exitCode;
            List<string> seen = RunGame(AppContext.BaseDirectory, "start", out exitCode);

            string log = string.Join(" > ", seen) + " (exit code " + exitCode + ")";
            seen.RemoveAll(step => step.StartsWith("! ")); // exceptions, for the log
            Assert.Contains("title", seen);
            Assert.Contains("main menu: Join Battle, Manage ExoDrones, Invite (for Unlocks!), User Options, NEWS and PROMO, Quit", seen);
            // The main menu's Quit button, then Yes, ended the game (the driver never exits it).
            Assert.True(seen.LastOrDefault() == "yes" && exitCode == 0, log);
        }

        /// <summary>
        /// GameManager.Run's catch: a start that throws (here the item factory, whose XSJoin.xml is
        /// missing) shows ErrorReporter with the exception's message, and Escape (Back) closes it.
        /// </summary>
        [Fact]
        public void AnExceptionAtStartIsShownByErrorReporter()
        {
            string folder = Path.Combine(Path.GetTempPath(), "xs-broken-" + Guid.NewGuid().ToString("N"));
            string content = Path.Combine(folder, "Content");
            Directory.CreateDirectory(content);
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(AppContext.BaseDirectory).Where(d => Path.GetFileName(d) != "Content"))
                Directory.CreateSymbolicLink(Path.Combine(folder, Path.GetFileName(dir)), dir);
            foreach (string entry in Directory.GetFileSystemEntries(Path.Combine(AppContext.BaseDirectory, "Content")).Where(e => Path.GetFileName(e) != "XSJoin.xml"))
                File.CreateSymbolicLink(Path.Combine(content, Path.GetFileName(entry)), entry);
            int exitCode;
            List<string> seen;
            try
            {
                seen = RunGame(folder, "crash", out exitCode);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            string log = string.Join(" > ", seen) + " (exit code " + exitCode + ")";
            seen.RemoveAll(step => step.StartsWith("! "));
            Assert.True(seen.Any(step => step.StartsWith("error reporter: Could not find file") && step.Contains("XSJoin.xml")), log);
            Assert.True(seen.LastOrDefault() == "escape" && exitCode == 0, log);
        }
    }

    /// <summary>
    /// Runs in the game's process when XENOSQUAD_STARTUP_DRIVER is set. "start": presses start on
    /// the title, makes the first ExoDrone when the main menu asks for one, reads the main menu's
    /// buttons and picks Quit and Yes. "crash": reads ErrorReporter's message and closes it with
    /// Escape. Each step is printed with Mark.
    /// </summary>
    internal static class StartupDriver
    {
        public const string Mark = "STARTUP: ";
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static void Start()
        {
            string mode = Environment.GetEnvironmentVariable("XENOSQUAD_STARTUP_DRIVER");
            if (mode != "start" && mode != "crash")
                return;
            AppDomain.CurrentDomain.FirstChanceException += (s, e) =>
            {
                if (!(e.Exception is FileNotFoundException))
                    Console.WriteLine(Mark + "! " + e.Exception.GetType().Name + ": " + e.Exception.Message);
            };
            new Thread(mode == "start" ? (ThreadStart)Drive : Crashed) { IsBackground = true }.Start();
        }

        static void Report(string step)
        {
            Console.WriteLine(Mark + step.Replace('\n', ' '));
        }

        static GameScreen[] Screens
        {
            get
            {
                ScreenManager screens = GameManager.ScreenManager;
                return screens == null ? new GameScreen[0] : screens.GetScreens();
            }
        }

        static GameScreen Top { get { return Screens.LastOrDefault(s => s != null); } }

        /// <summary>
        /// Waits, as a player would, for what the game shows. After 50 s the driver reports the
        /// screens it was left on and ends the process.
        /// </summary>
        static void Until(Func<bool> done)
        {
            while (!done())
            {
                if (Clock.Elapsed.TotalSeconds > 50)
                {
                    Report("stuck on " + string.Join(", ", Screens.Select(s => s.GetType().Name + " " + s.ScreenState)));
                    Environment.Exit(2);
                }
                Thread.Sleep(20);
            }
        }

        static bool KeyIs(Keys key, bool down)
        {
            try
            {
                return Keyboard.GetState().IsKeyDown(key) == down;
            }
            catch (InvalidOperationException)
            {
                // the game's thread changed the key list while it was read
                return false;
            }
        }

        /// <summary>A key held until the game has read it down, then let go until it reads it up.</summary>
        static void Press(int key)
        {
            Keys xna = Sdl.ToXna(key);
            Sdl.Key(key, true);
            Until(() => KeyIs(xna, true));
            Sdl.Key(key, false);
            Until(() => KeyIs(xna, false));
        }

        static string Selected(GameScreen screen)
        {
            MenuEntry entry = ((MenuScreen)screen).CurrentEntry;
            return entry == null ? null : entry.Text;
        }

        /// <summary>Waits for ErrorReporter (the game MonoGame runs now), reports its message and closes it.</summary>
        static void Crashed()
        {
            PropertyInfo current = typeof(Microsoft.Xna.Framework.Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
            FieldInfo drawing = typeof(ErrorReporter).GetField("_spriteBatch", BindingFlags.NonPublic | BindingFlags.Instance);
            // drawing once its LoadContent has run
            Until(() => current.GetValue(null) is ErrorReporter && drawing.GetValue(current.GetValue(null)) != null);
            object reporter = current.GetValue(null);
            Report("error reporter: " + typeof(ErrorReporter).GetField("_messageText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reporter));
            Report("escape");
            Press(Sdl.Escape);
        }

        static void Drive()
        {
            // (A crash would show ErrorReporter instead.)
            Until(() => Top is StartMenu && Top.ScreenState == ScreenState.Active && GameManager.Game.IsActive);
            Report("title");
            Press(Sdl.Return);

            Until(() => Screens.OfType<MainMenu>().Any());
            MainMenu menu = Screens.OfType<MainMenu>().First();
            // The main menu's first Update opens the ExoDrone creation when there is none yet.
            Until(() => (Top == menu || Top is CreateProfileScreen) && Top.ScreenState == ScreenState.Active);
            if (Top is CreateProfileScreen)
            {
                // The name field is selected first; its keyboard input ends with Enter.
                Report("create profile");
                Press(Sdl.Return);
                Until(() => Guide.IsVisible);
                Sdl.Text("Tester");
                Press(Sdl.Return);
                Until(() => !Guide.IsVisible);
                Press(Sdl.Down);
                Report("class " + Selected(Top));
                Press(Sdl.Return);
            }

            Until(() => Top == menu && menu.ScreenState == ScreenState.Active);
            var entries = (List<MenuEntry>)typeof(MenuScreen).GetField("MenuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            Report("main menu: " + string.Join(", ", entries.Select(e => e.Text)));

            // Up from the first button wraps round to Quit.
            for (int i = 0; i < 8 && Selected(menu) != "Quit"; i++)
                Press(Sdl.Up);
            Report("selected " + Selected(menu));
            Press(Sdl.Return);

            Until(() => Top is MessageBox && Top.ScreenState == ScreenState.Active);
            GameScreen box = Top;
            for (int i = 0; i < 8 && Selected(box) != "Yes"; i++)
                Press(i % 2 == 0 ? Sdl.Left : Sdl.Up);
            Report(Selected(box) == "Yes" ? "yes" : "no yes");
            // MainMenu.ConfirmQuit calls GameManager.Exit: Run returns and the program ends.
            Press(Sdl.Return);
        }
    }

    /// <summary>Events put into SDL's queue, which the game reads each frame as it does the real keyboard's.</summary>
    internal static class Sdl
    {
        public const int Return = 13, Escape = 27, Left = 0x40000050, Down = 0x40000051, Up = 0x40000052;

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(IntPtr sdlEvent);

        public static Keys ToXna(int key)
        {
            switch (key)
            {
                case Return: return Keys.Enter;
                case Escape: return Keys.Escape;
                case Left: return Keys.Left;
                case Down: return Keys.Down;
                default: return Keys.Up;
            }
        }

        static void Push(Action<IntPtr> fill)
        {
            IntPtr ev = Marshal.AllocHGlobal(56);
            Marshal.Copy(new byte[56], 0, ev, 56);
            fill(ev);
            SDL_PushEvent(ev);
            Marshal.FreeHGlobal(ev);
        }

        public static void Key(int key, bool down)
        {
            Push(ev =>
            {
                Marshal.WriteInt32(ev, 0, down ? 0x300 : 0x301); // SDL_KEYDOWN / SDL_KEYUP
                Marshal.WriteByte(ev, 12, (byte)(down ? 1 : 0));
                // scancode: Return 40, Escape 41; an arrow's keycode is its scancode | 1 << 30
                Marshal.WriteInt32(ev, 16, key == Return ? 40 : key == Escape ? 41 : key & 0xff);
                Marshal.WriteInt32(ev, 20, key);
            });
        }

        public static void Text(string text)
        {
            Push(ev =>
            {
                Marshal.WriteInt32(ev, 0, 0x303); // SDL_TEXTINPUT, UTF-8 text from byte 12
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                Marshal.Copy(bytes, 0, ev + 12, bytes.Length);
            });
        }
    }
}

/// <summary>.NET runs StartupHook.Initialize before Main in a process started with DOTNET_STARTUP_HOOKS.</summary>
internal static class StartupHook
{
    public static void Initialize()
    {
        XenoSquad.Tests.StartupDriver.Start();
    }
}
