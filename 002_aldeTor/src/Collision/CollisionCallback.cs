/*
 * Pairs two collision group names with a delegate that receives a CollisionData, tagged by a
 * numeric id.
 */
using aldeTor.GameObjects;

namespace aldeTor.Collision
{
   public delegate void CollisionCallbackDelegate(CollisionData data);

   public class CollisionCallback
   {
      public uint id;
      public string group_a;
      public string group_b;
      public CollisionCallbackDelegate callback;

      public CollisionCallback()
      {
      }
   }
}
