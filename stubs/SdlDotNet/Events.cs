// Replacement for SdlDotNet (not available from any registry): the event pump of SdlDotNet.Core
// that aldeTor calls; forwards to SDL2 (SDL_PollEvent) through DllImport.
using System;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace SdlDotNet.Core
{
	public class QuitEventArgs : EventArgs
	{
	}

	public static class Events
	{
		public static event EventHandler<QuitEventArgs> Quit;
		public static event EventHandler<KeyboardEventArgs> KeyboardDown;
		public static event EventHandler<KeyboardEventArgs> KeyboardUp;
		public static event EventHandler<MouseMotionEventArgs> MouseMotion;
		public static event EventHandler<MouseButtonEventArgs> MouseButtonDown;
		public static event EventHandler<MouseButtonEventArgs> MouseButtonUp;
		public static event EventHandler<JoystickButtonEventArgs> JoystickButtonDown;
		public static event EventHandler<JoystickButtonEventArgs> JoystickButtonUp;
		public static event EventHandler<JoystickHatEventArgs> JoystickHatMotion;
		public static event EventHandler<VideoResizeEventArgs> VideoResize;

		static byte[] ev = new byte[56]; //sizeof(SDL_Event)

		/// <summary>
		/// Drains SDL's queue and raises the events above, on the calling thread.
		/// </summary>
		public static void Poll()
		{
			while (Sdl.SDL_PollEvent(ev) != 0)
			{
				switch (BitConverter.ToUInt32(ev, 0))
				{
					case 0x100: //SDL_QUIT
						Raise(Quit, new QuitEventArgs());
						break;
					case 0x200: //SDL_WINDOWEVENT, SIZE_CHANGED
						if (ev[12] == 6)
							Raise(VideoResize, new VideoResizeEventArgs { Width = BitConverter.ToInt32(ev, 16), Height = BitConverter.ToInt32(ev, 20) });
						break;
					case 0x300: //SDL_KEYDOWN
					case 0x301: //SDL_KEYUP
						int key = KeyboardEventArgs.FromSdl2(BitConverter.ToInt32(ev, 20));
						// A key that FromSdl2 maps to -1, such as Caps Lock, raises no keyboard
						// event here, unlike SdlDotNet on SDL 1.2, which reports it; an SDL2
						// auto-repeat press is dropped as well, so a held key raises a single
						// KeyboardDown.
						if (ev[13] != 0 || key < 0) //repeat, or no SDL 1.2 number
							break;
						bool down = ev[0] == 0x00;
						Raise(down ? KeyboardDown : KeyboardUp, new KeyboardEventArgs { Key = (Key)key, Down = down });
						break;
					case 0x400: //SDL_MOUSEMOTION
						Raise(MouseMotion, new MouseMotionEventArgs { X = BitConverter.ToInt32(ev, 20), Y = BitConverter.ToInt32(ev, 24) });
						break;
					case 0x401: //SDL_MOUSEBUTTONDOWN
					case 0x402: //SDL_MOUSEBUTTONUP
						bool pressed = ev[0] == 0x01;
						Raise(pressed ? MouseButtonDown : MouseButtonUp, new MouseButtonEventArgs { Button = (MouseButton)ev[16], ButtonPressed = pressed });
						break;
					case 0x602: //SDL_JOYHATMOTION
						Raise(JoystickHatMotion, new JoystickHatEventArgs { Device = Joysticks.DeviceIndex(BitConverter.ToInt32(ev, 8)), HatIndex = ev[12], HatValue = ev[13] });
						break;
					case 0x603: //SDL_JOYBUTTONDOWN
					case 0x604: //SDL_JOYBUTTONUP
						bool jpressed = ev[0] == 0x03;
						Raise(jpressed ? JoystickButtonDown : JoystickButtonUp, new JoystickButtonEventArgs { Device = Joysticks.DeviceIndex(BitConverter.ToInt32(ev, 8)), Button = ev[12], ButtonPressed = jpressed });
						break;
				}
			}
		}

		static void Raise<T>(EventHandler<T> handler, T args) where T : EventArgs
		{
			if (handler != null)
				handler(null, args);
		}
	}
}
