/*
 * Groups the profiling timers for one frame. Every SimpleTimer is built with one of two time
 * callbacks. Timers for the game-side stages (cpu, input, sound, obj, col, render_queue,
 * garbage_collect and the cpu frame wait) take cpu_time_func. The render timer, its frame wait and
 * its script, flip, shadow map, frame release and command queue parts take render_time_func. Each
 * group therefore reads its own clock, and which clock that is depends on the callbacks the caller
 * passes.
 */
namespace aldeTor {
    using aldeTor.Time;
    public class SystemTimers {
        public SimpleTimer cpu;
        public SimpleTimer cpu_frame_wait;
        public SimpleTimer input;
        public SimpleTimer sound;
        public SimpleTimer obj;
        public SimpleTimer col;

        public SimpleTimer render_queue;
        public SimpleTimer garbage_collect;
        public SimpleTimer render;
        public SimpleTimer render_frame_wait;

        // render/render_flip subcomponents
        public SimpleTimer render_script;
        public SimpleTimer render_flip;
        public SimpleTimer render_shadmaps;
        public SimpleTimer render_frame_release;
        public SimpleTimer render_command_queue;

        public SystemTimers(GetTimeCB cpu_time_func, GetTimeCB render_time_func) {
            cpu = new SimpleTimer(cpu_time_func);
            cpu_frame_wait = new SimpleTimer(cpu_time_func);

            input = new SimpleTimer(cpu_time_func);
            sound = new SimpleTimer(cpu_time_func);
            obj = new SimpleTimer(cpu_time_func);
            col = new SimpleTimer(cpu_time_func);
            render_queue = new SimpleTimer(cpu_time_func);          // ** cpu time
            garbage_collect = new SimpleTimer(cpu_time_func);

            render = new SimpleTimer(render_time_func);
            render_frame_wait = new SimpleTimer(render_time_func);
            render_script = new SimpleTimer(render_time_func);
            render_flip = new SimpleTimer(render_time_func);
            render_shadmaps = new SimpleTimer(render_time_func);
            render_frame_release = new SimpleTimer(render_time_func);
            render_command_queue = new SimpleTimer(render_time_func);
        }
    }
}
