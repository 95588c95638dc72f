/*
 * Per-frame render statistics: Clear closes out a frame by bumping the running frame totals and
 * zeroing the per-frame counts, and Copy writes every counter into another instance as a snapshot.
 */
namespace aldeTor.Render
{
    public class RenderCounters
    {
        public int draw_calls;
        public int triangles;
        public int sprites;
        public int tilemaps;
        public int tilemap_rebuilds;
        public uint frames;
        public uint long_frames;

        public void Clear()
        {
            frames++;
            // A frame counts as long when the render timer's elapsed_time is above 25; frames and
            // long_frames are never reset here, so they keep growing across frames.
            if (Engine.timers.render.elapsed_time > 25)
                long_frames++;

            draw_calls = 0;
            triangles = 0;
            sprites = 0;
            tilemaps = 0;
            tilemap_rebuilds = 0;
        }

        public void Copy(RenderCounters dest)
        {
            dest.frames = frames;
            dest.long_frames = long_frames;
            dest.draw_calls = draw_calls;
            dest.triangles = triangles;
            dest.sprites = sprites;
            dest.tilemaps = tilemaps;
            dest.tilemap_rebuilds = tilemap_rebuilds;
        }
    };
}
