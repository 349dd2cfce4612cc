using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Engine;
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
                return;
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

        /// <summary>
        /// Starts the built game as its own process with the given saves folder, as a player does.
        /// </summary>
        public static Process Launch(string home)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Engine.dll") + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["HOME"] = home;
            return Process.Start(info);
        }
    }
}
