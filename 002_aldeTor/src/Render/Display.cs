using System;
using System.Collections.Generic;

namespace aldeTor.Render
{
	/// <summary>
	/// Enumerates screen display modes.
	/// </summary>
	public static class Display
	{
		private static List<DisplayMode> modes;

		// user32 is not on this platform: the modes come from SDL (display 0).
		public static bool EnumDisplaySettings(
		  string lpszDeviceName, // display device
		  int iModeNum, // graphics mode
		  ref DEVMODE lpDevMode // graphics mode settings
		)
		{
			return SdlDotNet.Graphics.Video.GetDisplayMode(iModeNum, out lpDevMode.dmPelsWidth, out lpDevMode.dmPelsHeight, out lpDevMode.dmBitsPerPel);
		}

		private static void hw_enum_modes()
		{
			// Clearing first drops modes that are no longer reported when enumeration runs again.
			modes.Clear();
			DEVMODE DevMode = new DEVMODE();
			int i = 0;
			// The loop ends once the index passes the last mode, because the call then returns
			// false.
			while (EnumDisplaySettings(null, i, ref DevMode))
			{
				i++;
				// Modes under 24 bits per pixel are skipped. The same size at other depths or
				// refresh rates is kept only once, by AddMode.
				if( DevMode.dmBitsPerPel >= 24 )
					AddMode(DevMode.dmPelsWidth, DevMode.dmPelsHeight);
			}
		}


		static Display()
		{
			modes = new List<DisplayMode>();
		}


		private static void AddMode(int w, int h)
		{
			int i;

			// do not add if this mode already added
			for (i = 0; i < modes.Count; i++)
			{
				if (modes[i].width == w && modes[i].height == h)
					return;
			}

			DisplayMode mode = new DisplayMode(w, h);

			modes.Add(mode);
		}


		/// <summary>
		/// Enumerate display modes.
		/// </summary>
		public static void EnumerateModes()
		{
			hw_enum_modes();
			// GetLargestMode returns the last entry, so it relies on this sort putting the largest
			// mode at the end.
			modes.Sort();
		}


		/// <summary>
		/// Gets the number of display modes.
		/// </summary>
		/// <returns></returns>
		public static int GetNumModes()
		{
			return modes.Count;
		}


		/// <summary>
		/// Gets DisplayMode information by list index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public static bool GetMode(int index, out DisplayMode mode)
		{
			mode = null;

			if (index < 0 || index >= modes.Count)
				return false;

			mode = modes[index];

			return true;
		}


		/// <summary>
		/// Gets DisplayMode description string by list index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="descr"></param>
		/// <returns></returns>
		public static bool GetModeDescr(int index, out string descr)
		{
			descr = "";

			DisplayMode mode;

			if (!GetMode(index, out mode))
				return false;

			descr = mode.ToString();

			return true;
		}


		/// <summary>
		/// Gets a mode's list index by width (w) and height (h).
		/// </summary>
		/// <param name="w"></param>
		/// <param name="h"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public static bool GetMode(int w, int h, out int index)
		{
			index = -1;
			int i;

			for (i = 0; i < modes.Count; i++)
			{
				if (modes[i].width == w && modes[i].height == h)
				{
					index = i;
					return true;
				}
			}

			return false;
		}


		/// <summary>
		/// Gets the 'largest' DisplayMode by width x height.
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		public static bool GetLargestMode(out DisplayMode mode)
		{
			mode = null;

			// On an empty list the index is -1, so this returns false and mode stays null.
			int index = GetNumModes() - 1;

			if (index < 0 || index >= modes.Count)
				return false;

			mode = modes[index];

			return true;
		}




	}

	/// <summary>
	/// The fields of Win32's DEVMODE that hw_enum_modes reads.
	/// </summary>
	public struct DEVMODE
	{
		public int dmBitsPerPel, dmPelsWidth, dmPelsHeight;
	}
}
