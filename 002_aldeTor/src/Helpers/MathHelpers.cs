/*
 * Integer stepping through an inclusive range, either clamped or wrapping, and clamped linear
 * interpolation between two floats.
 */
using System;
using System.Linq;

namespace aldeTor.Helpers
{
    public class MathHelpers
    {
        public static int StepThruRange(int current_val, int step, int min, int max, bool loop)
        {
            int new_val = current_val + step;

            if (!loop)
            {
                new_val = Math.Min(max, new_val);
                new_val = Math.Max(min, new_val);
            }
            else
            {
                int range = max - min;

                // Wrapping treats min..max as range + 1 slots. With min 1 and max 5, 4 + 3 gives
                // (7 - 1) % 5 = 1, so 2. Going the other way, 2 - 3 gives -1, then (1 + 1 - 1) % 5
                // = 1, so 4.
                if (new_val > max)
                {
                    new_val = (new_val - min) % (range + 1);
                    new_val = min + new_val;
                }
                if (new_val < min)
                {
                    new_val = (min - new_val - 1) % (range + 1);
                    new_val = max - new_val;
                }
            }

            return new_val;
        }

        public static float LinearInterp(float a, float b, float blend)
        {
            blend = Math.Max(blend, 0);
            blend = Math.Min(blend, 1);
            // Blend 0.25 between 10 and 20 gives 12.5.
            float c = a * (1 - blend) + (b * blend);
            return c;
        }
    }
}
