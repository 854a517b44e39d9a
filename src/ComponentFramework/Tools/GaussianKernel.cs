using System;

namespace ComponentFramework.Tools
{
    /// <summary>
    /// Weights of a separable Gaussian blur, with neighbouring taps merged so that one bilinear
    /// sample reads two of them.
    /// </summary>
    public static class GaussianKernel
    {
        /// <summary>
        /// Puts the edge taps three deviations from the centre.
        /// </summary>
        public static float RecommendedStandardDeviation(int taps)
        {
            return (taps - 1) / 2 / 3f;
        }

        /// <summary>
        /// Entry 0 is the centre tap at offset 0; entries 1 and on are one side's samples, each
        /// merging two neighbouring taps: its weight is their sum and its offset their weighted
        /// mean. The centre and both sides sum to 1.
        /// </summary>
        public static void GetFastWeights(int taps, float deviation, out float[] weights, out float[] offsets)
        {
            int side = taps / 2;
            var tap = new double[side + 1];
            double total = 0;
            for (int i = 0; i <= side; i++)
            {
                tap[i] = Math.Exp(-i * i / (2.0 * deviation * deviation));
                total += i == 0 ? tap[i] : 2 * tap[i];
            }

            weights = new float[side / 2 + 1];
            offsets = new float[side / 2 + 1];
            weights[0] = (float)(tap[0] / total);
            for (int sample = 1; sample < weights.Length; sample++)
            {
                int first = sample * 2 - 1, second = sample * 2;
                double weight = tap[first] + tap[second];
                weights[sample] = (float)(weight / total);
                offsets[sample] = (float)((first * tap[first] + second * tap[second]) / weight);
            }
        }
    }
}
