using System;

namespace JaltaTec
{
    /// <summary>
    /// Float helpers for the page scroller: rounding to a number of decimals and quadratic easing.
    /// </summary>
    public static class MathHelper
    {
        /// <summary>
        /// Rounds half away from zero, so 0.125 to two digits gives 0.13.
        /// </summary>
        public static float Round(float value, int digits)
        {
            return (float)Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Eases from one value to another as t goes from 0 to 1: slow at both ends, halfway at
        /// t = 0.5. t is clamped to 0..1.
        /// </summary>
        public static float QuadraticEaseInOut(float t, float from, float to)
        {
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            float eased = t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            return from + (to - from) * eased;
        }
    }
}
