/*
 * Turns SDL input into hardware input state: key, mouse-button, joystick-button, hat and quit
 * events become Press or Release entries in a fixed ring of InputEvent slots, while mouse position
 * and joystick axes are stored straight into fields. Loop updates the hardware record, then
 * hw_loop optionally polls SDL, replays the queued events through Do and feeds the latest mouse
 * and axis values into the hardware axes, and finally runs the game record and the mapper.
 * Initialize must run before Loop, since it allocates the ring and subscribes the handlers.
 */
using System;
using System.Runtime.CompilerServices;
using SdlDotNet.Input;

namespace aldeTor.Input
{
	public class InputSystem
	{
		int mouse_x, mouse_y;
		float[,] joystick_axis;

		/// <summary>
		/// Index of the last slot already replayed; -1 means replay starts at slot 0.
		/// </summary>
		int last_event_processed;
		/// <summary>
		/// Slot the next logged event is written to; a slot is reused once this index wraps round
		/// to it.
		/// </summary>
		int next_event;
		InputEvent[] events;
		int events_count;

		/// <summary>
		/// Last hat bitmask seen, kept so each direction bit can be compared against its previous
		/// state.
		/// </summary>
		int prev_HatValue;

		SdlDotNet.Input.Joystick sdl_joystick;

		public HardwareInputRecord hw_input;
		public InputMapper input_mapper;
		public GameInputRecord game_input;

		// The SDL handlers log events on the render thread while the game thread replays them, so
		// the ring is written and read under one lock.
		[MethodImpl(MethodImplOptions.Synchronized)]
		void LogEvent(Digital input, InputEventType type)
		{
			events[next_event].digital = input;
			events[next_event].type = type;

			next_event++;
			// Wraps the write index, e.g. 255 becomes 256 and then 0.
			next_event = next_event % events_count;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		void ProcessEvents()
		{
			int c, start;

			// The writer has wrapped, so the tail of the ring is replayed first and reading
			// restarts at slot 0. Example: last 250 and next 3 replays slots 251 to 255, then 0 to
			// 2, leaving last at 2.
			if (last_event_processed > next_event)
			{
				for (c = last_event_processed + 1; c < events_count; c++)
					events[c].Do(); //carry out all the events in the queue

				last_event_processed = -1;
				Engine.DebugConsoleWriteLine("Events wrapped");
			}
			start = next_event;
			for (c = last_event_processed + 1; c < start; c++)
				events[c].Do(); //carry out all the events in the queue

			// After the loop c equals start, so this points at the newest replayed slot; with
			// nothing new queued, c is last + 1 and the value stays the same.
			last_event_processed = c - 1;
		}

		//
		// Hardware Data Fed by SDL
		//

		void KeyboardEventHandler(object sender, KeyboardEventArgs args)
		{
			// Key codes at or above 323 are dropped before they can index keyboard.keys.
			if ((int)args.Key >= 323)
				return;

			if (args.Down)
				LogEvent(hw_input.keyboard.keys[(int)args.Key], InputEventType.Press);
			else
				LogEvent(hw_input.keyboard.keys[(int)args.Key], InputEventType.Release);
		}
		void MouseMotionEventHandler(object sender, MouseMotionEventArgs args)
		{
			// Motion is not queued: only the latest position is kept, and hw_loop reads it.
			mouse_x = args.X;
			mouse_y = args.Y;
		}
		void MouseButtonEventHandler(object sender, MouseButtonEventArgs args)
		{
			// Only the primary and secondary buttons have slots, 0 and 1; any other button returns
			// without logging.
			int index = -1;

			switch (args.Button)
			{
				case SdlDotNet.Input.MouseButton.PrimaryButton: //left
					index = 0;
					break;
				case SdlDotNet.Input.MouseButton.SecondaryButton: //right
					index = 1;
					break;
				default:
					return;
			}
			if (args.ButtonPressed)
				LogEvent(hw_input.mouse.buttons[index], InputEventType.Press);
			else
				LogEvent(hw_input.mouse.buttons[index], InputEventType.Release);
		}

		void JoystickButtonHandler(object sender, JoystickButtonEventArgs args)
		{
			// Only devices 0 to 3 and buttons 0 to 9 are accepted.
			if (args.Device < 0 || args.Device >= 4) return;
			if (args.Button < 0 || args.Button >= 10) return;

			if (args.ButtonPressed)
				LogEvent(hw_input.joysticks[(int)args.Device].buttons[(int)args.Button], InputEventType.Press);
			else
				LogEvent(hw_input.joysticks[(int)args.Device].buttons[(int)args.Button], InputEventType.Release);
		}



		//sdl hat values
		//The low bit mask indicates the "up" direction, right is 2, down is 4, left is 8 and combining two directions together will produce the desired results, e.g. Left + Up == 9.
		void JoystickHatHandler(object sender, JoystickHatEventArgs args)
		{
			if (args.Device < 0 || args.Device >= 4) return;

			//mon + 360 controllers only have one hat index
			if (args.HatIndex > 0) return;

			int val = args.HatValue;
			int new_b, prev_b;

			// Each direction bit is checked for a change. Example: going from 1 (up) to 9 (left +
			// up) leaves up untouched and logs only a left Press.
			new_b = val & 1; prev_b = prev_HatValue & 1;
			if (new_b > 0 && prev_b == 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Up], InputEventType.Press);
			if (new_b == 0 && prev_b > 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Up], InputEventType.Release);

