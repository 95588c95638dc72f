/*
 * Per-device input state built from Digital and Analog elements in fixed counts: 323 keys, a mouse
 * with 2 axes and 4 buttons, and 4 joysticks each with 4 axes, 4 dpad entries and 10 buttons. Each
 * Loop passes time_delta down to Digital.Loop, which advances hold timers and clears the per-call
 * pressed and released counts. Axes are not looped here, so their values change only through their
 * own Loop.
 */
using aldeTor;
using aldeTor.Helpers;

namespace aldeTor.Input
{
   public class Keyboard
   {
      public Digital [] keys;
      public string keybuffer;

      public Keyboard()
      {
         // The key array has a fixed size of 323, so a key index must stay below that.
         keys = ArrayHelpers.InitializeArray<Digital>(323);
      }

      public void Loop(uint time_delta)
      {
         int size = keys.GetLength(0);
         for(int i = 0; i < size; i++)
         {
            keys[i].Loop(time_delta);
         }
      }
   }
   
   public class Joystick
   {
      public Analog [] axis;
      public Digital [] dpad;
      public Digital [] buttons;
      public Joystick()
      {
         axis = ArrayHelpers.InitializeArray<Analog>(4);
         dpad = ArrayHelpers.InitializeArray<Digital>(4);
         buttons = ArrayHelpers.InitializeArray<Digital>(10);
      }

      public void Loop(uint time_delta)
      {
         int size = dpad.GetLength(0);
         for(int i = 0; i < size; i++)
         {
            dpad[i].Loop(time_delta);
         }
         size = buttons.GetLength(0);
         for(int i = 0; i < size; i++)
         {
            buttons[i].Loop(time_delta);
         }
      }
   }

   public class Mouse
   {
      public Analog [] axis;
      public Digital [] buttons;
      public Mouse()
      {
         axis = ArrayHelpers.InitializeArray<Analog>(2);
         buttons = ArrayHelpers.InitializeArray<Digital>(4);
      }

      public void Loop(uint time_delta)
      {
         int size = buttons.GetLength(0);
         for(int i = 0; i < size; i++)
         {
            buttons[i].Loop(time_delta);
         }
      }
   }

   public class HardwareInputRecord
   {
      /// <summary>
      /// quit is not passed to Loop, so its pressed and released counts are not cleared by this
      /// record.
      /// </summary>
      public Digital quit;
      public Mouse mouse;
      public Keyboard keyboard;
      public Joystick [] joysticks;
      public int joysticks_count;
      public HardwareInputRecord()
      {
         quit = new Digital();
         mouse = new Mouse();
         keyboard = new Keyboard();
         joysticks = ArrayHelpers.InitializeArray<Joystick>(4);
         // Starts equal to the array length of 4. Loop visits only indices below this value, so it
         // must not exceed joysticks.Length.
         joysticks_count = joysticks.GetLength(0);
      }

      public void Loop(uint time_delta)
      {
         mouse.Loop(time_delta);
         keyboard.Loop(time_delta);
         // Mouse, keyboard and joysticks are updated in that order, but each Digital is
         // independent, so the order does not change any result.
         for(int i = 0; i < joysticks_count; i++)
         {
            joysticks[i].Loop(time_delta);
         }
      }
   }
}
