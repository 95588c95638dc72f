/*
 * Holds post-processing parameters and feeds them to a shader. PostFxSettings packs brightness,
 * contrast, gamma and a time value into one Vec4 next to a tint Vec4, and Loop advances the time
 * component. PostFxShaderProgram.Use binds the program and copies the active render layer's
 * settings into its own instance. It then scales the first component by the layer's light scale
 * and uploads uBCGT and uTint, binding the layer's palette texture to unit 7 when one exists.
 */
using System;
using OpenTK.Graphics.OpenGL;
using aldeTor.Mathematics;
using aldeTor.Render;

namespace aldeTor.Shader
{
  public class PostFxSettings
  {
    public Vec4 bcgt;
    public Vec4 tint;
    public UInt32 time_mod;
    public float time_mult;
    public UInt32 total_time;

    public PostFxSettings()
    {
      this.bcgt = new Vec4(1);
      this.tint = new Vec4(0);
      this.time_mod = 10000;
      this.time_mult = 1;
    }
    public float brightness
    {
      get { return this.bcgt.vals[0]; }
      set { this.bcgt.vals[0] = value; }
    }
    public float contrast
    {
      get { return this.bcgt.vals[1]; }
      set { this.bcgt.vals[1] = value; }
    }
    public float gamma
    {
      get { return this.bcgt.vals[2]; }
      set { this.bcgt.vals[2] = value; }
    }
    public float time
    {
      get { return this.bcgt.vals[3]; }
      set { this.bcgt.vals[3] = value; }
    }
    /// <summary>
    /// Copies only tint and bcgt; time_mod, time_mult and total_time stay as they were on this
    /// instance.
    /// </summary>
    public void Set(PostFxSettings src)
    {
      this.tint.Set(src.tint);

      this.bcgt.Set(src.bcgt);
    }
    /// <summary>
    /// Produces a repeating ramp from 0 up to time_mult with a period of time_mod. Example:
    /// time_mod 10000, total_time 12500 and time_mult 1 give w = 2500/10000 = 0.25. A time_mod of 0
    /// leaves w unchanged.
    /// </summary>
    public void Loop(UInt32 time_delta)
    {
      this.total_time = this.total_time + time_delta;
      if (this.time_mod > 0)
      {
        this.bcgt.w = (float)(this.total_time % this.time_mod) / (float)this.time_mod * this.time_mult;
      }
    }
  }
  public class PostFxShaderProgram : ShaderProgram
  {
    PostFxSettings settings;
    public PostFxShaderProgram()
      : base()
    {
      this.settings = new PostFxSettings();
    }
    public override void Use()
    {
      base.Use();

      // The program stays bound even when there is nothing to upload.
      if (Engine.render.active_render_layer == null || Engine.render.active_render_layer.postfx_settings == null)
      {
        return;
      }

      // set render options
      this.settings.Set(Engine.render.active_render_layer.postfx_settings);
      // Scales this program's own copy, so the layer's stored brightness is left unchanged between
      // frames.
      this.settings.bcgt.r *= Engine.render.active_render_layer.deferred2d_options.lightscale;

      hw_use();
    }
    private void hw_use()
    {
      this.SetUniform("uBCGT", this.settings.bcgt);
      this.SetUniform("uTint", this.settings.tint);

      if (Engine.render.active_render_layer.pallete != null)
      {
        // setup our pallete texture and bind the gen
        GL.ActiveTexture(TextureUnit.Texture7);
        GL.BindTexture(TextureTarget.Texture2D, Engine.render.active_render_layer.pallete.texgen);
      }
    }
  }
}
