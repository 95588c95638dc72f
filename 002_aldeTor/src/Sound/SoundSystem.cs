using System;
using System.Collections.Generic;


namespace aldeTor.Sound
{
  /// <summary>
  /// Owns 32 channels, each with one mask bit (bit i for channel i), and loaded sound banks keyed
  /// by name.
  /// </summary>
  public class SoundSystem
  {
    private Dictionary<string, SoundBank> sound_banks;

    public int num_channels
    {
      get;
      private set;
    }

    /// <summary>
    /// Array of sound channels
    /// </summary>
    private SoundChannel[] channels;

    /// <summary>
    /// root path to sound bank directory
    /// </summary>
    private string root_path;

    private float master_volume;

    private UInt32 next_id;

    private void hw_initialize()
    {
			SdlDotNet.Audio.Mixer.Initialize();
			// 44.1 kHz, 16-bit stereo with a 1024-sample buffer; 32 SDL channels to match the
			// channel array.
			SdlDotNet.Audio.Mixer.Open(44100, SdlDotNet.Audio.AudioFormat.Signed16Little, SdlDotNet.Audio.SoundChannel.Stereo, 1024);
			SdlDotNet.Audio.Mixer.ChannelsAllocated = 32;
    }

    public SoundSystem()
    {
      // setup an array of channels.
      UInt32 cur_mask = 0x01;
      this.sound_banks = new Dictionary<string, SoundBank>();
      this.channels = new SoundChannel[32];
      for (int i = 0; i < 32; i++)
      {
        this.channels[i] = new SoundChannel(i, cur_mask);
        // Doubling gives masks 0x1, 0x2, ... 0x80000000, one bit per channel.
        cur_mask = cur_mask * 2;
      }

      this.master_volume = 1;
      this.root_path = ".";
    }

    public int Initialize()
    {
      this.hw_initialize();
      return 0;
    }

    public void SetRootPath(string path)
    {
      this.root_path = path;
    }
    public void SoundBankLoad(string name)
    {
      SoundBank bank;
      this.sound_banks.TryGetValue(name, out bank);

      if (bank != null)
      {
        // Sound bank is already loaded.
        return;
      }

      bank = new SoundBank();
      bank.Load(this.root_path + "/" + name);

      // Stored under the name it is looked up and unloaded by.
      this.sound_banks[name] = bank;
    }
    public void SoundBankUnLoad(string name)
    {
      SoundBank bank;
      this.sound_banks.TryGetValue(name, out bank);

      if (bank == null)
      {
        // Sound bank is not loaded.
        return;
      }

      this.sound_banks.Remove(name);
    }
    public void SetMasterVolume(float volume)
    {
      // volume in this function is between 0 and 100.  Then we convert to 0 to 1 for the sound channels.
      this.master_volume = volume / 100;
    }
    public void Loop(UInt32 time_delta)
    {
      // Run through all the currently allocated channels, adjust their volumes, pans, etc.. based on temperal value
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        this.channels[x].Loop(time_delta);
      }
    }
    private bool FindSoundData(string name, out SoundData sound)
    {
      sound = null;
      // Banks are searched in dictionary order and the first match wins, so duplicate names across
      // banks are ambiguous.
      foreach (KeyValuePair<string, SoundBank> bank in this.sound_banks)
      {
        if (bank.Value.GetSound(name, out sound) == true)
        {
          return true;
        }
      }
      return false;
    }
    private bool FindSoundChannel(UInt32 channel_mask, int priority, out SoundChannel channel)
    {
      channel = null;
      int x;

      // find a free sound channel
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        // The first pass takes the first inactive channel whose mask overlaps the requested mask.
        if (this.channels[x].active == true || (this.channels[x].mask & channel_mask) == 0)
        {
          continue;
        }

        channel = this.channels[x];
        return true;
      }

      // A negative priority never takes over a busy channel.
      if (priority < 0)
      {
        return false;
      }

