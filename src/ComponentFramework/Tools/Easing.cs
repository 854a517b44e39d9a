using System;

namespace ComponentFramework.Tools
{
    public enum EasingType
    {
        Sine,
        Cubic,
        Quartic
    }

    public static class Easing
    {
        /// <summary>
        /// Starts slow and ends fast over t from 0 to 1: EaseIn(0.5, Quartic) is 0.0625.
        /// </summary>
        public static float EaseIn(double t, EasingType type)
        {
            switch (type)
            {
                case EasingType.Sine: return (float)(1 - Math.Cos(t * Math.PI / 2));
                case EasingType.Cubic: return (float)(t * t * t);
                default: return (float)(t * t * t * t);
            }
        }

        /// <summary>
        /// The mirror of EaseIn: starts fast and ends slow.
        /// </summary>
        public static float EaseOut(double t, EasingType type)
        {
            return 1 - EaseIn(1 - t, type);
        }
    }
}
