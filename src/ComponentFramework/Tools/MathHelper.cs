/*
 * Numeric helpers that take doubles, return float or int, and apply rounding, flooring and
 * absolute value to each Vector2 component.
 */
using System;
using SlimDX;

namespace ComponentFramework.Tools
{
    public static class MathHelper
    {
        public static int Round(double value)
        {
            // Math.Round sends halves to the even neighbour: 2.5 gives 2, 3.5 gives 4.
            return (int)Math.Round(value);
        }

        public static Vector2 Round(Vector2 value)
        {
            return new Vector2(Round(value.X), Round(value.Y));
        }

        public static Vector2 Floor(Vector2 value)
        {
            return new Vector2((float)Math.Floor(value.X), (float)Math.Floor(value.Y));
        }

        public static Vector2 Abs(Vector2 value)
        {
            return new Vector2(Math.Abs(value.X), Math.Abs(value.Y));
        }

        public static float Clamp(double value, double min, double max)
        {
            // With min above max the result is min: Clamp(5, 3, 1) gives Min(1, 5) = 1, then
            // Max(3, 1) = 3.
            return (float)Math.Max(min, Math.Min(max, value));
        }

        public static float Lerp(double from, double to, double amount)
        {
            return (float)(from + (to - from) * amount);
        }

        /// <summary>
        /// Clamps to 0..1.
        /// </summary>
        public static float Saturate(double value)
        {
            return Clamp(value, 0, 1);
        }
    }
}
