/*
 * Per-player logical controls: four axes, four direction buttons and ten buttons. Nine named
 * fields alias buttons[0] to buttons[8], and buttons[9] has no name. GameInputRecord holds four
 * players and a quit button. Loop calls Reset on every Digital, which also zeroes held and the raw
 * counts, unlike Digital.Loop.
 */
using aldeTor;
using aldeTor.Helpers;

namespace aldeTor.Input
{
   public class PlayerInputRecord
   {
      // Analog
      public Analog x;
      public Analog y;
      public Analog z;
      public Analog r;

      // Digital
      public Digital up;
      public Digital down;
      public Digital left;
      public Digital right;
      public Digital [] buttons;
      public Digital jump;
      public Digital action;
      public Digital run;
      public Digital attack;
      public Digital shoot;
      public Digital dodge;
      public Digital pause;
      public Digital start;
      public Digital selectb;

      public PlayerInputRecord()
      {
         x = new Analog();
         y = new Analog();
         z = new Analog();
         r = new Analog();

         up = new Digital();
         down = new Digital();
         left = new Digital();
         right = new Digital();
         buttons = ArrayHelpers.InitializeArray<Digital>(10);
         // The named fields are the same objects as the array slots, so a mapping into jump shows
         // up in buttons[0] and the other way round.
         jump = buttons[0];
         action = buttons[1];
         attack = buttons[2];
         run = buttons[3];
         dodge = buttons[4];
         pause = buttons[5];
         start = buttons[6];
         selectb = buttons[7];
         shoot = buttons[8];
      }

      public void Loop(uint time_delta)
      {
         // Reset zeroes held, so a hold time written into these fields lasts only until the next
         // call. The analog axes are left untouched.
         up.Reset();
         down.Reset();
         left.Reset();
         right.Reset();
         int size = buttons.GetLength(0);
         for(int i = 0; i < size; i++)
            buttons[i].Reset();
      }
   }

   public class GameInputRecord
   {
      public Digital quit;
      public PlayerInputRecord [] player_input;

      public GameInputRecord()
      {
         quit = new Digital();
         player_input = ArrayHelpers.InitializeArray<PlayerInputRecord>(4);
      }

      public void Loop(uint time_delta)
      {
         // Only the player records are reset, and quit keeps its counts across calls.
         int size = player_input.GetLength(0);
         for(int i = 0; i < size; i++)
         {
            player_input[i].Loop(time_delta);
         }
      }
   }
}
