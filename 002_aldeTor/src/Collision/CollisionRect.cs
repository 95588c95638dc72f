/*
 * Axis-aligned box stored as six face coordinates, with overlap tests in 3D and in 2D (x and y
 * only). Set(src, center) offsets a local box by a position to get world bounds, and the
 * four-argument tests apply that offset inline without storing a result. Copy writes this box into
 * dst, Set reads a box from src, and Clone builds a new box through Copy.
 */
using aldeTor.Mathematics;

namespace aldeTor.Collision
{
   public class CollisionRect
   {
      public float bottom;
      public float left;
      public float back;
      public float top;
      public float right;
      public float front;

      public CollisionRect()
      {
         bottom = 0.0f;
         top = 0.0f;
         left = 0.0f;
         right = 0.0f;
         back = 0.0f;
         front = 0.0f;
      }

      public void Copy(CollisionRect dst)
      {
         dst.top = top;
         dst.bottom = bottom;
         dst.left = left;
         dst.right = right;
         dst.front = front;
         dst.back = back;
      }

      public CollisionRect Clone()
      {
         CollisionRect r = new CollisionRect();
         Copy(r);
         return r;
      }

      public void Set(CollisionRect src)
      {
         top = src.top;
         bottom = src.bottom;
         left = src.left;
         right = src.right;
         front = src.front;
         back = src.back;
      }

      /// <summary>
      /// Turns local offsets into world bounds, e.g. src.left -1 and src.right 1 with center.x 5
      /// give left 4 and right 6.
      /// </summary>
      public void Set(CollisionRect src, Vec3 center)
      {
         top = center.y + src.top;
         bottom = center.y + src.bottom;
         left = center.x + src.left;
         right = center.x + src.right;
         front = center.z + src.front;
         back = center.z + src.back;
      }

      public static bool CollisionTest(CollisionRect a, CollisionRect b)
      {
         // Boxes overlap unless one lies wholly past the other on some axis. The comparisons are
         // strict, so faces that only touch count as a hit: a.right 2 with b.left 2 returns true.
         if( 
            a.right < b.left
         || a.left > b.right
         || a.top < b.bottom
         || a.bottom > b.top
         || a.front < b.back
         || a.back > b.front
         )
         {
            return false;
         }
         else
         {
            return true;
         }
      }

      /// <summary>
      /// Gives the same result as Set on each box with its position followed by the two-box test,
      /// but without allocating or changing either box.
      /// </summary>
      public static bool CollisionTest(Vec3 pos_a, CollisionRect a, Vec3 pos_b, CollisionRect b)
      {
         if( 
            pos_a.x + a.right < pos_b.x + b.left
         || pos_a.x + a.left  > pos_b.x + b.right
         || pos_a.y + a.top < pos_b.y + b.bottom
         || pos_a.y + a.bottom > pos_b.y + b.top
         || pos_a.z + a.front < pos_b.z + b.back
         || pos_a.z + a.back > pos_b.z + b.front
         )
         {
            return false;
         }
         else
         {
            return true;
         }
      }

      // ignores back / front
      public static bool CollisionTest2D(CollisionRect a, CollisionRect b)
      {
         // Depth is never read, so two boxes that overlap in x and y collide whatever their back
         // and front values are.
         if( 
            a.right < b.left
         || a.left > b.right
         || a.top < b.bottom
         || a.bottom > b.top
         )
         {
            return false;
         }
         else
         {
            return true;
         }
      }

      /// <summary>
      /// Positions are added per axis before comparing, and pos.z is not read.
      /// </summary>
      public static bool CollisionTest2D(Vec3 pos_a, CollisionRect a, Vec3 pos_b, CollisionRect b)
      {
         if( 
            pos_a.x + a.right < pos_b.x + b.left
         || pos_a.x + a.left  > pos_b.x + b.right
         || pos_a.y + a.top < pos_b.y + b.bottom
         || pos_a.y + a.bottom > pos_b.y + b.top
         )
         {
            return false;
         }
         else
         {
            return true;
         }
      }
   }
}
