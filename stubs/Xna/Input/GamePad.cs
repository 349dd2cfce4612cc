// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.Input.GamePad (headless; written from the game's calls).
using System;
using System.Globalization;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The pads. Pad One is connected and read from standard input, a line per state: button names
    /// separated by spaces plus LeftThumb=x,y and RightThumb=x,y; an empty line releases everything and
    /// the end of input keeps the last state. Pads Two to Four are not connected.
    /// </summary>
    public static class GamePad
    {
        private static readonly object sync = new object();
        private static GamePadState padOne = new GamePadState(0, new GamePadThumbSticks(), new GamePadTriggers());
        private static Thread reader;

        /// <summary>The current state of a pad.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            if (playerIndex != PlayerIndex.One)
            {
                return new GamePadState();
            }
            lock (sync)
            {
                if (reader == null)
                {
                    // Started on first use so that programs that never read the pad leave stdin alone.
                    reader = new Thread(ReadInput);
                    reader.IsBackground = true;
                    reader.Name = "GamePad stdin";
                    reader.Start();
                }
                return padOne;
            }
        }

        /// <summary>Sets the motors; there are none, so this only reports whether the pad is connected.</summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return playerIndex == PlayerIndex.One;
        }

        // Tests drive pad One through this, the same path as a line read from standard input.
        /// <summary>Applies one input line to pad One as if it were read from standard input.</summary>
        public static void Feed(string line)
        {
            Buttons down = 0;
            Vector2 left = Vector2.Zero, right = Vector2.Zero;
            foreach (string token in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                Buttons button;
                if (token.StartsWith("LeftThumb=", StringComparison.Ordinal))
                {
                    left = ParseStick(token.Substring(10));
                }
                else if (token.StartsWith("RightThumb=", StringComparison.Ordinal))
                {
                    right = ParseStick(token.Substring(11));
                }
                else if (Enum.TryParse(token, false, out button) && Enum.IsDefined(typeof(Buttons), button))
                {
                    down |= button;
                }
                else
                {
                    Console.Error.WriteLine("GamePad: unknown input '" + token + "'");
                }
            }
            GamePadTriggers triggers = new GamePadTriggers(
                (down & Buttons.LeftTrigger) != 0 ? 1f : 0f, (down & Buttons.RightTrigger) != 0 ? 1f : 0f);
            lock (sync)
            {
                padOne = new GamePadState(down, new GamePadThumbSticks(left, right), triggers);
            }
        }

        private static Vector2 ParseStick(string text)
        {
            string[] parts = text.Split(',');
            float x, y;
            if (parts.Length != 2
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
            {
                Console.Error.WriteLine("GamePad: bad stick value '" + text + "'");
                return Vector2.Zero;
            }
            return new Vector2(MathHelper.Clamp(x, -1f, 1f), MathHelper.Clamp(y, -1f, 1f));
        }

        private static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                Feed(line);
            }
        }
    }
}
