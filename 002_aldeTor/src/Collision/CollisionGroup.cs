/*
 * Keeps a named list of collision object ids. Add and Remove work by id only, so adding one object
 * twice lists it twice and Remove drops one entry.
 */
using aldeTor.GameObjects;

namespace aldeTor.Collision
{
   public class CollisionGroup
   {
      string name;
      public System.Collections.Generic.List<uint> object_ids;

      public CollisionGroup(string name)
      {
         this.name = name;
         this.object_ids = new System.Collections.Generic.List<uint>();
      }

      public void Add(CollisionObject obj)
      {
         object_ids.Add(obj.id);
      }

      public void Remove(CollisionObject obj)
      {
         object_ids.Remove(obj.id);
      }
   }
}
