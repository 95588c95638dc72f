// Replacement for SdlDotNet (not available from any registry): the few members aldeTor calls,
// each forwards to SDL2 / SDL2_mixer through DllImport. This file holds the native entry points.
using System;
using System.Runtime.InteropServices;

namespace SdlDotNet
{
	static class Sdl
	{
		const string lib = "libSDL2-2.0.so.0";
		const string mixlib = "libSDL2_mixer-2.0.so.0";

		public const uint INIT_AUDIO = 0x10, INIT_VIDEO = 0x20, INIT_JOYSTICK = 0x200;

		[StructLayout(LayoutKind.Sequential)]
		public struct DisplayMode
		{
			public uint format;
			public int w, h, refresh_rate;
			public IntPtr driverdata;
		}

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_InitSubSystem(uint flags);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern void SDL_QuitSubSystem(uint flags);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern uint SDL_WasInit(uint flags);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_setenv(string name, string value, int overwrite);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_GL_SetAttribute(int attr, int value);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SDL_CreateWindow(string title, int x, int y, int w, int h, uint flags);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern void SDL_DestroyWindow(IntPtr window);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern void SDL_SetWindowTitle(IntPtr window, string title);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_GetNumDisplayModes(int display);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_GetDisplayMode(int display, int index, out DisplayMode mode);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_GetDesktopDisplayMode(int display, out DisplayMode mode);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_PollEvent(byte[] ev);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_NumJoysticks();
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SDL_JoystickOpen(int index);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern int SDL_JoystickGetDeviceInstanceID(int index);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern short SDL_JoystickGetAxis(IntPtr joystick, int axis);

		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr SDL_RWFromFile(string file, string mode);
		[DllImport(lib, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr SDL_GetError();
		public static string GetError() { return Marshal.PtrToStringAnsi(SDL_GetError()); }

		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_OpenAudio(int frequency, ushort format, int channels, int chunksize);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern void Mix_CloseAudio();
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_AllocateChannels(int numchans);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern IntPtr Mix_LoadWAV_RW(IntPtr src, int freesrc);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern void Mix_FreeChunk(IntPtr chunk);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_PlayChannelTimed(int channel, IntPtr chunk, int loops, int ticks);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_Volume(int channel, int volume);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_Playing(int channel);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_HaltChannel(int channel);
		[DllImport(mixlib, CallingConvention = CallingConvention.Cdecl)] public static extern int Mix_SetPanning(int channel, byte left, byte right);
	}
}
