/*
 * Routes source elements into destination elements once per loop. Each InputMap holds a Digital or
 * Analog source and a Digital destination, and Loop forwards to the source's MapTo, with mode
 * choosing replace or add. AnalogToDigitalMapInfo keeps the band and the per-mapping edge and hold
 * state between calls. InputMapper stores maps under increasing ids and runs each one in Loop.
 */
using System.Collections.Generic;
using aldeTor;

namespace aldeTor.Input
{
   public class AnalogToDigitalMapInfo
   {
      public float min_val;
      public float max_val;
      public bool invert;
      public bool prev_state;
      public uint held;
      public AnalogToDigitalMapInfo(float min, float max, bool invert)
      {
         held = 0;
         this.prev_state = false;
         this.min_val = min;
         this.max_val = max;
         this.invert = invert;
      }
   }
   
   public class InputMap
   {
      public Digital DigitalSrc;
      public Analog AnalogSrc;
      public Digital DigitalDst;
      public Analog AnalogDst;
      public InputMapModeEnum mode;
      public InputMapDigitalToAnalogModeEnum d2a_mode;
      public AnalogToDigitalMapInfo a2d_info;

      public void Loop(uint time_delta)
      {
         // Only a Digital destination is handled, so a map whose DigitalDst is null does nothing.
         if(DigitalSrc != null && DigitalDst != null)
         {
            DigitalSrc.MapTo(DigitalDst, mode);
         }

         if(AnalogSrc != null && DigitalDst != null)
         {
            AnalogSrc.MapTo(DigitalDst, mode, a2d_info, time_delta);
         }
      }

      /// <summary>
      /// ADD is the default, so several sources can feed one destination: counts are summed and the
      /// hold is the larger of the two.
      /// </summary>
      public InputMap(Digital Src, Digital Dst)
      {
         this.DigitalSrc = Src;
         this.DigitalDst = Dst;
         this.mode = InputMapModeEnum.ADD;
      }

      public InputMap(Digital Src, Digital Dst, InputMapModeEnum mode)
      {
         this.DigitalSrc = Src;
         this.DigitalDst = Dst;
         this.mode = mode;
      }

      /// <summary>
      /// a2d_info is created only in this constructor, and the analog branch of Loop runs only when
      /// AnalogSrc is set, which only happens here.
      /// </summary>
      public InputMap(Analog Src, Digital Dst, InputMapModeEnum mode, float min, float max, bool invert = false)
      {
         this.AnalogSrc = Src;
         this.DigitalDst = Dst;
         this.mode = mode;
         this.a2d_info = new AnalogToDigitalMapInfo(min, max, invert);
      }
   }

   public class InputMapper
   {
      uint next_id;
      Dictionary<uint, InputMap> mappings;

      public InputMapper()
      {
         next_id = 0;
         mappings = new Dictionary<uint, InputMap>();
      }

      /// <summary>
      /// Ids start at 1 and grow with each Add, so 0 is never returned and a removed id is not
      /// reused.
      /// </summary>
      public uint Add(InputMap map)
      {
         next_id += 1;
         mappings.Add(next_id, map);
         return next_id;
      }

      public void Remove(uint id)
      {
         // Removing an unknown id does nothing, because Dictionary.Remove just returns false.
         mappings.Remove(id);
      }
      
      public void Loop(uint time_delta)
      {
         // Calling Add or Remove from inside a map's Loop changes the dictionary during the
         // foreach and throws InvalidOperationException. With REPLACE maps that share a
         // destination, the one that runs last wins.
         foreach(KeyValuePair<uint, InputMap> m in mappings)
         {
            m.Value.Loop(time_delta);
         }
      }
   }
}