			new_b = val & 4; prev_b = prev_HatValue & 4;
			if (new_b > 0 && prev_b == 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Down], InputEventType.Press);
			if (new_b == 0 && prev_b > 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Down], InputEventType.Release);

			new_b = val & 8; prev_b = prev_HatValue & 8;
			if (new_b > 0 && prev_b == 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Left], InputEventType.Press);
			if (new_b == 0 && prev_b > 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Left], InputEventType.Release);

			new_b = val & 2; prev_b = prev_HatValue & 2;
			if (new_b > 0 && prev_b == 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Right], InputEventType.Press);
			if (new_b == 0 && prev_b > 0) LogEvent(hw_input.joysticks[(int)args.Device].dpad[(int)SceptreeJoystickDir.Right], InputEventType.Release);

			// Stored after every comparison, so the next hat event is compared against this one.
			prev_HatValue = args.HatValue;
		}

		void JoystickAxisHandler(object sender, JoystickAxisEventArgs args)
		{
			if (args.Device < 0 || args.Device >= 4) return;
			if (args.AxisIndex < 0 || args.AxisIndex >= 4) return;

			// Written straight into the table rather than queued; the next hw_loop feeds it into
			// the matching axis.
			joystick_axis[(int)args.Device, (int)args.AxisIndex] = args.AxisValue;
		}

		void QuitEventHandler(object sender, SdlDotNet.Core.QuitEventArgs args)
		{
			LogEvent(hw_input.quit, InputEventType.Press);
		}

		void WindowResizeEventHandler(object sender, SdlDotNet.Graphics.VideoResizeEventArgs args)
		{
			// A resize takes effect at once instead of going through the ring.
			Engine.Setup_SetScreenSize(args.Width, args.Height);
		}

		void hw_initialize()
		{
			events = Helpers.ArrayHelpers.InitializeArray<InputEvent>(256);
			events_count = events.GetLength(0);

			next_event = 0;
			// Starting at -1 makes the first ProcessEvents replay from slot 0.
			last_event_processed = -1;

			joystick_axis = new float[4, 4];

			SdlDotNet.Core.Events.Quit += new EventHandler<SdlDotNet.Core.QuitEventArgs>(QuitEventHandler);
			SdlDotNet.Core.Events.KeyboardDown += new EventHandler<SdlDotNet.Input.KeyboardEventArgs>(KeyboardEventHandler);
			SdlDotNet.Core.Events.KeyboardUp += new EventHandler<SdlDotNet.Input.KeyboardEventArgs>(KeyboardEventHandler);
			SdlDotNet.Core.Events.MouseMotion += new EventHandler<SdlDotNet.Input.MouseMotionEventArgs>(MouseMotionEventHandler);
			SdlDotNet.Core.Events.MouseButtonUp += new EventHandler<SdlDotNet.Input.MouseButtonEventArgs>(MouseButtonEventHandler);
			SdlDotNet.Core.Events.MouseButtonDown += new EventHandler<SdlDotNet.Input.MouseButtonEventArgs>(MouseButtonEventHandler);
			SdlDotNet.Core.Events.JoystickButtonUp += new EventHandler<SdlDotNet.Input.JoystickButtonEventArgs>(JoystickButtonHandler);
			SdlDotNet.Core.Events.JoystickButtonDown += new EventHandler<SdlDotNet.Input.JoystickButtonEventArgs>(JoystickButtonHandler);
			SdlDotNet.Core.Events.JoystickHatMotion += new EventHandler<SdlDotNet.Input.JoystickHatEventArgs>(JoystickHatHandler);
			SdlDotNet.Core.Events.VideoResize += new EventHandler<SdlDotNet.Graphics.VideoResizeEventArgs>(WindowResizeEventHandler);

			//
			//mouse
			//
			hw_input.mouse.axis[0].SetDeadZone(0.0f);
			// The X input range spans 0 to the screen width as read at this moment, with half the
			// width as the middle argument.
			hw_input.mouse.axis[0].SetInputRange(0, Engine.ScreenWidth / 2, Engine.ScreenWidth);
			hw_input.mouse.axis[0].SetOutputRange(0, 1.0f);

			hw_input.mouse.axis[1].SetDeadZone(0.0f);
			hw_input.mouse.axis[1].SetInputRange(0, Engine.ScreenHeight / 2, Engine.ScreenHeight);
			// The output range is given in the opposite order to the X axis.
			hw_input.mouse.axis[1].SetOutputRange(1.0f, 0);

			//
			//joysticks
			//

			//setup axis
			for (int t = 0; t < 4; t++)
			{
				for (int a = 0; a < 4; a++)
				{
					hw_input.joysticks[t].axis[a].SetDeadZone(0.0f);
					hw_input.joysticks[t].axis[a].SetInputRange(0, 0.5f, 1.0f);

					// Axis 1 gets the same reversed output range as the mouse Y axis.
					if (a == 1) //vertical
						hw_input.joysticks[t].axis[a].SetOutputRange(1.0f, 0);
					else
						hw_input.joysticks[t].axis[a].SetOutputRange(0, 1.0f);
				}
			}
			//joystick analog axis fed by poll
			for (int t = 0; t < 4; t++)
			{
				// Every axis starts at 0.5, the middle argument of its input range, so it reads as
				// centred until a value arrives.
				for (int a = 0; a < 4; a++)
					joystick_axis[t, a] = 0.5f;
			}

			SdlDotNet.Input.Joysticks.Initialize();

			// If opening joystick 0 throws, sdl_joystick stays null and PollInputEvents skips the
			// axis reads; the event handlers stay subscribed.
			try
			{
				sdl_joystick = SdlDotNet.Input.Joysticks.OpenJoystick(0);
			}
			catch
			{
				Engine.DebugConsoleWriteLine("failed to open joystick!");
			}
		}

		void hw_loop(uint time_delta)
		{
			// With a render thread the SDL queue and the joystick are read elsewhere through
			// PollInputEvents.
			if (!Engine.render.use_render_thread)
				PollInputEvents();


			// Queued events are replayed before the axes update, within the same frame.
			ProcessEvents(); //carry out the events in the queue

			//mouse
			hw_input.mouse.axis[0].Loop(mouse_x, time_delta);
			hw_input.mouse.axis[1].Loop(mouse_y, time_delta);

			//joysticks
			for (int j = 0; j < 4; j++)
			{
				for (int k = 0; k < 4; k++)
				{
					hw_input.joysticks[j].axis[k].Loop(joystick_axis[j, k], time_delta);
				}
			}
		}

		/// <summary>
		/// Public so that a render thread can pump SDL while the game thread calls Loop.
		/// </summary>
		public void PollInputEvents()
		{
			SdlDotNet.Core.Events.Poll();
			if (sdl_joystick != null)
				for (int a = 0; a < 4; a++)
				{
					// Only device 0 is polled here, and its four axes overwrite whatever was in
					// the table.
					joystick_axis[0, a] = sdl_joystick.GetAxisPosition((SdlDotNet.Input.JoystickAxis)a); //safe cast
				}
		}


		public InputSystem()
		{
			input_mapper = new InputMapper();
			hw_input = new HardwareInputRecord();
			game_input = new GameInputRecord();

			// The only mapping made by default is the hardware quit routed to the game quit.
			InputMapAdd(new InputMap(hw_input.quit, game_input.quit));
		}

		public uint InputMapAdd(InputMap mapping) { return input_mapper.Add(mapping); }
		public void InputMapRemove(uint id) { input_mapper.Remove(id); }

		public void Loop(uint time_delta)
		{
			// The hardware record is looped before new events are replayed into it, and the mapper
			// runs last, after both records are up to date.
			hw_input.Loop(time_delta);
			hw_loop(time_delta);
			game_input.Loop(time_delta);
			input_mapper.Loop(time_delta);
		}

		public int Initialize()
		{
			hw_initialize();
			return 0;
		}
	}
}
