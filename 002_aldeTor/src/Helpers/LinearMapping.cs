/*
 * Maps a value from the input range onto the output range, clamping to the output ends outside the
 * input range; the defaults map 0..1 onto 0..1.
 */
using System;
using System.Linq;

namespace aldeTor.Helpers
{
    public class LinearMapping
    {
        public float input_max;
        public float input_min;
        public float output_max;
        public float output_min;

        public LinearMapping()
        {
            this.input_max = 1;
            this.input_min = 0;
            this.output_max = 1;
            this.output_min = 0;
        }

        public void Set(LinearMapping src)
        {
            this.input_min = src.input_min;
            this.input_max = src.input_max;
            this.output_min = src.output_min;
            this.output_max = src.output_max;
        }

        public float GetOutputVal(float input_val)
        {
            // Mapping input 0..10 to output 100..200 turns 2.5 into prc 0.25 and 125, while 12
            // clamps to 200.
            float prc = (input_val - input_min) / (input_max - input_min);
            prc = Math.Max(0, prc);
            prc = Math.Min(prc, 1);
            float new_val = (output_max * prc) + ((1 - prc) * output_min);
            return new_val;
        }

    }
}
