/*
 * Blends a value from start to end over a fixed time. Loop advances it by the deltas passed in and
 * holds it at end once the blend time is reached.
 */
using aldeTor.Time;
using aldeTor.Mathematics;

namespace aldeTor.Helpers
{
    public class LinearInterpolator
    {
        public float current_val;
        private float start_val;
        private float end_val;
        private uint elapsed_time;
        private uint blend_time;

        public void Initialize(float start_val, float end_val, uint blend_time)
        {
            this.start_val = start_val;
            this.end_val = end_val;
            this.elapsed_time = 0;
            this.blend_time = blend_time;
            // Loop(0) sets current_val straight away: to start_val normally, or to end_val when
            // blend_time is zero.
            this.Loop(0);
        }

        public void Loop(uint time_delta)
        {
            this.elapsed_time += time_delta;
            if (this.elapsed_time >= this.blend_time)
            {
                this.current_val = this.end_val;
                this.elapsed_time = this.blend_time;
                return;
            }
            // Example: blending 0 to 10 over 200 with 50 elapsed gives prc 0.25 and a value of
            // 2.5.
            float prc = (float)this.elapsed_time / (float)this.blend_time;
            this.current_val = MathHelpers.LinearInterp(this.start_val, this.end_val, prc);
        }
    }
}
