// Replacement for SdlDotNet (not available from any registry): the window side of
// SdlDotNet.Graphics that aldeTor calls; forwards to SDL2 through DllImport.
using System;

namespace SdlDotNet.Graphics
{
	/// <summary>
	/// The one SDL window. It is always created with SDL_WINDOW_OPENGL so OpenTK can put a context on it.
	/// </summary>
	public static class Video
	{
		static string caption = "";
		static IntPtr window = IntPtr.Zero;

		public static string WindowCaption
		{
			set
			{
				caption = value;
				if (window != IntPtr.Zero)
					Sdl.SDL_SetWindowTitle(window, caption);
			}
		}

		/// <summary>
		/// The SDL_Window*.
		/// </summary>
		public static IntPtr WindowHandle
		{
			get { return window; }
		}

		public static Surface SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool openGL, bool fullScreen, bool hardwareSurface, bool frame)
		{
			InitVideo();
			Sdl.SDL_GL_SetAttribute(6, 16); //SDL_GL_DEPTH_SIZE
			Sdl.SDL_GL_SetAttribute(5, 1);  //SDL_GL_DOUBLEBUFFER

			if (window != IntPtr.Zero)
				Sdl.SDL_DestroyWindow(window);

			uint flags = 0x2 | 0x4; //OPENGL | SHOWN
			if (resizable) flags |= 0x20;
			if (fullScreen) flags |= 0x1001; //FULLSCREEN_DESKTOP
			if (!frame) flags |= 0x10; //BORDERLESS

			window = Sdl.SDL_CreateWindow(caption, 0x2FFF0000, 0x2FFF0000, width, height, flags);
			if (window == IntPtr.Zero)
				return null;
			return new Surface(window);
		}

		/// <summary>
		/// Display mode index of display 0 (what Win32 EnumDisplaySettings gave). When SDL lists
		/// no modes, index 0 is the desktop mode, so the list is never empty.
		/// </summary>
		public static bool GetDisplayMode(int index, out int width, out int height, out int bitsPerPixel)
		{
			Sdl.DisplayMode m = new Sdl.DisplayMode();
			int r;

			InitVideo();
			if (Sdl.SDL_GetNumDisplayModes(0) > 0)
				r = Sdl.SDL_GetDisplayMode(0, index, out m);
			else if (index == 0)
				r = Sdl.SDL_GetDesktopDisplayMode(0, out m);
			else
				r = -1;

			width = m.w;
			height = m.h;
			bitsPerPixel = (int)((m.format >> 8) & 0xFF);
			return r == 0;
		}

		static void InitVideo()
		{
			if (Sdl.SDL_WasInit(Sdl.INIT_VIDEO) == 0)
				Sdl.SDL_InitSubSystem(Sdl.INIT_VIDEO);
		}

		internal static void Close(IntPtr handle)
		{
			// Only one window exists; a surface of a window SetVideoMode already replaced owns nothing.
			if (window != handle)
				return;
			Sdl.SDL_DestroyWindow(window);
			window = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Stands for the window SetVideoMode made; Handle is the SDL_Window*.
	/// </summary>
	public class Surface
	{
		public IntPtr Handle { get; private set; }

		internal Surface(IntPtr handle)
		{
			Handle = handle;
		}

		public void Dispose()
		{
			Video.Close(Handle);
			Handle = IntPtr.Zero;
		}
	}

	public class VideoResizeEventArgs : EventArgs
	{
		public int Width { get; internal set; }
		public int Height { get; internal set; }
	}
}
