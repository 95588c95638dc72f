using System;
using aldeTor;

namespace aldeTor.Input
{
   /// <summary>
   /// One button state; pressed and released count edges for the current frame, held counts
   /// milliseconds while down.
   /// </summary>
   public class Digital
   {
      public uint pressed;    // These values should be uints
      public uint released;
      /// <summary>
      /// Zero means up; a press sets 1 so that Loop starts adding frame deltas.
      /// </summary>
      public uint held;       // held is in MILLISECONDS
      public uint raw_presses;   // Raw numbers should not be reset in Loop() but only in Reset()
      public uint raw_releases;  //    as they are raw hardware counts of presses and releases

      public void Press()
      {
         raw_presses++;
         pressed++;
         // A second press while down does not restart the hold time.
         if(held == 0) held = 1;
      }

      public void Release()
      {
         released++;
         raw_releases++;
         if(held > 0) held = 0;
      }

      public void Reset()
      {
         held = 0;
         released = 0;
         pressed = 0;
         raw_presses = 0;
         raw_releases = 0;
      }

      public void Loop(uint time_delta)
      {
         if(held > 0)   // Make the hold timer count millis only when enabled
            held += time_delta;
         // Edge counts are cleared every frame, so they must be read before this runs.
         pressed = 0;
         released = 0;
      }

      public void MapTo(Digital dst, InputMapModeEnum mode)
      {
         switch(mode)
         {
            case InputMapModeEnum.REPLACE:
               dst.held = held;
               dst.pressed = pressed;
               dst.released = released;
               dst.raw_releases = raw_releases;
               dst.raw_presses = raw_presses;
               return;
            case InputMapModeEnum.ADD:
               dst.held = Math.Max(held, dst.held);
               dst.pressed += pressed;
               dst.released += released;
               // Raw counts are added from the per-frame counts, not from the source's raw totals.
               dst.raw_releases += released;
               dst.raw_presses += pressed;
               return;
            default:
               return;
         }
      }

      /// <summary>
      /// Sets the analog value from the current held state only, and sets delta to the change since
      /// the previous value.
      /// </summary>
      public void MapTo(Analog dst, InputMapModeEnum mode, InputMapDigitalToAnalogModeEnum d2a_mode)
      {
         float prev_val = dst.val;
         float prev_raw_val = dst.raw_val;
         float pressed_val;
         float pressed_raw_val;
         float released_val;
         float released_raw_val;

         // Figure out which values to use
         switch(d2a_mode)
         {
            case InputMapDigitalToAnalogModeEnum.RELEASED_CENTER_PRESSED_MAX:
               pressed_val = dst.output_max;
               pressed_raw_val = dst.input_max;
               released_val = dst.output_center;
               released_raw_val = dst.input_center;
               break;
            case InputMapDigitalToAnalogModeEnum.RELEASED_CENTER_PRESSED_MIN:
               pressed_val = dst.output_min;
               pressed_raw_val = dst.input_min;
               released_val = dst.output_center;
               released_raw_val = dst.input_center;
               break;
            case InputMapDigitalToAnalogModeEnum.RELEASED_MIN_PRESSED_MAX:
            // Unknown modes fall back to min when released and max when pressed.
            default:
               pressed_val = dst.output_max;
               pressed_raw_val = dst.input_max;
               released_val = dst.output_min;
               released_raw_val = dst.input_min;
               break;
         }

         // If held is greater than zero the button is being held at this moment and therefore
         //  the pressed value should get picked otherwise the released value should be picked.
         if(held > 0)
         {
            dst.val = pressed_val;
            dst.raw_val = pressed_raw_val;
         }
         else
         {
            dst.val = released_val;
            dst.raw_val = released_raw_val;
         }

         dst.delta = dst.val - prev_val;
         dst.raw_delta = dst.raw_val - prev_raw_val;
      }
   }
}
