// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework.MathHelper (headless; written from the game's calls).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>Float constants and helpers.</summary>
    public static class MathHelper
    {
        /// <summary>Pi.</summary>
        public const float Pi = (float)Math.PI;
        /// <summary>Pi / 2.</summary>
        public const float PiOver2 = (float)(Math.PI / 2.0);
        /// <summary>Pi / 4.</summary>
        public const float PiOver4 = (float)(Math.PI / 4.0);

        /// <summary>Degrees to radians.</summary>
        public static float ToRadians(float degrees)
        {
            return (float)(degrees * (Math.PI / 180.0));
        }

        /// <summary>Radians to degrees.</summary>
        public static float ToDegrees(float radians)
        {
            return (float)(radians * (180.0 / Math.PI));
        }

        /// <summary>Linear blend: amount 0 gives value1, 1 gives value2.</summary>
        public static float Lerp(float value1, float value2, float amount)
        {
            return value1 + (value2 - value1) * amount;
        }

        /// <summary>Cubic ease between the values; amount is clamped to 0..1.</summary>
        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0f, 1f);
            return Lerp(value1, value2, t * t * (3f - 2f * t));
        }

        /// <summary>Restricts value to min..max.</summary>
        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }
    }
}
