using System;


namespace aldeTor.Sound
{
	/// <summary>
	/// One mixer slot, identified by number and a single-bit mask; while active it tracks the sound
	/// id, priority and volume and pan fades.
	/// </summary>
	public class SoundChannel
	{
    private SdlDotNet.Audio.Channel SDL_Channel;

    /// <summary>
    /// Gets the number of the channel.
    /// </summary>
    public int number
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the channel's mask.
    /// </summary>
    public uint mask
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets whether the channel is active.
    /// </summary>
    public bool active
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the sound ID for the channel
    /// </summary>
    public uint snd_id
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the sound priority of the playing sound.
    /// </summary>
    public int priority
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the linear interpolator of the playing sound's volume
    /// </summary>
    public Helpers.LinearInterpolator volume
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the linear interpolator of the playing sound's panning
    /// </summary>
    public Helpers.LinearInterpolator panning
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets whether the playing sound is looping
    /// </summary>
    public bool loop
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets the playing sound
    /// </summary>
    public SoundData sound
    {
      get;
      private set;
    }

    /// <summary>
    /// Hardware updates for sound channel
    /// </summary>
    /// <param name="time_delta"></param>
    private void hw_loop(UInt32 time_delta)
    {
      if (this.active == false)
      {
        return;
      }

      // Volume is pushed to SDL only when the whole-number value changes, so a fade costs one call
      // per step.
      if (this.SDL_Channel.Volume != (int)this.volume.current_val)
      {
        this.SDL_Channel.Volume = (int)this.volume.current_val;
      }

      // A finished non-looping sound is found here and the channel is freed for reuse.
      if (this.SDL_Channel.IsPlaying() == false)
      {
        this.SoundStop();
      }
    }

    /// <summary>
    /// Hardware method for stopping the sound from playing
    /// </summary>
    private void hw_stop()
    {
      if (this.SDL_Channel != null)
      {
        this.SDL_Channel.Stop();
        this.SDL_Channel = null;
      }
    }

    /// <summary>
    /// Hardware play method for sound channel
    /// </summary>
    private void hw_play()
    {
      if (this.sound == null)
      {
        return;
      }

      // With no SDL channel free, the sound still counts as active but plays nothing, and
      // SDL_Channel stays null.
      this.SDL_Channel = this.sound.SDL_Sound.Play(this.loop);
      if (this.SDL_Channel == null)
      {
        return;
      }

      this.SDL_Channel.Volume = (int)this.volume.current_val;
      // Panning runs from -1 (left) to 1 (right) and is remapped to 0..1; for example 0 gives 0.5,
      // so left = right = 127.
      float panning = (this.panning.current_val + 1) / 2;
      float lpan = Helpers.MathHelpers.LinearInterp(255, 0, panning);
      float rpan = Helpers.MathHelpers.LinearInterp(0, 255, panning);
      this.SDL_Channel.SetPanning((int)lpan, (int)rpan);

    }

    /// <summary>
    /// Sound Channel constructor
    /// </summary>
    /// <param name="number"></param>
    /// <param name="mask"></param>
    public SoundChannel(int number, UInt32 mask)
    {
      this.number = number;
      this.mask = mask;

      this.volume = new Helpers.LinearInterpolator();
      this.panning = new Helpers.LinearInterpolator();

    }

    /// <summary>
    /// Sound Channel Deconstructor
    /// </summary>
    ~SoundChannel()
    {
      this.SoundStop();
    }

    /// <summary>
    /// Run the loop function on the sound channel
    /// </summary>
    /// <param name="time_delta"></param>
    public void Loop(UInt32 time_delta)
    {
      // Interpolators only advance while a sound is playing.
      if (this.active == false)
      {
        return;
      }

      this.volume.Loop(time_delta);
      this.panning.Loop(time_delta);

      this.hw_loop(time_delta);
    }

    /// <summary>
    /// Play the given sound in this channel
    /// </summary>
    /// <param name="snd_id"></param>
    /// <param name="priority"></param>
    /// <param name="sound"></param>
    /// <param name="volume"></param>
    /// <param name="panning"></param>
    /// <param name="loop"></param>
    public void SoundPlay(UInt32 snd_id, int priority, SoundData sound, float volume, float panning, bool loop)
    {
      this.snd_id = snd_id;
      this.priority = priority;
      // A zero blend time starts the sound at the given volume and pan at once.
      this.volume.Initialize(0, volume, 0);
      this.panning.Initialize(0, panning, 0);
      this.loop = loop;
      this.sound = sound;

      this.hw_play();

      // active is set even when hw_play returned early, so the slot stays reserved until stopped.
      this.active = true;
    }

    /// <summary>
    /// Stop the sound in this channel
    /// </summary>
    public void SoundStop()
    {
      if (this.active == false)
      {
        return;
      }

      this.hw_stop();

      // snd_id 0 marks a free slot; SoundSystem treats id 0 as "no sound".
      this.snd_id = 0;
      this.priority = 0;
      this.volume.Initialize(0, 0, 0);
      this.panning.Initialize(0, 0, 0);
      this.loop = false;
      this.sound = null;

      this.active = false;
    }

    /// <summary>
    /// Set the volume of this channel
    /// </summary>
    /// <param name="volume"></param>
    public void SoundSetVolume(float volume, UInt32 blend_time)
    {
      if (this.active == false)
      {
        return;
      }

      // The fade starts from the current value, so a new fade interrupts a running one smoothly.
      this.volume.Initialize(this.volume.current_val, volume, blend_time);
    }
    /// <summary>
    /// Set the panning of this channel
    /// </summary>
    /// <param name="panning"></param>
    public void SoundSetPan(float panning, UInt32 blend_time)
    {
      if (this.active == false)
      {
        return;
      }

      this.panning.Initialize(this.panning.current_val, panning, blend_time);
    }
	}
}
