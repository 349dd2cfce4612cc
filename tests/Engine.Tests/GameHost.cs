using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

// The game keeps its state in statics: one game for the whole run, and one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Tests
{
    /// <summary>
    /// Runs the one game of the test run as Program.Main does, on a background thread, with its saves
    /// in a folder of its own, and drives pad One with the same lines a player types.
    /// </summary>
    public static class GameHost
    {
        static EngineGame game;

        /// <summary>The folder that stands for the personal folder of the tests' games.</summary>
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "engine-tests-" + Environment.ProcessId);

        /// <summary>Starts the game once and waits for the main menu.</summary>
        public static void Start()
        {
            if (game != null)
            {
                // A failed test may have left the game elsewhere.
                if (MenuMgr.GetMenu(Menus.MainMenu).AccMenuState != MenuState.Active)
                    BackToMainMenu();
                return;
            }
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            game = new EngineGame();
            new Thread(() => game.Run()) { IsBackground = true }.Start();
            Assert.True(WaitFor(() => Screen.Contains("New Game") && MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active, 30000), Screen);
        }

        /// <summary>The last line the game printed.</summary>
        public static string Screen { get { return GraphicsDevice.LastScreen ?? ""; } }

        /// <summary>Holds the buttons for a few frames, then releases them.</summary>
        public static void Press(string line, int holdMs = 120)
        {
            GamePad.Feed(line);
            Thread.Sleep(holdMs);
            GamePad.Feed("");
            Thread.Sleep(120);
        }

        /// <summary>Polls the condition until it holds or the time is up.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > ms)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>The player of pad One.</summary>
        public static player Player { get { return EngineGame.m_Players[0]; } }

        /// <summary>The highlighted entry of the screen, or "" when none is.</summary>
        public static string Highlighted
        {
            get
            {
                foreach (string text in Screen.Split(" | "))
                    if (text.EndsWith(" #FFFF00"))
                        return text.Substring(0, text.Length - 8);
                return "";
            }
        }

        /// <summary>Moves the menu cursor down until the entry that starts with the text is highlighted.</summary>
        public static void Highlight(string entry)
        {
            for (int i = 0; i < 8 && !WaitFor(() => Highlighted.StartsWith(entry), 300); i++)
                Press("DPadDown");
            Assert.True(Highlighted.StartsWith(entry), entry + " not reached: " + Screen);
        }

        /// <summary>Highlights the entry, then selects it with A.</summary>
        public static void Choose(string entry)
        {
            Highlight(entry);
            Press("A");
        }

        /// <summary>From the main menu, starts a new game and waits until it plays.</summary>
        public static void NewGame()
        {
            Choose("New Game");
            Assert.True(WaitFor(() => GameplayScreen.currentLevel != null && GameplayScreen.currentLevel.LeveLoaded == 3 &&
                MenuMgr.GetMenu(Menus.Game).AccMenuState == MenuState.Active && !input.gotoFPSMode, 30000), Screen);
        }

        /// <summary>Quits the match through the pause menu and leaves the high-score table, back to the main menu.</summary>
        public static void BackToMainMenu()
        {
            if (Player.m_IsPlaying && MenuMgr.GetMenu(Menus.Game).AccMenuState != MenuState.Hidden)
            {
                // The door of an unlock is shown first; pause is refused while the screen fades after a death.
                WaitFor(() => !UnloackMachanic.IsDrawUnlockActive(), 20000);
                Assert.True(WaitFor(() =>
                {
                    if (!Player.m_IsPaused)
                        Press("Start");
                    return Player.m_IsPaused;
                }), Screen);
                Choose("Quit Match");
                Choose("Yes");
            }
            else if (MenuMgr.GetMenu(Menus.HighScore).AccMenuState == MenuState.Hidden && Screen.Contains("Back"))
                Choose("Back");
            // A score above zero goes to the high-score table first.
            Func<bool> atMainMenu = () => MenuMgr.GetMenu(Menus.MainMenu).AccMenuState == MenuState.Active && Screen.Contains("New Game");
            Assert.True(WaitFor(() => atMainMenu() || MenuMgr.GetMenu(Menus.HighScore).AccMenuState == MenuState.Active), Screen);
            if (!atMainMenu())
                Press("A");
            Assert.True(WaitFor(atMainMenu), Screen);
        }

        /// <summary>Waits for a bot of the wave to spawn.</summary>
        public static Bot LiveBot()
        {
            Bot found = null;
            Assert.True(WaitFor(() =>
            {
                for (int i = 0; i < BotGroup.MAXBOT_IN_GROUP && found == null; i++)
                {
                    Bot bot = LevelObject.mutantGroup.GetBot(i);
                    if (bot != null && bot.Active && bot.Health > 0)
                        found = bot;
                }
                return found != null;
            }, 20000), "no bot spawned");
            return found;
        }

        /// <summary>Puts the bot on the ground the given distance ahead of the player, and that far to its side.</summary>
        public static void PlaceAhead(Bot bot, float distance, float side = 0)
        {
            Vector3 dir = Player.m_Dir;
            dir.Y = 0;
            dir.Normalize();
            bot.Position = new Vector3(Player.m_Pos.X + dir.Z * side, 0, Player.m_Pos.Z - dir.X * side) + dir * distance;
        }

        /// <summary>Fires with RightTrigger at the bot, set straight ahead before each shot, until the condition holds.</summary>
        public static bool ShootUntil(Bot bot, Func<bool> condition)
        {
            // The bot stands still, as one that has reached its spot.
            bot.baseSpeed = 0;
            for (int shot = 0; shot < 12 && !condition(); shot++)
            {
                // A little off centre: at the eye's height the line through the middle passes between the legs.
                PlaceAhead(bot, 250, 4);
                Press("RightTrigger", 100);
                WaitFor(condition, 300);
            }
            return condition();
        }

        /// <summary>A private static field of the game, read for what the screen cannot show.</summary>
        public static object Field(Type type, string name)
        {
            return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Sets a private static field of the game, for a state the pad cannot reach quickly.</summary>
        public static void SetField(Type type, string name, object value)
        {
            type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Starts the built game as its own process with the given saves folder, as a player does.
        /// </summary>
        public static Process Launch(string home)
        {
            if (home == Home)
            {
                // The tests' game saves under the test host's name, a launched one under its own:
                // the launched one is pointed at the tests' folder.
                Start();
                string own = Path.GetDirectoryName(EngineGame.m_Container.Path);
                string launched = Path.Combine(Path.GetDirectoryName(own), "Engine");
                if (own != launched && !Directory.Exists(launched))
                    Directory.CreateSymbolicLink(launched, own);
            }
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Engine.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["HOME"] = home;
            return Process.Start(info);
        }

        /// <summary>Collects the lines a launched game prints.</summary>
        public static List<string> Output(Process game)
        {
            List<string> lines = new List<string>();
            game.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            game.BeginOutputReadLine();
            return lines;
        }

        /// <summary>Waits until a launched game has printed a line holding the text.</summary>
        public static bool Printed(List<string> lines, string text, int ms = 30000)
        {
            return WaitFor(() => { lock (lines) return lines.Exists(line => line.Contains(text)); }, ms);
        }

        /// <summary>Holds the buttons on a launched game's pad, then releases them.</summary>
        public static void Press(Process game, string line)
        {
            try
            {
                game.StandardInput.WriteLine(line);
                Thread.Sleep(150);
                game.StandardInput.WriteLine("");
                Thread.Sleep(150);
            }
            catch (IOException)
            {
                // The game ended on this press (Exit).
            }
        }
    }
}
