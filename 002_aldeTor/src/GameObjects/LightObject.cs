/*
 * Defines light sources that put themselves on the render queue on every Loop, plus a colour
 * channel type whose baked_color is color scaled by intensity. The base LightObject only queues
 * itself. Each subclass then refreshes its position from its transform and re-bakes its colour
 * channels, either every frame or, for point lights, depending on static flags.
 */
using System;
using aldeTor.Mathematics;
using aldeTor.Helpers;

namespace aldeTor.GameObjects
{
    /// <summary>
    /// baked_color changes only when bake runs, so a change to color or intensity shows up after
    /// the next bake.
    /// </summary>
    public class LightColorChannel
    {
        public Vec3 color;
        public float intensity;
        public Vec3 baked_color;

        public LightColorChannel()
        {
            this.color = new Vec3(0);
            this.intensity = 1;
            this.baked_color = new Vec3(0);
            this.bake();
        }

        public void bake()
        {
            this.baked_color.SetMult(this.color, this.intensity);
        }
    }

    public class LightObject : GameObject
    {
        public Boolean off;
        public String render_layer;
        public String light_group;
        public Mat4x4 object_matrix;
        public Boolean shadcast;
        public Vec3 position;
        public Vec3 direction;

        public LightColorChannel diffuse;
        public LightColorChannel specular;
        public LightColorChannel ambient;

        public LightObject()
        {
            this.render_layer = "main";
            this.light_group = "default";
            this.position = new Vec3();
            this.direction = new Vec3(0, 0, -1);
            this.diffuse = new LightColorChannel();
            this.specular = new LightColorChannel();
            this.ambient = new LightColorChannel();
            this.object_matrix = new Mat4x4();
        }

        public override void Dispose()
        {
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            // The light adds itself each frame, so it stays queued only while its Loop keeps
            // running.
            Engine.render.render_queue.Add(this);
        }
    }

    public class PointLightObject : LightObject
    {
        public float falloff_radius;
        public float falloff_exp;
        public Boolean static_position;
        public Boolean static_color;

        public PointLightObject()
        {
            this.falloff_exp = 1f;
            this.falloff_radius = 10f;
            this.static_color = false;
            this.static_position = false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Builds the object's transform into object_matrix and copies its translation into
        /// position.
        /// </summary>
        public void UpdateObjMatrix()
        {
            this.BuildTransform(ref this.object_matrix);
            this.object_matrix.CopyTrans(this.position);
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);

            // With static_position set, Loop never refreshes position, so position keeps whatever
            // value it already holds.
            if (!this.static_position)
            {
                this.UpdateObjMatrix();
            }

            // Static colours are baked once, on the first update. These steps run after base.Loop
            // has already queued the light in the same call.
            if (!this.static_color || this.updates == 1)
            {
                this.diffuse.bake();
                this.specular.bake();
                this.ambient.bake();
            }
        }
    }

    public class AmbientLightObject : LightObject
    {
        public AmbientLightObject()
        {
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            // Only the ambient channel is baked here.
            this.ambient.bake();
        }
    }


    public class DirLightObject : LightObject
    {
        public Boolean y_attenuate;
        public LinearMapping y_attenuation;

        public DirLightObject()
        {
            this.y_attenuation = new LinearMapping();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void UpdateObjMatrix()
        {
            this.BuildTransform(ref this.object_matrix);
            this.object_matrix.CopyTrans(this.position);
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            // Directional lights refresh their matrix and all three channels every frame, with no
            // static shortcut.
            this.UpdateObjMatrix();
            this.diffuse.bake();
            this.specular.bake();
            this.ambient.bake();
        }
    }

    public class SpotLightObject : LightObject
    {
        public float falloff_radius;
        public float falloff_exp;
        public float spot_exp;
        public float spot_min_intensity;
        public Boolean transform_direction;

        public SpotLightObject()
        {
            this.falloff_exp = 1f;
            this.falloff_radius = 10f;
            this.spot_exp = 4;
            this.spot_min_intensity = 0;
            this.transform_direction = false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        public void UpdateObjMatrix()
        {
            this.BuildTransform(ref this.object_matrix);
            this.object_matrix.CopyTrans(this.position);
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            // Same per-frame refresh as the directional light.
            this.UpdateObjMatrix();
            this.diffuse.bake();
            this.specular.bake();
            this.ambient.bake();
        }
    }
}
