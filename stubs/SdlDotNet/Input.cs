// Replacement for SdlDotNet (not available from any registry): the SdlDotNet.Input types aldeTor
// calls; joysticks forward to SDL2 through DllImport, keys are given in SDL 1.2 numbering.
using System;

namespace SdlDotNet.Input
{
	/// <summary>
	/// SDL 1.2 key number (0..322); the engine only casts it to int.
	/// </summary>
	public enum Key
	{
	}

	public class KeyboardEventArgs : EventArgs
	{
		public Key Key { get; internal set; }
		public bool Down { get; internal set; }

		/// <summary>
		/// SDL2 keysym to SDL 1.2 key number, -1 for keys the engine has no number for.
		/// </summary>
		internal static int FromSdl2(int sym)
		{
			if (sym >= 0 && sym < 128) //printable ASCII, backspace, tab, return, escape, delete
				return sym;
			if ((sym & 0x40000000) == 0)
				return -1;

			int sc = sym & ~0x40000000;
			if (sc >= 58 && sc <= 69) return 282 + sc - 58; //F1-F12
			if (sc >= 104 && sc <= 106) return 294 + sc - 104; //F13-F15
			if (sc >= 89 && sc <= 97) return 257 + sc - 89; //KP_1-KP_9
			switch (sc)
			{
				case 82: return 273; //Up
				case 81: return 274; //Down
				case 79: return 275; //Right
				case 80: return 276; //Left
				case 73: return 277; //Insert
				case 74: return 278; //Home
				case 77: return 279; //End
				case 75: return 280; //PageUp
				case 78: return 281; //PageDown
				case 98: return 256; //KP_0
				case 99: return 266; //KP_Period
				case 84: return 267; //KP_Divide
				case 85: return 268; //KP_Multiply
				case 86: return 269; //KP_Minus
				case 87: return 270; //KP_Plus
				case 88: return 271; //KP_Enter
				case 229: return 303; //RShift
				case 225: return 304; //LShift
				case 228: return 305; //RCtrl
				case 224: return 306; //LCtrl
				case 230: return 307; //RAlt
				case 226: return 308; //LAlt
			}
			return -1;
		}
	}

	public enum MouseButton
	{
		PrimaryButton = 1,
		SecondaryButton = 3
	}

	public class MouseMotionEventArgs : EventArgs
	{
		public int X { get; internal set; }
		public int Y { get; internal set; }
	}

	public class MouseButtonEventArgs : EventArgs
	{
		public MouseButton Button { get; internal set; }
		public bool ButtonPressed { get; internal set; }
	}

	public class JoystickButtonEventArgs : EventArgs
	{
		public int Device { get; internal set; }
		public int Button { get; internal set; }
		public bool ButtonPressed { get; internal set; }
	}

	/// <summary>
	/// HatValue bits: up 1, right 2, down 4, left 8.
	/// </summary>
	public class JoystickHatEventArgs : EventArgs
	{
		public int Device { get; internal set; }
		public int HatIndex { get; internal set; }
		public int HatValue { get; internal set; }
	}

	/// <summary>
	/// AxisValue runs 0..1. Axis motion is read by polling (Joystick.GetAxisPosition), so no event carries it.
	/// </summary>
	public class JoystickAxisEventArgs : EventArgs
	{
		public int Device { get; internal set; }
		public int AxisIndex { get; internal set; }
		public float AxisValue { get; internal set; }
	}

	/// <summary>
	/// Axis number; the engine casts 0..3 to it.
	/// </summary>
	public enum JoystickAxis
	{
	}

	public static class Joysticks
	{
		public static void Initialize()
		{
			Sdl.SDL_InitSubSystem(Sdl.INIT_JOYSTICK);
		}

		public static Joystick OpenJoystick(int index)
		{
			if (index >= Sdl.SDL_NumJoysticks())
				throw new Exception("no joystick " + index);
			IntPtr handle = Sdl.SDL_JoystickOpen(index);
			if (handle == IntPtr.Zero)
				throw new Exception(Sdl.GetError());
			return new Joystick(handle);
		}

		/// <summary>
		/// SDL2 events name a joystick by instance id; the engine wants its device index.
		/// </summary>
		internal static int DeviceIndex(int instance_id)
		{
			int n = Sdl.SDL_NumJoysticks();
			for (int i = 0; i < n; i++)
				if (Sdl.SDL_JoystickGetDeviceInstanceID(i) == instance_id)
					return i;
			return -1;
		}
	}

	public class Joystick
	{
		IntPtr handle;

		internal Joystick(IntPtr handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// Axis position 0..1, 0.5 centred.
		/// </summary>
		public float GetAxisPosition(JoystickAxis axis)
		{
			return (Sdl.SDL_JoystickGetAxis(handle, (int)axis) + 32768) / 65535f;
		}
	}
}
