/*
 * Loads one sound file through SdlDotNet into SDL_Sound and names it by its lowercased file name.
 * Load reports failure as -1 and clears the name instead of throwing. The finalizer disposes the
 * sound.
 */
using System;
using System.IO;

namespace aldeTor.Sound
{
  public class SoundData
  {
    private void hw_initialize()
    {
    }
    private void hw_load(string filename)
    {
      // Loading again disposes the previous sound first.
      if (SDL_Sound != null)
      {
        SDL_Sound.Dispose();
        SDL_Sound = null;
      }
      try
      {
        SDL_Sound = new SdlDotNet.Audio.Sound(filename);
      }
      catch (Exception)
      {
        // Rethrown with the file name; Load catches it and turns it into -1.
        throw new Exception("Error loading sound file: " + filename);
      }
    }
    private void hw_release()
    {
      if (SDL_Sound != null)
      {
        SDL_Sound.Dispose();
      }
      SDL_Sound = null;
    }

    public SdlDotNet.Audio.Sound SDL_Sound;
    public string name;

    public SoundData()
    {
      this.hw_initialize();
    }
    public int Load(string filename)
    {
      int err = 0;
      // Example: "Boom.WAV" gives the name "boom".
      this.name = Path.GetFileNameWithoutExtension(filename);
      this.name = this.name.ToLower();
      try
      {
        this.hw_load(filename);
      }
      catch (Exception)
      {
        err = -1;
        this.name = "";
      }

      return err;
    }
    ~SoundData()
    {
      this.hw_release();
    }
  }
}
