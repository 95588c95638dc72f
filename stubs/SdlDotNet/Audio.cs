// Replacement for SdlDotNet (not available from any registry): the SdlDotNet.Audio members aldeTor
// calls; forwards to SDL2_mixer (and SDL2) through DllImport.
using System;

namespace SdlDotNet.Audio
{
	public enum AudioFormat
	{
		Signed16Little = 0x8010
	}

	public enum SoundChannel
	{
		Stereo = 2
	}

	public static class Mixer
	{
		internal static bool closed;

		public static void Initialize()
		{
			Sdl.SDL_InitSubSystem(Sdl.INIT_AUDIO);
		}

		/// <summary>
		/// Opens the mixer. Where there is no sound device it opens on SDL's dummy driver instead.
		/// </summary>
		public static void Open(int frequency, AudioFormat format, SoundChannel channels, int chunkSize)
		{
			// The mixer's audio thread must stop before the process unloads the libraries; channels
			// finalized after that leave the closed mixer alone.
			AppDomain.CurrentDomain.ProcessExit += delegate { closed = true; Sdl.Mix_CloseAudio(); };
			if (Sdl.Mix_OpenAudio(frequency, (ushort)format, (int)channels, chunkSize) == 0)
				return;

			Sdl.SDL_setenv("SDL_AUDIODRIVER", "dummy", 1);
			while (Sdl.SDL_WasInit(Sdl.INIT_AUDIO) != 0)
				Sdl.SDL_QuitSubSystem(Sdl.INIT_AUDIO);
			Sdl.SDL_InitSubSystem(Sdl.INIT_AUDIO);
			if (Sdl.Mix_OpenAudio(frequency, (ushort)format, (int)channels, chunkSize) != 0)
				throw new Exception("Mix_OpenAudio: " + Sdl.GetError());
		}

		public static int ChannelsAllocated
		{
			set { Sdl.Mix_AllocateChannels(value); }
		}
	}

	public class Sound
	{
		IntPtr chunk;

		public Sound(string file)
		{
			chunk = Sdl.Mix_LoadWAV_RW(Sdl.SDL_RWFromFile(file, "rb"), 1);
			if (chunk == IntPtr.Zero)
				throw new Exception(file + ": " + Sdl.GetError());
		}

		public void Dispose()
		{
			if (chunk != IntPtr.Zero)
				Sdl.Mix_FreeChunk(chunk);
			chunk = IntPtr.Zero;
		}

		/// <summary>
		/// Plays on the first free mixer channel; null when none is free.
		/// </summary>
		public Channel Play(bool loop)
		{
			int ch = Sdl.Mix_PlayChannelTimed(-1, chunk, loop ? -1 : 0, -1);
			if (ch < 0)
				return null;
			return new Channel(ch);
		}
	}

	public class Channel
	{
		int index;

		internal Channel(int index)
		{
			this.index = index;
		}

		/// <summary>
		/// 0..128.
		/// </summary>
		public int Volume
		{
			get { return Sdl.Mix_Volume(index, -1); }
			set { Sdl.Mix_Volume(index, value); }
		}

		public bool IsPlaying()
		{
			return Sdl.Mix_Playing(index) != 0;
		}

		public void Stop()
		{
			if (!Mixer.closed)
				Sdl.Mix_HaltChannel(index);
		}

		public void SetPanning(int left, int right)
		{
			Sdl.Mix_SetPanning(index, (byte)left, (byte)right);
		}
	}
}
