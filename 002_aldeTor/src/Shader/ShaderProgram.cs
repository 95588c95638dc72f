/*
 * Wraps one GLSL vertex/fragment program loaded from a directory. Load passes info.txt and this
 * object to FileHelpers.LoadKeyValuePairs, then compiles glsl/vert.glsl and glsl/frag.glsl with a
 * version line prepended. Before linking it binds attribute and fragment-output names to their
 * slot indices, then points each named sampler at the texture unit of its slot. Use binds the
 * program, and the SetUniform overloads look up and cache each uniform location by name, silently
 * skipping names the program does not have.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using aldeTor.Mathematics;
using aldeTor.Helpers;
using aldeTor.GameObjects;
using aldeTor.Render;

namespace aldeTor.Shader
{
  public class ShaderProgram
  {
    public string name;
    public RenderProperties render_properties;

    /// <summary>
    /// Eight slots each; a slot's index becomes the attribute location, the fragment output
    /// location or the texture unit. Null slots are skipped.
    /// </summary>
    public string[] vertattr;
    public string[] sampler;
    public string[] output;

    public int shader_program;
    public int vert_shader;
    public int frag_shader;

    /// <summary>
    /// Caches every lookup, including -1 results, so a missing uniform is queried from GL only
    /// once.
    /// </summary>
    public Dictionary<string, int> uniform_locs;

    public string info_log;

    /// <summary>
    /// Constructor for Shader
    /// </summary>
    public ShaderProgram()
    {
      this.render_properties = new RenderProperties();
      // Must run before Load, because hw_load walks the slot arrays.
      this.hw_constructor();
    }
    public bool Load(string dirname)
    {
      string info_path = dirname + "/info.txt";
      aldeTor.Helpers.FileHelpers.LoadKeyValuePairs(info_path, "=", this);

      // Taken from the directory name, e.g. ".../PostFx" gives "postfx".
      this.name = System.IO.Path.GetFileNameWithoutExtension(dirname).ToLower();

      this.hw_load(dirname);
      return true;
    }
    public virtual void Use()
    {
      this.hw_use();
    }
    public virtual void SetCamera(CameraObject camera)
    {
      this.hw_setcamera(camera);
    }


    private void hw_constructor()
    {
      this.vertattr = new string[8];
      this.sampler = new string[8];
      this.output = new string[8];

      this.uniform_locs = new Dictionary<string, int>();
    }
    private void hw_dispose()
    {
    }
    /// <summary>
    /// Compile and link failures do not stop loading; messages pile up in info_log, and only the
    /// final link status is printed.
    /// </summary>
    private void hw_load(string dirname)
    {
      Engine.DebugConsoleWriteLine("Loading GLSL Shader from: " + dirname);
      string path;
      string[] shader_src = new string[1];

      // Load the vertex shader source

      // load path for vertex shader
      path = dirname + "/glsl/vert.glsl";

      // Load the shader source into the source string.
      shader_src[0] = "#version 150 core\n" + File.ReadAllText(path);


      // Create the vertex shader and compile it
      this.vert_shader = GL.CreateShader(ShaderType.VertexShader);
      GL.ShaderSource(this.vert_shader, shader_src[0]);
      GL.CompileShader(this.vert_shader);

      int status;
      // status is reused by every later query, so this compile result is overwritten.
      GL.GetShader(this.vert_shader, ShaderParameter.CompileStatus, out status);
      this.info_log += GL.GetShaderInfoLog(this.vert_shader);


      // Load the fragment shader source

      // load path for fragment shader
      path = dirname + "/glsl/frag.glsl";

      // Load the shader source into the source string.
      shader_src[0] = "#version 150 core\n" + File.ReadAllText(path);


      // setup the fragment shader and compile
      this.frag_shader = GL.CreateShader(ShaderType.FragmentShader);
      GL.ShaderSource(this.frag_shader, shader_src[0]);
      GL.CompileShader(this.frag_shader);
      GL.GetShader(this.frag_shader, ShaderParameter.CompileStatus, out status);
      this.info_log += GL.GetShaderInfoLog(this.frag_shader);

      // Create, initialize, and link the shader program
      this.shader_program = GL.CreateProgram();

      GL.AttachShader(this.shader_program, this.vert_shader);
      GL.AttachShader(this.shader_program, this.frag_shader);

      // Attribute and fragment-data bindings only take effect at link time, so they have to come
      // before LinkProgram.
      int x = 0;
      for (x = 0; x < this.vertattr.GetLength(0); x++)
      {
        if (this.vertattr[x] != null)
        {
          GL.BindAttribLocation(this.shader_program, x, this.vertattr[x]);
        }
      }
      x = 0;
      for (x = 0; x < this.output.GetLength(0); x++)
      {
        if (this.output[x] != null)
        {
          GL.BindFragDataLocation(this.shader_program, x, this.output[x]);
        }
      }
      GL.LinkProgram(this.shader_program);
      GL.GetProgram(this.shader_program, ProgramParameter.LinkStatus, out status);
      this.info_log += GL.GetProgramInfoLog(this.shader_program);

      x = 0;
      for (x = 0; x < this.output.GetLength(0); x++)
      {
        if (this.output[x] != null)
        {
          GL.GetFragDataLocation(this.shader_program, this.output[x]);
        }
      }

      // Initialize the textures
      GL.UseProgram(this.shader_program);
      x = 0;
      for (x = 0; x < this.sampler.GetLength(0); x++)
      {
        if (this.sampler[x] != null)
        {
          // Sampler slot x reads from texture unit x.
          this.SetUniform(this.sampler[x], x);
        }
      }
      Engine.DebugConsoleWriteLine("Details: Name    = " + this.name);
      Engine.DebugConsoleWriteLine("Details: Program = " + this.shader_program);
      Engine.DebugConsoleWriteLine("Details: Frag    = " + this.frag_shader);
      Engine.DebugConsoleWriteLine("Details: Vert    = " + this.vert_shader);
      Engine.DebugConsoleWriteLine("Details: Lnk Sts = " + status);
      Engine.DebugConsoleWriteLine("Details: Info Log = \n" + this.info_log);
    }
    private void hw_use()
    {
      GL.UseProgram(this.shader_program);
    }
    /// <summary>
    /// Check and cache uniform locations before setting information
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private int GetUniformLoc(string name)
    {
      // Returns the cached location if there is one; otherwise it queries GL and caches the
      // answer.
      int loc = 0;
      if (this.uniform_locs.TryGetValue(name, out loc) == false)
      {
        loc = GL.GetUniformLocation(this.shader_program, name);
        this.uniform_locs[name] = loc;
      }
      return loc;
    }
    public void SetUniform(string name, int val)
    {
      int loc = this.GetUniformLoc(name);
      // -1 means the program has no such active uniform, so nothing is set.
      if (loc < 0)
      {
        return;
      }
      GL.Uniform1(loc, val);
    }
    public void SetUniform(string name, Vec3 val)
    {
      int loc = this.GetUniformLoc(name);
      if (loc < 0)
      {
        return;
      }
      GL.Uniform3(loc, 1, val.vals);
    }
    public void SetUniform(string name, Vec4 val)
    {
      int loc = this.GetUniformLoc(name);
      if (loc < 0)
      {
        return;
      }
      GL.Uniform4(loc, 1, val.vals);
    }
    public void SetUniform(string name, Mat4x4 val)
    {
      int loc = this.GetUniformLoc(name);
      if (loc < 0)
      {
        return;
      }
      GL.UniformMatrix4(loc, 1, false, val.matrix);
    }
    /// <summary>
    /// count is the number of elements; vals must hold count times the type's float components
    /// (e.g. 2 FloatVec3 need 6 floats). Types not listed are ignored.
    /// </summary>
    public void SetUniform(string name, OpenTK.Graphics.OpenGL.ActiveUniformType type, Int32 count, float[] vals)
    {
      int loc = this.GetUniformLoc(name);
      if (loc < 0)
      {
        return;
      }

      switch (type)
      {
        case ActiveUniformType.Float:
          GL.Uniform1(loc, count, vals); break;
        case ActiveUniformType.FloatVec2:
          GL.Uniform2(loc, count, vals); break;
        case ActiveUniformType.FloatVec3:
          GL.Uniform3(loc, count, vals); break;
        case ActiveUniformType.FloatVec4:
          GL.Uniform4(loc, count, vals); break;
        case ActiveUniformType.FloatMat2:
          GL.UniformMatrix2(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat3:
          GL.UniformMatrix3(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat4:
          GL.UniformMatrix4(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat2x3:
          GL.UniformMatrix2x3(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat3x2:
          GL.UniformMatrix3x2(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat2x4:
          GL.UniformMatrix2x4(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat3x4:
          GL.UniformMatrix3x4(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat4x2:
          GL.UniformMatrix4x2(loc, count, false, vals); break;
        case ActiveUniformType.FloatMat4x3:
          GL.UniformMatrix4x3(loc, count, false, vals); break;
      }
    }
    public void SetLightGroup2d(string light_group)
    {

    }

    private void hw_setcamera(CameraObject camera)
    {
      // Uploads the camera's combined projection-view matrix as the single MVP uniform.
      this.SetUniform("uModelViewProjMatrix", camera.projview_matrix);
    }
  }
}