      // find a channel with a lesser priority
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        // Only channels whose priority is not above the request can be preempted; equal priority
        // counts.
        if ((this.channels[x].mask & channel_mask) == 0 || this.channels[x].priority > priority)
        {
          continue;
        }
        if (channel == null)
        {
          channel = this.channels[x];
        }
        else if (this.channels[x].priority < channel.priority)
        {
          channel = this.channels[x];
        }
        else if (this.channels[x].priority == channel.priority && this.channels[x].snd_id < channel.snd_id)
        {
          channel = this.channels[x];
        }
      }

      if (channel != null)
      {
        // found a channel, stop the sound on that channel
        channel.SoundStop();
        return true;
      }

      // No sound channel was available
      return false;
    }
    public UInt32 SoundPlay(UInt32 channel_mask, string name, int priority, float volume, float panning = 0f, bool loop = false)
    {
      SoundData sound;
      if (this.FindSoundData(name, out sound) == false)
      {
        // error: sound specified was not found.
        return 0;
      }

      SoundChannel sound_channel;
      if (this.FindSoundChannel(channel_mask, priority, out sound_channel) == false)
      {
        return 0;
      }

      // Ids start at 1, so 0 stays reserved for failure; after wrapping, id 0 would be issued.
      this.next_id = this.next_id + 1;
      sound_channel.SoundPlay(this.next_id, priority, sound, volume * this.master_volume, panning, loop);

      return this.next_id;
    }
		
    /// <summary>
    /// Find a sound channel
    /// </summary>
    /// <param name="snd_id"></param>
    /// <param name="channel"></param>
    /// <returns></returns>
    private bool FindSoundChannel(UInt32 snd_id, out SoundChannel channel)
    {
      channel = null;

      // Id 0 means failure from SoundPlay and never matches a channel.
      if (snd_id == 0)
      {
        return false;
      }

      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || this.channels[x].snd_id != snd_id)
        {
          continue;
        }
        channel = this.channels[x];
        return true;
      }
      return false;
    }
    public void SoundStop(UInt32 snd_id)
    {
      SoundChannel channel;
      if (this.FindSoundChannel(snd_id, out channel) == false)
      {
        // error: sound channel specified was not found.
        return;
      }

      channel.SoundStop();
    }
    public void SoundSetVol(UInt32 snd_id, float vol, UInt32 blend_time)
    {
      SoundChannel channel;
      if (this.FindSoundChannel(snd_id, out channel) == false)
      {
        // error: sound channel specified was not found.
        return;
      }

      channel.SoundSetVolume(vol * this.master_volume, blend_time);
    }
    public void SoundSetPan(UInt32 snd_id, int panning, UInt32 blend_time)
    {
      SoundChannel channel;
      if (this.FindSoundChannel(snd_id, out channel) == false)
      {
        // error: sound channel specified was not found.
        return;
      }

      channel.SoundSetPan(panning, blend_time);
    }
    public void SoundStopByChannelMask(UInt32 channel_mask)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || (this.channels[x].mask & channel_mask) == 0)
        {
          continue;
        }
        this.channels[x].SoundStop();
      }
    }
    public void SoundSetVolByChannelMask(UInt32 channel_mask, float vol, UInt32 blend_time)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || (this.channels[x].mask & channel_mask) == 0)
        {
          continue;
        }
        this.channels[x].SoundSetVolume(vol, blend_time);
      }
    }
    public void SoundSetPanByChannelMask(UInt32 channel_mask, int panning, UInt32 blend_time)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || (this.channels[x].mask & channel_mask) == 0)
        {
          continue;
        }
        this.channels[x].SoundSetPan(panning, blend_time);
      }
    }
    public void SoundStop(string name)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        // The active check comes first because inactive channels have a null sound.
        if (this.channels[x].active == false || this.channels[x].sound.name != name)
        {
          continue;
        }
        this.channels[x].SoundStop();
      }
    }
    public void SoundSetVol(string name, float vol, UInt32 blend_time)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || this.channels[x].sound.name != name)
        {
          continue;
        }
        this.channels[x].SoundSetVolume(vol, blend_time);
      }
    }
    public void SoundSetPan(string name, int panning, UInt32 blend_time)
    {
      // find the sound channel
      int x;
      for (x = 0; x < this.channels.GetLength(0); x++)
      {
        if (this.channels[x].active == false || this.channels[x].sound.name != name)
        {
          continue;
        }
        this.channels[x].SoundSetPan(panning, blend_time);
      }
    }
  }
}
