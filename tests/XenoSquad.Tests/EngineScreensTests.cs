/*
 * Tests InputState, Timer, WordWrapper, FocusManager, ActionMap and the GameControlState names,
 * mostly by driving InputState's one shared instance without a real device. Frame uses reflection
 * to write keyboard, pad and mouse states into InputState's non-public arrays and fields. It first
 * copies each current state into the last one and then stores the new one, so every call acts like
 * one Update. Clear runs two empty frames so that a test does not start with keys or buttons left
 * over from another test. The Collection attribute keeps these tests from running alongside others
 * that also use the singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Prilerel;
using Prilerel.Screens;
using Prilerel.Screens.Menu;
using Xunit;

namespace XenoSquad.Tests
{
    /// <summary>
    /// Rules of the engine's input, timing and text layout that the menus and weapons rest on.
    /// InputState is one shared instance, so its frames are set here the way Update stores them.
    /// </summary>
    [Collection("InputState")]
    public class EngineScreensTests
    {
        /// <summary>
        /// Non-public instance members, which is how InputState's frame state is reached.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Every test reads and writes this single instance, so the state one test leaves behind is
        /// what the next test starts from.
        /// </summary>
        private static readonly InputState Input = InputState.Instance;

        /// <summary>
        /// Frame writes into the returned arrays. It relies on the property returning InputState's
        /// own arrays and not copies of them.
        /// </summary>
        private static T[] States<T>(string name)
        {
            return (T[])typeof(InputState).GetProperty(name, Hidden).GetValue(Input);
        }

        /// <summary>One Update: the current frame becomes the last and the new one is read.</summary>
        private static void Frame(float ms, Keys[] keys, GamePadState pad, MouseState mouse)
        {
            var curKeys = States<KeyboardState>("CurrentKeyboardStates");
            var lastKeys = States<KeyboardState>("LastKeyboardStates");
            var curPads = States<GamePadState>("CurrentGamePadStates");
            var lastPads = States<GamePadState>("LastGamePadStates");
            // Every one of the MaxInputs slots gets the same keys, but only slot 0 gets the given
            // pad. The other pads are set to Default so that only player one's triggers are ever
            // pressed.
            for (int i = 0; i < InputState.MaxInputs; i++)
            {
                // The current state must move into last before it is overwritten. In the other
                // order, last would equal current and no press would ever read as new.
                lastKeys[i] = curKeys[i];
                curKeys[i] = new KeyboardState(keys);
                lastPads[i] = curPads[i];
                curPads[i] = i == 0 ? pad : GamePadState.Default;
            }
            // The mouse shifts in the same way: its last state takes the old current state before
            // the new mouse state is stored.
            var cur = typeof(InputState).GetField("CurrentMouseState", Hidden);
            typeof(InputState).GetField("LastMouseState", Hidden).SetValue(Input, cur.GetValue(Input));
            cur.SetValue(Input, mouse);
            // The frame's elapsed time. HeldKey_RepeatsOnlyAfterTheInitialDelay adds it up in 100
            // ms steps to reach the repeat delay.
            typeof(InputState).GetField("_msTime", Hidden).SetValue(Input, ms);
        }

        /// <summary>
        /// A 100 ms frame that has only the given keys down, with an idle pad and a released mouse.
        /// Calling it with no keys releases everything.
        /// </summary>
        private static void Press(params Keys[] keys)
        {
            Frame(100, keys, GamePadState.Default, new MouseState());
        }

        /// <summary>
        /// A pad state that has only trigger values set, with no sticks, buttons or d-pad input.
        /// </summary>
        private static GamePadState Triggers(float left, float right)
        {
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(left, right), new GamePadButtons(), new GamePadDPad());
        }

        /// <summary>
        /// The XNA order is x, y, wheel, left, middle, right, X1, X2. The cursor stays at 0,0 and
        /// only the left and right buttons vary.
        /// </summary>
        private static MouseState MouseAt(bool left, bool right = false)
        {
            return new MouseState(0, 0, 0, left ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released,
                right ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released);
        }

        /// <summary>
        /// One empty frame leaves the last state holding the old keys. The second empty frame
        /// clears both last and current.
        /// </summary>
        private static void Clear()
        {
            Press();
            Press();
        }

        [Fact]
        public void KeyPress_IsNewOnlyOnTheFirstFrame_DownWhileHeld_UpAfterRelease()
        {
            Clear();
            Press(Keys.Enter);
            PlayerIndex who;
            // With a null player every slot is searched. Since every slot holds Enter here, the
            // press is reported for player one.
            Assert.True(Input.IsNewKeyPress(Keys.Enter, null, out who));
            Assert.Equal(PlayerIndex.One, who);
            Assert.True(Input.IsMenuSelect(PlayerIndex.One));

            // The second frame with Enter is a hold: the key is down, but the press is no longer
            // new.
            Press(Keys.Enter);
            Assert.False(Input.IsNewKeyPress(Keys.Enter, PlayerIndex.One));
            Assert.True(Input.IsKeyDown(Keys.Enter, PlayerIndex.One));

            Press();
            Assert.False(Input.IsKeyDown(Keys.Enter, PlayerIndex.One));
            Assert.False(Input.IsNewKeyPress(Keys.Enter, PlayerIndex.One));
        }

        [Fact]
        public void HeldKey_RepeatsOnlyAfterTheInitialDelay()
        {
            // Four presses of Down give 0, 100, 200 and 300 ms of hold. The repeat fires first at
            // 300 ms, so the delay lies above 200 ms and at most 300 ms.
            Clear();
            var down = Keys.Down;
            Press(down);
            Assert.True(Input.IsMenuDownHeld(null));   // the press itself
            Press(down);
            Assert.False(Input.IsMenuDownHeld(null));  // 100 ms held
            Press(down);
            Assert.False(Input.IsMenuDownHeld(null));  // 200 ms
            Press(down);
            Assert.True(Input.IsMenuDownHeld(null));   // 300 ms: first repeat
            // Releases Down so that the hold timing does not carry into another test.
            Clear();
        }

        [Fact]
        public void DeadKey_HeldIntoANewScreen_IsIgnoredUntilPressedAgain()
        {
            Clear();
            var space = Keys.Space;
            Press(space);
            // Marks the keys held right now as dead, as a new screen does when it opens.
            Input.DeadButtonKeyCheck();
            Press(space);
            // While the key stays held after the check, it reads as up.
            Assert.False(Input.IsKeyDown(space, PlayerIndex.One));
            // Only a release followed by a fresh press brings the key back. After that, holding it
            // reads as down again.
            Press();
            Press(space);
            Assert.True(Input.IsNewKeyPress(space, PlayerIndex.One));
            Press(space);
            Assert.True(Input.IsKeyDown(space, PlayerIndex.One));
            Clear();
        }

        [Fact]
        public void MouseButton_GoesNewHeldReleasedNone_AndClicksOnce()
        {
            // A released frame first, so the press on the next frame has a released last state to
            // compare with.
            Frame(16, new Keys[0], GamePadState.Default, MouseAt(false));
            Frame(16, new Keys[0], GamePadState.Default, MouseAt(true));
            Assert.Equal(PressState.NEW, Input.GetLeftMouseState());
            // A click counts only on the NEW frame. On the held frame it is false even though the
            // button is still pressed.
            Assert.True(Input.IsMouseButtonLeftClicked());
            Frame(16, new Keys[0], GamePadState.Default, MouseAt(true));
            Assert.Equal(PressState.Held, Input.GetLeftMouseState());
            Assert.False(Input.IsMouseButtonLeftClicked());
            Assert.True(Input.IsMouseButtonLeftPressed());
            Frame(16, new Keys[0], GamePadState.Default, MouseAt(false));
            Assert.Equal(PressState.Released, Input.GetLeftMouseState());
            Frame(16, new Keys[0], GamePadState.Default, MouseAt(false));
            Assert.Equal(PressState.None, Input.GetLeftMouseState());
        }

        /// <summary>
        /// The threshold is 0.5. 0 to 0.8 is Start, and 0.8 to 0.9 is Hold. Easing to 0.2 reads as
        /// NONE, and only the next frame at 0 reads RELEASED.
        /// </summary>
        [Fact]
        public void Trigger_CrossingTheThresholdStarts_EasingOffIsNotARelease()
        {
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
            Frame(16, new Keys[0], Triggers(0, .8f), MouseAt(false));
            Assert.Equal(PressState.Start, Input.GetRightTriggerState(PlayerIndex.One, .5f));
            Frame(16, new Keys[0], Triggers(0, .9f), MouseAt(false));
            Assert.Equal(PressState.Hold, Input.GetRightTriggerState(PlayerIndex.One, .5f));
            Frame(16, new Keys[0], Triggers(0, .2f), MouseAt(false));
            Assert.Equal(PressState.NONE, Input.GetRightTriggerState(PlayerIndex.One, .5f));
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
            Assert.Equal(PressState.RELEASED, Input.GetRightTriggerState(PlayerIndex.One, .5f));
        }

        [Fact]
        public void FireState_UsesTheTrigger_AndTheMouseWhileTheTriggerIsIdle()
        {
            // An idle frame first, so the mouse press that follows is the only input.
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
            // With both triggers idle, holding both mouse buttons makes both trigger states read
            // Pressed.
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(true, true));
            Assert.Equal(PressState.Pressed, Input.GetRightTriggerState(PlayerIndex.One));
            Assert.Equal(PressState.Pressed, Input.GetLeftTriggerState(PlayerIndex.One));
            // Releases the mouse so that the next frame's trigger values are the only input.
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
            Frame(16, new Keys[0], Triggers(.5f, .5f), MouseAt(false));
            // the right trigger edge is 0.1, the left one 0.7
            Assert.Equal(PressState.Pressed, Input.GetRightTriggerState(PlayerIndex.One));
            Assert.Equal(PressState.None, Input.GetLeftTriggerState(PlayerIndex.One));
            // Two idle frames leave the pad and the mouse clear in both last and current.
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
            Frame(16, new Keys[0], Triggers(0, 0), MouseAt(false));
        }

        [Fact]
        public void Timer_CallsEveryDelay_KeepsTheOverrun_AndStops()
        {
            int calls = 0;
            // OnTime is called each time the accumulated elapsed time reaches Delay.
            var timer = new Prilerel.Timer { Delay = 100, OnTime = () => calls++ };
            // Only the elapsed time is set; the total game time stays zero.
            Func<double, GameTime> ms = t => new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(t));
            timer.Update(ms(60));
            Assert.Equal(0, calls);
            timer.Update(ms(60));      // 120: one call, 20 carried over
            Assert.Equal(1, calls);
            timer.Update(ms(80));      // 100 again
            Assert.Equal(2, calls);
            // After Stop, even 500 ms, five delays' worth, gives no call.
            timer.Stop();
            timer.Update(ms(500));
            Assert.Equal(2, calls);
        }

        /// <summary>A font whose every character is 10 pixels wide.</summary>
        private static SpriteFont TenPixelFont()
        {
            // The 95 printable ASCII characters, codes 32 through 126.
            var chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            var rects = chars.Select(c => new Rectangle(0, 0, 10, 20)).ToList();
            // Left bearing 0, width 10 and right bearing 0, so each character advances exactly 10
            // pixels.
            var kerning = chars.Select(c => new Vector3(0, 10, 0)).ToList();
            // No texture is needed to measure text. Line spacing is 20, extra spacing is 0, and
            // '?' stands in for unknown characters.
            return new SpriteFont(null, rects, rects, chars, 20, 0, kerning, '?');
        }

        [Fact]
        public void WordWrap_LongText_BreaksBetweenWordsWithinTheWidth()
        {
            var font = TenPixelFont();
            const string text = "the quick brown fox jumps over the lazy dog";
            // At 95 pixels a line fits at most 9 characters, for example "the quick", which is 90
            // pixels.
            string wrapped = WordWrapper.WrapText(font, text, 95);

            string[] lines = wrapped.Split('\n');
            Assert.True(lines.Length > 1);
            Assert.All(lines, l => Assert.True(font.MeasureString(l).X <= 95, l));
            // Joining the lines with single spaces gives back the text. So wrapping only turns
            // spaces into line breaks and drops no characters.
            Assert.Equal(text, string.Join(" ", lines));
            // measured at twice the scale, the same width holds half as much
            Assert.All(WordWrapper.WrapText(font, text, 95, 2f).Split('\n'), l => Assert.True(font.MeasureString(l).X * 2 <= 95, l));
        }

        [Fact]
        public void WordWrap_KeepsLineBreaks_CutsWordsWiderThanALine_AndWrapsABuilderInPlace()
        {
            var font = TenPixelFont();
            // A line break already in the text is kept. Text that fits the width is otherwise
            // unchanged.
            Assert.Equal("ab cd\nef", WordWrapper.WrapText(font, "ab cd\nef", 200));
            // 50 pixels holds 5 characters, so a 12-character word is cut every 5 characters.
            Assert.Equal("abcde\nfghij\nkl", WordWrapper.WrapText(font, "abcdefghijkl", 50));
            // A word wider than a line starts on a fresh line before it is cut.
            Assert.Equal("x\nabcde\nfg", WordWrapper.WrapText(font, "x abcdefg", 50));

            var message = new StringBuilder("Memory unit was disconnected, exiting Game.");
            // The StringBuilder overload rewrites the builder itself. At 150 pixels, "Memory unit
            // was" is exactly 15 characters and still fits.
            WordWrapper.WrapText(font, message, 150, 1f);
            Assert.Equal("Memory unit was\ndisconnected,\nexiting Game.", message.ToString());
        }

        /// <summary>
        /// A menu entry that counts its HandleInput calls and always accepts focus. Its font is
        /// TenPixelFont, so no content needs to load.
        /// </summary>
        private class FocusEntry : MenuEntry, IInputFocus
        {
            public int Handled;
            public FocusEntry() : base(TenPixelFont(), "entry") { }
            public bool HasInputFocus { get; private set; }
            public bool SetFocus(bool focus) { HasInputFocus = focus; return true; }
            public override bool HandleInput(MenuScreen screen, GameTime gameTime, InputState input) { Handled++; return true; }
            public override void Draw(MenuScreen screen, GameTime gameTime) { }
        }

        [Fact]
        public void Focus_MovesBetweenEntries_AndOnlyTheFocusedEntryTakesTheInput()
        {
            var first = new FocusEntry();
            var second = new FocusEntry();
            // Giving focus to an entry sets its own flag. HandleInput then goes only to that entry
            // and reports it handled.
            FocusManager.SetFocus(first);
            Assert.True(first.HasInputFocus);
            Assert.True(FocusManager.HandleInput(null, new GameTime(), Input));
            Assert.Equal(1, first.Handled);

            // Moving focus clears the flag on the entry that had it. Only the new entry's count
            // rises.
            FocusManager.SetFocus(second);
            Assert.False(first.HasInputFocus);
            Assert.True(FocusManager.HandleInput(null, new GameTime(), Input));
            Assert.Equal(1, first.Handled);
            Assert.Equal(1, second.Handled);

            // With focus cleared, no entry takes the input and HandleInput returns false.
            FocusManager.SetFocus(null);
            Assert.False(second.HasInputFocus);
            Assert.False(FocusManager.HandleInput(null, new GameTime(), Input));
        }

        [Fact]
        public void ActionMap_BindsAKeyToEveryAction()
        {
            // Each GameActions value must have a binding in ActionMap.Map.
            foreach (GameActions action in Enum.GetValues(typeof(GameActions)))
                Assert.True(ActionMap.Map.ContainsKey(action), action.ToString());
        }

        [Fact]
        public void ControllerStates_SetByMessages_AreTheOnesTheArenaSwitchesOn()
        {
            // GameController sets ReturnToLobby on the lobby message; the arena reads ReturnLobby.
            Assert.Equal(GameControlState.ReturnToLobby, GameControlState.ReturnLobby);
            // DisplayStats and PostGame are one value under two names, as are WaitForBeginBattle
            // and Paused.
            Assert.Equal(GameControlState.DisplayStats, GameControlState.PostGame);
            Assert.Equal(GameControlState.WaitForBeginBattle, GameControlState.Paused);
            // Paused must stay distinct from WaitForStart.
            Assert.NotEqual(GameControlState.Paused, GameControlState.WaitForStart);
        }
    }
}
