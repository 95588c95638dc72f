/*
 * Holds post-processing settings for a render layer, advancing them by the frame delta and then
 * adding itself to the render queue on every Loop.
 */
using System;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Shader;

namespace aldeTor.GameObjects
{
    public class PostFxObject : GameObject
    {
        public String render_layer;
        public PostFxSettings settings;

        public PostFxObject()
        {
            this.settings = new PostFxSettings();
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            this.settings.Loop(time_delta);
            Engine.render.render_queue.Add(this);
        }
    }
}
