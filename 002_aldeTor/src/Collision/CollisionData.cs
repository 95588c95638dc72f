/*
 * Records both sides of one contact: each CollisionObject, its parent GameObject, and that
 * object's group name.
 */
using aldeTor.GameObjects;

namespace aldeTor.Collision
{
   public class CollisionData
   {
      public string group_a;
      public GameObject parent_a;
      public CollisionObject collision_object_a;
      public string group_b;
      public GameObject parent_b;
      public CollisionObject collision_object_b;

      public CollisionData(GameObject parent_a, CollisionObject a, GameObject parent_b, CollisionObject b)
      {
         // Group names are copied from each object's collision_group at construction, so changing
         // the group later leaves this record unchanged; a null a or b throws here.
         this.group_a = a.collision_group;
         this.parent_a = parent_a;
         this.collision_object_a = a;
         this.group_b = b.collision_group;
         this.parent_b = parent_b;
         this.collision_object_b = b;
      }
   }
}
