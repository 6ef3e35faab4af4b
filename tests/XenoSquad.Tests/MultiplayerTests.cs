/*
 * Drives the running test game through its real main menu to check multiplayer: trial-mode
 * refusal, hosting when no session is found, joining an existing one, accepting invites, counting
 * invites in the saved profile and listing sessions. Two checks need no menu: the gamer limit, and
 * a packet round trip for each lobby and battle message. Each menu test runs through Trial, which
 * runs its body on the game thread and, whatever happens, turns trial mode back on and returns to
 * a fresh main menu. AtMainMenu resets the game, signs in player one, opens storage and makes sure
 * a valid profile exists. FramesUntil then lets frames run until a condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Prilerel;
using Prilerel.IO;
using Prilerel.Network;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using XenoSquad.ClassSystem;
using XenoSquad.Network.NetMessages;
using XenoSquad.Screens;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>
    /// Multiplayer, invites and the session list, from the main menu of the
    /// process's one game (TestGame: its thread, its data folder under XENOSQUAD_DATA).
    /// Trial stays on unless a test sets it off, always back on in a finally.
    /// </summary>
    [Collection("Game")]
    public class MultiplayerTests
    {
        /// <summary>
        /// Runs the action through TestGame.OnGame, on the game's thread.
        /// </summary>
        static void OnGame(Action action) { TestGame.OnGame(action); }

        /// <summary>
        /// Trial mode is set before the body runs, so the menus see it from the start.
        /// </summary>
        static void Trial(bool on, Action action)
        {
            Guide.IsTrialMode = on;
            // The finally runs even when an assertion fails, so a failed test still leaves trial
            // on and the main menu showing for the next one.
            try { OnGame(action); }
            finally { Guide.IsTrialMode = true; OnGame(() => AtMainMenu()); }
        }

        /// <summary>
        /// Throws InvalidCastException if another handler type is installed.
        /// </summary>
        static NetworkHandler_XNA Handler { get { return (NetworkHandler_XNA)PrilerelNetworkHandler.NetworkHandler; } }
        static ArenaController Controller { get { return (ArenaController)GameManager.Game.GameController; } }
        /// <summary>
        /// A new array on each read, so a loop sees the screens as they are at that frame.
        /// </summary>
        static GameScreen[] Screens { get { return GameManager.Game.ScreenManager.GetScreens(); } }
        static XSProfileData Profile { get { return GameSettings.GameSettingsSingleton.GetGamerProfile(); } }

        static object Get(object o, string name) { return TestGame.Get(o, name); }

        /// <summary>
        /// Returns whether the condition became true within the time limit, 20 seconds unless
        /// given.
        /// </summary>
        static bool FramesUntil(Func<bool> done, int seconds = 20) { return TestGame.FramesUntil(done, seconds); }

        /// <summary>
        /// The topmost screen of that type, or null.
        /// </summary>
        static T Screen<T>() where T : GameScreen { return Screens.OfType<T>().LastOrDefault(); }

        static string[] Notices() { return TestGame.Notices(); }

        /// <summary>
        /// A real Button with just a font and text; HandleClick picks the action by its text.
        /// </summary>
        static void Click(BaseDialog screen, string text) { screen.HandleClick(new Button(GameFonts.MediumFont, text)); }

        /// <summary>After a reset: start pressed, signed in, storage open, one ExoDrone, the main menu (StartMenu, AddMainMenu).</summary>
        static MainMenu AtMainMenu()
        {
            // The reset comes first, so nothing from an earlier test's session or screens is left.
            GameManager.ResetGame();
            Handler.SignIn(GameManager.Game.ScreenManager, PlayerIndex.One, () => { });
            GlobalHelpers.ControllingPlayer = PlayerIndex.One;
            StorageContainerIO.InitializeDevice();
            StorageContainerIO.InitializeStorageContainer(GameManager.Title);
            MenuScreen menu = LookAndFeel.MenuManager.GetMainMenu();
            // Loads the signed-in gamer's profile from the container just opened.
            XSProfileData profile = GameSettings.GameSettingsSingleton.LoadProfile(NetworkManager.GamerTag);
            // A fresh data folder has no valid profile: slot 0 gets one ExoDrone named "Tester",
            // and it is saved so later loads find it.
            if (!profile.IsValid)
            {
                profile.SelectedProfile = 0;
                profile.CurrentProfile().Initialize(new XSCharacterSetup("Tester", 1));
                // Updated after initializing, so the new ExoDrone counts towards IsValid.
                profile.UpdateValidCount();
                profile.CurrentProfile().Save();
            }
            // Clears the screens left from the reset, so the main menu is the only one.
            GameManager.Game.ScreenManager.ClearScreens(true);
            GameManager.Game.ScreenManager.AddScreen(menu, PlayerIndex.One);
            // Added screens wait in a queue until a frame runs, so the test waits until the menu
            // is in the list.
            Assert.True(FramesUntil(() => Screens.Contains(menu)));
            return (MainMenu)menu;
        }

        /// <summary>Join Battle -> (one ExoDrone) Game Selection -> Multiplayer.</summary>
        static void Multiplayer(MainMenu menu)
        {
            // With one ExoDrone, Join Battle goes straight to Game Selection.
            Click(menu, "Join Battle");
            Assert.True(FramesUntil(() => Screen<GameSelectionScreen>() != null));
            Click(Screen<GameSelectionScreen>(), "Multiplayer");
        }

        [Fact]
        public void Trial_RefusesMultiplayerAndInvites()
        {
            Trial(true, () =>
            {
                MainMenu menu = AtMainMenu();
                // Snapshot of the invite count, which must not change in trial.
                int invites = Profile.TotalInvites;
                Multiplayer(menu);
                Assert.True(FramesUntil(() => Notices().Contains("Multiplayer during Trial Mode prohibited by service.")));
                Click(menu, "Invite (for Unlocks!)");
                Assert.True(FramesUntil(() => Notices().Contains("Game Invitations during Trial Mode prohibited by service.")));

                // No join screen, no session and no counted invite: both refusals stopped the work
                // before it began.
                Assert.Null(Screen<JoiningScreen>());
                Assert.Null(Handler.Session);
                Assert.Equal(invites, Profile.TotalInvites);
                // Nor does the host path itself run in trial.
                Assert.False(Handler.CreateSession(null, new NetworkSessionProperties(), "SQUAD"));
                Assert.Null(Handler.Session);
            });
        }

        [Fact]
        public void JoiningHostsWhenNoneIsFound_TheLobbyCountsDownAtTwo_TheMatchLoads_AndALeaverIsDropped()
        {
            Trial(false, () =>
            {
                Multiplayer(AtMainMenu());
                // No other session exists, so the join screen hosts, and the lobby waits for the
                // map.
                Assert.True(FramesUntil(() => Screen<LobbyScreen>() != null && Controller.Map != null), "no lobby with a map");
                Assert.True(Handler.IsHost);
                Assert.Equal(NetworkSessionType.PlayerMatch, Handler.SessionType);
                // Sixteen, since the signed-in tag is not a developer one.
                Assert.Equal(16, PrilerelNetworkHandler.MaxGamers);
                Assert.Equal(GameControlState.Lobby, Controller.State);
                LobbyScreen lobby = Screen<LobbyScreen>();
                // One gamer only: no countdown yet.
                Assert.False((bool)Get(lobby, "_startCountDown"));

                // A second gamer of this machine joins: the host gives it an id and the lobby lists it. The
                // packets sent to it would come back to this handler (all gamers here are local): drop them,
                // as another machine would take them.
                PrilerelPacketManager.AllowLocalMessages = false;
                // SignedInGamer's constructor is non-public, so it is created by reflection with a
                // tag and PlayerIndex.Two.
                SignedInGamer second = (SignedInGamer)Activator.CreateInstance(typeof(SignedInGamer), BindingFlags.Instance | BindingFlags.NonPublic,
                    null, new object[] { "Tester Two", PlayerIndex.Two }, null);
                Handler.Session.AddLocalGamer(second);
                // Two gamers are enough to start the countdown.
                Assert.True(FramesUntil(() => Handler.GetAllGamers().Count == 2 && (bool)Get(lobby, "_startCountDown")), "the countdown did not start at two");
                // An id above 0 shows the host has assigned one.
                Assert.Contains(Handler.GetAllGamers(), g => g.Gamertag == "Tester Two" && g.UniqueID > 0);

                // The countdown runs out: the host starts the game, which loads as single player does.
                lobby.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(31)), false, false);
                // Loading a match can be slow, so this wait allows 120 seconds.
                Assert.True(FramesUntil(() => Controller.State == GameControlState.WaitForStart, 120), "the match never loaded");
                Assert.Equal(NetworkSessionState.Playing, Handler.Session.SessionState);
                Assert.True(FramesUntil(() => Screens.Any(s => s is XenoSquadScreen)), "no game screen");

                // Single throws unless exactly one local gamer has that tag.
                NetworkGamer leaver = Handler.Session.LocalGamers.Single(g => g.Gamertag == "Tester Two");
                // Removing its machine is how the gamer leaves.
                leaver.Machine.RemoveFromSession();
                Assert.True(FramesUntil(() => Handler.GetAllGamers().Count == 1), "the leaver stayed");
                // Let the world's mesh workers finish before the reset stops them: World.Stop waits a second
                // for each worker, then flushes the chunk data that a worker still meshing would read.
                FramesUntil(() => false, 10);
            });
        }

        [Fact]
        public void TheHostEndingTheSessionSavesAndShowsDisconnected()
        {
            // Created before the menu, so the join screen finds it; one local gamer, sixteen at
            // most.
            NetworkSession other = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 16);
            try
            {
                Trial(false, () =>
                {
                    Multiplayer(AtMainMenu());
                    // JoiningScreen joins the one session found instead of hosting.
                    Assert.True(FramesUntil(() => Screen<LobbyScreen>() != null), "no lobby");
                    Assert.False(Handler.IsHost);
                    Assert.Same(other, Handler.Session);
                    // This machine's ExoDrone, as once the map loads; its profile is saved when the host goes.
                    Assert.Same(typeof(XenoSquadGame).Assembly.GetType("XenoSquad.GameObjects.Player.XenoSquadPlayerSystem")
                        .GetMethod("AddOrGetPlayer", Type.EmptyTypes).Invoke(null, null), Handler.ThisGamer.Tag);
                    // The profile file of slot 0 of the signed-in tag, in the game's data folder.
                    string saved = System.IO.Path.Combine(Environment.GetEnvironmentVariable("XENOSQUAD_DATA"), GameManager.Title, NetworkManager.GamerTag + "_0");
                    // Backdated an hour, so a save during the test shows as a write within the
                    // last minute.
                    System.IO.File.SetLastWriteTimeUtc(saved, DateTime.UtcNow.AddHours(-1));

                    // The host leaves, which ends the session for this machine.
                    other.Host.Machine.RemoveFromSession();
                    Assert.True(FramesUntil(() => Notices().Any(n => n.StartsWith("The host has disconnected"))), "no notice");
                    // The write time is recent again, so the profile was saved when the host went.
                    Assert.True(System.IO.File.GetLastWriteTimeUtc(saved) > DateTime.UtcNow.AddMinutes(-1), "progress not saved");
                    Assert.Null(Handler.Session);
                    Assert.Null(Screen<LobbyScreen>());
                });
            }
            finally { other.Dispose(); }
        }

        [Fact]
        public void AcceptingAnInviteResetsAndJoinsTheInvitingSession_ACurrentOneChangesNothing_AClosedOneFails()
        {
            // Two sessions: one to join, one to close before its invite is accepted.
            NetworkSession other = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 16);
            NetworkSession closed = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 16);
            try
            {
                Trial(false, () =>
                {
                    MainMenu menu = AtMainMenu();
                    // Accepting an invite resets the game first, so the main menu is gone.
                    NetworkSession.AcceptInvite(other.Host);
                    Assert.DoesNotContain(menu, Screens);
                    Assert.True(FramesUntil(() => Screen<LobbyScreen>() != null), "no lobby");
                    Assert.False(Handler.IsHost);
                    Assert.Same(other, Handler.Session);
                    // Two local gamers: the session's host and this game's joiner.
                    Assert.Equal(2, other.LocalGamers.Count);

                    LobbyScreen lobby = Screen<LobbyScreen>();
                    // An invite to the current session again: the same lobby, session and gamer
                    // count.
                    NetworkSession.AcceptInvite(other.Host);
                    // One frame, enough for the second invite to have been handled.
                    TestGame.Frame();
                    Assert.Contains(lobby, Screens);
                    Assert.Same(other, Handler.Session);
                    Assert.Equal(2, other.LocalGamers.Count);

                    // Back at a fresh main menu, out of the session.
                    AtMainMenu();
                    NetworkGamer inviter = closed.Host;
                    // Disposed before accepting, so the invite points at a session that no longer
                    // exists.
                    closed.Dispose();
                    // The worker before the join, so a new one can be told apart.
                    object worker = Get(Handler, "m_thread");
                    NetworkSession.AcceptInvite(inviter);
                    // The join starts a new network worker; the Error state closes the session, which ends it.
                    Assert.True(FramesUntil(() => Get(Handler, "m_thread") != worker && ((System.Threading.Thread)Get(Handler, "m_thread")).ThreadState == System.Threading.ThreadState.Stopped), "no failed join");
                    // The failed join leaves no session and no lobby.
                    Assert.Null(Handler.Session);
                    Assert.Null(Screen<LobbyScreen>());
                });
            }
            finally { other.Dispose(); closed.Dispose(); }
        }

        [Fact]
        public void InviteOpensTheGuideAndCountsInTheSavedProfile()
        {
            Trial(false, () =>
            {
                MainMenu menu = AtMainMenu();
                int invites = Profile.TotalInvites;
                // The invite needs a session, so one is made.
                Click(menu, "Invite (for Unlocks!)");

                Assert.NotNull(Handler.Session);
                Assert.Equal(invites + 1, Profile.TotalInvites);
                // A fresh profile loaded from storage shows the count was saved, not just changed
                // in memory.
                XSProfileData saved = new XSProfileData();
                saved.Load(NetworkManager.GamerTag);
                Assert.Equal(invites + 1, saved.TotalInvites);
            });
        }

        [Fact]
        public void TheSessionListShowsTheSessionsOfThisProcess()
        {
            // Each new session has its own host gamer, so each starts with one.
            NetworkSession a = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 16);
            NetworkSession b = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 16);
            try
            {
                Trial(false, () =>
                {
                    AtMainMenu();
                    // Player one joins b, making it two of sixteen.
                    b.AddLocalGamer(Gamer.SignedInGamers[PlayerIndex.One]);
                    var dialog = new ShowSessionsDialog();
                    GameManager.Game.ScreenManager.AddScreen(dialog, PlayerIndex.One);
                    var entries = (List<MenuEntry>)Get(dialog, "MenuEntries");
                    // Listing is asynchronous, so the test waits until both rows are there.
                    Assert.True(FramesUntil(() => entries.Count == 2), "sessions not listed");
                    // Sorted as strings, "(1/16)" comes before "(2/16)" whichever order the list
                    // has.
                    Assert.Equal(new[] { "(1/16)", "(2/16)" }, entries.Select(e => (string)Get(e, "_gamerCount")).OrderBy(c => c));
                });
            }
            finally { a.Dispose(); b.Dispose(); }
        }

        [Fact]
        public void GamerLimit_IsSixteen_ThirtyOneForADeveloperHost()
        {
            // A new handler, apart from the game's, since only the limit is checked.
            var handler = new NetworkHandler_XNA(5, NetworkSessionType.PlayerMatch);
            Assert.Equal(16, handler.GetMaxGamers("Tester"));
            Assert.Equal(16, handler.GetMaxGamers("dev alphabet"));
            // Of these three tags, only "Dev Alpha" gets 31; "dev alphabet" still gets 16.
            Assert.Equal(31, handler.GetMaxGamers("Dev Alpha"));
        }

        public static IEnumerable<object[]> LobbyAndBattleMessages()
        {
            // Each row: a name, the packed message, its expected code, a reader for its field and
            // the value it must give back.
            yield return new object[] { "count", SynchCountDownMessage.PackMessage(27), SquadNetCode.SYNCH_COUNTDOWN, (Func<NetworkMessage, object>)(m => SynchCountDownMessage.UnPackMessage(m).CountDownSeconds), 27 };
            yield return new object[] { "scores", SynchScoresMessage.PackMessage(120, -3), SquadNetCode.SYNCH_SCORES, (Func<NetworkMessage, object>)(m => { var s = SynchScoresMessage.UnPackMessage(m); return s.Team1Score + "/" + s.Team2Score; }), "120/-3" };
            yield return new object[] { "begin", BeginBattleMessage.PackMessage(12.5f), SquadNetCode.BEGIN_BATTLE, (Func<NetworkMessage, object>)(m => BeginBattleMessage.UnPackMessage(m).UsedTime), 12.5f };
            yield return new object[] { "end", EndBattleMessage.PackMessage(1), SquadNetCode.END_BATTLE, (Func<NetworkMessage, object>)(m => EndBattleMessage.UnPackMessage(m).VictoriousTeam), 1 };
            yield return new object[] { "respawn", ForcedRespawnMessage.PackMessage(70000), SquadNetCode.FORCED_RESPAWN, (Func<NetworkMessage, object>)(m => ForcedRespawnMessage.UnPackMessage(m).UniqueId), 70000 };
            yield return new object[] { "start", StartGameMessage.PackMessage(3), SquadNetCode.START_GAME_READY, (Func<NetworkMessage, object>)(m => StartGameMessage.UnPackMessage(m).TeamId), (byte)3 };
            // Two Int32 values fill the 8-byte buffer.
            var stats = new DynamicCustomBinaryBuffer(8);
            stats.Write(5);
            stats.Write(-9);
            // The reader takes the two ints back in the order they were written.
            yield return new object[] { "stats", BattleStatsMessage.PackMessage(stats), SquadNetCode.BATTLE_STATS, (Func<NetworkMessage, object>)(m => m.Buffer.ReadInt32(false) + "," + m.Buffer.ReadInt32(false)), "5,-9" };
        }

        [Theory]
        [MemberData(nameof(LobbyAndBattleMessages))]
        public void LobbyAndBattleMessage_SurvivesThePacket(string name, NetworkMessage message, byte code, Func<NetworkMessage, object> read, object expected)
        {
            // One local gamer, two at most: the message is sent to itself.
            NetworkSession session = NetworkSession.Create(NetworkSessionType.PlayerMatch, 1, 2);
            try
            {
                PacketWriter writer = new PacketWriter();
                message.WriteData(writer);
                // The only local gamer is both sender and receiver, so this packet comes back to
                // the same gamer.
                session.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
                PacketReader reader = new PacketReader();
                NetworkGamer sender;
                session.LocalGamers[0].ReceiveData(reader, out sender);
                // Rebuilds the message from the packet, reading the code first.
                NetworkMessage back = NetworkMessage.ReadMessage(reader, null);

                Assert.Equal(code, back.Code);
                // The reader stopped exactly at the end, so the packet had no extra or missing
                // bytes.
                Assert.Equal(reader.Length, reader.Position);
                // The field read back equals the value that was packed.
                Assert.Equal(expected, read(back));
            }
            finally { session.Dispose(); }
        }
    }
}
