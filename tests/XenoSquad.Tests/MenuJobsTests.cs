/*
 * Tests the main menu's dialogs and commands by building screens by hand on a game object that is
 * never run, then reading their private state through reflection. The constructor installs an
 * uninitialized MenuGame whose ScreenManager has only its _addScreens list, so Added() shows
 * whatever each action queued. Shown gives a screen the fixed-width font and a content manager
 * that has no device, so layout and text content can load. Tests that touch storage call
 * OpenStorage first. Dispose puts back each static saved in the fields, and puts back the storage
 * if the temp folder was made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.Audio;
using Prilerel.Hash;
using Prilerel.IO;
using Prilerel.Network;
using Microsoft.Xna.Framework.Net;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.GameObjects;
using XenoSquad.GameWorld;
using XenoSquad.Screens;
using Xunit;
using MessageBox = Prilerel.Screens.Menu.MessageBox;

namespace XenoSquad.Tests
{
    /// <summary>
    /// The main menu's jobs: options, news, credits, promo code, quit, crash screen. The screens run
    /// on a game object that never runs (the process's one game is TestGame's): its ScreenManager
    /// queues what they add. Storage is a temp folder (XENOSQUAD_DATA); shared statics are put back.
    /// No valid promo code is made.
    /// </summary>
    [Collection("MenuJobs")]
    public class MenuJobsTests : IDisposable
    {
        /// <summary>
        /// Every reflection lookup here uses these flags, so a member that became public or static
        /// would not be found and the following GetValue or Invoke would throw.
        /// </summary>
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Three groups of three characters joined by hyphens, each a digit 1-9, a lowercase letter
        /// or a capital O: "abc-def-ghi" matches, "abcdefghi" and "ab0-def-ghi" do not.
        /// </summary>
        static readonly Regex CodeForm = new Regex("^[1-9a-zO]{3}-[1-9a-zO]{3}-[1-9a-zO]{3}$");

        /// <summary>The game's title, as XenoSquadGame names it; its Quit calls are recorded.</summary>
        class MenuGame : PrilerelGame
        {
            /// <summary>
            /// Holds each closeStorage argument in call order; it is assigned in the test
            /// constructor because this object's field initializers never run.
            /// </summary>
            public List<bool> Quits;
            /// <summary>
            /// The tests create MenuGame only through GetUninitializedObject, so this constructor
            /// and its base call do not run; Title is set by reflection instead.
            /// </summary>
            MenuGame() : base("ObveMex", null, false) { }
            protected override GameController CreateGameController() => null;
            /// <summary>
            /// Records and returns, so the _shouldExit flag the quit test checks has to be set by
            /// whatever called Quit, not here.
            /// </summary>
            public override void Quit(bool closeStorage) { Quits.Add(closeStorage); }
        }

        /// <summary>
        /// Gives ContentManager a graphics service whose device is null, which is enough to build
        /// one without a real device.
        /// </summary>
        class NoDevice : IGraphicsDeviceService
        {
            public GraphicsDevice GraphicsDevice => null;
#pragma warning disable CS0067
            /// <summary>
            /// The interface requires these events; nothing raises them, hence the silenced
            /// unused-event warning.
            /// </summary>
            public event EventHandler<EventArgs> DeviceCreated, DeviceDisposing, DeviceReset, DeviceResetting;
#pragma warning restore CS0067
        }

        /// <summary>
        /// No PrilerelGame or Game constructor runs, so no window or device is made; the
        /// constructor below sets by hand each member the tests use.
        /// </summary>
        readonly MenuGame _game = (MenuGame)RuntimeHelpers.GetUninitializedObject(typeof(MenuGame));
        /// <summary>
        /// These saved values are read when the instance is made, before the constructor swaps
        /// them, and Dispose writes them back in the same order.
        /// </summary>
        readonly PrilerelGame _oldGame = GameManager.Game;
        readonly OptionsIO _oldOptions = OptionsIO.Options;
        readonly bool _oldStorage = StorageContainerIO.ContainerExists;
        readonly bool _oldMusic = AudioManager.MusicEnabled, _oldSounds = AudioManager.SoundEnabled;
        readonly PrilerelNetworkHandler _oldNetwork = PrilerelNetworkHandler.NetworkHandler;
        readonly float _oldScale = GlobalHelpers.GameScale;
        readonly string _oldData = Environment.GetEnvironmentVariable("XENOSQUAD_DATA");
        /// <summary>
        /// A fresh folder per test instance, so runs cannot see each other's saved options.
        /// </summary>
        readonly string _data = Path.Combine(Path.GetTempPath(), "xs-menujobs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Shared by every test and built once; it needs no device.
        /// </summary>
        static readonly SpriteFont Font = TenPixelFont();

        public MenuJobsTests()
        {
            _game.Quits = new List<bool>();
            // Storage paths come from GameManager.Title, so this value names the folder: the
            // options file lands in <_data>/ObveMex/Options.xml.
            typeof(PrilerelGame).GetProperty("Title").SetValue(_game, "ObveMex");
            var screens = (ScreenManager)RuntimeHelpers.GetUninitializedObject(typeof(ScreenManager));
            // never constructed: their finalizers (Dispose(false)) must not run
            GC.SuppressFinalize(_game);
            GC.SuppressFinalize(screens);
            // Added() reads this list back; it is the only ScreenManager state set, because
            // nothing else of the manager is used.
            typeof(ScreenManager).GetField("_addScreens", Hidden).SetValue(screens, new List<GameScreen>());
            typeof(PrilerelGame).GetProperty("ScreenManager").SetValue(_game, screens);
            // Installed only after ScreenManager is set, so code reaching the game through
            // GameManager sees it complete.
            SetGame(_game);
            // the handler the game makes at start; its gamer tag is "NoGamerTag" until sign-in
            if (_oldNetwork == null)
                PrilerelNetworkHandler.NetworkHandler = new NetworkHandler_XNA(5, NetworkSessionType.PlayerMatch);
            // A scale of 1 keeps positions in plain pixels, which makes the credits scroll exactly
            // 5 px per 100 ms.
            GlobalHelpers.GameScale = 1;
        }

        public void Dispose()
        {
            SetGame(_oldGame);
            PrilerelNetworkHandler.NetworkHandler = _oldNetwork;
            GlobalHelpers.GameScale = _oldScale;
            typeof(OptionsIO).GetProperty("Options").SetValue(null, _oldOptions);
            AudioManager.MusicEnabled = _oldMusic;
            AudioManager.SoundEnabled = _oldSounds;
            // The folder exists only if a test opened storage in it, so other tests leave the
            // storage and XENOSQUAD_DATA as they found them.
            if (Directory.Exists(_data))
            {
                // the storage as it was: TestGame's container, if it had one open
                StorageContainerIO.DeInit();
                // Restored before reopening so InitializeDevice uses the previous data folder
                // rather than the temp one.
                Environment.SetEnvironmentVariable("XENOSQUAD_DATA", _oldData);
                if (_oldStorage)
                {
                    StorageContainerIO.InitializeDevice();
                    // GameManager.Title is the old game's title here because SetGame ran at the
                    // top of Dispose.
                    StorageContainerIO.InitializeStorageContainer(GameManager.Title);
                }
                // Deleted last, after DeInit has closed the container that used it.
                Directory.Delete(_data, true);
            }
        }

        static void SetGame(PrilerelGame game) => typeof(GameManager).GetProperty("Game").SetValue(null, game);

        static SpriteFont TenPixelFont()
        {
            // The 95 printable characters from space (32) to '~' (126).
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var rects = chars.Select(c => new Rectangle(0, 0, 10, 20)).ToList();
            // Kerning (0, 10, 0) means no side bearings and a 10 px advance, so a string is 10 px
            // per character ("Save" is 40 px) with 20 px line spacing; other characters draw as
            // '?'.
            return new SpriteFont(null, rects, rects, chars, 20, 0, chars.Select(c => new Vector3(0, 10, 0)).ToList(), '?');
        }

        /// <summary>Opens the storage as the start menu does (device, then the title's container).</summary>
        void OpenStorage()
        {
            // Closing first lets a test call this twice, as the options test's restart does.
            StorageContainerIO.DeInit();
            Environment.SetEnvironmentVariable("XENOSQUAD_DATA", _data);
            StorageContainerIO.InitializeDevice();
            // With Title "ObveMex", the container is the folder <_data>/ObveMex.
            StorageContainerIO.InitializeStorageContainer(GameManager.Title);
        }

        /// <summary>Added as the menus add their dialogs; its font and content set (no device).</summary>
        T Shown<T>(T screen) where T : GameScreen
        {
            _game.ScreenManager.AddScreen(screen, PlayerIndex.One);
            typeof(GameScreen).GetProperty("Font").SetValue(screen, Font);
            var content = new GameServiceContainer();
            content.AddService(typeof(IGraphicsDeviceService), new NoDevice());
            // The content root is the Content folder next to the test binaries, where the pages'
            // text lists are read from.
            typeof(GameScreen).GetField("_contentManager", Hidden).SetValue(screen,
                new ContentManager(content, Path.Combine(AppContext.BaseDirectory, "Content")));
            return screen;
        }

        /// <summary>What the screens added (queued: this game never runs).</summary>
        List<GameScreen> Added() => ((List<GameScreen>)typeof(ScreenManager).GetField("_addScreens", Hidden).GetValue(_game.ScreenManager)).ToList();

        /// <summary>
        /// Reads the box's private text; ToString turns whatever type the field holds into the
        /// compared string.
        /// </summary>
        static string MessageOf(GameScreen box) => typeof(MessageBox).GetField("_message", Hidden).GetValue(box).ToString();

        /// <summary>
        /// The private list a menu lays out; tests read it, and the options test also fills it
        /// directly.
        /// </summary>
        static List<MenuEntry> Entries(MenuScreen screen) => (List<MenuEntry>)typeof(MenuScreen).GetField("MenuEntries", Hidden).GetValue(screen);

        /// <summary>The button as HandleClick reads it (its text); its art needs a device.</summary>
        static Button Press(string text)
        {
            // Only the text is set, because that is all HandleClick reads; building a real Button
            // would need its art.
            var button = (Button)RuntimeHelpers.GetUninitializedObject(typeof(Button));
            typeof(MenuEntry).GetField("_text", Hidden).SetValue(button, text);
            return button;
        }

        /// <summary>
        /// Looks up non-public instance methods by name alone, so an overloaded name would make
        /// GetMethod throw AmbiguousMatchException.
        /// </summary>
        static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method, Hidden).Invoke(target, args);

        // ---- User options ----

        [Fact]
        public void UserOptions_SaveWritesTheChoices_ARestartReadsThemBack()
        {
            // Storage is opened in the empty temp folder, so the options that follow are the
            // defaults.
            OpenStorage();
            OptionsIO.InitializeOptions<OptionsIO>();
            OptionsIO o = OptionsIO.Options;
            // nothing saved yet: the defaults
            Assert.Equal((false, true, true, 50, 50), (o.InvertY, o.PlayMusic, o.PlaySounds, o.Sensitivity, o.Brightness));

            var dialog = Shown(new UserOptions<XenoSquadWorld, XenoSquadPlayer>());
            // Filled by hand because LoadContent is not run here; the values are what the restart
            // must read back: Invert Y on, music and effects off, 80 and 30.
            Entries(dialog).AddRange(new MenuEntry[]
            {
                new Checkbox(Font, "Invert Y") { Selected = true }, new Checkbox(Font, "Music") { Selected = false },
                new Checkbox(Font, "Effects") { Selected = false },
                new Slider(Font, "Sensitivity", 0, 100) { Value = 80 }, new Slider(Font, "Brightness", 0, 100) { Value = 30 },
            });
            dialog.HandleClick(Press("Save"));
            // The newest queued MessageBox is the one this Save added.
            Assert.Equal("Game settings saved", MessageOf(Added().OfType<MessageBox>().Last()));
            Assert.True(dialog.IsExiting);
            // Saving applies the audio choices at once, not only on the next load.
            Assert.False(AudioManager.MusicEnabled || AudioManager.SoundEnabled);
            Assert.True(File.Exists(Path.Combine(_data, "ObveMex", "Options.xml")));

            // restart: storage closed and opened again, the options read anew
            AudioManager.MusicEnabled = AudioManager.SoundEnabled = true;
            OpenStorage();
            OptionsIO.InitializeOptions<OptionsIO>();
            o = OptionsIO.Options;
            // Read from Options.xml in the reopened container.
            Assert.Equal((true, false, false, 80, 30), (o.InvertY, o.PlayMusic, o.PlaySounds, o.Sensitivity, o.Brightness));
            Assert.False(AudioManager.MusicEnabled || AudioManager.SoundEnabled);

            // with the storage closed nothing is written, and the dialog says so
            StorageContainerIO.DeInit();
            // A new dialog with an empty entry list, saving while no container is open.
            var again = Shown(new UserOptions<XenoSquadWorld, XenoSquadPlayer>());
            again.HandleClick(Press("Save"));
            Assert.Equal("Failed to save game settings", MessageOf(Added().OfType<MessageBox>().Last()));
        }

        // ---- News pages, credits ----

        [Theory]
        [InlineData("Coming Soon", "ComingSoon-xbox")]
        [InlineData("What's New", "WhatsNew-xbox")]
        [InlineData("Bug Fixes", "BugFixes-xbox")]
        public void NewsButtons_OpenAPageWithTheLinesOfItsContentList(string button, string asset)
        {
            // Shown before the click so the page's dialog shares this game's ScreenManager queue.
            var news = Shown(new NewsDialog(true));
            news.HandleClick(Press(button));
            // The page is shown too, so it has the font and content manager its LoadContent needs.
            var page = Shown(Assert.IsType<InfoDialog>(Added().Last()));
            Assert.Equal(asset, typeof(InfoDialog).GetProperty("Filename", Hidden).GetValue(page));
            // The asset's lines as a list; LoadContent must make one entry per line, in the same
            // order.
            var lines = (List<string>)Call(page, "GetList");
            Assert.NotEmpty(lines);
            Call(page, "LoadContent", page.Content);
            Assert.Equal(lines, Entries(page).Select(e => e.Text));
        }

        [Fact]
        public void Credits_ListTheCreditsContent_AndScrollUpByThemselves()
        {
            var news = Shown(new NewsDialog(true));
            news.HandleClick(Press("Credits"));
            // Shown so that LoadContent can read the credits content.
            var credits = Shown(Assert.IsType<CreditsScreen>(Added().Last()));
            Call(credits, "LoadContent", credits.Content);
            List<MenuEntry> lines = Entries(credits);
            // More than the title line, so the list really loaded.
            Assert.True(lines.Count > 1);
            Assert.Equal("Credits", lines[0].Text);
            // lines stack downwards, in list order
            Assert.True(lines[1].Position.Y > lines[0].Position.Y);

            float[] before = lines.Select(l => l.Position.Y).ToArray();
            // Set by hand because the queued screen was never taken through its transition by a
            // running manager.
            typeof(GameScreen).GetProperty("ScreenState").SetValue(credits, ScreenState.Active);
            // A 100 ms frame with no input.
            Call(credits, "UpdateMenu", new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(100)));
            // 0.05 px per ms: every line 5 px higher, without any input
            for (int i = 0; i < lines.Count; i++)
                Assert.Equal(before[i] - 5, lines[i].Position.Y, 3);
        }

        // ---- Promo code ----

        [Fact]
        public void PromoEntry_WrongOrEmptyCode_IsRefused_AndTheMenuSaysInvalidCode()
        {
            // Collects each value the dialog hands to OnSaveAction.
            var results = new List<string>();
            var news = new NewsDialog(true) { OnSaveAction = results.Add };
            foreach (string entry in new[] { null, "", "abc", "abc-def-ghi", "abcdefghi", "zzz-zzz-zzz" })
                Call(news, "SaveCode", entry);
            // Six entries give six callbacks: a refused code still calls back, with null.
            Assert.Equal(6, results.Count);
            Assert.All(results, Assert.Null);

            // MainMenu answers a refused code (null) with "Invalid code" and leaves the unlocks alone
            if (OptionsIO.Options == null)
                typeof(OptionsIO).GetProperty("Options").SetValue(null, new OptionsIO());
            // Snapshot of the unlock flags, which a refused code must not change.
            int unlocks = OptionsIO.Options.Code;
            // Only ScreenManager is set: it is where SaveCode adds its message box.
            var menu = (MainMenu)RuntimeHelpers.GetUninitializedObject(typeof(MainMenu));
            menu.ScreenManager = _game.ScreenManager;
            // The null is wrapped in an array so params receives one null argument rather than a
            // null argument array.
            Call(menu, "SaveCode", new object[] { null });
            Assert.Equal("Invalid code", MessageOf(Added().OfType<MessageBox>().Last()));
            Assert.Equal(unlocks, OptionsIO.Options.Code);
        }

        [Fact]
        public void CodeFormat_NineDigitsInThrees_NoZero_DependsOnTagAndTitles_PanelCodeIsRefused()
        {
            // titles that no check uses: these codes unlock nothing anywhere
            string a = CodeGenerator.Generate("Tester", "TitleA", "TitleB");
            Assert.Matches(CodeForm, a);
            // The same tag and titles always give the same code.
            Assert.Equal(a, CodeGenerator.Generate("Tester", "TitleA", "TitleB"));
            // Swapping the two titles gives a different code, so their order counts.
            Assert.NotEqual(a, CodeGenerator.Generate("Tester", "TitleB", "TitleA"));
            // A different gamer tag gives a different code.
            Assert.NotEqual(a, CodeGenerator.Generate("Tester2", "TitleA", "TitleB"));

            // the panel's own code is for the sister title: it unlocks nothing here
            string sister, own = CodeGenerator.Generate("Tester", out sister);
            Assert.Contains(sister, CodeGenerator.GristmillGames);
            Assert.NotEqual(GameManager.Title, sister);
            Assert.Matches(CodeForm, own);
            // Null means refused, here for the hyphenated form.
            Assert.Null(CodeGenerator.CheckCode("Tester", own));
            // Also refused with the hyphens removed.
            Assert.Null(CodeGenerator.CheckCode("Tester", own.Replace("-", "")));
        }

        [Fact]
        public void AdjustCodeFlag_SetsOneBitPerSisterTitle()
        {
            // The method group as a delegate, to keep the six calls short.
            Func<string, int, int> adjust = CodeGenerator.AdjustCodeFlag;
            // Each title sets its own bit and keeps the others: Xenominer on 0 gives 1, DownGate
            // on 0 gives 2, DownGate on 1 gives 3, Xenominer on 1 stays 1, and ObveMex and null
            // leave 4 and 0 as they are.
            Assert.Equal(new[] { 1, 2, 3, 1, 4, 0 }, new[] { adjust("Xenominer", 0), adjust("DownGate", 0),
                adjust("DownGate", 1), adjust("Xenominer", 1), adjust("ObveMex", 4), adjust(null, 0) });
        }

        // ---- Quit ----

        [Fact]
        public void QuitBox_NoClosesIt_YesQuitsAndClosesTheStorageThenExits()
        {
            var box = Shown(MessageBox.Quit(0));
            // No MainMenu state is set; ConfirmQuit works from the message and its box alone.
            var menu = (MainMenu)RuntimeHelpers.GetUninitializedObject(typeof(MainMenu));

            // "No" closes the box and does not quit.
            Call(menu, "ConfirmQuit", new MbMessage { Screen = box, Text = "No" }, new PlayerIndexEventArgs(PlayerIndex.One));
            Assert.True(box.IsExiting);
            Assert.Empty(_game.Quits);

            // A fresh box for the "Yes" answer, since the first is already exiting.
            var yes = new MbMessage { Screen = Shown(MessageBox.Quit(0)), Text = "Yes" };
            Call(menu, "ConfirmQuit", yes, new PlayerIndexEventArgs(PlayerIndex.One));
            // Quit is called once, with true, so the storage is closed.
            Assert.Equal(new[] { true }, _game.Quits);
            // The flag in the XNA Game base class that marks the game to exit.
            Assert.True((bool)typeof(Game).GetField("_shouldExit", Hidden).GetValue(_game));
        }

        // ---- Crash screen ----

        [Fact]
        public void ErrorReporter_StartsNoMenus_AndItsControllerStartsNoGame()
        {
            // what Run hands a crash to; only its own Update (Back/Escape: Exit) and Draw run
            var reporter = (ErrorReporter)RuntimeHelpers.GetUninitializedObject(typeof(ErrorReporter));
            // Not constructed, so its finalizer must not run.
            GC.SuppressFinalize(reporter);
            reporter.Start();    // PrilerelGame.Start would add the title screens here
            // Its controller is the reporter's own type.
            var controller = Assert.IsType<ReporterController>(Call(reporter, "CreateGameController"));
            // Starting a session leaves the state at None.
            controller.StartSession();
            Assert.Equal(GameControlState.None, controller.State);
            // StartGame refuses and leaves the state at None.
            Assert.False((bool)Call(controller, "StartGame"));
            Assert.Equal(GameControlState.None, controller.State);
        }
    }
}
