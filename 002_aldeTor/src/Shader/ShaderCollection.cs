/*
 * Scans a directory's subdirectories, creates a ShaderProgram subclass for each by reading the
 * ShaderType key from its info.txt, loads it, and stores it under the shader's lowercased
 * directory name for Find.
 */
using System;
using System.IO;
using System.Collections.Generic;
using aldeTor.Helpers;

namespace aldeTor.Shader
{
  public class ShaderCollection
  {
    Dictionary<string, ShaderProgram> shaders;

    public ShaderCollection()
    {
      this.shaders = new Dictionary<string, ShaderProgram>();
    }

    public bool Find(string name, out ShaderProgram shader)
    {
      // Lookup is case-sensitive; stored names are lowercase.
      return this.shaders.TryGetValue(name, out shader);
    }
    public bool Load(string dirname)
    {
      string[] shader_dirs = Directory.GetDirectories(dirname);

      // load the shaders from the directory.
      Engine.UpdateLoadProgress(0);

      foreach (string shader_dir in shader_dirs)
      {
        if (FileHelpers.IsDir(shader_dir) == false)
        {
          continue;
        }

        // First we need to determine the type of shader
        string info_path = shader_dir + "/info.txt";
        string shader_type;
        FileHelpers.GetKeyValue(info_path, "=", "ShaderType", out shader_type);

        // Create an object of that type
        shader_type = "aldeTor.Shader." + shader_type + "ShaderProgram";
        Type type = ObjHelpers.GetType(shader_type);
        // Directories whose type cannot be resolved are skipped.
        if (type == null)
        {
          continue;
        }

        object o = Activator.CreateInstance(type);
        // A resolved type that is not a ShaderProgram ends the whole load with false; shaders
        // already added stay registered.
        if (o == null || (o is ShaderProgram) == false)
        {
          return false;
        }

        ShaderProgram new_shader = (ShaderProgram)o;

        new_shader.Load(shader_dir);

        // A later directory with the same name replaces the earlier shader.
        this.shaders[new_shader.name] = new_shader;

        Engine.UpdateLoadProgress(0);
      }

      return true;
    }
  }
}
