/*
 * Turns a raw axis reading into an output value. The input range splits at input_center into a low
 * side and a high side, with a dead band around the center. Each side maps linearly onto one half
 * of the output range, and the dead band maps to output_center. Loop stores both raw and mapped
 * values with their change since the previous call. MapTo then turns the current val into button
 * edges on a Digital.
 */
using System;
using aldeTor;

namespace aldeTor.Input
{
   public class Analog
   {
      // Output
      public float output_min {get; private set;}
      public float output_center {get; private set;}
      public float output_max {get; private set;}

      // Input
      float deadzone;
      public float input_min {get; private set;}
      public float input_center {get; private set;}
      public float input_max {get; private set;}
      float input_low_start;
      float input_high_start;
      
      // Value
      public float val;
      public float delta;
      public float raw_val;
      public float raw_delta;

      public Analog()
      {
      }

      /// <summary>
      /// The constructor does not call this, so every range stays zero until it runs. The dead zone
      /// has to be set before SetInputRange, because that method reads it. With these defaults the
      /// dead band is 0.45 to 0.55.
      /// </summary>
      public void cbeAnalogState()
      {
         SetDeadZone(0.05f);
         SetOutputRange(0.0f, 1.0f); 
         SetInputRange(0.0f, 0.5f, 1.0f);
      }

      public void SetDeadZone(float dzone)
      {
         deadzone = dzone;
      }

      public void SetOutputRange(float min, float max)
      {
         output_min = min;
         output_max = max;
         // Midpoint of the range, e.g. min -1 and max 1 give 0.
         output_center = (((max - min) / 2) + min);
      }

      public void SetInputRange(float min, float center, float max)
      {
         input_min = min;
         input_max = max;
         input_center = center;
         // The band edges are fixed here from the current deadzone. A later SetDeadZone has no
         // effect until SetInputRange is called again.
         input_low_start = input_center - deadzone;
         input_high_start = input_center + deadzone;
      }

      public void Loop(float input, uint time_delta)
      {
         raw_delta = input - raw_val;
         raw_val = input;

         // Apply a deazone range to adjust up to the center value
         float percentage;
         float range;
         float temp;
         // On the low side the result runs from 0 at input_min to 0.5 at input_low_start. With the
         // defaults, raw 0.2 gives 0.25 / 0.45 ≈ 0.556, inverted to 0.444 and halved to 0.222.
         if(raw_val < input_low_start)
         {
            range = input_low_start - input_min;
            temp = input_low_start - raw_val;
            // If the low edge is at or below input_min the range is not positive, and percentage 0
            // ends up as 0.5, the center.
            if(range > 0.0f)
               percentage = temp / range;
            else
               percentage = 0.0f;

            // A raw value below input_min makes temp exceed range. The clamp holds the ratio at 1,
            // which ends as 0 and so as output_min.
            percentage = Math.Max(percentage, 0.0f);
            percentage = Math.Min(percentage, 1.0f);

            percentage = 1.0f - percentage;
            percentage *= 0.5f;
         }
         else if(raw_val > input_high_start)
         {
            // On the high side the result runs from 0.5 at input_high_start to 1 at input_max.
            // With the defaults, raw 0.8 gives 0.2 / 0.45 ≈ 0.444, then 0.556, halved to 0.278 and
            // shifted to 0.778.
            range = input_max - input_high_start;
            temp = input_max - raw_val;
            if(range > 0.0f)
               percentage = temp / range;
            else
               percentage = 0.0f;

            percentage = Math.Max(percentage, 0.0f);
            percentage = Math.Min(percentage, 1.0f);

            percentage = 1.0f - percentage;
            percentage *= 0.5f;
            percentage += 0.5f;
            if(percentage > 1.0f)
               percentage = 1.0f;
         }
         else
         {
            percentage = 0.50f;
         }

         // Linear blend between the output ends: percentage 0 gives output_min, 1 gives output_max
         // and 0.5 gives output_center.
         float comp_raw_val = ((1.0f - percentage) * output_min) + (percentage * output_max);
         // Update delta values
         delta = comp_raw_val - val;
         // Update val with the computed value
         val = comp_raw_val;
      }

      public void MapTo(Digital dst, InputMapModeEnum mode, AnalogToDigitalMapInfo a2d_info, uint time_delta)
      {
         bool val_is_over_min_max;
         // The band includes both ends, and invert makes values outside it count as active.
         if(val >= a2d_info.min_val && val <= a2d_info.max_val)
            val_is_over_min_max = true;
         else
            val_is_over_min_max = false;

         if(a2d_info.invert)
            val_is_over_min_max = !val_is_over_min_max;

         // Hold time builds up in a2d_info rather than in dst, so each mapping needs its own info
         // object.
         if(val_is_over_min_max)
            a2d_info.held += time_delta;
         else
            a2d_info.held = 0;
         
         // Press and Release fire only on a change against prev_state. Because prev_state starts
         // false, a value already in the band presses on the first call.
         if(a2d_info.prev_state != val_is_over_min_max) {
            if(val_is_over_min_max)
               dst.Press();
            else
               dst.Release();
         } else if(val_is_over_min_max) {
            // Taking the larger value means a longer hold that another source wrote to the same
            // dst is not cut short.
            dst.held = Math.Max(a2d_info.held, dst.held);
         }
         a2d_info.prev_state = val_is_over_min_max;
      }
   }
}
