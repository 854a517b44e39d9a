using System;

namespace ComponentFramework.Tools
{
    public static class RandomHelper
    {
        public static readonly Random Random = new Random();

        /// <summary>
        /// Uniform between min and max.
        /// </summary>
        public static float Between(double min, double max)
        {
            return (float)(min + Random.NextDouble() * (max - min));
        }

        /// <summary>
        /// Uniform within spread of center: Centered(0.1, 1) is between 0.9 and 1.1.
        /// </summary>
        public static float Centered(double spread, double center)
        {
            return Between(center - spread, center + spread);
        }
    }
}
