namespace aldeTor.Time {
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Returns a time in milliseconds; SimpleTimer only uses differences between two calls.
    /// </summary>
    public delegate uint GetTimeCB();

    /// <summary>
    /// Measures one interval on the clock it was given. Stop stores the last interval in
    /// elapsed_time; GetCurrentElapsedTime reads the interval so far while the timer runs.
    /// </summary>
    public class SimpleTimer {
        public uint elapsed_time;
        GetTimeCB get_time;
        uint start_time;

        public SimpleTimer(GetTimeCB get_time) {
            this.get_time = get_time;
        }

        public void Start() {
            start_time = get_time();
        }

        public void Stop() {
            elapsed_time = get_time() - start_time;
        }

        public uint GetCurrentElapsedTime() {
            return get_time() - start_time;
        }
    }

    /// <summary>
    /// Adds time deltas scaled by a speed. The total is kept as a double so slow speeds do not
    /// lose the fractions, e.g. speed 0.25 with deltas of 1 gives 1 after four calls.
    /// </summary>
    public class TimeAccumulator {
        float speed;
        double total_time;

        public TimeAccumulator() {
            speed = 1.0f;
            total_time = 0;
        }

        public void SetSpeed(float speed) {
            this.speed = speed;
        }

        public float GetSpeed() {
            return speed;
        }

        public void Loop(uint delta) {
            total_time += (double)delta * speed;
        }

        public void SetTotalTime(uint time) {
            total_time = time;
        }

        public uint GetTotalTime() {
            return (uint)total_time;
        }
    }

    /// <summary>
    /// Named clocks driven by one monotonic millisecond counter. Loop, once per frame, takes the
    /// raw time since the previous Loop (capped by SetMaxLoopDelta) and advances every clock by
    /// it times that clock's speed. A name not seen before becomes a clock at speed 1; speed 0
    /// pauses a clock.
    /// </summary>
    public class ClockCollection {
        class Clock {
            public TimeAccumulator accum = new TimeAccumulator();
            public uint loop_delta;
        }

        Stopwatch stopwatch;
        Dictionary<string, Clock> clocks;
        uint last_time;
        uint max_loop_delta;

        public ClockCollection() {
            stopwatch = Stopwatch.StartNew();
            clocks = new Dictionary<string, Clock>();
            clocks.Add("default", new Clock());
            max_loop_delta = uint.MaxValue;
            last_time = GetRawElapsedTime();
        }

        /// <summary>
        /// Milliseconds since this collection was made. Neither Loop nor the speeds affect it.
        /// </summary>
        public uint GetRawElapsedTime() {
            return (uint)stopwatch.ElapsedMilliseconds;
        }

        public void SetMaxLoopDelta(uint msec) {
            max_loop_delta = msec;
        }

        /// <summary>
        /// Restarts the loop measure, so the first Loop after Start does not see the setup time.
        /// </summary>
        public void Start() {
            last_time = GetRawElapsedTime();
            foreach (Clock clock in clocks.Values) {
                clock.loop_delta = 0;
            }
        }

        public void Loop() {
            uint now = GetRawElapsedTime();
            uint delta = now - last_time;
            last_time = now;
            if (delta > max_loop_delta) {
                delta = max_loop_delta;
            }

            foreach (Clock clock in clocks.Values) {
                uint before = clock.accum.GetTotalTime();
                clock.accum.Loop(delta);
                clock.loop_delta = clock.accum.GetTotalTime() - before;
            }
        }

        /// <summary>
        /// The named clock's advance in the last Loop; 0 for a clock created by this call.
        /// </summary>
        public uint GetLoopDelta(string name) {
            return GetClock(name).loop_delta;
        }

        public void SetSpeed(string name, float speed) {
            GetClock(name).accum.SetSpeed(speed);
        }

        Clock GetClock(string name) {
            Clock clock;
            if (!clocks.TryGetValue(name, out clock)) {
                clock = new Clock();
                clocks.Add(name, clock);
            }
            return clock;
        }
    }
}
