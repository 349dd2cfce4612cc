/*
 * Checks the menu input rules of InputState by writing pad readings straight into its static
 * LastGamePadStates and CurrentGamePadStates arrays and asking one question at a time. Pad makes a
 * reading by feeding a line to the pad and reading pad One back. Ask writes a last and a current
 * reading and keeps the answer only if no game frame changed them. Quiet wraps each test: it hides
 * the menus, hands the body a fresh InputState, then releases the pad and restores the menus. Each
 * body builds its readings first and then feeds "" so the live pad is released before any question
 * is asked.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// How InputState reads the pads for the menus. The menus read the same static pad arrays
    /// every frame, so while a test writes them every menu is hidden (none then takes input)
    /// and each question is asked again if a frame overwrote the arrays meanwhile.
    /// </summary>
    public class InputRuleTests
    {
        /// <summary>
        /// A default reading with no button held and the sticks centred; it fills the pads not
        /// under test, and Ask compares against it with Equals.
        /// </summary>
        static readonly GamePadState Off = new GamePadState();

        [Fact]
        public void APressCountsOnTheFrameItStartsAndAHeldDirectionOnEveryFrame()
        {
            Quiet(input =>
            {
                GamePadState none = Pad(""), down = Pad("DPadDown"), left = Pad("DPadLeft");
                GamePad.Feed("");
                // IsMenuDown holds only on the frame the press starts (none then down); a held or
                // released press gives false. IsMenuLeftPush holds whenever left is down now,
                // whatever the last frame held.
                Assert.True(Ask(none, down, () => input.IsMenuDown(PlayerIndex.One)));
                Assert.False(Ask(down, down, () => input.IsMenuDown(PlayerIndex.One)));
                Assert.False(Ask(down, none, () => input.IsMenuDown(PlayerIndex.One)));

                Assert.True(Ask(left, left, () => input.IsMenuLeftPush(PlayerIndex.One)));
                Assert.True(Ask(none, left, () => input.IsMenuLeftPush(PlayerIndex.One)));
                Assert.False(Ask(left, none, () => input.IsMenuLeftPush(PlayerIndex.One)));
                Assert.False(Ask(left, left, () => input.IsMenuRightPush(PlayerIndex.One)));
            });
        }

        [Fact]
        public void TheDPadAndTheLeftStickPastHalfwayAreTheMenuDirections()
        {
            Quiet(input =>
            {
                GamePadState none = Pad("");
                Func<bool>[] asks =
                {
                    () => input.IsMenuUp(PlayerIndex.One), () => input.IsMenuDown(PlayerIndex.One),
                    () => input.IsMenuLeft(PlayerIndex.One), () => input.IsMenuRight(PlayerIndex.One),
                };
                string[] dpad = { "DPadUp", "DPadDown", "DPadLeft", "DPadRight" };
                string[] stick = { "0,{0}", "0,-{0}", "-{0},0", "{0},0" };
                GamePadState[] pressed = new GamePadState[4], leaning = new GamePadState[4], half = new GamePadState[4];
                for (int d = 0; d < 4; d++)
                {
                    pressed[d] = Pad(dpad[d]);
                    // For d = 1 this builds "LeftThumb=0,-0.6", which is the stick leaning down.
                    // At exactly 0.5 no direction counts, so the stick must pass halfway.
                    leaning[d] = Pad("LeftThumb=" + string.Format(stick[d], "0.6"));
                    half[d] = Pad("LeftThumb=" + string.Format(stick[d], "0.5"));
                }
                GamePadState rightStick = Pad("RightThumb=0,1");
                GamePad.Feed("");

                for (int d = 0; d < 4; d++)
                {
                    Assert.True(Ask(none, pressed[d], asks[d]), dpad[d]);
                    Assert.True(Ask(none, leaning[d], asks[d]), "stick " + dpad[d]);
                    Assert.False(Ask(none, half[d], asks[d]), "half stick " + dpad[d]);
                    // d ^ 1 pairs 0 with 1 and 2 with 3, so Up is checked against a DPadDown press
                    // and Left against DPadRight.
                    Assert.False(Ask(none, pressed[d ^ 1], asks[d]), "opposite of " + dpad[d]);
                }
                // The right stick pushed fully up is not a menu direction.
                Assert.False(Ask(none, rightStick, asks[0]));
            });
        }

        [Fact]
        public void ASelectsBOrBackCancelsAndStartOrBackPausesUnlessPauseIsOff()
        {
            Quiet(input =>
            {
                GamePadState none = Pad(""), a = Pad("A"), b = Pad("B"), start = Pad("Start"), back = Pad("Back");
                GamePad.Feed("");
                PlayerIndex who;
                Func<bool> select = () => input.IsMenuSelect(PlayerIndex.One, out who);
                Func<bool> cancel = () => input.IsMenuCancel(PlayerIndex.One, out who);
                Func<bool> pause = () => input.IsPauseGame(PlayerIndex.One);

                Assert.True(Ask(none, a, select));
                // Start pauses; were it also select, it would pick the pause menu's first entry.
                Assert.False(Ask(none, start, select));
                Assert.False(Ask(none, b, select));
                Assert.True(Ask(none, b, cancel));
                Assert.True(Ask(none, back, cancel));
                Assert.False(Ask(none, a, cancel));
                Assert.True(Ask(none, start, pause));
                Assert.True(Ask(none, back, pause));
                Assert.False(Ask(none, a, pause));
                // A Start held over both frames does not pause again, so pause counts only on the
                // frame the press starts.
                Assert.False(Ask(start, start, pause));

                bool disabled = InputState.disablePause;
                try
                {
                    // The old value is put back in finally, so a failing assert does not leave
                    // pause off for the later tests that share the same game.
                    InputState.disablePause = true;
                    Assert.False(Ask(none, start, pause));
                }
                finally
                {
                    InputState.disablePause = disabled;
                }
            });
        }

        [Fact]
        public void ANamedPadAnswersForItselfAndNoPadNamedMeansAnyPad()
        {
            Quiet(input =>
            {
                GamePadState none = Pad(""), a = Pad("A");
                GamePad.Feed("");
                // who starts as Four so each assert shows that the call wrote it. With pad: 1 the
                // A press is on the second pad, which the code calls Two.
                PlayerIndex who = PlayerIndex.Four;

                // Asking for pad One gives false but still sets who to One. Asking with null scans
                // the pads and reports Two, where the press is.
                Assert.False(Ask(none, a, () => input.IsMenuSelect(PlayerIndex.One, out who), pad: 1));
                Assert.Equal(PlayerIndex.One, who);
                Assert.True(Ask(none, a, () => input.IsMenuSelect(null, out who), pad: 1));
                Assert.Equal(PlayerIndex.Two, who);
                Assert.True(Ask(none, a, () => input.IsMenuSelect(PlayerIndex.Two, out who), pad: 1));
                Assert.False(Ask(a, a, () => input.IsMenuSelect(null, out who), pad: 1));
            });
        }

        [Fact]
        public void AFollowerSeesEachPressOnceWhateverThePaceOfTheMenuFrames()
        {
            Quiet(input =>
            {
                GamePadState none = Pad(""), a = Pad("A");
                GamePad.Feed("");
                PlayerIndex who;
                // The menus' frame says A is held throughout; the follower (the pause menu's, on
                // the gameplay thread) answers from what it saw at its own last update.
                GamePadState[] frames = { none, a, a, none, a };
                bool[] seen = null;
                // The follower copies the static arrays in its own Update. If a game frame
                // overwrites them first, the whole sequence restarts with a new follower. After 50
                // failed attempts seen stays null and the Assert.Equal below fails.
                for (int attempt = 0; attempt < 50 && seen == null; attempt++)
                {
                    InputState follower = new InputState(true);
                    seen = new bool[frames.Length];
                    for (int k = 0; k < frames.Length && seen != null; k++)
                    {
                        // Last and current are set to the same reading, so the static arrays never
                        // show a press starting. Only the follower's memory of its previous Update
                        // can tell: none, a, a, none, a gives a press at frames 1 and 4.
                        InputState.LastGamePadStates[0] = frames[k];
                        InputState.CurrentGamePadStates[0] = frames[k];
                        follower.Update();
                        // The follower's Update is checked afterwards, since a game frame may have
                        // replaced the reading while it ran.
                        if (!InputState.CurrentGamePadStates[0].Equals(frames[k]))
                            seen = null;
                        else
                            seen[k] = follower.IsMenuSelect(PlayerIndex.One, out who);
                    }
                }
                Assert.Equal(new[] { false, true, false, false, true }, seen);
            });
        }

        /// <summary>A reading of pad One with the given line held.</summary>
        static GamePadState Pad(string line)
        {
            GamePad.Feed(line);
            return GamePad.GetState(PlayerIndex.One);
        }

        /// <summary>
        /// Puts last frame's and this frame's reading on one pad (the others off) and asks; asks
        /// again if the game's frame replaced the readings in between.
        /// </summary>
        static bool Ask(GamePadState last, GamePadState now, Func<bool> question, int pad = 0)
        {
            for (int attempt = 0; attempt < 50; attempt++)
            {
                for (int i = 0; i < 4; i++)
                {
                    // All four pads are written, not just the one under test. A null-pad question
                    // then finds the press only on the chosen pad.
                    InputState.LastGamePadStates[i] = i == pad ? last : Off;
                    InputState.CurrentGamePadStates[i] = i == pad ? now : Off;
                }
                bool answer = question();
                bool kept = true;
                for (int i = 0; i < 4; i++)
                {
                    // The check runs after the question, against the values written. If any of the
                    // eight readings changed, the answer may have come from the game's reading, so
                    // it is thrown away.
                    kept &= InputState.LastGamePadStates[i].Equals(i == pad ? last : Off);
                    kept &= InputState.CurrentGamePadStates[i].Equals(i == pad ? now : Off);
                }
                if (kept)
                    return answer;
            }
            throw new InvalidOperationException("the pad readings never held still");
        }

        /// <summary>
        /// Hides every shown menu while the body runs, so no menu acts on the readings written,
        /// then releases the pad and shows them again as they were.
        /// </summary>
        static void Quiet(Action<InputState> body)
        {
            RuleLevel.MainMenu();
            // The printed line is kept so the finally block can wait up to three seconds for the
            // game to print it again. The wait's result is ignored.
            string screen = GameHost.Screen;
            Menus[] all = (Menus[])Enum.GetValues(typeof(Menus));
            MenuState[] states = new MenuState[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                states[i] = MenuMgr.GetMenu(all[i]).AccMenuState;
                MenuMgr.GetMenu(all[i]).AccMenuState = MenuState.Hidden;
            }
            // A frame already handling input finishes before the readings change.
            Thread.Sleep(100);
            try
            {
                // The body gets a new InputState, so its answers depend only on the arrays the
                // test writes and not on what the game's own input last saw.
                body(new InputState());
            }
            finally
            {
                // The pad is released before the menus come back, so no restored menu acts on a
                // button left held by the last call to Pad. The pause gives a frame time to read
                // the released pad.
                GamePad.Feed("");
                Thread.Sleep(100);
                for (int i = 0; i < all.Length; i++)
                    MenuMgr.GetMenu(all[i]).AccMenuState = states[i];
                GameHost.WaitFor(() => GameHost.Screen == screen, 3000);
            }
        }
    }
}
