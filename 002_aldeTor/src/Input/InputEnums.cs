namespace aldeTor.Input
{
   public enum InputEventType
   {
      Press,
      Release
   }

   /// <summary>
   /// How a source reaches its destination: REPLACE overwrites it, ADD adds to it, Range maps an
   /// analog window to a digital.
   /// </summary>
   public enum InputMapModeEnum
   {
      REPLACE,
      ADD,
      Range
   }

   public enum InputMapDigitalToAnalogModeEnum
   {
      RELEASED_MIN_PRESSED_MAX,
      RELEASED_CENTER_PRESSED_MAX,
      RELEASED_CENTER_PRESSED_MIN
   }

   /// <summary>
   /// Joystick dpad[] indices, in the order the hat handler fills them.
   /// </summary>
   public enum SceptreeJoystickDir
   {
      Up = 0,
      Down = 1,
      Left = 2,
      Right = 3
   }

   /// <summary>
   /// keyboard.keys[] indices: SDL 1.2 key numbers, which the input backend hands on.
   /// </summary>
   public enum SceptreeKeyCode
   {
      Return = 13,
      Escape = 27,
      Space = 32,
      a = 97,
      d = 100,
      p = 112,
      s = 115,
      w = 119,
      KP_2 = 258,
      KP_4 = 260,
      KP_6 = 262,
      KP_8 = 264,
      KP_Enter = 271,
      Up = 273,
      Down = 274,
      Right = 275,
      Left = 276,
      F1 = 282,
      F5 = 286,
      F6 = 287,
      RCtrl = 305,
      LCtrl = 306
   }

   /// <summary>
   /// Debug camera zoom keys: the 1 and 3 keys.
   /// </summary>
   public enum KeyCode
   {
      Alpha1 = 49,
      Alpha3 = 51
   }
}
